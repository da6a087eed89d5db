/*
 * A fixed-size dialog for choosing one template. It queries non-archive templates through the
 * current page's database session, optionally narrowed by the page's filter values, and lists them
 * sorted by Okud. The first template is selected in advance. OK, Enter or a double click on an
 * item closes the dialog with OK, and SelectedTemplate then holds the chosen template.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Business;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Data;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Model;
using NHibernate;
using NHibernate.Criterion;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.UI.Windows
{
    /// <summary>
    /// Выбор шаблона для нового отчёта среди действующих шаблонов, отобранных по условиям формы фильтра страницы
    /// </summary>
    public class TemplateSelectForm : System.Windows.Forms.Form
    {
        private readonly ListBox _list = new ListBox { Location = new Point(12, 12), Size = new Size(600, 300) };
        /// <summary>
        /// Контекст текущей страницы: выбранный шаблон остаётся в его сессии, как шаблон, выбранный на странице
        /// </summary>
        private readonly OfflineDbSessionContext _context = Program.MainWindow.MasterDetail.CurrentView.Context;

        /// <param name="filterRestrictions">Условия фильтра страницы (FormOkud, FormName, FormVersion); null - без условий</param>
        public TemplateSelectForm(Dictionary<string, object> filterRestrictions)
        {
            Text = "Выбор формы отчёта";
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
            _list.FormattingEnabled = true;
            // Each item is shown as "Okud Name (версия Version)". The item itself stays the
            // Template entity.
            _list.Format += (sender, e) =>
            {
                var template = (Template)e.ListItem;
                e.Value = string.Format("{0} {1} (версия {2})", template.Okud, template.Name, template.Version);
            };
            // A double click closes the dialog only when an item is selected.
            _list.DoubleClick += (sender, e) => { if (_list.SelectedItem != null) DialogResult = DialogResult.OK; };

            // Archived templates are never offered.
            ICriteria criteria = _context.Session.CreateCriteria<Template>().Add(Restrictions.Eq("IsArchive", false));
            object value;
            if (filterRestrictions != null)
            {
                if (filterRestrictions.TryGetValue("FormOkud", out value))
                {
                    // Okud matches as a substring anywhere in the value, with the case matched
                    // exactly. The filter value must be a string, because of the cast.
                    criteria.Add(Restrictions.Like("Okud", (string)value, MatchMode.Anywhere));
                }
                if (filterRestrictions.TryGetValue("FormName", out value))
                {
                    // Name matches as a substring regardless of case.
                    criteria.Add(Restrictions.InsensitiveLike("Name", (string)value, MatchMode.Anywhere));
                }
                System.DateTime version;
                // The version filter applies only when its text parses exactly with
                // TemplateBase.VersionDtFormat. Text that cannot be parsed is ignored, and no
                // version restriction is added.
                if (filterRestrictions.TryGetValue("FormVersion", out value)
                    && System.DateTime.TryParseExact((string)value, TemplateBase.VersionDtFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out version))
                {
                    criteria.Add(Restrictions.Eq("VersionDt", version));
                }
            }
            foreach (Template template in criteria.AddOrder(Order.Asc("Okud")).List<Template>())
            {
                _list.Items.Add(template);
            }
            // The first item is selected in advance, so OK without a click returns it. With an
            // empty list nothing is selected and SelectedTemplate is null.
            if (_list.Items.Count > 0)
            {
                _list.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Шаблоны, из которых выбирают
        /// </summary>
        public ListBox.ObjectCollection Templates
        {
            get { return _list.Items; }
        }

        /// <summary>
        /// Выбранный шаблон
        /// </summary>
        public Template SelectedTemplate
        {
            // The "as" cast gives null when nothing is selected.
            get { return _list.SelectedItem as Template; }
            set { _list.SelectedItem = value; }
        }
    }
}
