/*
 * Shows report documents in a master-detail grid with a checkbox column and builds one grid row
 * per document. The application mode picks the toolbar and context menus, the detail panels and
 * the data columns. getDataColumns and getDocumentColumnValues must produce values in the same
 * order, because each mode-dependent value is inserted at the position its column holds in the
 * grid. getSortListCriteria turns a grid column key into NHibernate orderings on the joined
 * organization and template. Status icons are read from embedded resources and cached for the
 * lifetime of the process.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Actions.ReportActions;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Business;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Configuration;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Misc;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Model;
using Draveno.Cyrovel.Velbevo.Reports.Formatters;
using NHibernate;
using NHibernate.Criterion;
using OfflineApplication.Business.Misc;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.UI.MasterDetail.Controls
{
    using System.Windows.Forms;

    using Draveno.Cyrovel.Velbevo.OfflineApplication.UI.Helpers;

    /// <summary>
    /// Редактор отчётных документов - мастер-деталь
    /// </summary>
    public partial class ReportDocumentMasterDetail : MasterDetailGridControlBase<ReportDocument, ReportDocument>
    {
        #region Константы для иконок
        /// <summary>
        /// Prefix joined to each icon file name below to form the full manifest resource name that
        /// IconFactory.GetIcon looks up.
        /// </summary>
        private const string SCOPE = "Draveno.Cyrovel.Velbevo.OfflineApplication.Resources.Icons.";
        private const string ICO_ERROR = "Error.ico";
        private const string ICO_DRAFT = "Draft.ico";
        private const string ICO_ACCEPTED = "Accepted.ico";
        private const string ICO_ARCHIVE = "Archive.ico";
        private const string ICO_SENT = "Sent.ico";
        private const string ICO_SIGNED = "Signed.ico";
        #endregion

        #region NOTIFICATIONS
        private DataGridViewTextBoxColumn NameColumn;

        #endregion

        /// <summary>
        /// Конструктор
        /// </summary>
        public ReportDocumentMasterDetail()
        {
            // Runs before anything else so that the base grid exists before menus, details and
            // column formats are applied to it.
            this.InitializeComponent();

            Filter = new ReportDocumentFilter();

            // Each mode check below overwrites this name, and since the mode is a single value at
            // most one replacement takes effect; any other mode keeps the default menu.
            var toolbarMenuName = "ReportToolbarMenu";
            if (OfflineConfiguration.Default.Mode == OfflineApplicationMode.Sos)
            {
                toolbarMenuName = "SosReportToolbarMenu";
            }

            if (OfflineConfiguration.Default.Mode == OfflineApplicationMode.TogsSpec)
            {
                toolbarMenuName = "FirstDepartmentReportToolbarMenu";
            }

            if (OfflineConfiguration.Default.Mode == OfflineApplicationMode.Rogs)
            {
                toolbarMenuName = "RogsReportToolbarMenu";
            }

            // The second argument is passed alongside the toolbar menu name to
            // AddMenuActionsToToolbar.
            this.AddMenuActionsToToolbar(toolbarMenuName, "ReportDocumentEdit");

            var contextMenuName = "ReportContextMenu";
            // Sos and TogsSpec share one context menu, while Rogs has its own.
            if (OfflineConfiguration.Default.Mode == OfflineApplicationMode.Sos || OfflineConfiguration.Default.Mode == OfflineApplicationMode.TogsSpec)
            {
                contextMenuName = "SosReportContextMenu";
            }

            if (OfflineConfiguration.Default.Mode == OfflineApplicationMode.Rogs)
            {
                contextMenuName = "RogsReportContextMenu";
            }
            this.AddMenuActionsToContextMenu(contextMenuName);

            // Detail panels are added in display order; the protocols panel exists only in
            // TogsSpec mode.
            this.DetailsList.Add(new ReportDocumentInfoDetail());
            this.DetailsList.Add(new ReportDocumentNotifDetail());
            this.DetailsList.Add(new ReportDocumentNotificationsList());
            if(OfflineConfiguration.Default.Mode == OfflineApplicationMode.TogsSpec)
            {
                this.DetailsList.Add(new ReportDocumentProtocolsDetail());
            }
            // Any exception from grid setup or from the named-column lookups is swallowed, so
            // construction still finishes and the selection handler below is still attached.
            try
            {
                this.setupDataGridView();

                // Matches the pattern that getDocumentColumnValues uses to parse the template
                // version, so a version shows as it was stored, for example 05-03-2019.
                dataGridView.Columns["Version"].DefaultCellStyle.Format = "dd-MM-yyyy";

                dataGridView.Columns["ExtraKeys"].SortMode = DataGridViewColumnSortMode.NotSortable;


                // The last grid column, which differs by mode, is sized to fit its header text
                // only, ignoring cell contents.
                this.dataGridView.Columns[this.dataGridView.ColumnCount - 1].Width
                    = this.dataGridView.Columns[this.dataGridView.ColumnCount - 1].GetPreferredWidth(
                        DataGridViewAutoSizeColumnMode.ColumnHeader,
                        false);
            }
            catch
            {
            }

            this.SelectedRowChanged += this.OnReportDocumentMasterDetailSelectedRowChanged;
        }

        #region EVENT HANDLERS

        /// <summary>
        /// выбор отчета
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="MasterDetailSelectionChangedEventArgs"/> instance containing the event data.</param>
        private void OnReportDocumentMasterDetailSelectedRowChanged(object sender, MasterDetailSelectionChangedEventArgs e)
        {
            // The handler does nothing when no single report document is selected.
            ReportDocument report = this.SelectedDocument as ReportDocument;
            if (report == null)
            {
                return;
            }

            // The report body is read here only to make any load error show up now; the value
            // itself is not used.
            bool hasErrors = false;
            try
            {
                //запрашиваем необходимые свойства
                var text = report.WsrBody;
            }
            catch (Exception ex)
            {
                hasErrors = true;
                var description = ex.Message;
                // Only the first line of the exception message is kept for the user, so "bad
                // tag\r\nat ..." becomes "bad tag".
                var firstCarriageReturn = ex.Message.IndexOf("\r\n");
                if (firstCarriageReturn != -1)
                {
                    description = ex.Message.Remove(firstCarriageReturn);
                }

                // The message names the template, the period caption, the template's OKUD, the
                // trimmed error text and the organization; the full exception is passed along to
                // the error dialog.
                var userMessage =
                    string.Format("Отчёт \"{0}\" {1} организации \"{4}\" сформирован по некорректному шаблону \"{0}\" - ({2}), в котором содержится ошибка:\r\n{3})",
                                    report.Template,
                                    PeriodFormatter.GetPeriodCaption(report.PeriodType, report.PeriodNumber),
                                    report.Template.Okud,
                                    description,
                                    report.Organization);

                UserNotifications.ShowErrorMessage(userMessage, "Непредвиденная ошибка", ex);
            }
            finally
            {
                //выполняем стандартные действия, блокируемые ошибкой
                if (!hasErrors)
                {
                    // The main form is given the selected report only when the body loaded without
                    // error, so a broken report never becomes the current one.
                    var mainForm = Program.MainWindow as Windows.MainForm;
                    mainForm.SelectedReport = report;
                }
            }
        }

        #endregion

        #region MasterDetailGridControlBase

        /// <summary>
        /// Список колонок DataTable 
        /// </summary>
        /// <returns></returns>
        protected override DataColumn[] getDataColumns()
        {
            // Default column order; the mode checks below remove or insert columns relative to
            // named entries, and getDocumentColumnValues relies on this final order.
            var result = new List<DataColumn>
                {
                    new DataColumn("Organization", typeof (string)) { Caption = "Организация" },
                    new DataColumn("Okpo", typeof (string)) { Caption = "ОКПО" },
                    new DataColumn("Template", typeof (string)) { Caption = "Форма" },
                    new DataColumn("Okud", typeof (string)) { Caption = "ОКУД" },
                    new DataColumn("Version", typeof (DateTime)) { Caption = "Версия шаблона" },
                    new DataColumn("PeriodYear", typeof (int)) { Caption = "Год" },
                    new DataColumn("PeriodNumber", typeof (string)) { Caption = "Период" },
                    new DataColumn("StatusIcon", typeof (Icon)) { Caption = "" },
                    new DataColumn("TargetState", typeof(string)) { Caption = "Статус" },
                    new DataColumn("SendDate", typeof(string)) { Caption = "Дата отправки" },
                    new DataColumn("LastNotification", typeof(string)) { Caption = "Уведомления по отчёту" },
                    new DataColumn("ExtraKeys", typeof (string)) { Caption = "Идентифицирующие признаки" },
                    new DataColumn("Created", typeof(string)) { Caption = "Создание" },
                    new DataColumn("LastEdited", typeof(string)) { Caption = "Последнее изменение" },
                };

            // The notifications column is dropped in Sos and TogsSpec, so getDocumentColumnValues
            // adds no notification value in those modes.
            if (OfflineConfiguration.Default.Mode == OfflineApplicationMode.Sos || OfflineConfiguration.Default.Mode == OfflineApplicationMode.TogsSpec)
            {
                result.Remove(
                    result.Find(o => o.ColumnName == "LastNotification"));
            }

            if (OfflineConfiguration.Default.Mode == OfflineApplicationMode.TogsSpec)
            {
                // Each insert is placed relative to a named column, so the final order is:
                // TargetState, AccessType, SendDate, ExtraKeys, PackageNum.
                var insertIndex = result.IndexOf(result.Find(c => c.ColumnName == "TargetState")) + 1;
                result.Insert(insertIndex, new DataColumn("AccessType", typeof(string)) { Caption = "Уровень" });
            }

            if (OfflineConfiguration.Default.Mode == OfflineApplicationMode.TogsSpec || OfflineConfiguration.Default.Mode == OfflineApplicationMode.Rogs)
            {
                // Rogs has no AccessType column, so there PackageNum simply follows ExtraKeys.
                var insertIndex = result.IndexOf(result.Find(c => c.ColumnName == "ExtraKeys")) + 1;
                result.Insert(insertIndex, new DataColumn("PackageNum", typeof(string)) { Caption = "Номер пачки" });
            }

            return result.ToArray();
        }

        /// <summary>
        /// Asks the base grid for checkbox row selection; getDocumentColumnValues assumes the grid
        /// holds one column more than this data list, which is why it subtracts one from grid
        /// indexes.
        /// </summary>
        protected override bool gridRequiresCheckBoxSelect()
        {
            return true;
        }

        /// <summary>
        /// получить значения колонок для документа
        /// </summary>
        /// <param name="document">The document.</param>
        /// <returns></returns>
        protected override object[] getDocumentColumnValues(ReportDocument document)
        {
            // Picks the status icon from the document's target state before the row values are
            // built.
            string iconName;

            // Rejected and Error share the error icon, Archived and Warning the archive icon,
            // Unloaded (saved to xml by the program) the sent icon, Accepted and CompletedDifferentMethod the
            // accepted icon. Any other state throws, so the whole row fails to build.
            switch (document.TargetState)
            {
                case ReportState.Rejected:
                    iconName = ICO_ERROR;
                    break;

                case ReportState.Draft:
                    iconName = ICO_DRAFT;
                    break;

                case ReportState.Signed:
                    iconName = ICO_SIGNED;
                    break;

                case ReportState.Unloaded:
                case ReportState.Sent:
                    iconName = ICO_SENT;
                    break;

                case ReportState.Accepted:
                case ReportState.CompletedDifferentMethod:
                    iconName = ICO_ACCEPTED;
                    break;

                case ReportState.Error:
                    iconName = ICO_ERROR;
                    break;

                case ReportState.Archived:
                case ReportState.Warning:
                    iconName = ICO_ARCHIVE;
                    break;

                default:
                    throw new ArgumentOutOfRangeException();
            }
            // Base values in the default column order without the mode-dependent columns:
            // organization, OKPO, template, OKUD, version, year, period, icon, state, send date,
            // extra keys, created and last edited. A missing send date and a missing user or time
            // give an empty cell.
            var list = new List<object>{
                                           document.Organization.GetShortName(),
                                           document.Organization.Okpo,
                                           document.Template.GetName(),
                                           document.Template.Okud,
                                           DateTime.ParseExact(document.Template.Version, "dd-MM-yyyy", System.Globalization.CultureInfo.InvariantCulture),
                                           document.PeriodYear, PeriodFormatter.GetPeriodCaption(document.PeriodType, document.PeriodNumber),
                                           IconFactory.GetIcon(iconName),
                                           global::OfflineApplication.Business.Misc.ReportStateFormatter.GetReportStateName(document.TargetState),
                                           document.SendDate == null ? string.Empty : document.SendDate.Value.ToShortDateString(),
                                           document.ExtraKeysToString(";"),
                                           document.AddDateTime != null && !string.IsNullOrEmpty(document.AddUser)
                                                ? document.AddUser + " " + document.AddDateTime.Value.ToString("dd.MM.yyyy HH:mm:ss")
                                                : "",
                                           document.UpdateDateTime != null && !string.IsNullOrEmpty(document.UpdateUser)
                                                ? document.UpdateUser + " " + document.UpdateDateTime.Value.ToString("dd.MM.yyyy HH:mm:ss")
                                                : ""    
            };

            // Grid index minus one gives the position in this list. In TogsSpec, AccessType is
            // grid column 10, so it is inserted at 9, right after the state value. These inserts
            // must run from left to right so that each earlier insert has already shifted the
            // later values.
            if (this.dataGridView.Columns.Contains("AccessType"))
            {

                list.Insert(this.dataGridView.Columns.IndexOf(this.dataGridView.Columns["AccessType"])-1, document.AccessType.GetUiText());
            }

            if (this.dataGridView.Columns.Contains("LastNotification"))
            {
                // The cell shows "Есть" when the document has a last notification and is empty
                // otherwise.
                list.Insert(this.dataGridView.Columns.IndexOf(this.dataGridView.Columns["LastNotification"])-1, document.LastNotification != null ? "Есть" : string.Empty);
            }

            if (this.dataGridView.Columns.Contains("PackageNum"))
            {
                // In TogsSpec, PackageNum is grid column 13, so it goes to index 12, right after
                // the extra keys. The AccessType insert has already moved the extra keys to index
                // 11.
                list.Insert(this.dataGridView.Columns.IndexOf(this.dataGridView.Columns["PackageNum"])-1, document.PackageNum);
            }

            return list.ToArray();
        }

        /// <summary>
        /// Получить условия сортировки для комбо-бокса OrderByType
        /// </summary>
        /// <returns></returns>
        protected override ICriteria getSortListCriteria(ICriteria root, KeyValuePair<string, bool> order)
        {
            // The icon column has no database field of its own, so sorting it sorts by target
            // state instead.
            string key = order.Key;
            if (order.Key.ToLowerInvariant().Equals("StatusIcon".ToLowerInvariant()))
                key = "TargetState";
            // Keys are matched case-insensitively by substring, and the first branch that matches
            // wins, so the order of these checks decides which ordering a key gets.
            if (key.ToLowerInvariant().Contains("Version".ToLowerInvariant()))
            {
                if (order.Value == true)
                    root.AddOrder(Order.Asc("tmpl.VersionDt"));
                else
                    root.AddOrder(Order.Desc("tmpl.VersionDt"));
            }
            else if (key.ToLowerInvariant().Contains("Okpo".ToLowerInvariant()))
            {
                // OKPO is stored as text and cast to Int64 so that it sorts by number, putting "9"
                // before "10". The SQL names the table alias org1_ directly, so it must match the
                // alias the query generates for the joined organization.
                var orderByCast = Projections.Cast(
                    NHibernate.NHibernateUtil.Int64,
                    Projections.SqlProjection(
                        string.Format("{0} as OkpoToInt", "org1_.OKPO"),
                           new[] { key },
                           new[] { NHibernate.NHibernateUtil.String}));


                if (order.Value == true)
                    root.AddOrder(Order.Asc(orderByCast));
                else
                    root.AddOrder(Order.Desc(orderByCast));
            }
            else if (key.ToLowerInvariant().Contains("Okud".ToLowerInvariant()))
            {
                // Same numeric cast for OKUD, written against the generated template alias tmpl2_.
                var orderByCast = Projections.Cast(
                    NHibernate.NHibernateUtil.Int64,
                    Projections.SqlProjection(
                        string.Format("{0} as okudToInt", "tmpl2_.OKUD"),
                           new[] { key },
                           new[] { NHibernate.NHibernateUtil.String }));

                if (order.Value == true)
                    root.AddOrder(Order.Asc(orderByCast));
                else
                    root.AddOrder(Order.Desc(orderByCast));
            }
            else if (key.ToLowerInvariant().Contains("Organization".ToLowerInvariant()))
            {
                if (order.Value == true)
                    root.AddOrder(Order.Asc("org.ShortName"));
                else
                    root.AddOrder(Order.Desc("org.ShortName"));
            }
            else if (key.ToLowerInvariant().Contains("Template".ToLowerInvariant()))
            {
                if (order.Value == true)
                    root.AddOrder(Order.Asc("tmpl.Name"));
                else
                    root.AddOrder(Order.Desc("tmpl.Name"));
            }
            else if (key.ToLowerInvariant().Contains("PeriodNumber".ToLowerInvariant()))
            {
                // Period type sorts first, so that numbers from different period kinds are not
                // mixed, and period number comes second within each type.
                if (order.Value == true)
                {
                    root.AddOrder(Order.Asc("PeriodType"));
                    root.AddOrder(Order.Asc("PeriodNumber"));
                }
                else
                {
                    root.AddOrder(Order.Desc("PeriodType"));
                    root.AddOrder(Order.Desc("PeriodNumber"));
                }
            }
            else if (key.ToLowerInvariant().Contains("ExtraKeys".ToLowerInvariant()))
            {
                // Sorts on the template's ExtraKeys property rather than on the per-document text
                // shown in the cell.
                if (order.Value == true)
                    root.AddOrder(Order.Asc("tmpl.ExtraKeys"));
                else
                    root.AddOrder(Order.Desc("tmpl.ExtraKeys"));
            }
            else if (key.ToLowerInvariant().Contains("Created".ToLowerInvariant()))
            {
                // Creation and last-edit columns sort by user first and by time within each user,
                // matching the "user time" text in the cell.
                if (order.Value == true)
                {
                    root.AddOrder(Order.Asc("AddUser"));
                    root.AddOrder(Order.Asc("AddDateTime"));
                }
                else
                {
                    root.AddOrder(Order.Desc("AddUser"));
                    root.AddOrder(Order.Desc("AddDateTime"));
                }
            }
            else if (key.ToLowerInvariant().Contains("LastEdited".ToLowerInvariant()))
            {
                if (order.Value == true)
                {
                    root.AddOrder(Order.Asc("UpdateUser"));
                    root.AddOrder(Order.Asc("UpdateDateTime"));
                }
                else
                {
                    root.AddOrder(Order.Desc("UpdateUser"));
                    root.AddOrder(Order.Desc("UpdateDateTime"));
                }
            }
            else
            {
                // Other keys go to the base implementation; a StatusIcon key reaches it already
                // replaced by TargetState.
                base.getSortListCriteria(root, new KeyValuePair<string, bool>(key, order.Value));
            }
            return root;
        }

        /// <summary>
        /// Выражение сортировки
        /// </summary>
        /// <returns></returns>
        protected override Dictionary<string, bool> GetSortExpression()
        {
            // Default ordering is year, then organization, then template. In getSortListCriteria
            // true means ascending, so these false values ask for descending order.
            return new Dictionary<string, bool>()
            {
                {"PeriodYear", false}
                , {"Organization", false}
                , {"Template", false}
            };
        }

        public override void DataGridView_KeyUp(object sender, KeyEventArgs e)
        {
            // Ctrl+N creates a report through template selection, and Ctrl+O creates one from a
            // sample. Each action runs only when it is registered and its CanDo allows it.
            if (e.Control)
            {
                if (e.KeyCode == Keys.N)
                {
                    var action = (CreateReportWithTemplateSelect)ActionsManager.Instance["CreateReportWithTemplateSelect"];
                    // This early return also skips the base key handler for this key press.
                    if (action == null)
                        return;

                    if (!action.CanDo)
                        return;

                    action.Do();
                }
                if (e.KeyCode == Keys.O)
                {
                    var action = (CreateReportDocumetBySample)ActionsManager.Instance["CreateReportDocumetBySample"];
                    if (action == null)
                        return;

                    if (!action.CanDo)
                        return;

                    action.Do();
                }
            }

            // Reached for all other keys, and for Ctrl+N or Ctrl+O once the action has run.
            base.DataGridView_KeyUp(sender, e);
        }

        #endregion

        #region Кэш иконок

        /// <summary>
        /// Loads each status icon only once and then returns the same Icon instance for every row
        /// that asks for that name.
        /// </summary>
        private static class IconFactory
        {
            /// <summary>
            /// Keyed by the short icon file name, without the resource prefix.
            /// </summary>
            private static readonly Dictionary<string, Icon> _icons = new Dictionary<string, Icon>();

            public static Icon GetIcon(string name)
            {
                if (!_icons.ContainsKey(name))
                {
                    var fileName = SCOPE + name;
                    using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(fileName))
                    {
                        // A missing resource throws KeyNotFoundException with the full resource
                        // name, which fails building the row that needed the icon.
                        if (stream == null)
                            throw new KeyNotFoundException(string.Format("Не найден ресурс {0}", fileName));
                        // The icon is loaded at 16 by 16 pixels so that it fits a grid cell.
                        _icons[name] = new Icon(stream, new Size(16, 16));
                    }
                }
                return _icons[name];
            }
        }

        #endregion
    }
}
