/*
 * Read-only plain-text view of one processing protocol in a scrolling text box. Setting ViewModel
 * rebuilds the text from the view model's header fields, then loads the protocol entity by Id from
 * a new database context. Each group of the parsed protocol body is appended with its control and
 * load messages. As an IManagedForm it never reports changes, asks for no close confirmation and
 * saves successfully without doing anything.
 */
using System;
using System.Text;
using System.Windows.Forms;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Business.Protocols;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Data;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Misc;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Model.ViewModel;
using Draveno.Cyrovel.Velbevo.OfflineApplication.UI.Windows;
using Draveno.Cyrovel.Velbevo.Reports.Protocol;
using Control = System.Windows.Forms.Control;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.UI.MasterDetail.WindowControls
{
    /// <summary>
    /// Просмотр протокола обработки отчёта: реквизиты протокола и найденные ошибки и предупреждения
    /// </summary>
    public class ProtocolEditorPart : UserControl, IManagedForm
    {
        /// <summary>
        /// With word wrap off and both scroll bars shown, long message lines stay intact and can be
        /// scrolled horizontally.
        /// </summary>
        private readonly TextBox _text = new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, WordWrap = false, Dock = DockStyle.Fill };
        private ProtocolViewModel _viewModel;

        public ProtocolEditorPart()
        {
            Controls.Add(_text);
        }

        /// <summary>
        /// Показываемый протокол
        /// </summary>
        public ProtocolViewModel ViewModel
        {
            get { return _viewModel; }
            set
            {
                _viewModel = value;
                // Null clears the text. Any other value triggers a synchronous database read in
                // GetText.
                _text.Text = value != null ? GetText(value) : String.Empty;
            }
        }

        /// <summary>
        /// Текст протокола: реквизиты из базы и группы проверок из тела протокола
        /// </summary>
        private static string GetText(ProtocolViewModel protocol)
        {
            var text = new StringBuilder();
            text.AppendLine(string.Format("Отчёт: {0}", protocol.ReportFileName));
            text.AppendLine(string.Format("ОКПО: {0}, код шаблона: {1}, период: {2}", protocol.Okpo, protocol.TemplateCode, protocol.Period));
            text.AppendLine(string.Format("Дата загрузки: {0:dd.MM.yyyy HH:mm}", protocol.LoadDate));
            text.AppendLine(string.Format("Результат: {0}. {1}", EnumHelper.GetUiText(protocol.Status), protocol.Message));

            // A new context is opened for each rebuild and disposed when the using block exits,
            // including on the early return.
            using (OfflineDbSessionContext context = Database.Instance.CreateContext())
            {
                var entity = context.Session.Get<ProtocolEntity>(protocol.Id);
                // If the protocol is missing from the database or its body has no groups, only the
                // four header lines are shown.
                if (entity == null || entity.ProtocolObj.Groups == null)
                {
                    return text.ToString();
                }
                // Each group adds a blank line and a "type: message" heading, then its control and
                // load messages indented by two spaces; null lists are skipped. For example, a
                // group with one control and two loads adds four lines after the blank one.
                foreach (Group group in entity.ProtocolObj.Groups)
                {
                    text.AppendLine();
                    text.AppendLine(string.Format("{0}: {1}", EnumHelper.GetUiText(group.Type), group.Msg));
                    if (group.Controls != null)
                    {
                        // Fully qualified because the file's using alias makes Control mean the
                        // WinForms control.
                        foreach (Draveno.Cyrovel.Velbevo.Reports.Protocol.Control control in group.Controls)
                        {
                            text.AppendLine("  " + control.MakeMessageBody());
                        }
                    }
                    if (group.Loads != null)
                    {
                        foreach (Load load in group.Loads)
                        {
                            // Load types are written as they are, unlike group types, which go
                            // through EnumHelper.
                            text.AppendLine(string.Format("  {0}: {1}", load.Type, load.Msg));
                        }
                    }
                }
            }
            return text.ToString();
        }

        #region IManagedForm Members

        public Control ContentControl
        {
            // The part itself is the hosted content.
            get { return this; }
        }

        public string Caption
        {
            get { return "Протокол обработки отчёта"; }
        }

        public bool IsModified
        {
            // Nothing in this view is editable, so it never reports changes.
            get { return false; }
        }

        public string GetCloseConfirmationMessage()
        {
            return null;
        }

        /// <summary>
        /// There is no edit state, so saving succeeds without doing anything.
        /// </summary>
        public bool SaveChanges(bool isChangeAccepted)
        {
            return true;
        }

        public void SetPartMode(ManagedFormMode mode)
        {
        }

        public event EventHandler CaptionChanged;

        #endregion
    }
}
