/*
 * Edits one report document inside a managed form host. The constructors load a report by id,
 * start a new one from a template, or copy one from a sample; each constructor creates its own
 * database context. SetPartMode builds the report control for Wizard, ViewOnly and ReadOnly modes.
 * That control raises section and main-info events, which keep the navigation buttons and caption
 * current. The buttons and the Ctrl+S shortcut lead into SaveChanges. It may create or merge an
 * organization from the title sheet, then validates, saves through the shared context and
 * refreshes the master list. The _isEmpty flag is read by validation, saving, button visibility
 * and the report control's constructor, so the control is rebuilt when the flag changes.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Actions.ReportActions;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Business;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Data;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Model;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Configuration;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Controls.ReportEditor;
using Draveno.Cyrovel.Velbevo.OfflineApplication.MessageBoxEx;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Model;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Properties;
using Draveno.Cyrovel.Velbevo.OfflineApplication.UI.Helpers;
using Draveno.Cyrovel.Velbevo.OfflineApplication.UI.ViewControls;
using Draveno.Cyrovel.Velbevo.OfflineApplication.UI.Windows;
using Draveno.Cyrovel.Velbevo.Reports;
using Draveno.Cyrovel.Velbevo.Reports.Formatters;
using Draveno.Cyrovel.Velbevo.Reports.Templates;
using NHibernate;
using NHibernate.Criterion;
using OfflineApplication.Business.Validation;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.UI.MasterDetail.WindowControls
{
    public class ReportEditorPart : UserControl, IManagedFormContent, IManagedForm
    {
        /// <summary>
        /// Used only by the merge prompt; {0} receives the title item's FriendlyName.
        /// </summary>
        private const string COPY_FIELDS_MESSAGE_TEMPLATE = "Введенное в поле ‘{0}’ значение отличается от указанного для этой организации.\nОбновить данные организации?";
        
        /// <summary>
        /// Set directly by the template constructor and re-set by the Document setter, so it always
        /// matches the current report's template once a report is assigned.
        /// </summary>
        private Template _template;
        private ReportDocument _report;
        /// <summary>
        /// Null until ShowSelectedReportDocument runs. SendEmptyButton_Click replaces it with a new
        /// instance, so handlers must be subscribed again on every instance.
        /// </summary>
        private ReportDocumentControl _reportControl;
        /// <summary>
        /// Shared with the report control, the organization editor and every save, so objects
        /// loaded or merged here belong to this editor's session.
        /// </summary>
        private readonly OfflineDbSessionContext _context;
        /// <summary>
        /// Chooses ValidateEmptyReport and SaveEmptyReport over the normal pair, hides most
        /// buttons, and is passed into the report control when that control is created.
        /// </summary>
        private bool _isEmpty;
        private IContainer components;
        private Panel panelContent;
        private Label _captionLabel;
        private Panel _captionPanel;
        private Panel _buttonPanel;
        private Button _cancelBtn;
        private Button _saveBtn;
        private Button _moveNextBtn;
        private Button _movePrevBtn;
        private Button _checkControls;
        private Label _sectionLabel;
        private Button _showPrevReportButton;
        private Button _printButton;
        private Button _saveAndCloseBtn;
        private Button _saveAndClearBtn;
        private Button _sendEmptyButton;
        private FlowLayoutPanel flowLayoutPanel;
        private ToolTip _toolTip;

        /// <summary>
        /// Every instance owns its own database context, which is disposed together with the
        /// control.
        /// </summary>
        protected ReportEditorPart()
        {
            // Child controls must exist before the derived constructors run, because they write
            // _captionLabel.Text.
            InitializeComponent();
            _context = Database.Instance.CreateContext();
        }

        /// <summary>
        /// The report is loaded through this editor's own context. A value that is null or not a
        /// ReportDocument makes the Document setter throw ArgumentException.
        /// </summary>
        public ReportEditorPart(int documentId)
            : this()
        {
            Document = _context.GetById<ReportDocument>(documentId);
        }

        /// <summary>
        /// Создает экземпляр панели редактирования отчета для новой формы
        /// </summary>
        /// <param name="template">Шаблон</param>
        /// <param name="isEmpty">Пустой отчет</param>
        public ReportEditorPart(Template template, bool isEmpty = false)
            : this()
        {
            _template = template;
            _isEmpty = isEmpty;
            // The caption comes from the template here. onCaptionChanged later replaces it with
            // the report-based text.
            _captionLabel.Text = _template.ToString();
            // The 0 passed here as the year matches the 0 used for the year elsewhere.
            // Save-and-clear passes the previous report's year instead.
            Document = new ReportDocument(_template, 0);
            (Document as ReportDocument).PackageNum = Settings.Default.PackageNumber;            
        }

        /// <summary>
        /// Starts a new report from an existing one. It copies the organization, extra keys and
        /// body through the draft. Year and period are then reset to the new report's own values,
        /// so the copied body does not keep the sample's period.
        /// </summary>
        public ReportEditorPart(ReportDocument templateDoc)
            : this(templateDoc.Template)
        {
            // Merge attaches the sample's organization to this editor's own session, which differs
            // from the sample's session.
            _report.Organization = _context.Session.Merge(templateDoc.Organization);
            _report.FillExtraKeysBySample(templateDoc);
            _report.Draft = templateDoc.WsrBody.GetXmlBytes(false, false);
            // The year and period assignments below run after UpdateReportBody, so they overwrite
            // whatever the copied body carried.
            _report.UpdateReportBody();

            _report.WsrBody.Year = _report.PeriodYear;
            _report.WsrBody.PeriodNumber = _report.PeriodNumber;
            _report.PackageNum = Settings.Default.PackageNumber;
        }

        /// <summary>
        /// Returns false and shows an error if any dictionary term in the template has an empty
        /// IdSurrogate. Callers should not open the editor when it does.
        /// </summary>
        public bool CheckNullableTerm()
        {
            // Every dictionary and term of the template is scanned, and the scan stops at the
            // first term with an empty or null IdSurrogate. The message names that dictionary's Id
            // and the template's Shifr.
            foreach (WsrtDictionary dict in _template.WsrBody.Dictionaries)
            {
                foreach (var term in dict.Terms)
                {
                    if(String.IsNullOrEmpty(term.IdSurrogate))
                    {
                        UserNotifications.ShowErrorMessage(string.Format("Ошибка при создании отчёта: Некорректный шаблон. Справочник '{0}' шаблона '{1}' имеет статью с пустым id",
                                                                     dict.Id, _template.Shifr), "Не удалось создать отчёт");
                        return false;
                    }
                }                
            }
            return true;
        }

        #region IManagedFormContent Members

        public Control ContentControl
        {
            get { return this; }
        }

        public string Caption
        {
            get
            {
                // Before any report is assigned, the template's text serves as the caption.
                if (_report == null)
                    return _template.ToString();
                return string.Format("Отчёт {0}", _report);
            }
        }

        public IDocumentObject Document
        {
            get
            {
                return _report;
            }
            set
            {
                // Assigning a null value also throws, because the as-cast yields null for both a
                // null value and a value of another type.
                var reportDocument = value as ReportDocument;
                if (reportDocument == null)
                    throw new ArgumentException("Значение должно быть типа ReportDocument");
                _report = reportDocument;
                // Keeping _template in step here means save-and-clear's new document and
                // CheckNullableTerm use the assigned report's template.
                _template = _report.Template;
            }
        }

        /// <summary>
        /// The report control can suppress the close prompt. In that case the report counts as
        /// unmodified, whatever its state.
        /// </summary>
        public bool IsModified
        {
            get
            {
                // The report control is dereferenced before _report is checked, so this getter
                // relies on the control having been created.
                if (_reportControl.SuppressCloseConfirmation)
                    return false;

                return _report != null && _report.IsModified;
            }
        }

        public string GetCloseConfirmationMessage()
        {
            return string.Format("Отчёт {0} не сохранен.\nСохранить?", _report);
        }

        /// <summary>
        /// Returns true when the save succeeded, or when the changes were rejected and reverted.
        /// Returns false when a check failed or the user cancelled, and then the editor should stay
        /// open.
        /// </summary>
        public bool SaveChanges(bool isChangeAccepted)
        {
            try
            {
                // After the stale-state path sets _report to null, any later call, for example
                // through Ctrl+S, returns true here without saving. The finally block still
                // refreshes the list.
                if (Document == null)
                    return true;

                // The user cannot save while the title sheet refuses to be left, for example when
                // it holds invalid input.
                if (isChangeAccepted && _reportControl.ActiveSection is TitleControl &&
                    !((TitleControl) _reportControl.ActiveSection).CanLeaveSheet())
                {
                    return false;
                }

                // The rest of the method works on this local, so the stale-state handler can clear
                // _report independently.
                ReportDocument reportDoc = _report;
                // A body without a version takes the template's version before validation.
                if (String.IsNullOrEmpty(reportDoc.WsrBody.Version))
                    reportDoc.WsrBody.Version = reportDoc.Template.Version;

                // This is the accepted branch: it ensures an organization, validates and saves.
                // The other branch only reverts.
                if (isChangeAccepted)
                {
                    bool organizationModified = false;

                    // When no organization is attached yet, one is built from the title sheet's
                    // OKPO, name and additional fields.
                    if (reportDoc.Organization == null)
                    {
                        string okpo = _reportControl.Title.Okpo;
                        if (string.IsNullOrEmpty(okpo))
                        {
                            UserNotifications.ShowErrorMessage("Для сохранения необходимо ввести \"ОКПО\".", "Ошибка сохранения");
                            return false;
                        }

                        string shortName = _reportControl.Title.Name;
                        // A name is required only when the title sheet has a name field.
                        if (_reportControl.Title.HasName && string.IsNullOrEmpty(shortName))
                        {
                            UserNotifications.ShowErrorMessage("Для сохранения необходимо ввести \"Наименование предприятия\".", "Ошибка сохранения");
                            return false;
                        }

                        if(MessageBox.Show(string.Format("Создать организацию с ОКПО \"{0}\" ?", okpo),
                            "Организация не найдена",
                            MessageBoxButtons.YesNo,
                            MessageBoxIcon.Question) == DialogResult.No) return false;

                        // Title items are matched to additional organization fields by code
                        // through this map. Items whose Name is not in the map are skipped.
                        var fieldMap = Organization.GetAdditionalFieldCodeToFieldMap();
                        reportDoc.Organization = new Organization {Okpo = okpo, ShortName = shortName};
                        foreach (var titleItem in _reportControl.Title.WsrTitle)
                        {
                            AdditionalInfoField infoField;
                            if (!fieldMap.TryGetValue(titleItem.Name, out infoField))
                                continue;
                            var fieldValue = new AdditionalInfoFieldValue
                                                 {
                                                     Field = infoField,
                                                     Organization = reportDoc.Organization,
                                                     Value = titleItem.Value ?? ""
                                                 };

                            // Multi-valued fields are replaced through SetMultipleFieldValues,
                            // while single fields are appended. A null title value is stored as an
                            // empty string.
                            if (!infoField.Multiple)
                            {
                                reportDoc.Organization.AdditionalInfoFieldValues.Add(fieldValue);
                            }
                            else
                            {
                                reportDoc.Organization.SetMultipleFieldValues(fieldValue.Field, new[] {fieldValue.Value});
                            }
                        }

                        try
                        {
                            // In TogsSpec mode the new organization is opened in the organization
                            // editor as a wizard dialog that shares this context. In other modes
                            // it is saved at once.
                            if (OfflineConfiguration.Default.Mode == OfflineApplicationMode.TogsSpec)
                            {
                                var edit = new OrganizationEditorPart(_context) {Document = reportDoc.Organization};
                                if (Program.MainWindow.WindowsManager.ShowManagedFormDialog(edit, ManagedFormMode.Wizard) !=
                                    DialogResult.OK)
                                {
                                    // The organization is detached again on cancel or on a
                                    // validation failure, so the next save repeats the creation
                                    // prompt instead of keeping a half-created organization.
                                    reportDoc.Organization = null;
                                    return false;
                                }
                            }
                            else
                            {
                                reportDoc.Organization.Save(_context.Session);
                            }
                        }
                        catch (ValidationFailedException e)
                        {
                            UserNotifications.ShowErrorMessage(string.Format("Ошибка при сохранении организации:\n{0}", e.Message), "Сохранение отчёта", e);
                            reportDoc.Organization = null;
                            return false;
                        }
                        // This marks the organization as just created from the title, which skips
                        // the merge step below.
                        organizationModified = true;
                    }

                    // The organization is merged with the title only when it already exists in the
                    // database. A newly created one, or one with Id 0, already holds the title
                    // values.
                    if(!organizationModified && reportDoc.Organization.Id > 0 &&
                        _context.Session.CreateCriteria<Organization>().Add(Restrictions.Eq("Id", reportDoc.Organization.Id)).List<Organization>().Count == 1)
                    {
                        Organization org;
                        // The enclosing condition requires organizationModified to be false, so
                        // forceOverwrite is false here and every differing field is prompted.
                        MergeOrganizationFieldsWithDataFromTitle(reportDoc.Organization, organizationModified, out org);
                        if (org != null)
                            reportDoc.Organization = org;
                    }

                    try
                    {
                        // The extra keys are refreshed from the body before validation, so
                        // validation and the save see current values.
                        reportDoc.RefreshExtraKeysValues();                    
                        // With _isEmpty true, only the empty-report rules are applied. An invalid
                        // result shows GetErrorMessage and keeps the editor open.
                        var validationResult = _isEmpty ? reportDoc.ValidateEmptyReport(_context.Session) : reportDoc.Validate(_context.Session);

                        if (validationResult.Status != ValidationStatus.Valid)
                        {
                            UserNotifications.ShowErrorMessage(string.Format("Ошибка при сохранении отчёта:\n{0}", validationResult.GetErrorMessage()),
                                "Не удалось сохранить отчёт");
                            return false;
                        }
                        if (_isEmpty)
                        {
                            reportDoc.SaveEmptyReport(_context.Session);
                        }
                        else
                        {
                            reportDoc.SaveReport(_context.Session);
                        }
                        // The context is saved only after validation passed and the report-level
                        // save returned. The caption is then refreshed, because Caption formats
                        // the report itself.
                        _context.SaveChanges();
                        onCaptionChanged();
                        return true;
                    }
                    catch (StaleStateException)
                    {
                        // Rethrown so the outer handler can lock the editor. Without this, the
                        // general catch below would swallow it as an ordinary save error.
                        throw;
                    }
                    catch (Exception ex)
                    {
                        UserNotifications.ShowErrorMessage(string.Format("Ошибка при сохранении отчёта:\n{0}", ex.Message),
                            "Не удалось сохранить отчёт", ex);
                        return false;
                    }
                }

                // Changes that were not accepted are reverted in the context, and this still
                // counts as success.
                reportDoc.Revert(_context);
                return true;
            }
            catch (StaleStateException ex)
            {
                // A concurrent change makes this editor unusable. The report is dropped and the
                // controls are disabled so no further save is attempted on the stale object.
                _report = null;
                // Disabling both the report control and the button panel blocks further input and
                // saving on the dropped report.
                _reportControl.Enabled = false;
                _buttonPanel.Enabled = false;
                // This refresh happens before the message box. The finally block refreshes again
                // afterwards.
                Program.MainWindow.MasterDetail.CurrentView.RefreshCollectionView();
                UserNotifications.ShowErrorMessage(
                    "Отчет был изменен другим пользователем. Сохранение невозможно.",
                    "Не удалось сохранить отчёт", ex);
                return false;
            }
            finally
            {
                // The list is refreshed after every outcome, including failures and the
                // stale-state path.
                Program.MainWindow.MasterDetail.CurrentView.RefreshCollectionView();
            }
        }

        /// <summary>
        /// Copies title sheet values that differ from the organization into it, asking the user
        /// field by field. Yes to all, or forceOverwrite, applies every remaining field without
        /// asking. No to all or Cancel stops the loop. The organization is saved only if at least
        /// one field was accepted. mergedOrganization stays null when the Id is 0.
        /// </summary>
        private void MergeOrganizationFieldsWithDataFromTitle(Organization organization, bool forceOverwrite, out Organization mergedOrganization)
        {
            // Assigned first because it is an out parameter and the Id 0 path returns before any
            // other assignment.
            mergedOrganization = null;
            if (organization == null) throw new ArgumentNullException("organization");
            if (organization.Id == 0) return;

            TitleControl title = _reportControl.Title;
            // Only title fields whose values differ from the organization's are returned, each
            // paired with its matching additional field.
            var titleItems = title.GetDifferentFieldsForOrganization(organization);

            // Counts the prompts already answered, so the ToAll buttons are offered only while
            // more than one field remains.
            int processed = 0;
            bool overwrite = false;
            // Starting at YesToAll makes the loop apply every field without prompting. Starting at
            // Yes makes the first field prompt.
            MessageBoxExResult messageBoxResult = forceOverwrite
                                                      ? MessageBoxExResult.YesToAll
                                                      : MessageBoxExResult.Yes;
            foreach (var titleField in titleItems)
            {
                // Cancel and NoToAll end the loop, while a No answer moves on to the next field.
                if (messageBoxResult == MessageBoxExResult.Cancel)
                    break;
                if (messageBoxResult == MessageBoxExResult.NoToAll)
                    break;

                WsrTitleItem titleItem = titleField.Key;
                AdditionalInfoField infoField = titleField.Value;

                if (messageBoxResult == MessageBoxExResult.YesToAll)
                {
                    title.UpdateOrganizationFieldValueFromTitleField(infoField, organization, titleItem);
                }
                else
                {
                    // Example with 3 differing fields: the first prompt sees 3-0=3 and the second
                    // 3-1=2, so both offer the ToAll buttons; the third sees 3-2=1 and offers only
                    // YesNoCancel.
                    messageBoxResult = MessageBoxEx.MessageBoxEx.ShowMessageBoxEx(
                        string.Format(COPY_FIELDS_MESSAGE_TEMPLATE, titleItem.FriendlyName),
                        "Обновить данные организации?",
                        MessageBoxExIcon.Question,
                        titleItems.Count - processed > 1
                            ? MessageBoxExButtons.YesNoToAllCancel
                            : MessageBoxExButtons.YesNoCancel);

                    switch (messageBoxResult)
                    {
                        case MessageBoxExResult.Yes:
                            title.UpdateOrganizationFieldValueFromTitleField(infoField, organization, titleItem);
                            overwrite = true;
                            break;
                        case MessageBoxExResult.YesToAll:
                            // Yes to all leaves overwrite unset, but the check after the loop
                            // still saves, because messageBoxResult stays YesToAll.
                            title.UpdateOrganizationFieldValueFromTitleField(infoField, organization, titleItem);
                            break;
                        case MessageBoxExResult.NoToAll:
                            break;
                        case MessageBoxExResult.No:
                            break;
                        case MessageBoxExResult.Cancel:
                            break;
                    }
                    // Incremented only after a prompt. Once YesToAll is chosen, no further prompts
                    // follow, so the count is no longer read.
                    processed++;
                }
            }
            // Example: answering No, Yes, No saves once, because overwrite became true on the
            // second field.
            if (messageBoxResult == MessageBoxExResult.YesToAll || overwrite)
                organization.Save(_context.Session);
            // The caller receives the same instance it passed in, whether or not anything was
            // saved.
            mergedOrganization = organization;
        }

        /// <summary>
        /// Normal mode leaves the editor without a report control, and undefined enum values throw.
        /// Since ShowSelectedReportDocument throws on a second call, a non-Normal mode can be
        /// applied only once per instance.
        /// </summary>
        public void SetPartMode(ManagedFormMode mode)
        {
            switch (mode)
            {
                case ManagedFormMode.Normal:
                    break;
                case ManagedFormMode.Wizard:
                case ManagedFormMode.ViewOnly:
                case ManagedFormMode.ReadOnly:
                    ShowSelectedReportDocument(_report);
                    break;
                default:
                    throw new ArgumentOutOfRangeException("mode");
            }
        }

        #endregion

        public event EventHandler CaptionChanged;

        /// <summary>
        /// The label is updated before the event is raised, so subscribers that read Caption see
        /// the same text.
        /// </summary>
        private void onCaptionChanged()
        {
            _captionLabel.Text = Caption;
            if (CaptionChanged != null) CaptionChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Can be called only once per instance, because it creates and subscribes the report
        /// control. Switching to an empty report goes through SendEmptyButton_Click instead.
        /// </summary>
        private void ShowSelectedReportDocument(ReportDocument report)
        {
            if (_reportControl != null)
                throw new InvalidOperationException("ReportEditorPart.showSelectedReportDocument может быть вызван только один раз за время жизни объекта");

            // Draft recovery applies only to reports already stored (Id not 0). A new report never
            // takes this path.
            if (report.Id != 0)
            {
                // A saved report with a draft but no body means the last save failed before the
                // body was written. The draft is the only data left, so it is restored without
                // asking.
                if (report.Draft != null && report.Body == null)
                {
                    UserNotifications.ShowInformationMessage("Из-за сбоя сохранение этого отчёта произошло некорректно. Отчёт был автоматически восстановлен из черновика", "Отчёт был восстановлен");
                    report.Body = report.Draft;
                    report.Draft = null;
                    report.UpdateReportBody();
                }
                else
                    if (report.Draft != null)
                    {
                        if (MessageBox.Show("Из-за сбоя сохранение этого отчёта произошло некорректно. Попытаться восстановить данные из черновика?",
                            "Восстановить черновик отчёта?", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                        {
                            report.Body = report.Draft;
                        }
                        report.Draft = null;
                        report.UpdateReportBody();
                    }
            }


            // The constructor argument types and values are listed in the same order: this
            // editor's context, then the current _isEmpty.
            _reportControl = ViewControlFactory.Instance.CreateViewControl<ReportDocumentControl>(report, new[] { typeof(OfflineDbSessionContext), typeof(bool) }, new object[] { _context, _isEmpty });
            _reportControl.Dock = DockStyle.Fill;
            // Черновик сохраняется с интервалом из настроек редактора
            _reportControl.AutoSaveInterval = OfflineConfiguration.Default.ReportEditorSettings.IsAutoSaveEnabled ? OfflineConfiguration.Default.ReportEditorSettings.AutoSaveInterval : TimeSpan.Zero;
            panelContent.Controls.Add(_reportControl);
            onCaptionChanged();
            // Called directly once, because the SectionChanged handler is subscribed only on the
            // next line and would not fire for the initial section.
            updateNavigationButtons();
            _reportControl.SectionChanged += onReportControlSectionChanged;
            _reportControl.ReportMainInfoChanged += reportControlReportMainInfoChanged;
            SetMenuItemsVisibility();
        }

        private void reportControlReportMainInfoChanged(object sender, EventArgs e)
        {
            onCaptionChanged();
        }

        private void onReportControlSectionChanged(object sender, EventArgs e)
        {
            updateNavigationButtons();
        }

        /// <summary>
        /// Reads ActiveSection.FullSectionName, so the report control must already have an active
        /// section.
        /// </summary>
        private void updateNavigationButtons()
        {
            _moveNextBtn.Enabled = _reportControl.CanMoveNext;
            _movePrevBtn.Enabled = _reportControl.CanMovePrev;
            _sectionLabel.Text = _reportControl.ActiveSection.FullSectionName;
        }

        /// <summary>
        /// In empty mode navigation, checks, previous-period, print and send-empty are all hidden,
        /// leaving close and the save buttons.
        /// </summary>
        private void SetMenuItemsVisibility()
        {
            _moveNextBtn.Visible = !_isEmpty;
            _movePrevBtn.Visible = !_isEmpty;
            _checkControls.Visible = !_isEmpty;
            _showPrevReportButton.Visible = !_isEmpty;
            _printButton.Visible = !_isEmpty;
            // Submitting an empty report is offered only for current templates that allow empty
            // reports, and never while already in empty mode.
            _sendEmptyButton.Visible = !_isEmpty && !_report.Template.IsArchive && !_report.Template.NotEmpty;
        }

        private void showPrevReportButton_Click(object sender, EventArgs e)
        {
            _reportControl.ViewPrevReport();
        }

        private void onCheckControlsClick(object sender, EventArgs e)
        {
            // Runs the same control checks the report control applies, using the empty-report
            // variant when _isEmpty is set.
            _reportControl.ValidateReportControls(_isEmpty);
        }

        private void onSaveBtnClick(object sender, EventArgs e)
        {
            SaveChanges(true);
        }        

        private void onSaveAndClearBtnClick(object sender, EventArgs e)
        {
            // A failed or cancelled save leaves the current report in the editor unchanged.
            if (!SaveChanges(true))
                return;
            // Save-and-clear starts a blank report for the same template and year, reusing the
            // existing control.
            var year = _report.PeriodYear;
            Document = new ReportDocument(_template, year);
            // The existing control is reset with the new report instead of being rebuilt, since
            // ShowSelectedReportDocument can run only once. _isEmpty keeps its value, so after an
            // empty report the next one also opens in empty mode.
            _reportControl.ResetUserInputControlsState(_report);
        }

        private void onSaveAndCloseBtnClick(object sender, EventArgs e)
        {
            if (_isEmpty)
            {
                // A missing organization shows empty strings for the name and OKPO. The period
                // text comes from PeriodFormatter, using the report's period type and number.
                if (MessageBox.Show(string.Format("Сохранить «пустой» отчет от «{0} - {1}» по форме {2} {3} за отчетный период {4}?",
                    _report.Organization!=null?_report.Organization.ShortName:"",
                    _report.Organization!=null?_report.Organization.Okpo:"",
                    _report.Template.Okud,
                    _report.Template.Name,
                    PeriodFormatter.GetPeriodForCaption(_report.PeriodType, _report.PeriodNumber)),
                    "Сохранение пустого отчета", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                {
                    return;
                }

            }
            // The form closes only when the save returned true.
            if (SaveChanges(true))
                ParentForm.Close();
        }

        private void onCancelBtnClick(object sender, EventArgs e)
        {
            // Closes the hosting form without saving first.
            ParentForm.Close();
        }

        private void onMovePrevBtnClick(object sender, EventArgs e)
        {
            _reportControl.MovePrevSection();
        }

        private void onMoveNextBtnClick(object sender, EventArgs e)
        {
            _reportControl.MoveNextSection();
        }

        private void printButton_Click(object sender, EventArgs e)
        {
            bool saveSucceeded;
            WsrReport reportForPrint;
            // Captured before SaveChanges runs, because the stale-state path sets _report to null.
            // A failed save returns before printing anyway.
            var currentReportDocument = _report;
            // With autosave off and the save declined, the last saved body is printed instead of
            // the current edits. If no body was ever saved, nothing can be printed.
            if (!OfflineConfiguration.Default.ReportEditorSettings.IsAutoSaveEnabled
                && MessageBox.Show("Отчёт не сохранен. Сохранить?", "Сохранить отчёт?", MessageBoxButtons.YesNo,
                                   MessageBoxIcon.Question) == DialogResult.No)
            {
                saveSucceeded = true;
                if (currentReportDocument.Body == null)
                {
                    UserNotifications.ShowInformationMessage("Отчёт не сохранен. Печать невозможна.", "Печать невозможна");
                    return;
                }
                // The stored body is parsed against the template's structure, so unsaved edits in
                // the control are not printed.
                reportForPrint = WsrReport.LoadFromBytes(currentReportDocument.Body, currentReportDocument.Template.WsrBody, false, true);
            }
            else
            {
                saveSucceeded = SaveChanges(true);
                reportForPrint = currentReportDocument.WsrBody;
            }

            if (!saveSucceeded) return;
            // Organization is dereferenced here. On the save path, a successful save requires an
            // organization to be attached.
            ReportDocumentPrint.PrintReport(reportForPrint, currentReportDocument.Organization.MailAddress, currentReportDocument.UpdateDateTime);
        }

        /// <summary>
        /// Rebuilds the report control in empty-report mode, because the control receives _isEmpty
        /// only when it is created. The panel is hidden during the swap so the old and new controls
        /// are not shown at once.
        /// </summary>
        private void SendEmptyButton_Click(object sender, EventArgs e)
        {
            // Must be set before the control is recreated and before SetMenuItemsVisibility, since
            // both read it.
            _isEmpty = true;
            // The old control is detached and disposed before the new one is built, because
            // ShowSelectedReportDocument would throw on a second call.
            panelContent.Controls.Remove(_reportControl);
            _reportControl.Dispose();
            panelContent.Visible = false;
            // The new control receives _isEmpty as true, which matches the empty-mode settings
            // applied by SetMenuItemsVisibility below.
            _reportControl = ViewControlFactory.Instance.CreateViewControl<ReportDocumentControl>(_report, new[] { typeof(OfflineDbSessionContext), typeof(bool) }, new object[] { _context, _isEmpty });
            _reportControl.Dock = DockStyle.Fill;
            // Черновик сохраняется с интервалом из настроек редактора
            _reportControl.AutoSaveInterval = OfflineConfiguration.Default.ReportEditorSettings.IsAutoSaveEnabled ? OfflineConfiguration.Default.ReportEditorSettings.AutoSaveInterval : TimeSpan.Zero;
            panelContent.Controls.Add(_reportControl);
            panelContent.Visible = true;
            // The handlers are subscribed again because they were attached only to the disposed
            // instance.
            _reportControl.SectionChanged += onReportControlSectionChanged;
            _reportControl.ReportMainInfoChanged += reportControlReportMainInfoChanged;
            SetMenuItemsVisibility();
        }

        /// <summary>
        /// Размеры панели заданы для крупного шрифта (AutoScaleDimensions 16x31) и масштабируются под текущий; Mono при этом
        /// не масштабирует минимальные размеры, и те держат панель в размерах крупного шрифта: они масштабируются здесь
        /// </summary>
        protected override void ScaleControl(SizeF factor, BoundsSpecified specified)
        {
            // Detected by the presence of the Mono.Runtime type. Example with factor 0.5: this
            // control's minimum of 2667x1192 becomes 1334x596.
            if (Type.GetType("Mono.Runtime") != null)
            {
                foreach (Control control in new Control[] { this, panelContent, _captionPanel, _buttonPanel })
                    control.MinimumSize = Size.Round(new SizeF(control.MinimumSize.Width * factor.Width, control.MinimumSize.Height * factor.Height));
            }
            base.ScaleControl(factor, specified);
        }

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            // Both shortcuts fall through to the base handler, so the key is still processed
            // further.
            if (keyData == (Keys.S | Keys.Control))
            {
                // Ctrl+S saves without closing. Its result is ignored because SaveChanges reports
                // its own errors.
                SaveChanges(true);
            }
            if (keyData == (Keys.W | Keys.Control))
            {
                // Ctrl+W closes the form the same way the close button does, without saving.
                onCancelBtnClick(this, new EventArgs());
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }

        /// <summary>
        /// Commits a pending section edit whenever the control's Validating event fires.
        /// </summary>
        private void onReportEditorPartValidating(object sender, CancelEventArgs e)
        {
            stopReportEditing();
        }

        /// <summary>
        /// Принудительно заканчивает редактирование секции отчета
        /// </summary>
        private void stopReportEditing()
        {
            // Validating can fire before the report control exists, so a missing control ends the
            // call here.
            if (_reportControl == null) return;
            _reportControl.EndEdit();
        }

        /// <summary>
        /// The components container holds only the tooltip. The context is not part of it and is
        /// disposed separately below.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
            // The context is disposed after the base dispose, because it belongs to this control
            // and not to the components container.
            _context.Dispose();
        }


        /// <summary>
        /// Sizes are set for the 16x31 design font and rescaled at run time. The flow panel lays
        /// out right to left, so the close button, added first, ends up rightmost.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.panelContent = new System.Windows.Forms.Panel();
            this._captionLabel = new System.Windows.Forms.Label();
            this._captionPanel = new System.Windows.Forms.Panel();
            this._sectionLabel = new System.Windows.Forms.Label();
            this._buttonPanel = new System.Windows.Forms.Panel();
            this.flowLayoutPanel = new System.Windows.Forms.FlowLayoutPanel();
            this._cancelBtn = new System.Windows.Forms.Button();
            this._saveAndCloseBtn = new System.Windows.Forms.Button();
            this._saveAndClearBtn = new System.Windows.Forms.Button();
            this._saveBtn = new System.Windows.Forms.Button();
            this._sendEmptyButton = new System.Windows.Forms.Button();
            this._moveNextBtn = new System.Windows.Forms.Button();
            this._movePrevBtn = new System.Windows.Forms.Button();
            this._printButton = new System.Windows.Forms.Button();
            this._showPrevReportButton = new System.Windows.Forms.Button();
            this._checkControls = new System.Windows.Forms.Button();
            this._toolTip = new System.Windows.Forms.ToolTip(this.components);
            this._captionPanel.SuspendLayout();
            this._buttonPanel.SuspendLayout();
            this.flowLayoutPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // panelContent
            // 
            this.panelContent.Cursor = System.Windows.Forms.Cursors.Default;
            this.panelContent.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelContent.Location = new System.Drawing.Point(0, 140);
            this.panelContent.Margin = new System.Windows.Forms.Padding(8, 7, 8, 7);
            this.panelContent.MinimumSize = new System.Drawing.Size(2667, 0);
            this.panelContent.Name = "panelContent";
            this.panelContent.Size = new System.Drawing.Size(3493, 914);
            this.panelContent.TabIndex = 14;
            // 
            // _captionLabel
            // 
            this._captionLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this._captionLabel.AutoSize = true;
            this._captionLabel.Font = new System.Drawing.Font("Times New Roman", 11.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this._captionLabel.Location = new System.Drawing.Point(13, 12);
            this._captionLabel.Margin = new System.Windows.Forms.Padding(8, 0, 8, 0);
            this._captionLabel.Name = "_captionLabel";
            this._captionLabel.Size = new System.Drawing.Size(0, 46);
            this._captionLabel.TabIndex = 0;
            this._captionLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this._captionLabel.UseCompatibleTextRendering = true;
            // 
            // _captionPanel
            // 
            this._captionPanel.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this._captionPanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this._captionPanel.Controls.Add(this._sectionLabel);
            this._captionPanel.Controls.Add(this._captionLabel);
            this._captionPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this._captionPanel.Location = new System.Drawing.Point(0, 0);
            this._captionPanel.Margin = new System.Windows.Forms.Padding(8, 7, 8, 7);
            this._captionPanel.MinimumSize = new System.Drawing.Size(2663, 2);
            this._captionPanel.Name = "_captionPanel";
            this._captionPanel.Size = new System.Drawing.Size(3493, 140);
            this._captionPanel.TabIndex = 17;
            // 
            // _sectionLabel
            // 
            this._sectionLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this._sectionLabel.AutoSize = true;
            this._sectionLabel.Font = new System.Drawing.Font("Times New Roman", 9.25F, System.Drawing.FontStyle.Bold);
            this._sectionLabel.Location = new System.Drawing.Point(13, 67);
            this._sectionLabel.Margin = new System.Windows.Forms.Padding(8, 0, 8, 0);
            this._sectionLabel.Name = "_sectionLabel";
            this._sectionLabel.Size = new System.Drawing.Size(0, 39);
            this._sectionLabel.TabIndex = 1;
            this._sectionLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this._sectionLabel.UseCompatibleTextRendering = true;
            // 
            // _buttonPanel
            // 
            this._buttonPanel.AutoScroll = true;
            this._buttonPanel.AutoScrollMinSize = new System.Drawing.Size(1000, 58);
            this._buttonPanel.Controls.Add(this.flowLayoutPanel);
            this._buttonPanel.Controls.Add(this._printButton);
            this._buttonPanel.Controls.Add(this._showPrevReportButton);
            this._buttonPanel.Controls.Add(this._checkControls);
            this._buttonPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
            this._buttonPanel.Location = new System.Drawing.Point(0, 1054);
            this._buttonPanel.Margin = new System.Windows.Forms.Padding(8, 7, 8, 7);
            this._buttonPanel.MinimumSize = new System.Drawing.Size(2667, 138);
            this._buttonPanel.Name = "_buttonPanel";
            this._buttonPanel.Size = new System.Drawing.Size(3493, 138);
            this._buttonPanel.TabIndex = 18;
            // 
            // flowLayoutPanel
            // 
            this.flowLayoutPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.flowLayoutPanel.Controls.Add(this._cancelBtn);
            this.flowLayoutPanel.Controls.Add(this._saveAndCloseBtn);
            this.flowLayoutPanel.Controls.Add(this._saveAndClearBtn);
            this.flowLayoutPanel.Controls.Add(this._saveBtn);
            this.flowLayoutPanel.Controls.Add(this._sendEmptyButton);
            this.flowLayoutPanel.Controls.Add(this._moveNextBtn);
            this.flowLayoutPanel.Controls.Add(this._movePrevBtn);
            this.flowLayoutPanel.FlowDirection = System.Windows.Forms.FlowDirection.RightToLeft;
            this.flowLayoutPanel.Location = new System.Drawing.Point(1152, 29);
            this.flowLayoutPanel.Margin = new System.Windows.Forms.Padding(0);
            this.flowLayoutPanel.Name = "flowLayoutPanel";
            this.flowLayoutPanel.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.flowLayoutPanel.Size = new System.Drawing.Size(2331, 83);
            this.flowLayoutPanel.TabIndex = 10;
            // 
            // _cancelBtn
            // 
            this._cancelBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this._cancelBtn.Location = new System.Drawing.Point(2123, 7);
            this._cancelBtn.Margin = new System.Windows.Forms.Padding(8, 7, 8, 7);
            this._cancelBtn.Name = "_cancelBtn";
            this._cancelBtn.Size = new System.Drawing.Size(200, 72);
            this._cancelBtn.TabIndex = 5;
            this._cancelBtn.Text = "Закрыть";
            this._cancelBtn.UseVisualStyleBackColor = true;
            this._cancelBtn.Click += new System.EventHandler(this.onCancelBtnClick);
            // 
            // _saveAndCloseBtn
            // 
            this._saveAndCloseBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this._saveAndCloseBtn.Location = new System.Drawing.Point(1760, 7);
            this._saveAndCloseBtn.Margin = new System.Windows.Forms.Padding(8, 7, 8, 7);
            this._saveAndCloseBtn.Name = "_saveAndCloseBtn";
            this._saveAndCloseBtn.Size = new System.Drawing.Size(347, 72);
            this._saveAndCloseBtn.TabIndex = 7;
            this._saveAndCloseBtn.Text = "Сохранить и закрыть";
            this._saveAndCloseBtn.UseVisualStyleBackColor = true;
            this._saveAndCloseBtn.Click += new System.EventHandler(this.onSaveAndCloseBtnClick);
            // 
            // _saveAndClearBtn
            // 
            this._saveAndClearBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this._saveAndClearBtn.Location = new System.Drawing.Point(1128, 7);
            this._saveAndClearBtn.Margin = new System.Windows.Forms.Padding(8, 7, 8, 7);
            this._saveAndClearBtn.Name = "_saveAndClearBtn";
            this._saveAndClearBtn.Size = new System.Drawing.Size(616, 72);
            this._saveAndClearBtn.TabIndex = 8;
            this._saveAndClearBtn.Text = "Сохранить и перейти к следующей форме";
            this._saveAndClearBtn.UseVisualStyleBackColor = true;
            this._saveAndClearBtn.Click += new System.EventHandler(this.onSaveAndClearBtnClick);
            // 
            // _saveBtn
            // 
            this._saveBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this._saveBtn.Location = new System.Drawing.Point(912, 7);
            this._saveBtn.Margin = new System.Windows.Forms.Padding(8, 7, 8, 7);
            this._saveBtn.Name = "_saveBtn";
            this._saveBtn.Size = new System.Drawing.Size(200, 72);
            this._saveBtn.TabIndex = 4;
            this._saveBtn.Text = "Сохранить";
            this._saveBtn.UseVisualStyleBackColor = true;
            this._saveBtn.Click += new System.EventHandler(this.onSaveBtnClick);
            // 
            // _sendEmptyButton
            // 
            this._sendEmptyButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this._sendEmptyButton.Location = new System.Drawing.Point(449, 7);
            this._sendEmptyButton.Margin = new System.Windows.Forms.Padding(8, 7, 8, 7);
            this._sendEmptyButton.Name = "_sendEmptyButton";
            this._sendEmptyButton.Size = new System.Drawing.Size(447, 72);
            this._sendEmptyButton.TabIndex = 9;
            this._sendEmptyButton.Tag = "";
            this._sendEmptyButton.Text = "Отправить «пустой» отчет";
            this._toolTip.SetToolTip(this._sendEmptyButton, "Воспользуйтесь данной операцией для предоставления «пустого» отчета в связи с отсу" +
        "тствием явления или в связи с отсутствием деятельности за отчетный период");
            this._sendEmptyButton.UseVisualStyleBackColor = true;
            this._sendEmptyButton.Click += new System.EventHandler(this.SendEmptyButton_Click);
            // 
            // _moveNextBtn
            // 
            this._moveNextBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this._moveNextBtn.Enabled = false;
            this._moveNextBtn.Location = new System.Drawing.Point(233, 7);
            this._moveNextBtn.Margin = new System.Windows.Forms.Padding(8, 7, 8, 7);
            this._moveNextBtn.Name = "_moveNextBtn";
            this._moveNextBtn.Size = new System.Drawing.Size(200, 72);
            this._moveNextBtn.TabIndex = 3;
            this._moveNextBtn.Text = "Далее >>";
            this._moveNextBtn.UseVisualStyleBackColor = true;
            this._moveNextBtn.Click += new System.EventHandler(this.onMoveNextBtnClick);
            // 
            // _movePrevBtn
            // 
            this._movePrevBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this._movePrevBtn.Enabled = false;
            this._movePrevBtn.Location = new System.Drawing.Point(17, 7);
            this._movePrevBtn.Margin = new System.Windows.Forms.Padding(8, 7, 8, 7);
            this._movePrevBtn.Name = "_movePrevBtn";
            this._movePrevBtn.Size = new System.Drawing.Size(200, 72);
            this._movePrevBtn.TabIndex = 2;
            this._movePrevBtn.Text = "<< Назад";
            this._movePrevBtn.UseVisualStyleBackColor = true;
            this._movePrevBtn.Click += new System.EventHandler(this.onMovePrevBtnClick);
            // 
            // _printButton
            // 
            this._printButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this._printButton.Location = new System.Drawing.Point(569, 35);
            this._printButton.Margin = new System.Windows.Forms.Padding(8, 7, 8, 7);
            this._printButton.Name = "_printButton";
            this._printButton.Size = new System.Drawing.Size(200, 72);
            this._printButton.TabIndex = 6;
            this._printButton.Text = "Печать";
            this._printButton.UseVisualStyleBackColor = true;
            this._printButton.Click += new System.EventHandler(this.printButton_Click);
            // 
            // _showPrevReportButton
            // 
            this._showPrevReportButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this._showPrevReportButton.Location = new System.Drawing.Point(230, 35);
            this._showPrevReportButton.Margin = new System.Windows.Forms.Padding(8, 7, 8, 7);
            this._showPrevReportButton.Name = "_showPrevReportButton";
            this._showPrevReportButton.Size = new System.Drawing.Size(323, 72);
            this._showPrevReportButton.TabIndex = 1;
            this._showPrevReportButton.Text = "Предыдущий период";
            this._showPrevReportButton.UseVisualStyleBackColor = true;
            this._showPrevReportButton.Click += new System.EventHandler(this.showPrevReportButton_Click);
            // 
            // _checkControls
            // 
            this._checkControls.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this._checkControls.Location = new System.Drawing.Point(14, 35);
            this._checkControls.Margin = new System.Windows.Forms.Padding(8, 7, 8, 7);
            this._checkControls.Name = "_checkControls";
            this._checkControls.Size = new System.Drawing.Size(200, 72);
            this._checkControls.TabIndex = 0;
            this._checkControls.Text = "Контроли";
            this._checkControls.UseVisualStyleBackColor = true;
            this._checkControls.Click += new System.EventHandler(this.onCheckControlsClick);
            // 
            // ReportEditorPart
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(16F, 31F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.panelContent);
            this.Controls.Add(this._captionPanel);
            this.Controls.Add(this._buttonPanel);
            this.Margin = new System.Windows.Forms.Padding(8, 7, 8, 7);
            this.MinimumSize = new System.Drawing.Size(2667, 1192);
            this.Name = "ReportEditorPart";
            this.Size = new System.Drawing.Size(3493, 1192);
            this.Validating += new System.ComponentModel.CancelEventHandler(this.onReportEditorPartValidating);
            this._captionPanel.ResumeLayout(false);
            this._captionPanel.PerformLayout();
            this._buttonPanel.ResumeLayout(false);
            this.flowLayoutPanel.ResumeLayout(false);
            this.ResumeLayout(false);

        }
    }
}
