/*
 * Turns a reporting period, given as a period type plus a 1-based number within the year, into
 * Russian caption text and back. Three static lookup tables hold the plain captions, the
 * database-style captions and the captions with the preposition "за". They are built once, from
 * every WsrtPeriodType value, when the class is first used. The annual type is left out of all
 * three tables, and each public method handles it on its own before any lookup. Bad input is
 * reported by returning message text in place of a caption, while an enum member that the table
 * builders do not recognise throws during type initialization.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Draveno.Cyrovel.Velbevo.Reports.Templates;

namespace Draveno.Cyrovel.Velbevo.Reports.Formatters
{
    /// <summary>
    /// All members are static, and the only state is the read-only tables filled during type
    /// initialization.
    /// </summary>
    public class PeriodFormatter
    {
        /// <summary>
        /// Must stay declared before the caption tables: static initializers run in textual order,
        /// and both table builders read this list, so placing it later would leave it null while
        /// they run and break type initialization.
        /// </summary>
        private static readonly List<string> MonthNames = new List<string>
                                                              {
                                                                  "январь",
                                                                  "февраль",
                                                                  "март",
                                                                  "апрель",                                                                  
                                                                  "май",
                                                                  "июнь",
                                                                  "июль",
                                                                  "август",
                                                                  "сентябрь",
                                                                  "октябрь",
                                                                  "ноябрь",
                                                                  "декабрь"
                                                              };

        #region GetPeriodNumber()

        /// <summary>
        /// Plain captions such as "2 квартал", keyed by period type; several methods below also use
        /// this table alone to decide whether a type is known.
        /// </summary>
        private static readonly SortedList<WsrtPeriodType, ReadOnlyCollection<string>> PeriodCaptions =
            CreatePeriodCaptions(false);

        /// <summary>
        /// Reverses GetPeriodCaption: returns -1 for a type missing from the table (Annual
        /// included), 0 for a caption that is not in the list, and otherwise its 1-based position.
        /// </summary>
        public static int GetPeriodNumber(WsrtPeriodType periodType, string caption)
        {
            if (!PeriodCaptions.ContainsKey(periodType))
            {
                // Тип периода неизвестен
                return -1;
            }

            // IndexOf gives -1 for an absent caption, so the sum is 0. For example, Quarterly with
            // "2 квартал" finds index 1 and returns 2, but the database form "2й квартал" is not
            // matched and returns 0.
            return PeriodCaptions[periodType].IndexOf(caption) + 1;
        }

        #endregion // GetPeriodNumber()

        /// <summary>
        /// Подписи периодов, применимые к указанному типу периода.
        /// </summary>
        public static ReadOnlyCollection<string> GetPeriodCaptions(WsrtPeriodType periodType)
        {
            // Annual has no entry, so it yields null here, the same as an undefined enum value.
            if (!PeriodCaptions.ContainsKey(periodType))
            {
                // Тип периода неизвестен
                return null;
            }

            // The collection is a read-only wrapper over the stored list; for Monthly that list is
            // MonthNames itself.
            return PeriodCaptions[periodType];
        }

        #region GetPeriodForCaptions()

        /// <summary>
        /// Captions with "за", where decade and week take the accusative form, e.g. "за 3 декаду".
        /// </summary>
        private static readonly SortedList<WsrtPeriodType, ReadOnlyCollection<string>> PeriodForCaptions =
            CreatePeriodForCaptions();

        /// <summary>
        /// Подписи периодов с предлогом "за", применимые к указанному типу периода.
        /// </summary>
        public static ReadOnlyCollection<string> GetPeriodForCaptions(WsrtPeriodType periodType)
        {
            if (!PeriodForCaptions.ContainsKey(periodType))
            {
                // Тип периода неизвестен
                return null;
            }

            return PeriodForCaptions[periodType];
        }

        #endregion // GetPeriodForCaptions()

        /// <summary>
        /// Same as PeriodCaptions except for quarters, which this table writes as "1й квартал".
        /// </summary>
        private static readonly SortedList<WsrtPeriodType, ReadOnlyCollection<string>> PeriodCaptionsLikeInDb =
            CreatePeriodCaptions(true);

        /// <summary>
        /// For Annual the number is not checked at all, and the adjective "годовой" is returned.
        /// </summary>
        public static string GetPeriodCaption(WsrtPeriodType periodType, int number)
        {
            if (periodType == WsrtPeriodType.Annual)
            {
                return GetPeriodTypeCaptionMale(periodType);
            }

            if (!PeriodCaptions.ContainsKey(periodType))
            {
                // Тип периода неизвестен
                return String.Format("Неизвестный код периодичности({0})", (int) periodType);
            }

            // Runs only after the type lookup succeeds, so the upper bound comes from a known
            // type.
            string periodNumberError = CheckPeriodNumber(periodType, number);
            if (!String.IsNullOrEmpty(periodNumberError))
            {
                return periodNumberError;
            }

            // The number is 1-based and the list is 0-based: Monthly with 3 reads index 2, "март".
            return PeriodCaptions[periodType][number - 1];
        }

        /// <summary>
        /// Получить подпись периода в формате как в базе
        /// </summary>
        public static string GetPeriodCaptionLikeInDb(WsrtPeriodType periodType, int number)
        {
            if (periodType == WsrtPeriodType.Annual)
            {
                return GetPeriodTypeCaptionMale(periodType);
            }

            // Looks the type up in its own table, which holds the same types as PeriodCaptions.
            if (!PeriodCaptionsLikeInDb.ContainsKey(periodType))
            {
                return String.Format("Неизвестный код периодичности({0})", (int) periodType);
            }

            string periodNumberError = CheckPeriodNumber(periodType, number);
            if (!String.IsNullOrEmpty(periodNumberError))
            {
                return periodNumberError;
            }

            // For example, Quarterly with 1 gives "1й квартал" here, where GetPeriodCaption gives
            // "1 квартал".
            return PeriodCaptionsLikeInDb[periodType][number - 1];
        }

        public static string GetPeriodForCaption(WsrtPeriodType periodType, int number)
        {
            // Annual gets a fixed phrase before any lookup, because neither table holds it.
            if (periodType == WsrtPeriodType.Annual)
            {
                return "за год";
            }

            if (!PeriodCaptions.ContainsKey(periodType))
            {
                // Тип периода неизвестен
                return String.Format("Неизвестный код периодичности({0})", (int) periodType);
            }

            string periodNumberError = CheckPeriodNumber(periodType, number);
            if (!String.IsNullOrEmpty(periodNumberError))
            {
                return periodNumberError;
            }

            // Both tables come from the same enum loop and both skip only Annual, so this null
            // path is reached only if the builders stop matching.
            if (!PeriodForCaptions.ContainsKey(periodType))
            {
                return null;
            }

            return PeriodForCaptions[periodType][number - 1];
        }

        /// <summary>
        /// Returns null for a valid number, otherwise an error message that callers return in place
        /// of a caption. The upper bound relies on each enum value equalling its count of periods
        /// per year: Monthly is 12, so 12 passes and 13 is rejected.
        /// </summary>
        private static string CheckPeriodNumber(WsrtPeriodType periodType, int number)
        {
            if (number <= 0)
            {
                return String.Format("Номер периода ({0}) меньше единицы", number);
            }

            if (number > (int) periodType)
            {
                return String.Format("Номер периода ({0}) больше количества соответствующих периодов ({1}) в году",
                                     number, (int) periodType);
            }

            return null;
        }

        /// <summary>
        /// Русское название типа периода в мужском роде (годовой, месячный, и т. п.).
        /// </summary>
        public static string GetPeriodTypeCaptionMale(WsrtPeriodType periodType)
        {
            // Any value outside the six named members falls to the default word.
            switch (periodType)
            {
                case WsrtPeriodType.Annual:
                    return "годовой";
                case WsrtPeriodType.Biannual:
                    return "полугодовой";
                case WsrtPeriodType.Quarterly:
                    return "квартальный";
                case WsrtPeriodType.Monthly:
                    return "месячный";
                case WsrtPeriodType.Decadely:
                    return "декадный";
                case WsrtPeriodType.Weekly:
                    return "недельный";
                default:
                    return "неизвестный";
            }
        }

        /// <summary>
        /// Русское название типа периода в женском роде (годовая, месячная, и т. п.).
        /// </summary>
        public static string GetPeriodTypeCaptionFemale(WsrtPeriodType periodType)
        {
            switch (periodType)
            {
                case WsrtPeriodType.Annual:
                    return "годовая";
                case WsrtPeriodType.Biannual:
                    return "полугодовая";
                case WsrtPeriodType.Quarterly:
                    return "квартальная";
                case WsrtPeriodType.Monthly:
                    return "месячная";
                case WsrtPeriodType.Decadely:
                    return "декадная";
                case WsrtPeriodType.Weekly:
                    return "недельная";
                default:
                    return "неизвестная";
            }
        }

        /// <summary>
        /// Appends the year in the genitive: Quarterly with 3 gives "3 квартал", then the year,
        /// then "года". Error text from the inner call is wrapped in the same way.
        /// </summary>
        public static string GetPeriodCaption(WsrtPeriodType periodType, int number, int year)
        {
            if (periodType == WsrtPeriodType.Annual)
            {
                return String.Format("{0} год", year);
            }

            return String.Format("{0} {1} года", GetPeriodCaption(periodType, number), year);
        }

        public static string GetPeriodCaption(int period, int year)
        {
            // Splits a packed code of the form type*100 + number: 403 gives number 3 and type 4
            // (Quarterly), and 1212 gives the twelfth month.
            int number = period % 100;
            // A hundreds part that is not a defined member becomes an undefined enum value and
            // produces the unknown-type message; 100 decodes to Annual with number 0, which the
            // annual branch ignores.
            var periodType = (WsrtPeriodType) ((period - number) / 100);
            return GetPeriodCaption(periodType, number, year);
        }

        public static string GetPeriodForCaption(WsrtPeriodType periodType, int number, int year)
        {
            if (periodType == WsrtPeriodType.Annual)
            {
                return String.Format("за {0} год", year);
            }

            // If the inner call returns null, String.Format writes an empty first part, and only
            // the year and "года" remain.
            return String.Format("{0} {1} года", GetPeriodForCaption(periodType, number), year);
        }

        /// <summary>
        /// Builds one read-only caption list for each enum member except Annual; isLikeInDb changes
        /// only the quarter template.
        /// </summary>
        private static SortedList<WsrtPeriodType, ReadOnlyCollection<string>> CreatePeriodCaptions(bool isLikeInDb)
        {
            var result = new SortedList<WsrtPeriodType, ReadOnlyCollection<string>>();
            // Every WsrtPeriodType member must be handled below. The default branch throws, and
            // because this runs from a static initializer, the first use of the class then fails
            // with a TypeInitializationException.
            foreach (WsrtPeriodType periodType in Enum.GetValues(typeof (WsrtPeriodType)))
            {
                List<string> periods;

                // Monthly reuses MonthNames itself instead of generating numbered captions.
                if (periodType == WsrtPeriodType.Monthly)
                {
                    // Месячные периоды
                    periods = MonthNames;
                }
                else if (periodType == WsrtPeriodType.Annual)
                {
                    // Годовой период
                    continue;
                }
                else
                {
                    // Остальные периоды
                    string periodTemplate;
                    switch (periodType)
                    {
                        case WsrtPeriodType.Biannual:
                            periodTemplate = "{0} полугодие";
                            break;
                        case WsrtPeriodType.Quarterly:
                            periodTemplate = isLikeInDb ? "{0}й квартал" : "{0} квартал";
                            break;
                        case WsrtPeriodType.Decadely:
                            periodTemplate = "{0} декада";
                            break;
                        case WsrtPeriodType.Weekly:
                            periodTemplate = "{0} неделя";
                            break;
                        default:
                            throw new Exception(string.Format("Неизвестный тип отчётного периода {0}",
                                          (int) periodType));
                    }

                    // Both the capacity and the loop bound come from the enum value, so Weekly
                    // produces "1 неделя" through "56 неделя".
                    periods = new List<string>((int) periodType);
                    for (int i = 1; i <= (int) periodType; i++)
                    {
                        periods.Add(string.Format(periodTemplate, i));
                    }
                }

                result.Add(periodType, periods.AsReadOnly());
            }

            return result;
        }

        /// <summary>
        /// Mirrors CreatePeriodCaptions for the "за" forms, with no database variant for quarters.
        /// </summary>
        private static SortedList<WsrtPeriodType, ReadOnlyCollection<string>> CreatePeriodForCaptions()
        {
            var result = new SortedList<WsrtPeriodType, ReadOnlyCollection<string>>();
            foreach (WsrtPeriodType periodType in Enum.GetValues(typeof (WsrtPeriodType)))
            {
                List<string> periods;
                
                if (periodType == WsrtPeriodType.Monthly)
                {
                    // Месячные периоды с предлогом за
                    periods = new List<string>(MonthNames.Count);
                    // Builds new strings such as "за январь", so MonthNames itself stays
                    // unchanged.
                    foreach (string month in MonthNames)
                    {
                        periods.Add(string.Format("за {0}", month));
                    }
                }
                else if (periodType == WsrtPeriodType.Annual)
                {
                    // Годовой период
                    continue;
                }
                else
                {
                    // Остальные периоды
                    string periodTemplate;
                    switch (periodType)
                    {
                        case WsrtPeriodType.Biannual:
                            periodTemplate = "за {0} полугодие";
                            break;
                        case WsrtPeriodType.Quarterly:
                            periodTemplate = "за {0} квартал";
                            break;
                        case WsrtPeriodType.Decadely:
                            // Decade and week take the accusative after "за", unlike the
                            // nominative forms in PeriodCaptions.
                            periodTemplate = "за {0} декаду";
                            break;
                        case WsrtPeriodType.Weekly:
                            periodTemplate = "за {0} неделю";
                            break;
                        default:
                            // Same rule as in CreatePeriodCaptions: a member with no case here
                            // stops type initialization.
                            throw new Exception(string.Format("Неизвестный тип отчётного периода {0}",
                                                              (int) periodType));
                    }

                    periods = new List<string>((int)periodType);
                    for (int i = 1; i <= (int) periodType; i++)
                    {
                        periods.Add(string.Format(periodTemplate, i));
                    }
                }

                result.Add(periodType, periods.AsReadOnly());
            }

            return result;
        }
        }
    }
