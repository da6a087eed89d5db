/*
 * JSON-mapped template hash holding the key field, a map of dictionaries and the section hashes.
 * It compares itself against a reference hash and stops at the first problem found: first the key
 * field, then the dictionary map, then the set of section codes, and finally each section's
 * detailed comparison, which goes down into columns and rows. An empty string means no difference
 * was found.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Draveno.Cyrovel.Velbevo.Reports.Templates.Exchange
{
    /// <summary>
    /// Модель хеша шаблона в формате JSON
    /// </summary>
    public class WsrtTemplateHash
    {
        /// <summary>
        /// keyField - имя поля, содержащего значение из справочника Объекты
        /// </summary>
        [JsonProperty("keyField")]
        public string KeyField { get; set; }
        /// <summary>
        /// список прочих справочников
        /// </summary>
        [JsonProperty("dics")]
        public Dictionary<string, string> Dics { get; set; }
        /// <summary>
        /// Массив секций в шаблоне
        /// </summary>
        [JsonProperty("sections")]
        public WsrtTemplateSectionHash[] Sections { get; set; }

        /// <summary>
        /// Each message constant receives its {0} through string.Format in GetDiffDescription. The
        /// argument is either a list of "key - value; " pairs or "code; " entries.
        /// </summary>
        public const string TitleDifMessage = "Ошибка в блоке title. \r\nЭлементы item с заполненным атрибутом dic не совпадают в части значений атрибута field. Не совпадают следующие значения {0}";
        public const string ObjDifMessage = "Ошибка в блоке title. \r\nЗначение атрибута field у ключевого элемента item не совпадает со значением атрибута @field=/metaForm/@obj";
        public const string SectionCountMoreDifMessage = "Ошибка в блоке sections.\r\n" +
            "Не совпадает количество разделов (элемент section).\r\n" +
            "В загружаемом шаблоне лишними являются разделы {0}";
        public const string SectionCountLessDifMessage = "Ошибка в блоке sections.\r\n" +
            "Не совпадает количество разделов (элемент section).\r\n" +
            "В загружаемом шаблоне отсутствует раздел {0}";
        public const string SectionDifMessage = "Ошибка в блоке sections.\r\n" +
            "Не совпадают коды разделов (атрибут code)\r\nНе совпадают следующие коды {0}";

        /// <summary>
        /// Linear search by exact code. It returns the first matching section, or null when none
        /// matches.
        /// </summary>
        public WsrtTemplateSectionHash GetSectionByCode(string code)
        {
            foreach (var wsrtTemplateSectionHash in Sections)
            {
                if (wsrtTemplateSectionHash.Code == code)
                {
                    return wsrtTemplateSectionHash;
                }
            }
            return null;
        }

        /// <summary>
        /// Сравнить хеши. Метод возвращает ошибку при сравнении текущего хеша с эталонным шаблоном.
        /// В сообщении ошибки, указывается конкретный блок, в котором присутствует расхождение в хеше.
        /// </summary>
        /// <param name="etalon">Эталон</param>
        public string GetDiffDescription(WsrtTemplateHash etalon)
        {
            // A differing key field is reported ahead of every other difference.
            if (etalon.KeyField != KeyField)
                return ObjDifMessage;
            string diffTitle = string.Empty;
            foreach (var dict in Dics)
            {
                // The "count" entry is skipped in both passes, so a different count value alone
                // never produces an error.
                if(dict.Key=="count") continue;
                // An entry is reported when the reference lacks the key or holds another value for
                // it. For example, {a:1} against {a:2} gives "a - 1; ".
                if(!etalon.Dics.ContainsKey(dict.Key) || etalon.Dics[dict.Key]!=dict.Value)
                    diffTitle += string.Format("{0} - {1}; ", dict.Key, dict.Value);
            }
            // The reverse pass adds only keys that are missing from this hash, because value
            // differences were already collected by the first pass.
            foreach (var dict in etalon.Dics)
            {
                if (dict.Key == "count") continue;
                if (!Dics.ContainsKey(dict.Key))
                    diffTitle += string.Format("{0} - {1}; ", dict.Key, dict.Value);
            }
            if(!string.IsNullOrEmpty(diffTitle))
                return string.Format(TitleDifMessage, diffTitle);
            string incorrectSectionMore = string.Empty;
            foreach (var section in Sections)
            {
                if (etalon.GetSectionByCode(section.Code)==null)
                {
                    incorrectSectionMore = incorrectSectionMore + section.Code + "; ";
                }
            }
            string incorrectSectionLess = string.Empty;
            foreach (var section in etalon.Sections)
            {
                if (GetSectionByCode(section.Code)==null)
                {
                    incorrectSectionLess = incorrectSectionLess + section.Code + "; ";
                }
            }
            // Unequal section counts select the more/less messages; equal counts with different
            // codes select the code-mismatch message. For example, codes 1,2,3 against 1,2 report
            // 3 with the "extra" text, while 1,3 against 1,2 report 3 with the code-mismatch text.
            var isMoreSectionCount = etalon.Sections.Length != Sections.Length;
            if(!string.IsNullOrEmpty(incorrectSectionMore))
                return string.Format(isMoreSectionCount ? SectionCountMoreDifMessage : SectionDifMessage, incorrectSectionMore);
            // Sections missing from this hash are reported only when there are no extra sections.
            if (!string.IsNullOrEmpty(incorrectSectionLess))
                return string.Format(isMoreSectionCount? SectionCountLessDifMessage :SectionDifMessage, incorrectSectionLess);
            // Here every own section code has a counterpart in the reference, so each lookup finds
            // a section. The first non-empty detailed description is returned.
            foreach (var section in this.Sections)
            {
                var etalonSection = etalon.GetSectionByCode(section.Code);
                string currentDescr = section.GetDiffDescription(etalonSection);
                if(!string.IsNullOrEmpty(currentDescr))
                    return currentDescr;
            }
            return string.Empty;
        }
    }
}
