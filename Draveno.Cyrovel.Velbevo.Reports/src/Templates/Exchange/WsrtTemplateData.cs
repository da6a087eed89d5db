/*
 * Builds the exchange view of a whole template: object attribute, title items, sections keyed by
 * code, controls keyed by id, year and period terms, and the list of dictionary ids. The
 * parameterless constructor only creates empty title, section and control collections. The
 * template constructor converts each part in turn and turns duplicate section codes or control ids
 * into an exception that lists them.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Draveno.Cyrovel.Velbevo.Reports.Templates.Exchange
{
    /// <summary>
    /// Модель данных шаблона
    /// </summary>
    public class WsrtTemplateData
    {
        /// <summary>
        /// Obj, Years, Periods and Dicts stay null here.
        /// </summary>
        public WsrtTemplateData()
        {
            this.Title = new List<WsrtTitleItemData>();
            this.Sections = new Dictionary<long, WsrtSectionData>();
            this.Controls = new Dictionary<int, WsrtControlData>();
        }
        public WsrtTemplateData(WsrtTemplate template)
        {
            if (template == null)
                throw new ArgumentNullException("template");

            this.Obj = template.Object;
            this.Title = template.TitleItems.Select(a => new WsrtTitleItemData(a)).ToList();
            try
            {
                // A repeated section code makes ToDictionary throw, which leads into the catch.
                this.Sections = template.Sections.Select(a => new WsrtSectionData(a)).ToDictionary(a => a.Code, a => a);
            }
            catch (Exception ex)
            {
                // Sections are converted again and grouped to name each repeated code. Codes 1, 2,
                // 2 give "2", shown as [2] in the message, with the original exception kept as the
                // inner one.
                var conflict = string.Join("], [", template.Sections.Select(a => new WsrtSectionData(a))
                    .GroupBy(a => a.Code)
                    .Where(a => a.Count() > 1)
                    .Select(a => a.Key.ToString())
                    .ToArray());
                throw new Exception(string.Format("В шаблоне формы обнаружены дублирующися разделы [{0}]", conflict), ex);
            }
            try
            {
                // Controls follow the same pattern, keyed by Id. A repeated id throws, and the
                // catch lists the repeated ids.
                this.Controls = template.Controls.Select(a => new WsrtControlData(a)).ToDictionary(a => a.Id, a => a);
            }
            catch (Exception ex)
            {
                var conflict = string.Join("], [", template.Controls.Select(a => new WsrtControlData(a))
                    .GroupBy(a => a.Id)
                    .Where(a => a.Count() > 1)
                    .Select(a => a.Key.ToString())
                    .ToArray());
                throw new Exception(string.Format("В шаблоне форм обнаружены дублирующися контроли [{0}]", conflict), ex);
            }
            // Years is set only when a year dictionary exists and holds at least one term;
            // otherwise it stays null. Periods, by contrast, is always assigned.
            var yDict = template.Dictionaries.GetYearDictionary();
            if (yDict != null && yDict.Terms.Count > 0)
                this.Years = yDict.Terms;
            this.Periods = template.GetPeriodDictionary().Terms;
            // Dicts receives the id of every template dictionary as a string, in source order.
            this.Dicts = template.Dictionaries.Select(a => a.Id.ToString()).ToArray();
        }

        /// <summary>
        /// Объект
        /// атрибут object
        /// </summary>
        public string Obj { get; protected set; }
        /// <summary>
        /// Титул
        /// </summary>
        public List<WsrtTitleItemData> Title { get; protected set; }
        /// <summary>
        /// Разделы
        /// </summary>
        public Dictionary<long, WsrtSectionData> Sections { get; protected set; }
        /// <summary>
        /// Контроли
        /// </summary>
        public Dictionary<int, WsrtControlData> Controls { get; protected set; }
        /// <summary>
        /// Годы для выбора
        /// </summary>
        public IEnumerable<WsrtDictionaryTerm> Years { get; protected set; }
        /// <summary>
        /// Периоды
        /// </summary>
        public IEnumerable<WsrtDictionaryTerm> Periods { get; protected set; }
        /// <summary>
        /// Список кодов справочников шаблона
        /// </summary>
        public string[] Dicts { get; set; }
    }
}
