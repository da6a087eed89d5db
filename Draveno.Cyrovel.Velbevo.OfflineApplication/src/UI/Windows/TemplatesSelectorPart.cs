/*
 * A fixed-size dialog listing every pair of template and report period that has reports in the
 * database. Items come one per group in the query and are sorted by template id, year and period
 * number. All items start out unchecked, and a single click toggles one. A temporary database
 * context is opened only while the list is filled. Each item keeps plain unload data and the
 * template's name, not the entity itself.
 */
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Business;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Data;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Model;
using Draveno.Cyrovel.Velbevo.Reports.Formatters;
using Draveno.Cyrovel.Velbevo.Reports.Templates;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.UI.Windows
{
    /// <summary>
    /// Выбор шаблонов и периодов, отчёты которых выгружаются
    /// </summary>
    public class TemplatesSelectorPart : System.Windows.Forms.Form
    {
        /// <summary>
        /// CheckOnClick makes one click toggle the checkbox instead of first only selecting the
        /// row.
        /// </summary>
        private readonly CheckedListBox _list = new CheckedListBox { Location = new Point(12, 12), Size = new Size(600, 300), CheckOnClick = true };

        public TemplatesSelectorPart()
        {
            Text = "Выбор шаблонов для выгрузки отчётов";
            ClientSize = new Size(624, 360);
            StartPosition = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            var okButton = new Button { Text = "ОК", Location = new Point(456, 325), DialogResult = DialogResult.OK };
            var cancelButton = new Button { Text = "Отмена", Location = new Point(537, 325), DialogResult = DialogResult.Cancel };
            Controls.AddRange(new Control[] { _list, okButton, cancelButton });
            AcceptButton = okButton;
            CancelButton = cancelButton;

            // The context lasts only while the constructor fills the list. Items take the fields
            // they need from the entities, so they stay usable after the context is disposed.
            using (OfflineDbSessionContext context = Database.Instance.CreateContext())
            {
                // шаблоны и периоды, за которые в базе есть отчёты
                IList rows = context.Session.CreateQuery(
                    "select t.Id, r.PeriodYear, r.PeriodNumber, r.PeriodType from ReportDocument r join r.Template t " +
                    "group by t.Id, r.PeriodYear, r.PeriodNumber, r.PeriodType order by t.Id, r.PeriodYear, r.PeriodNumber").List();
                // Each row holds the template id, the period year, the period number and the
                // period type, in the order of the select list.
                foreach (object[] row in rows)
                {
                    // The template is loaded by the id from the row, to get its Code, Okud,
                    // Version and Name.
                    var template = context.Session.Get<Template>(row[0]);
                    _list.Items.Add(new TemplateItem(new TemplateDataToUnload
                    {
                        Id = template.Id,
                        Code = template.Code,
                        Okud = template.Okud,
                        Version = template.Version,
                        Year = row[1].ToString(),
                        PeriodNumber = row[2].ToString(),
                        PeriodType = (WsrtPeriodType)row[3]
                    }, template.Name));
                }
            }
        }

        /// <summary>
        /// Отмеченные шаблоны с периодами
        /// </summary>
        public List<TemplateDataToUnload> SelectedTemplates
        {
            get
            {
                var result = new List<TemplateDataToUnload>();
                // CheckedItems gives the checked items in list order, so the result keeps the
                // sorting of the query.
                foreach (TemplateItem item in _list.CheckedItems)
                {
                    result.Add(item.Data);
                }
                return result;
            }
        }

        /// <summary>
        /// Строка списка: шаблон и период
        /// </summary>
        private class TemplateItem
        {
            private readonly string _name;

            public TemplateItem(TemplateDataToUnload data, string name)
            {
                Data = data;
                _name = name;
            }

            public TemplateDataToUnload Data { get; private set; }

            /// <summary>
            /// CheckedListBox shows each item by calling ToString. PeriodNumber is parsed back to
            /// an int so PeriodFormatter can build the period caption, and the year text follows it
            /// with "г.".
            /// </summary>
            public override string ToString()
            {
                return string.Format("{0} {1} (версия {2}) - {3} {4} г.", Data.Okud, _name, Data.Version,
                    PeriodFormatter.GetPeriodForCaption(Data.PeriodType, int.Parse(Data.PeriodNumber)), Data.Year);
            }
        }
    }
}
