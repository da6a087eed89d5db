/*
 * Applies the same edits to a group of organizations at once: each field row has its own checkbox,
 * and only ticked fields are validated and written to every document in Documents. The constructor
 * wires change handlers, registers the name as a required field, and lays out additional fields
 * into panelFields through OrganizeControlInPanel. Each placed row is recorded in
 * _fieldEditorMapToCheckedRowControls, and that list is what IsCheckedField, the Save-button state
 * and the overwrite check read. Validators and the head_org_okpo enabled state come from the first
 * document only. SaveChanges validates the ticked fields, then walks the documents, asks before
 * overwriting existing values, saves each one through SaveOrganization, commits a separate context
 * and refreshes the organization list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Business;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Data;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Helpers;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Helpers.String;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Model;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Configuration;
using Draveno.Cyrovel.Velbevo.OfflineApplication.MessageBoxEx;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Misc;
using Draveno.Cyrovel.Velbevo.OfflineApplication.UI.Helpers;
using Draveno.Cyrovel.Velbevo.OfflineApplication.UI.Windows;
using OfflineApplication.Business.Validation;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.UI.MasterDetail.WindowControls
{
    public partial class OrganizationGroupEditorPart : OrganizationEditorPartBase, IManagedFormMultyContent
    {
        /// <summary>
        /// Caption shared by every prompt that CustomValidate shows and by the oktmo_reg format
        /// error.
        /// </summary>
        private const string NotificationWindowCaption = "Запрос на изменение значения"; 
        /// <summary>
        /// The organizations edited together. BindValidateToField casts its elements to
        /// Organization and SaveChanges iterates them as Organization, so every element must be
        /// one.
        /// </summary>
        public IList<IDocumentObject> Documents { get; set; }

        /// <summary>
        /// Required checks run only in TogsSpec mode and only for editors registered in
        /// _requiredEditorNameToFieldEditorMap; other modes and unregistered editors never report
        /// an error.
        /// </summary>
        internal override bool HasRequiredFieldError(Control editor)
        {
            if (OfflineConfiguration.Default.Mode != OfflineApplicationMode.TogsSpec)
                return false;
            
            if (!_requiredEditorNameToFieldEditorMap.ContainsKey(editor.Name))
                return false;

            // head_org_okpo counts as required only while the is_child_org checkbox is ticked. For
            // example, an empty head_org_okpo with is_child_org unticked gives false, while any
            // other empty required editor gives true.
            return (editor.Name != _editorNameHeadOrgOkpo
                   || editor.Name == _editorNameHeadOrgOkpo && IsChildOrgEdited)
                   &&  !IsEditorFilled(editor);
        }

        /// <summary>
        /// Reads the live checkbox in the panel, not the stored organization value; it is false
        /// when the is_child_org row was never placed, as happens outside TogsSpec mode.
        /// </summary>
        internal bool IsChildOrgEdited
        {
            get
            {
                var cb = GetAdditionalFieldEditorOrNull<CheckBox>("is_child_org", panelFields);
                return cb != null && cb.Checked;
            }
        }

        /// <summary>
        /// One entry per placed additional field, pairing its editor, field code and ticking
        /// checkbox; the four built-in fields are not in it and use their own designer checkboxes.
        /// </summary>
        private readonly List<CheckedRowControl> _fieldEditorMapToCheckedRowControls = new List<CheckedRowControl>();

        /// <summary>
        /// Documents is set before BindValidateToField, which throws when no organization is
        /// present. InitializeComponent must come before the handler wiring and map entries because
        /// it creates the controls they use.
        /// </summary>
        public OrganizationGroupEditorPart(IList<IDocumentObject> documents, OfflineDbSessionContext context = null)
            : base(context)
        {
            Documents = documents;
            InitializeComponent();
            // Save stays disabled until some checkbox is ticked; CheckBoxOnEnabledChanged
            // re-enables it.
            _saveBtn.Enabled = false;
            textBoxName.TextChanged += OnTextBoxTextChanged;
            _mailTextBox.TextChanged += OnTextBoxTextChanged;
            _commentText.TextChanged += OnTextBoxTextChanged;
            _packageNum.TextChanged += OnTextBoxTextChanged;
            // The name field is registered as required before the additional fields are added; its
            // description is the text listed in the required-fields message.
            _requiredEditorNameToFieldEditorMap.Add(textBoxName.Name, new FieldEditor(textBoxName, "Наименование"));
            if (OfflineConfiguration.Default.Mode != OfflineApplicationMode.TogsSpec
                && OfflineConfiguration.Default.Mode != OfflineApplicationMode.Rogs)
            {
                _packageNum.Visible = false;
                PackageDefault.Visible = false;
            }
            // textBoxName.Left - 5 is passed as the right border, so labels wider than the gap
            // before the editor column get wrapped by placeFieldLabel.
            InitializeAditionalInfoFields(textBoxName.Left - 5);
            // Runs after the fields are placed so it can find their editors in panelFields.
            BindValidateToField();
        }

        /// <summary>
        /// Builds _validators from the first organization only, on the basis that all documents
        /// share field definitions. FirstOrDefault yields null for an empty list, which leads to
        /// the InvalidOperationException.
        /// </summary>
        private void BindValidateToField()
        {
            var org = Documents.Select(c => (Organization) c).FirstOrDefault();
            if (org == null)
                throw new InvalidOperationException("Не установлена Организация для редактирования");

            // Emptied first so the map holds only validators for the editors that exist now.
            _validators.Clear();

            var validator = org.GetFieldValidator("ShortName", null);
            if (validator != null) _validators.Add(textBoxName.Name, validator);

            // Fields without an editor, such as the three codes skipped outside TogsSpec mode, get
            // no validator.
            foreach (AdditionalInfoField field in _fields)
            {
                var editor = GetAdditionalFieldEditorOrNull(field.Code, panelFields);
                if (editor == null)
                    continue;

                validator = org.GetFieldValidator("AdditionalInfoFieldValue", field.Code);

                if (validator != null)
                    _validators.Add(editor.Name, validator);
            }

            // The stored value "1" marks a child organization; a missing value or any other text
            // counts as not a child.
            var fieldValue = org["is_child_org"];
            bool isChildOrg = fieldValue != null && fieldValue.Value == "1";

            var headOrgOkpoEditor = GetAdditionalFieldEditorOrNull<TextBox>("head_org_okpo", panelFields);
            if (headOrgOkpoEditor != null)
            {
                // head_org_okpo starts enabled only when the first organization is a child
                // organization.
                ChangeEditorEnableStatus(headOrgOkpoEditor, isChildOrg);
            }            

            // Cleared last, so the part starts out unmodified once setup has finished.
            IsModified = false;
        }

        /// <summary>
        /// Shared by every checkbox, both the four from the designer and those created in
        /// placeCheckBox. Save is enabled when at least one of them is ticked.
        /// </summary>
        private void CheckBoxOnEnabledChanged(object sender, EventArgs eventArgs)
        {
            _saveBtn.Enabled = _fieldEditorMapToCheckedRowControls.Any(c => (c.CheckedField != null && c.CheckedField.Checked)) 
                || checkBoxName.Checked
                || checkBoxMail.Checked
                || checkBoxComment.Checked
                || checkBoxPackageNum.Checked;
        }

        internal override void OrganizeControlInPanel(AdditionalInfoField field, int rightBorder, ref int lastY)
        {
            // Outside TogsSpec mode these three codes get no row at all, so later lookups for them
            // return null.
            if (OfflineConfiguration.Default.Mode != OfflineApplicationMode.TogsSpec)
            {
                if (field.Code == "head_org_okpo"
                    || field.Code == "is_child_org"
                    || field.Code == "service_attr_codes")
                    return;
            }

            CheckBox chBox;
            // Both placement helpers advance lastY by ref, so the next row is placed below this
            // one.
            Control editor = field.Multiple
                ? PlaceMultiValueFieldEditor(field, ref lastY, rightBorder, out chBox)
                : PlaceSingleValueFieldEditor(field, ref lastY, rightBorder, out chBox);
            // The row's checkbox becomes CheckedField, which decides whether this editor is
            // validated and saved.
            _fieldEditorMapToCheckedRowControls.Add(new CheckedRowControl(editor, field.Code ,chBox));          

            // Keyed by editor name, as HasRequiredFieldError and SaveChanges look editors up by
            // Name.
            if (Organization.IsRequiredAdditionalField(field.Code))
                _requiredEditorNameToFieldEditorMap.Add(editor.Name, new FieldEditor(editor, field.Name));

            if (field.Code == "head_org_okpo")
            {
                // Stored so HasRequiredFieldError can single out this editor's conditional rule.
                _editorNameHeadOrgOkpo = FormFieldEditorControlName(field);
            }

        }

        /// <summary>
        /// Matches the field by the text box's accessibility name against field.Name, not
        /// field.Code. Only ticked fields are validated on losing focus.
        /// </summary>
        internal override void textBox_Leave(object sender, EventArgs e)
        {
            var txtBox = sender as TextBox;

            if (txtBox != null && IsCheckedField(txtBox.Name) && txtBox.AccessibilityObject != null)
            {
                var nameOfSender = txtBox.AccessibilityObject.Name;
                AdditionalInfoField fieldOfEditor = _fields.FirstOrDefault(c => c.Name == nameOfSender);
                if (fieldOfEditor != null)
                    CustomValidate(txtBox, fieldOfEditor, EditorContext.LostFocus);
            }
            else
            {
                // Errors on unticked fields are cleared because those values will not be saved.
                ClearAllErrors(txtBox);
            }
        }

        //===========================================================
        // Доп методы валидации редактора для групповой корректировки
        //===========================================================
        internal bool CustomValidate(Control editor, AdditionalInfoField field, EditorContext editorContext)
        {
            // Runs code-specific prompts that may rewrite editor.Text and then the general
            // ValidateEditorValue. It returns false only when oktmo_reg is rejected or the general
            // validation fails.
            bool valueAccepted = true;
            // An okato shorter than 8 characters, even an empty one, can be padded with zeros on
            // the right. For example, "4512" + "000000000" becomes "4512000000000", and the first 8
            // characters give "45120000". Longer values are left as they are.
            if (field.Code == "okato" && editor.Text.Length < 8)
            {
                if (MessageBox.Show(
                                    String.Format("Поле '{0}' меньше обязательных {1} символов. Дополнить значение нулями справа?",
                                    field.Name,
                                    8),
                                    NotificationWindowCaption,
                                    MessageBoxButtons.YesNo,
                                    MessageBoxIcon.Question) == DialogResult.Yes)
                {

                    // Padding is the editor text followed by GenerateZero(8), cut back to 8
                    // characters.
                    string addStr = GenerateZero(8);
                    string textOfEditor = editor.Text + addStr;
                    editor.Text = textOfEditor.Substring(0, 8);
                }
            }
            else if (field.Code == "okato_reg")
            {
                // Used only for the okato field's display name in the prompt.
                var okatoFieldInfo = Organization.GetAdditionalInfoFieldsCache().First(c => c.Code == "okato");
                var okatoEditor = GetAdditionalFieldEditorOrNull("okato", panelFields);

                // An empty okato_reg next to a filled okato gets an offer to copy okato. Otherwise
                // a filled okato_reg shorter than 8 characters gets the same zero-padding offer as
                // okato, e.g. "4512" becomes "45120000".
                if (!String.IsNullOrEmpty(okatoEditor.Text) && String.IsNullOrEmpty(editor.Text))
                {
                    if (MessageBox.Show(
                                        String.Format("Поле '{0}' не заполнено. Записать в него значение из поля '{1}'?",
                                        field.Name,
                                        okatoFieldInfo.Name),
                                        NotificationWindowCaption,
                                        MessageBoxButtons.YesNo,
                                        MessageBoxIcon.Question) == DialogResult.Yes)
                    {
                        editor.Text = okatoEditor.Text;
                    }
                }
                else if (!String.IsNullOrEmpty(editor.Text) && editor.Text.Length < 8)
                {
                    if (MessageBox.Show(
                                        String.Format("Поле '{0}' меньше обязательных {1} символов. Дополнить значение нулями справа?",
                                        field.Name,
                                        8),
                                        NotificationWindowCaption,
                                        MessageBoxButtons.YesNo,
                                        MessageBoxIcon.Question) == DialogResult.Yes)
                    {

                        string addStr = GenerateZero(8);
                        string textOfEditor = editor.Text + addStr;
                        editor.Text = textOfEditor.Substring(0, 8);
                    }
                }

            }
            else if (field.Code == "oktmo_reg")
            {
                // Used only for the oktmo field's display name in the prompt.
                var oktmoField = Organization.GetAdditionalFieldCodeToFieldMap()["oktmo"];
                var oktmoEditor = GetAdditionalFieldEditorOrNull("oktmo", panelFields);

                // As with okato_reg, an empty oktmo_reg next to a filled oktmo gets an offer to
                // copy oktmo.
                if (!String.IsNullOrEmpty(oktmoEditor.Text) && String.IsNullOrEmpty(editor.Text))
                {
                    if (MessageBox.Show(
                                        String.Format("Поле '{0}' не заполнено. Записать в него значение из поля '{1}'?",
                                        field.Name,
                                        oktmoField.Name),
                                        NotificationWindowCaption,
                                        MessageBoxButtons.YesNo,
                                        MessageBoxIcon.Question) == DialogResult.Yes)
                    {
                        editor.Text = oktmoEditor.Text;
                    }
                }
                else if (!String.IsNullOrEmpty(editor.Text))
                {
                    // A filled oktmo_reg must be exactly 11 digits: "4570100" (7 digits) or
                    // "4570100000A" are rejected, "45701000001" passes. No padding is offered
                    // here.
                    if (editor.Text.Any(c => !Char.IsDigit(c)) || editor.Text.Length != 11)
                    {
                        UserNotifications.ShowErrorMessage(String.Format("Код ОКТМО по месту регистрации должен содержать только цифры, {0} знаков.", 
                            11), NotificationWindowCaption, null);
                        valueAccepted = false;
                    }
                }
            }
            // Short-circuits: after an oktmo_reg rejection, ValidateEditorValue is not called.
            return valueAccepted && ValidateEditorValue(editor, editorContext);
        }

        //===========================================================

        private Control PlaceMultiValueFieldEditor(AdditionalInfoField field, ref int lastY, int rightBorder, out CheckBox chBox)
        {
            // Unlike the single-value path, the multi-value editor advances lastY itself through
            // the ref parameter of CreateMultipleValueFieldEditor.
            chBox = placeCheckBox(field, lastY, rightBorder);
            placeFieldLabel(field, lastY, rightBorder);
            Control editor = CreateMultipleValueFieldEditor(field, ref lastY, textBoxName);
            panelFields.Controls.Add(editor);
            return editor;
        }

        private Control PlaceSingleValueFieldEditor(AdditionalInfoField field, ref int lastY, int rightBorder, out CheckBox cbx)
        {
            cbx = placeCheckBox(field, lastY, rightBorder);
            Label label = placeFieldLabel(field, lastY, rightBorder);
            Control editor = CreateSingleValueFieldEditor(field, lastY, textBoxName);
            panelFields.Controls.Add(editor);
            // Each row is at least 22 pixels plus a 4-pixel gap. A label with preferred height 13
            // moves lastY by 26, and a wrapped label of height 39 moves it by 43.
            lastY += (label.PreferredHeight > 22 ? label.PreferredHeight : 22)
                     + 4;
            return editor;
        }

        private CheckBox placeCheckBox(AdditionalInfoField field, int lastY, int rightBorder)
        {
            // Named from field.Id so each row's checkbox name is distinct, and placed in the same
            // column as checkBoxName.
            var chBox = new CheckBox
            {
                Name = string.Format("cbAdditionalInfoField_{0}", field.Id),
                TextAlign = ContentAlignment.TopLeft,
                AutoSize = true,
                Left = checkBoxName.Left,
                Top = lastY
            };
            // Ties the new checkbox into the Save-button state.
            chBox.CheckStateChanged += CheckBoxOnEnabledChanged;
            panelFields.Controls.Add(chBox);
            return chBox;
        }

        private Label placeFieldLabel(AdditionalInfoField field, int lastY, int rightBorder)
        {
            var label = new Label
            {
                Text = field.Name,
                TextAlign = ContentAlignment.TopLeft,
                AutoSize = true,
                Left = _nameLbl.Left,
                Top = lastY,
            };

            // Labels wider than rightBorder are wrapped with a width argument of 25 so they don't
            // run into the editor column.
            if (label.PreferredWidth > rightBorder)
                label.Text = WordWrapHelper.WordWrap(field, 25);
            panelFields.Controls.Add(label);
            return label;
        }

        // ============================================================
        // Реализация интерфейса IManagedFormMultyContent
        // ============================================================
        public string Caption
        {
            // Fixed title shown for this part.
            get { return "Редактировать группу организаций"; }
        }

        /// <summary>
        /// Returns true without changes when the change is not accepted or there are no documents.
        /// It returns false to abort the save on validation failures, a failed organization save or
        /// Cancel in the overwrite prompt.
        /// </summary>
        public override bool SaveChanges(bool isChangeAccepted)
        {
            if (!isChangeAccepted)
                return true;
            if (Documents == null || Documents.Count == 0)
                return true;

            if (OfflineConfiguration.Default.Mode == OfflineApplicationMode.TogsSpec)
            {
                bool hasErrors = false;
                // Collects the description of each failing required field so all of them appear in
                // one message.
                StringBuilder requiredFieldsDescriptions = new StringBuilder("Поля, обязательные к заполнению:" + Environment.NewLine);
                foreach (FieldEditor fieldEditor in _requiredEditorNameToFieldEditorMap.Values)
                {
                    // Only ticked required fields are checked, since unticked ones are left
                    // untouched on every organization.
                    if (IsCheckedField(fieldEditor.Editor.Name) && HasRequiredFieldError(fieldEditor.Editor))
                    {
                        SetError(fieldEditor.Editor, ErrorMessageFieldIsRequired, ErrorType.FieldRequiredError);
                        requiredFieldsDescriptions.AppendFormat("'{0}'" + Environment.NewLine, fieldEditor.Description);
                        if (!hasErrors)
                            hasErrors = true;
                    }
                }

                if (hasErrors)
                {
                    UserNotifications.ShowScrollableErrorMessage(ParentForm.Owner, requiredFieldsDescriptions.ToString(), ErrorCaptionSaveOrganization);

                    return false;
                }


                // Either entry may be null when the row is absent; only non-null, ticked editors
                // are passed on to be validated together against the configured TogsNumber.
                List<Control> editors = new List<Control>
                            {
                                GetAdditionalFieldEditorOrNull("okato", panelFields),
                                GetAdditionalFieldEditorOrNull("okato_reg", panelFields)
                            };
                string togsNumber = OfflineConfiguration.Default.TogsNumber;
                if (editors.Any(c => c != null && IsCheckedField(c.Name)))
                {
                    var errorMessage = Organization.ValidateOkatoByTogsNumber(
                        editors.Where(c => c != null && IsCheckedField(c.Name)).Select(c => c.Text).ToArray(),
                        togsNumber);

                    if (!string.IsNullOrEmpty(errorMessage))
                    {
                        // Both editors get the same error text, because the check judges okato and
                        // okato_reg together.
                        editors.ForEach(editor => SetError(editor, errorMessage, ErrorType.ValidationError));
                        UserNotifications.ShowScrollableErrorMessage(ParentForm.Owner, errorMessage, ErrorCaptionSaveOrganization);
                        return false;
                    }
                }
            }

            // Ticked okato and oktmo values go through general validation in the SaveChanges
            // context before any registration-code checks.
            Control okatoEditor = GetAdditionalFieldEditorOrNull("okato", panelFields);
            if (IsCheckedField(okatoEditor.Name) 
                && !ValidateEditorValue(okatoEditor, EditorContext.SaveChanges))
                return false;

            Control oktmoEditor = GetAdditionalFieldEditorOrNull("oktmo", panelFields);
            if (IsCheckedField(oktmoEditor.Name)
                && !ValidateEditorValue(oktmoEditor, EditorContext.SaveChanges))
                return false;

            {
                // okato_reg goes through CustomValidate only when okato is ticked and non-empty,
                // so its copy and pad prompts can also appear at save time.
                if (IsCheckedField(okatoEditor.Name) && !String.IsNullOrEmpty(okatoEditor.Text))
                {
                    Control okatoRegEditor =
                        GetAdditionalFieldEditorOrNull("okato_reg", panelFields);
                    if (IsCheckedField(okatoRegEditor.Name)
                        && !CustomValidate(okatoRegEditor, Organization.GetAdditionalFieldCodeToFieldMap()["okato_reg"], EditorContext.SaveChanges))
                        return false;
                }

                // The same rule as for okato_reg: oktmo_reg is checked only when a non-empty oktmo
                // is ticked.
                if (IsCheckedField(oktmoEditor.Name) && !String.IsNullOrEmpty(oktmoEditor.Text))
                {
                    Control oktmoRegEditor =
                        GetAdditionalFieldEditorOrNull("oktmo_reg", panelFields);
                    if (IsCheckedField(oktmoRegEditor.Name) 
                        && !CustomValidate(oktmoRegEditor, Organization.GetAdditionalFieldCodeToFieldMap()["oktmo_reg"], EditorContext.SaveChanges))
                        return false;
                }

                // This is the email additional field, separate from the designer's mail-address
                // text box, which gets no validation here.
                Control mailEditor = GetAdditionalFieldEditorOrNull("email", panelFields);
                if (IsCheckedField(mailEditor.Name) 
                    && !ValidateEditorValue(mailEditor, EditorContext.SaveChanges))
                    return false;

                // YesToAll saves every later organization without asking. NoToAll stops asking and
                // skips those that already hold data. numberEditOrg counts successful saves for
                // the final report.
                bool flagYesForAllShowMessageBox = false;
                bool flagNoForAllShowMessageBox = false; 
                int numberEditOrg = 0;
                foreach (Organization organization in Documents)
                {
                    #region итерация по документам для редактирования

                    bool isPositiveResult = false;
                    // Names of the ticked fields for which this organization already holds a
                    // value, used both to decide whether to ask and for the prompt text.
                    List<string> names = IsExistDataInEditField(organization);

                    string textForMessageBoxCheckExistData = String.Format("Для организации ’{0} - {1}’ уже присутствуют значения в реквизитах: '{2}'. Обновить данные организации?", 
                        organization.Okpo, organization.GetShortName(), names.JoinString("','"));

                    #region проверка наличия данных в редактируемом поле

                    // Organizations with nothing to overwrite are saved without a prompt.
                    if (names.Count > 0)
                    {
                        if (flagYesForAllShowMessageBox == false && flagNoForAllShowMessageBox == false)
                        {
                            switch (MessageBoxEx.MessageBoxEx.ShowMessageBoxEx(textForMessageBoxCheckExistData, "Групповое изменение параметров организации", MessageBoxExIcon.Warning, MessageBoxExButtons.YesNoAll, null))
                            { 
                                //Да для всех
                                case MessageBoxExResult.YesToAll:
                                    isPositiveResult = SaveOrganization(organization);
                                    if (isPositiveResult)
                                        numberEditOrg++;
                                    flagYesForAllShowMessageBox = true;
                                    break;

                                // Нет для всех
                                case MessageBoxExResult.NoToAll:
                                    flagNoForAllShowMessageBox = true;
                                    break;

                                // Да только для этой
                                case MessageBoxExResult.Yes:
                                    isPositiveResult = SaveOrganization(organization);
                                    if (isPositiveResult)
                                        numberEditOrg++;
                                    break;

                                // Нет только для этой
                                case MessageBoxExResult.No:
                                    // Skipping this organization counts as success so the loop
                                    // goes on.
                                    isPositiveResult = true;
                                    break;

                                // выход и закрытие формы
                                case MessageBoxExResult.Cancel:
                                    // Cancel reports 0 edited records and returns false, so no
                                    // commit or refresh follows.
                                    MessageBox.Show(String.Format("Отредактированы данные по 0 из {0} записей.", Documents.Count),
                                        "Результат групповой корректировки",
                                        MessageBoxButtons.OK);
                                    return false;
                            }
                        }
                        else if (flagYesForAllShowMessageBox)
                        {
                            // After YesToAll, organizations with existing data are saved without
                            // asking; after NoToAll neither branch runs and they are skipped.
                            isPositiveResult = SaveOrganization(organization);
                            if (isPositiveResult)
                                numberEditOrg++;
                        }
                    }
                    else
                    {
                        isPositiveResult = SaveOrganization(organization);
                        if (isPositiveResult)
                            numberEditOrg++;
                    }

                    // A false result ends the whole save unless NoToAll was chosen. Once that flag
                    // is set, neither a skipped organization nor a failed save stops the loop.
                    if (!isPositiveResult && !flagNoForAllShowMessageBox)
                    {
                        return false;
                    }

                    #endregion

                    #endregion
                }
                // The context is committed only when this part owns it and at least one
                // organization was saved.
                if (_separateContext && numberEditOrg > 0) _context.SaveChanges();

                MessageBox.Show(String.Format("Отредактированы данные по {0} из {1} записей.", numberEditOrg, Documents.Count),
                                "Результат групповой корректировки",
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Information);
                // The list is refreshed only when the organization master view is the current one.
                if ((Program.MainWindow.MasterDetail.CurrentView.MasterControl is Controls.OrganizationMasterDetail))
                {
                    Program.MainWindow.MasterDetail.CurrentView.RefreshCollectionView();
                }
                // Cleared after a completed save so closing does not ask to save again.
                IsModified = false;
                return true;
            }
        }

        /// <summary>
        /// Lists the ticked fields for which the organization already has a value. For checkbox
        /// fields it lists those whose stored value differs from the checkbox state, rather than
        /// those that are non-empty.
        /// </summary>
        private List<string> IsExistDataInEditField(Organization organization)
        {
            List<string> editedField = new List<string>();

            if (checkBoxName.Checked && !String.IsNullOrEmpty(organization.ShortName))
            {
                editedField.Add("Наименование");
            }

            if (checkBoxMail.Checked && !String.IsNullOrEmpty(organization.MailAddress))
            {
                editedField.Add("Почтовый адрес");
            }

            if (checkBoxComment.Checked && !String.IsNullOrEmpty(organization.Comment))
            {
                editedField.Add("Комментарий");
            }

            if (checkBoxPackageNum.Checked && !String.IsNullOrEmpty(organization.PackageNum))
            {
                editedField.Add("Пачка по умолчанию");
            }
            
            foreach (CheckedRowControl fieldEditor in _fieldEditorMapToCheckedRowControls.Where(c => c.CheckedField != null && c.CheckedField.Checked))
            {
                // First throws if a ticked row's code is missing from _fields; each row was placed
                // from a field in that list.
                AdditionalInfoField fieldInfo = _fields.First(c => c.Code == fieldEditor.CodeField);
                Control editor = GetAdditionalFieldEditorOrNull(fieldInfo.Code, panelFields);
                if (fieldInfo.Multiple)
                {
                    // Multi-value fields count as filled when at least one value is stored.
                    if (organization.GetMultipleFieldValues(fieldInfo).Count > 0)
                        editedField.Add(fieldInfo.Name);
                }
                else if (editor is TextBox)
                {
                    if (!String.IsNullOrEmpty(organization[fieldInfo])) editedField.Add(fieldInfo.Name);
                }
                else if (editor is CheckBox)
                {
                    if (organization[fieldInfo] != AdditionalInfoFieldValue.ConvertBoolToStrRepr(((CheckBox) editor).Checked))
                        editedField.Add(fieldInfo.Name);
                }
            }

            return editedField;
        }

        private Boolean SaveOrganization(Organization organization)
        {
            // Persisted organizations (Id > 0) are merged into this session, and the edits go to
            // the merged instance. New ones are edited directly.
            Organization org = organization.Id > 0
                ? (Organization) _context.Session.Merge(organization)
                : organization;
            // Built-in fields are overwritten only when their own checkbox is ticked, so unticked
            // values remain as they were on each organization.
            if (checkBoxName.Checked)
                org.ShortName = textBoxName.Text;

            if (checkBoxMail.Checked)
                org.MailAddress = _mailTextBox.Text;

            if (checkBoxComment.Checked)
                org.Comment = _commentText.Text;

            if (checkBoxPackageNum.Checked)
                org.PackageNum = _packageNum.Text;
 
            foreach (AdditionalInfoField field in _fields)
            {
                Control editor = GetAdditionalFieldEditorOrNull(field.Code, panelFields);
                // Additional fields are written only when their row is ticked; fields without an
                // editor are skipped.
                if (editor != null && IsCheckedField(editor.Name)) SetAdditionalFieldValueFromEditorToField(org, editor, field);
            }

            // Validation failures are shown to the user and reported as false; any other exception
            // propagates to the caller.
            try
            {
                org.Save(_context.Session);
            }
            catch (ValidationFailedException vex)
            {
                UserNotifications.ShowErrorMessage(ParentForm.Owner, vex.Message,
                                                   ErrorCaptionSaveOrganization, null);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Matches by editor name against ticked rows only. The four built-in fields never match
        /// because they are not in the list.
        /// </summary>
        private Boolean IsCheckedField(string name)
        {
            return _fieldEditorMapToCheckedRowControls.Any(c => c.CheckedField != null && c.CheckedField.Checked && c.Editor.Name.Equals(name));
        }

        /// <summary>
        /// Does nothing; the group editor behaves the same in every mode.
        /// </summary>
        public void SetPartMode(ManagedFormMode mode)
        {
        }

        public string GetCloseConfirmationMessage()
        {
            // Text shown when the part is closed with unsaved changes.
            return "Введенные данные не сохранены.\nСохранить?";
        }

        public event EventHandler CaptionChanged;

        /// <summary>
        /// Required-field errors use their own provider and icon, and validation errors use the
        /// other. Any other error type throws.
        /// </summary>
        internal override ErrorProvider GetErrorProvider(ErrorType errorType)
        {
            switch (errorType)
            {
                case (ErrorType.FieldRequiredError):

                    // Set on each request, so required-field icons stop blinking despite the
                    // designer's AlwaysBlink setting.
                    errorProviderRequiredValue.BlinkStyle = ErrorBlinkStyle.NeverBlink;
                    return errorProviderRequiredValue;
                case (ErrorType.ValidationError):
                    return errorProviderValidation;
                default:
                    throw new ArgumentOutOfRangeException("errorType");
            }
        }

        /// <summary>
        /// Ctrl+S saves as accepted and Ctrl+W acts as Cancel. In both cases the key is still
        /// passed to the base handler, whatever the save returns.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            if (keyData == (Keys.S | Keys.Control))
            {
                SaveChanges(true);
            }
            if (keyData == (Keys.W | Keys.Control))
            {
                cancelBtn_Click(this, new EventArgs());
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }
    }
}
