/*
 * Restricts a cell's value to dictionary terms whose named extra attribute equals the current
 * value of another cell in the same report, the related cell. Construction parses the cell's
 * validation clause of the form "attr=#section,row,column", finds the related cell and hooks the
 * validated cell to that cell's ValueChanged event. Validate reads the related cell's value on
 * each call, so the accepted set follows changes to that cell.
 */
using System;
using System.Text.RegularExpressions;
using Draveno.Cyrovel.Velbevo.Reports.Templates;

namespace Draveno.Cyrovel.Velbevo.Reports.Validation
{
    public class FilterValidator : IValueValidator
    {
        #region Константы

        private const string ErrorMessage = "Для значения \"{0}\" столбца {1} недопустимо значение \"{2}\" столбца {3}";

        #endregion

        #region Закрытые поля

        /// <summary>
        /// For example, "REGION=#2,10,3" yields attribute "REGION", section "2", row "10" and
        /// column "3". The column group takes all the remaining text.
        /// </summary>
        private static readonly Regex FilterPattern = new Regex(@"^(?<attr>[^=]+)=#(?<section>[0-9]+),(?<row>[0-9]+),(?<column>.*)",
                                                         RegexOptions.IgnoreCase);

        #endregion

        #region Поля-члены
        
        private readonly WsrSectionCol _relatedCell;
        private readonly WsrSectionCol _reportCell;
        private readonly WsrtDictionary _dictionary;
        private readonly string _extraAttrName;


        #endregion

        #region Свойства

        public WsrSectionCol RelatedCell
        {
            get { return _relatedCell; }
        }

        public WsrtDictionary Dictionary
        {
            get { return _dictionary; }
        }
        #endregion

        /// <summary>
        /// Several terms can share an identifier, so every term with the parsed id is tried, and
        /// the first whose attribute matches makes the value valid. If none match, including when
        /// no term has the id, the message names both cells and both values.
        /// </summary>
        public string Validate(string value)
        {
            var tid = new WsrtTermId(value);
            foreach (var term in _dictionary.Terms.GetAllById(tid))
            {
                if (ValidateTerm(term))
                {
                    return null;    
                }
            }
            return String.Format(ErrorMessage, _relatedCell.Value, _relatedCell.Code, value, _reportCell.Code);
        }

        /// <summary>
        /// The attribute value is compared with the related cell's current value wrapped in a
        /// WsrtTermId. A null attribute value fails.
        /// </summary>
        public bool ValidateTerm(WsrtDictionaryTerm term)
        {
            var filterValue = term.ExtraAttributes[_extraAttrName];
            return filterValue != null && filterValue.Equals(new WsrtTermId(_relatedCell.Value));
        }

        /// <summary>
        /// Section and row are digit-only by the pattern, so their TryParse checks fail only on
        /// numbers too large for Int32. Attribute and column are trimmed and must not end up empty.
        /// </summary>
        public static void ParseFilterAttributes(string filterString, out string extraAttributeName, out string sectionCode, out string rowCode, out string colCode)
        {
            if (String.IsNullOrEmpty(filterString))
            {
                throw new Exception("Фильтр словаря не может быть пустым");
            }

            var match = FilterPattern.Match(filterString);
            if (!match.Success)
            {
                throw new Exception("Неправильный формат фильтра словаря: " + filterString);
            }

            extraAttributeName = match.Groups["attr"].Value.Trim();
            if (String.IsNullOrEmpty(extraAttributeName))
            {
                throw new Exception("Неправильный формат фильтра словаря, не указан атрибут фильтрации: " + filterString);
            }

            sectionCode = match.Groups["section"].Value;
            int s;
            if (!Int32.TryParse(sectionCode, out s))
            {
                throw new Exception("Неправильный формат фильтра словаря, неверный или неуказанный номер раздела: " + filterString);
            }

            rowCode = match.Groups["row"].Value;
            int r;
            if (!Int32.TryParse(rowCode, out r))
            {
                throw new Exception("Неправильный формат фильтра словаря, неверный или неуказанный номер строки: " + filterString);
            }

            colCode = match.Groups["column"].Value.Trim();
            if (String.IsNullOrEmpty(colCode))
            {
                throw new Exception("Неправильный формат фильтра словаря, неверный или неуказанный номер столбца: " + filterString);
            }

        }

        /// <summary>
        /// Rows are looked up by code, and several may share it. A candidate row is taken if it
        /// lies in another section, has another code, or is the validated cell's own row, so among
        /// rows sharing the validated row's section and code only that row itself qualifies. When
        /// several rows qualify the last one found wins, and no match throws.
        /// </summary>
        public FilterValidator(WsrSectionCol reportCell)
        {
            _reportCell = reportCell;
            string section, row, col;
            ParseFilterAttributes(reportCell.TemplateCell.ValidationClause, out _extraAttrName, out section, out row, out col);

            var secNum = int.Parse(section);
            var rowNum = int.Parse(row);

            var foundSection = reportCell.OwnerReport.Sections.GetByCode(secNum);
            WsrSectionRow[] foundRows=null;
            if (foundSection!=null)
            {
                foundRows = foundSection.Rows.GetByCode(rowNum);
            }
            if (foundRows != null)
            {
                foreach (var foundRow in foundRows)
                {
                    var candidateCol = foundRow.Cols.GetByCode(col);
                    if (candidateCol != null)
                    {
                        if (foundRow.OwnerSection != reportCell.OwnerSection || foundRow.Code != reportCell.OwnerRow.Code || foundRow == reportCell.OwnerRow)
                        {
                            _relatedCell = candidateCol;
                        }
                    }
                }
            }
            if (_relatedCell == null)
            {
                throw new Exception("Не найдена ячейка для фильтрации");
            }
            // The validated cell's handler is called whenever the related cell's value changes.
            _relatedCell.ValueChanged += reportCell.masterCell_ValueChanged;
            
            // The dictionary is the one named by the template cell's DictionaryId in the
            // template's dictionary list.
            _dictionary = reportCell.TemplateCell.OwnerTemplate.Dictionaries.GetById(reportCell.TemplateCell.DictionaryId);

        }
    }
}
