/*
 * A WinForms control for creating or editing one organization. It has fixed boxes for the name,
 * OKPO, mail address, comment and package number, and a scrolling panel of additional info fields
 * that are laid out one below another. The constructor wires the boxes and registers the required
 * ones. Document must be set before SetPartMode, because Wizard and Editor mode load the values
 * and rebuild the per-editor validators through fillTextBoxValues. SaveChanges runs mode-specific
 * and common validation, then copies every editor into the organization (the session-merged copy
 * when it already has an Id) and saves it. After a successful save it reloads the organization
 * master list and selects the organization.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Business;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Data;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Model;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Configuration;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Misc;
using Draveno.Cyrovel.Velbevo.OfflineApplication.UI.Helpers;
using Draveno.Cyrovel.Velbevo.OfflineApplication.UI.MasterDetail.Controls;
using Draveno.Cyrovel.Velbevo.OfflineApplication.UI.Windows;
using OfflineApplication.Business.Validation;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.UI.MasterDetail.WindowControls
{
	/// <summary>
	/// Several members used here come from OrganizationEditorPartBase and are not declared in this
	/// class: _requiredEditorNameToFieldEditorMap, _validators, _fields, _context,
	/// _separateContext, IsModified and the editor lookup helpers. Both the required map and the
	/// validators are keyed by the editor control's Name.
	/// </summary>
	public class OrganizationEditorPart : OrganizationEditorPartBase , IManagedFormContent, IManagedForm
	{
        /// <summary>
        /// The organization being edited; it stays null until Document is set. Caption, SaveChanges
        /// and the Wizard branch of SetPartMode check for null.
        /// </summary>
        private Organization _organization;

		#region Construction
		/// <summary>
		/// The optional context is passed straight to the base class, which supplies _context for
		/// saving.
		/// </summary>
		public OrganizationEditorPart(OfflineDbSessionContext context = null)
            : base(context)
		{
			InitializeComponent();
			// All five fixed text boxes share the base TextChanged handler, so any edit to them
			// goes through the same change path.
			textBoxName.TextChanged += OnTextBoxTextChanged;
			textBoxOkpo.TextChanged += OnTextBoxTextChanged;
		    _mailTextBox.TextChanged += OnTextBoxTextChanged;
		    _commentText.TextChanged += OnTextBoxTextChanged;
            _packageNum.TextChanged += OnTextBoxTextChanged;

			// Name and OKPO are always registered as required. The Russian description is what
			// SaveChanges lists when a required field is empty.
			_requiredEditorNameToFieldEditorMap.Add(textBoxName.Name, new FieldEditor(textBoxName, "Наименование"));
		    _requiredEditorNameToFieldEditorMap.Add(textBoxOkpo.Name, new FieldEditor(textBoxOkpo, "ОКПО"));
            // The package number box and its label are shown only in TogsSpec and Rogs mode.
            if (OfflineConfiguration.Default.Mode != OfflineApplicationMode.TogsSpec && OfflineConfiguration.Default.Mode != OfflineApplicationMode.Rogs)
            {
		        _packageNum.Visible = false;
		        PackageDefault.Visible = false;
            }
            // The additional fields get a left edge 5 pixels left of the name box; with the
            // designer value of 223 that is 218.
            InitializeAditionalInfoFields(textBoxName.Left - 5);
		}
		#endregion

		#region AdditionalfieldsManagement

		/// <summary>
		/// Физическая компановка доп полей
		/// </summary>
        internal override void OrganizeControlInPanel(AdditionalInfoField field, int rightBorder, ref int lastY)
		{
            // Outside TogsSpec mode these three fields get no label and no editor. Later lookups
            // for them return null, so IsChildOrgEdited is false and their stored values are
            // neither loaded nor overwritten.
            if (OfflineConfiguration.Default.Mode != OfflineApplicationMode.TogsSpec)
            {
                if (field.Code == "head_org_okpo" || field.Code == "is_child_org" || field.Code == "service_attr_codes")
                {
                    return;
                }
            }
            // Multiple fields advance lastY inside CreateMultipleValueFieldEditor; single fields
            // advance it in PlaceSingleValueFieldEditor.
            Control editor = field.Multiple
							 ? PlaceMultiValueFieldEditor(field, ref lastY, rightBorder)
							 : PlaceSingleValueFieldEditor(field, ref lastY, rightBorder);                            

            // Required additional fields join the same map as name and OKPO, described by the
            // field's display name.
            if (Organization.IsRequiredAdditionalField(field.Code))
            {
                _requiredEditorNameToFieldEditorMap.Add(editor.Name, new FieldEditor(editor, field.Name));
                
            }

		    // The head organization OKPO editor's name is remembered so HasRequiredFieldError can
		    // treat it as optional unless the child-organization box is checked.
		    if (field.Code == "head_org_okpo")
		    {
                _editorNameHeadOrgOkpo = FormFieldEditorControlName(field);
		    }
            

		}

		/// <summary>
		/// Wraps the OKPO box's Enabled flag; SetPartMode uses it to unlock OKPO in the wizard when
		/// the organization has none.
		/// </summary>
		public bool IsOkpoEditingEnabled
		{
			get { return textBoxOkpo.Enabled; }
			set { textBoxOkpo.Enabled = value; }
		}
        /// <summary>
        /// True only when an is_child_org checkbox was created and is checked, so it is always
        /// false outside TogsSpec mode.
        /// </summary>
        private bool IsChildOrgEdited
        {
            get
            {
                var editor = GetAdditionalFieldEditorOrNull<CheckBox>("is_child_org", panelFields);
                return editor != null && editor.Checked;
            }
        } 

		/// <summary>
		/// Non-TextBox senders are ignored. The field is found by comparing the editor's
		/// accessibility name with the field's display Name, not its Code, and the match is
		/// validated in the LostFocus context.
		/// </summary>
		internal override void textBox_Leave(object sender, EventArgs e)
		{
			TextBox editor = sender as TextBox;
		    if (editor != null && editor.AccessibilityObject != null)
		    {
		        var nameOfSender = editor.AccessibilityObject.Name;
		        var field = _fields.FirstOrDefault(c => c.Name == nameOfSender);
                if (field != null)
                {
                    CustomValidate(editor, field, EditorContext.LostFocus);
                }
		    }
		}

		/// <summary>
		/// размещает особо сложные (множественные) доп. поля
		/// </summary>
		/// <param name="field"></param>
		/// <param name="lastY"></param>
		/// <param name="rightBorder"></param>
		private Control PlaceMultiValueFieldEditor(AdditionalInfoField field, ref int lastY, int rightBorder)
		{
            // The label goes at the current lastY without moving it; the multi-value editor
            // creator moves lastY by its own height.
            placeFieldLabel(field, lastY, rightBorder);

            var multiEditor = CreateMultipleValueFieldEditor(field, ref lastY, textBoxName);
            panelFields.Controls.Add(multiEditor);
		    return multiEditor;
		}

        /// <summary>
        /// Subscribed to each multi-value editor's Adding event when values are loaded. A candidate
        /// value is checked only if a validator is registered under that editor's name. A non-null
        /// message both shows the icon and cancels the addition; a null message sets an empty
        /// error, which clears the icon.
        /// </summary>
        private void onMultiControlAdding(object sender, CancelAdditionEventArgs e)
        {
            var multiEditor = sender as AddFieldMultiValueEditorPart;
            if (multiEditor != null && _validators.ContainsKey(multiEditor.Name))
            {
                string errorMessage = _validators[multiEditor.Name].ValidateValue(e.Value);
                errorProviderValidation.SetError(multiEditor, errorMessage ?? string.Empty);
                errorProviderValidation.SetIconAlignment(multiEditor, ErrorIconAlignment.TopRight);
                errorProviderValidation.SetIconPadding(multiEditor, EditorErrorIconPadding);
                errorProviderValidation.BlinkStyle = ErrorBlinkStyle.BlinkIfDifferentError;
                if (errorMessage != null) e.Cancel = true;
            }
        }

		/// <summary>
		/// размещает простые доп. поля
		/// </summary>
		/// <param name="field"></param>
		/// <param name="lastY"></param>
		/// <param name="rightBorder"></param>
        private Control PlaceSingleValueFieldEditor(AdditionalInfoField field, ref int lastY, int rightBorder)
		{                
            // The label sits at lastY, and the editor is created at the same row, aligned to the
            // name box.
            Label label = placeFieldLabel(field, lastY, rightBorder);

		    Control editor = CreateSingleValueFieldEditor(field, lastY, textBoxName);
            panelFields.Controls.Add(editor);

			lastY += ((label.PreferredHeight > 22 ? label.PreferredHeight : 22) + 4);
		    return editor;
		}

        /// <summary>
        /// Labels are aligned with the name label. When the label is wider than rightBorder, its
        /// text is rewrapped by WordWrapHelper at 35, which makes it taller and so enlarges the row
        /// in PlaceSingleValueFieldEditor.
        /// </summary>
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
            if (label.PreferredWidth > rightBorder)
            {
                label.Text = WordWrapHelper.WordWrap(field, 35);
            }
            panelFields.Controls.Add(label);
            return label;
        }

		#endregion

		#region IManagedFormContent Members
		/// <summary>
		/// Получает значение, указывающее заголовок.
		/// </summary>
		/// <value></value>
		public string Caption
		{
			get
			{
				// An organization with Id 0 is treated as new. Otherwise the caption embeds the
				// organization's string form.
				if (_organization != null && _organization.Id != 0)
					return String.Format("Организация {0}", _organization);
				return "Создание организации";
			}
		}

		/// <summary>
		/// Получает или задает документ.
		/// </summary>
		/// <value></value>
		public IDocumentObject Document
		{
			get { return _organization; }
			set
			{
				// Anything that is not an Organization, null included, is rejected with
				// ArgumentException, so a successful set always leaves _organization non-null.
				var organization = value as Organization;
				if (organization == null)
				{
					throw new ArgumentException("Передан объект не типа Organization", "value");
				}
				_organization = organization;
			}
		}

		/// <summary>
		/// Сохраняет изменения
		/// </summary>
		public override bool SaveChanges(bool isChangeAccepted)
		{
			// Declining the changes or having no organization counts as success, and nothing is
			// written.
			if (!isChangeAccepted)
				return true;

			if (_organization == null)
				return true;

            // The required-field, head-OKPO and OKATO-by-TOGS checks run only in TogsSpec mode.
            if (OfflineConfiguration.Default.Mode == OfflineApplicationMode.TogsSpec)
            {
                string errorMessage;

                bool hasError = false;
                StringBuilder sbErrorMessage = new StringBuilder("Поля, обязательные к заполнению:" + System.Environment.NewLine);
                // The loop visits every required editor before reporting. Each empty one gets the
                // required-field icon, and all their names are collected into one scrollable
                // message.
                foreach (var requiredEditor in _requiredEditorNameToFieldEditorMap.Values)
                {
                    if (HasRequiredFieldError(requiredEditor.Editor))
                    {
                        SetError(requiredEditor.Editor, ErrorMessageFieldIsRequired, ErrorType.FieldRequiredError);
                        sbErrorMessage.AppendFormat("'{0}'" + System.Environment.NewLine, requiredEditor.Description);
                        if (!hasError)
                            hasError = true;
                    }
                }
                if (hasError)
                {
                    UserNotifications.ShowScrollableErrorMessage(ParentForm.Owner, sbErrorMessage.ToString(), ErrorCaptionSaveOrganization);
                    return false;
                }

                // For a child organization with a head OKPO entered, the two OKPO values must
                // differ. An empty head OKPO skips the comparison.
                if (IsChildOrgEdited)
                {
                    IDictionary<string, AdditionalInfoField> dict = Organization.GetAdditionalFieldCodeToFieldMap();
                    string okpo = textBoxOkpo.Text;
                    string parentOkpo = GetAdditionalFieldEditorOrNull<TextBox>("head_org_okpo", panelFields).Text;
                    if (!string.IsNullOrEmpty(parentOkpo))
                    {
                        if (okpo == parentOkpo)
                        {
                            UserNotifications.ShowErrorMessage(ParentForm.Owner,
                                                               string.Format("Значения полей '{0}' и '{1}' должны быть различны.", "ОКПО", dict["head_org_okpo"].Name),
                                                               ErrorCaptionSaveOrganization,
                                                               null);
                            return false;
                        }
                    }
                }
                // The check runs only when both OKATO editors exist. Their texts are passed in the
                // order okato then okato_reg, together with the configured TOGS number. A failure
                // marks both editors with the validation icon.
                var controls = new List<Control> { GetAdditionalFieldEditorOrNull("okato", panelFields), GetAdditionalFieldEditorOrNull("okato_reg", panelFields) };
                var togsNumber = OfflineConfiguration.Default.TogsNumber;
                if (controls.All(c => c != null))
                {
                    errorMessage = Organization.ValidateOkatoByTogsNumber(controls.Select(c => c.Text).ToArray(), togsNumber);
                    if (!String.IsNullOrEmpty(errorMessage))
                    {
                        controls.ForEach(editor => SetError(editor, errorMessage, ErrorType.ValidationError));
                        UserNotifications.ShowScrollableErrorMessage(ParentForm.Owner, errorMessage, ErrorCaptionSaveOrganization);
                        return false;
                    }
                }
            }

			// These validations run in every mode, in this order; the first failure stops the
			// save.
			if (!ValidateEditorValue(textBoxOkpo, EditorContext.SaveChanges)) return false;

		    if (!ValidateEditorValue(GetAdditionalFieldEditorOrNull("okato", panelFields), EditorContext.SaveChanges))
		        return false;

		    if (!ValidateEditorValue(GetAdditionalFieldEditorOrNull("oktmo", panelFields), EditorContext.SaveChanges))
		        return false;

			// OKATO of registration is checked only when OKATO is filled. CustomValidate may offer
			// to copy OKATO into it or to pad it to 8 characters.
			if (!String.IsNullOrEmpty(GetAdditionalFieldEditorOrNull("okato", panelFields).Text))
			{
				var okatoRegEditor = GetAdditionalFieldEditorOrNull("okato_reg", panelFields);
				if (!CustomValidate(okatoRegEditor, Organization.GetAdditionalFieldCodeToFieldMap()["okato_reg"], EditorContext.SaveChanges))
					return false;
			}

			// The same applies to OKTMO of registration, which must then be exactly 11 digits.
			if (!String.IsNullOrEmpty(GetAdditionalFieldEditorOrNull("oktmo", panelFields).Text))
			{
				var oktmoRegEditor = GetAdditionalFieldEditorOrNull("oktmo_reg", panelFields);
				if (!CustomValidate(oktmoRegEditor, Organization.GetAdditionalFieldCodeToFieldMap()["oktmo_reg"], EditorContext.SaveChanges))
					return false;
			}

            if (!ValidateEditorValue(GetAdditionalFieldEditorOrNull("email", panelFields), EditorContext.SaveChanges))
                return false;

			// A persisted organization (Id > 0) is merged into the session, and the values are
			// written to the instance Merge returns. A new one is filled and saved as is.
			var organization = _organization.Id > 0 ? (Organization) _context.Session.Merge(_organization) : _organization;
			organization.Okpo = textBoxOkpo.Text;
			organization.ShortName = textBoxName.Text;
			organization.MailAddress = _mailTextBox.Text;
			organization.Comment = _commentText.Text;
            organization.PackageNum = _packageNum.Text;

			// Only fields with an editor are copied, so fields skipped in layout keep their stored
			// values.
			foreach (var field in _fields)
			{
				Control additionalFieldEditor = GetAdditionalFieldEditorOrNull(field.Code, panelFields);
				if(additionalFieldEditor != null)
				{
					SetAdditionalFieldValueFromEditorToField(organization, additionalFieldEditor, field);				                
				}				
			}

			// Save registers the organization in the session. The context commits here only when
			// this control owns a separate context; otherwise committing is left to the context's
			// owner. Only ValidationFailedException is turned into a message; other exceptions
			// propagate.
			try
			{
				organization.Save(_context.Session);
				if(_separateContext)
				{
					_context.SaveChanges();
				}
			}
			catch(global::OfflineApplication.Business.Validation.ValidationFailedException ex)
			{
			    UserNotifications.ShowErrorMessage(ParentForm.Owner, ex.Message, ErrorCaptionSaveOrganization, null);
				return false;
			}

			// The list is reloaded only when the current master view is an organization list.
			var masterDetail = Program.MainWindow.MasterDetail.CurrentView.MasterControl as OrganizationMasterDetail;
			if (masterDetail != null)
			{
				//Нужно, чтобы после сохранения отобразилась новая организация.
				//Не факт, что в фильтре нет ограничений и новая организация соответствует условиям выборки, 
				//поэтому перезагружаем коллекцию
				Program.MainWindow.MasterDetail.CurrentView.RefreshCollectionView();
				Program.MainWindow.MasterDetail.CurrentView.SetSelectedObject(_organization);
			}
			// The modified flag is cleared only after a successful save, so the control still
			// counts as unsaved after any failed check.
			IsModified = false;
			return true;
		}

        /// <summary>
        /// Outside TogsSpec, and for editors not in the required map, there is never a
        /// required-field error. Otherwise an empty editor is an error, except the head OKPO editor
        /// while the child-organization box is unchecked.
        /// </summary>
        internal override bool HasRequiredFieldError(Control editor)
        {
            if (OfflineConfiguration.Default.Mode != OfflineApplicationMode.TogsSpec)
                return false;

            if (!_requiredEditorNameToFieldEditorMap.ContainsKey(editor.Name))
                return false;

            //В случае согласования в целом ОКПО головной организации это независимое поле
            return !(editor.Name == _editorNameHeadOrgOkpo && !IsChildOrgEdited) && !IsEditorFilled(editor);
        }

		/// <summary>
		/// Задает режим отображения формы.
		/// </summary>
		/// <param name="mode"></param>
		public void SetPartMode(ManagedFormMode mode)
		{
			// Wizard silently does nothing without an organization, and unlocks OKPO if it was
			// locked and the organization has no OKPO. Editor always loads the values, so it
			// throws when no organization is set, and then locks OKPO. Viewer disables the whole
			// control without loading values. Values outside the enum throw
			// ArgumentOutOfRangeException.
			switch (mode)
			{
				case ManagedFormMode.Wizard:
					if (_organization == null) break;
					fillTextBoxValues();
					if(!IsOkpoEditingEnabled && string.IsNullOrEmpty(_organization.Okpo))
					{
						IsOkpoEditingEnabled = true;
					}
					break;
				case ManagedFormMode.Editor:
					fillTextBoxValues();
					textBoxOkpo.Enabled = false;				
					break;
				case ManagedFormMode.Viewer:
					Enabled = false;
					break;
				case ManagedFormMode.Undefined:
					break;
				default:
					throw new ArgumentOutOfRangeException("mode");
			}
		}

		/// <summary>
		/// Получает сообщение о закрытии формы.
		/// </summary>
		public string GetCloseConfirmationMessage()
		{
			// Id > 0 selects the wording for unsaved changes to an existing organization;
			// otherwise the wording is for one never saved.
			if (_organization.Id > 0)
			{
				return string.Format("Изменения сделанные в организации {0} не сохранены.\nСохранить?", _organization);
			}
			return string.Format("Организация {0} не сохранена.\nСохранить?", _organization);
		}

		/// <summary>
		/// Сигнализирует об изменении заголовка формы.
		/// </summary>
		public event EventHandler CaptionChanged;
		#endregion

		/// <summary>
		/// Заполняет текстбоксы значениями из документа
		/// </summary>
		private void fillTextBoxValues()
		{
			// Validators are cleared first so that reloading rebuilds them rather than adding
			// twice under the same editor name. The OKPO validator is registered only outside
			// TogsSpec and Rogs.
			Organization org = _organization;
			if (org == null) throw new InvalidOperationException("Не установлена Организация для редактирования");
			_validators.Clear();
			textBoxName.Text = org.ShortName;
			textBoxOkpo.Text = org.Okpo;
		    _mailTextBox.Text = org.MailAddress;
		    _commentText.Text = org.Comment;
		    _packageNum.Text = org.PackageNum;
			IValueValidator validator = org.GetFieldValidator("ShortName", null);
			if (validator != null)
			{
				_validators.Add(textBoxName.Name, validator);
			}
            if (OfflineConfiguration.Default.Mode != OfflineApplicationMode.TogsSpec && OfflineConfiguration.Default.Mode != OfflineApplicationMode.Rogs)
            {
                validator = org.GetFieldValidator("Okpo", null);
                if (validator != null)
                {
                    _validators.Add(textBoxOkpo.Name, validator);
                }
            }
			// Validators and values are set only for fields whose editor exists. Validators are
			// looked up by the property name "AdditionalInfoFieldValue" plus the field code.
			foreach (AdditionalInfoField field in _fields)
			{
				Control additionalFieldEditor = GetAdditionalFieldEditorOrNull(field.Code, panelFields);
				if (additionalFieldEditor != null)
				{
					validator = org.GetFieldValidator("AdditionalInfoFieldValue", field.Code);
					if (validator != null)
					{
						_validators.Add(additionalFieldEditor.Name, validator);
					}
				    SetAdditionalFieldValueFromFieldToEditor(field, additionalFieldEditor);
				}
			}
            // The head OKPO editor is enabled only when the stored is_child_org value is exactly
            // "1".
            AdditionalInfoFieldValue childOrgEdit = org["is_child_org"];
		    bool isChildOrg = childOrgEdit != null && childOrgEdit.Value == "1";
            TextBox parentOkpoEditor = GetAdditionalFieldEditorOrNull<TextBox>("head_org_okpo", panelFields);
            if (parentOkpoEditor != null)
            {
                ChangeEditorEnableStatus(parentOkpoEditor, isChildOrg);
            }
		    // Setting the Text values above raises the TextChanged handlers, so the flag is
		    // cleared last to leave a freshly loaded editor unmodified.
		    IsModified = false;
		}

		/// <summary>
		/// Пользовательская логика валидации значений полей организаций
		/// </summary>
		private bool CustomValidate(Control editor, AdditionalInfoField field, EditorContext editorContext)
		{
			// result becomes false only in the OKTMO-of-registration branch. The OKATO branch
			// prompts whenever the text is shorter than 8 characters, including when it is empty.
			var result = true;
			if ((field.Code == "okato") && (editor.Text.Length < 8))
			{
				if (MessageBox.Show(string.Format("Поле '{0}' меньше обязательных {1} символов. Дополнить значение нулями справа?", field.Name, 8), "Запрос на изменение значения", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
				{
					var zero = GenerateZero(8);
					var s = editor.Text + zero;
					// The text is extended with GenerateZero(8) and cut to 8 characters, so the
					// padded value is never longer than 8.
					editor.Text = s.Substring(0, 8);
				}
			}
			else if (field.Code == "okato_reg")
			{
				// When OKATO of registration is empty and OKATO is filled, the user is offered a
				// copy. When it is filled but shorter than 8, the user is offered the same
				// right-padding as OKATO.
				AdditionalInfoField sourceField = Organization.GetAdditionalInfoFieldsCache().First(c => c.Code == "okato");
				var sourceEditorText = GetAdditionalFieldEditorOrNull<TextBox>("okato", panelFields).Text;
				if (!String.IsNullOrEmpty(sourceEditorText) && String.IsNullOrEmpty(editor.Text))
				{
					if (MessageBox.Show(string.Format("Поле '{0}' не заполнено. Записать в него значение из поля '{1}'?", field.Name, sourceField.Name), "Запрос на изменение значения", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
					{
						editor.Text = sourceEditorText;
					}
				}
				//Не проверяем на 2-ной уровень вложенности, т.к. окато регистрации зависит от окато, но не наоборот
                else if (!string.IsNullOrEmpty(editor.Text))
                {
                    if (editor.Text.Length < 8)
                    {
                        if (MessageBox.Show(string.Format("Поле '{0}' меньше обязательных {1} символов. Дополнить значение нулями справа?", field.Name, 8), "Запрос на изменение значения", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                        {
                            var zero = GenerateZero(8);
                            var s = editor.Text + zero;
                            editor.Text = s.Substring(0, 8);
                        }
                    }
                }
			}
			else if (field.Code == "oktmo_reg")
			{
				// When OKTMO of registration is empty and OKTMO is filled, the user is offered a
				// copy. A filled value must be all digits and exactly 11 long; for example,
				// "1234567890" (10 digits) is refused.
				AdditionalInfoField sourceField = Organization.GetAdditionalFieldCodeToFieldMap()["oktmo"];
				var sourceEditorText = GetAdditionalFieldEditorOrNull<TextBox>("oktmo", panelFields).Text;
				if (!String.IsNullOrEmpty(sourceEditorText) && String.IsNullOrEmpty(editor.Text))
				{
					if (MessageBox.Show(string.Format("Поле '{0}' не заполнено. Записать в него значение из поля '{1}'?", field.Name, sourceField.Name), "Запрос на изменение значения", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
					{
						editor.Text = sourceEditorText;
					}
				}
				else if (!String.IsNullOrEmpty(editor.Text))
				{
					if (editor.Text.Any(c => !Char.IsDigit(c)) || editor.Text.Length != 11)
					{
						UserNotifications.ShowErrorMessage(string.Format("Код ОКТМО по месту регистрации должен содержать только цифры, {0} знаков.", 11), "Запрос на изменение значения", null);
						result = false;
					}
				}
			}
			// The && short-circuits: after a failed OKTMO-of-registration check,
			// ValidateEditorValue is not run for that editor.
			return result && ValidateEditorValue(editor, editorContext);
		}

        /// <summary>
        /// Multi-value editors get the list of values. For the selection text box, an empty list is
        /// passed as null. An unsupported multi-value editor type throws NotImplementedException.
        /// </summary>
        private void SetAdditionalFieldValueFromFieldToEditor(AdditionalInfoField field, Control editor)
        {
            if (field.Multiple)
            {
                if (editor is AddFieldMultiValueEditorPart)
                {
                    var addFieldControl = (AddFieldMultiValueEditorPart)editor;
                    addFieldControl.Values = _organization.GetMultipleFieldValues(field);
                    addFieldControl.Adding += onMultiControlAdding;
                }
                else if (editor is TextBoxWithSeparateSelection)
                {
                    var textbox = (TextBoxWithSeparateSelection)editor;
                    IList<string> values = _organization.GetMultipleFieldValues(field);
                    textbox.SelectedData = GetCodeAttributesRawRepresentation(values.Count == 0 ? null : values);
                }
                else
                    throw new NotImplementedException(string.Format("Необрабатываемый тип редактора множественного поля: '{0}'",
                                                                       editor.GetType().Name));
            }
            else
            {
                // A null single value leaves the editor untouched. A checkbox accepts only values
                // that IsBooleanValue allows, throwing FormatException otherwise, and is checked
                // only for "1". Editor types other than TextBox and CheckBox are skipped.
                if (_organization[field] != null)
                {
                    string value = _organization[field];
                    if (editor is TextBox)
                    {
                        ((TextBox) editor).Text = value;
                    }
                    else if (editor is CheckBox)
                    {
                        CheckBox chBox = (CheckBox) editor;
                        if (!AdditionalInfoFieldValue.IsBooleanValue(value))
                        {
                            throw new FormatException(string.Format("Неверное значение для поля '{0}' бульевого типа", field.Name));
                        }
                        chBox.Checked = value == "1";
                    }
                }
            }
        }

        /// <summary>
        /// This is the reverse of SetAdditionalFieldValueFromFieldToEditor. Text boxes store their
        /// raw text, and checkboxes store the string form from ConvertBoolToStrRepr. Single-value
        /// editors of any other type are ignored, while unknown multi-value editors throw.
        /// </summary>
        private static void SetAdditionalFieldValueFromEditorToField(Organization org, Control editor, AdditionalInfoField field)
        {
            if (field.Multiple)
            {
                if (editor is AddFieldMultiValueEditorPart)
                    org.SetMultipleFieldValues(field,((AddFieldMultiValueEditorPart) editor).Values);
                else if(editor is TextBoxWithSeparateSelection)
                    org.SetMultipleFieldValues(field, GetCodeAttributesFriendlyRepresentation(((TextBoxWithSeparateSelection) editor).SelectedData));
                else
                    throw new NotImplementedException(string.Format("Необробатываемый тип редактора множественного поля: '{0}'",
                                                                   editor.GetType().Name));
            }
            else if (editor is TextBox)
            {
                org[field] = editor.Text;
            }
            else if (editor is CheckBox)
            {
                org[field] = AdditionalInfoFieldValue.ConvertBoolToStrRepr(((CheckBox)editor).Checked);
            }


        }

        /// <summary>
        /// The required-field provider is forced to never blink each time it is handed out. The
        /// validation provider keeps its current style, which onMultiControlAdding may have changed
        /// to BlinkIfDifferentError.
        /// </summary>
        internal override ErrorProvider GetErrorProvider(ErrorType errorType)
        {
            switch (errorType)
            {
                case ErrorType.FieldRequiredError:
                    errorProviderRequiredValue.BlinkStyle = ErrorBlinkStyle.NeverBlink;
                    return errorProviderRequiredValue;
                case ErrorType.ValidationError:
                    return errorProviderValidation;
                default:
                    throw new ArgumentOutOfRangeException("errorType");
            }
        }

		#region Component Designer generated code

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private IContainer components = null;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// The container holds both error providers, so disposing it releases them along with
			// the control.
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(OrganizationEditorPart));
            this.textBoxOkpo = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.textBoxName = new System.Windows.Forms.TextBox();
            this._nameLbl = new System.Windows.Forms.Label();
            this.panelFields = new System.Windows.Forms.Panel();
            this.errorProviderValidation = new System.Windows.Forms.ErrorProvider(this.components);
            this._commentText = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this._mailTextBox = new System.Windows.Forms.TextBox();
            this._mailAddr = new System.Windows.Forms.Label();
            this._splitterLbl = new System.Windows.Forms.Label();
            this._cancelBtn = new System.Windows.Forms.Button();
            this._saveBtn = new System.Windows.Forms.Button();
            this.errorProviderRequiredValue = new System.Windows.Forms.ErrorProvider(this.components);
            this.PackageDefault = new System.Windows.Forms.Label();
            this._packageNum = new System.Windows.Forms.TextBox();
            ((System.ComponentModel.ISupportInitialize)(this.errorProviderValidation)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.errorProviderRequiredValue)).BeginInit();
            this.SuspendLayout();
            // 
            // textBoxOkpo
            // 
            this.textBoxOkpo.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.textBoxOkpo.Location = new System.Drawing.Point(223, 29);
            this.textBoxOkpo.MaxLength = 20;
            this.textBoxOkpo.Name = "textBoxOkpo";
            this.textBoxOkpo.Size = new System.Drawing.Size(212, 20);
            this.textBoxOkpo.TabIndex = 4;
            this.textBoxOkpo.Leave += new System.EventHandler(this.textBoxOkpo_Leave);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(11, 32);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(38, 13);
            this.label2.TabIndex = 3;
            this.label2.Text = "&ОКПО";
            // 
            // textBoxName
            // 
            this.textBoxName.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.textBoxName.Location = new System.Drawing.Point(223, 3);
            this.textBoxName.MaxLength = 1024;
            this.textBoxName.Name = "textBoxName";
            this.textBoxName.Size = new System.Drawing.Size(212, 20);
            this.textBoxName.TabIndex = 2;
            // 
            // _nameLbl
            // 
            this._nameLbl.AutoSize = true;
            this._nameLbl.Location = new System.Drawing.Point(11, 6);
            this._nameLbl.Name = "_nameLbl";
            this._nameLbl.Size = new System.Drawing.Size(83, 13);
            this._nameLbl.TabIndex = 1;
            this._nameLbl.Text = "&Наименование";
            // 
            // panelFields
            // 
            this.panelFields.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.panelFields.AutoScroll = true;
            this.panelFields.Location = new System.Drawing.Point(-1, 94);
            this.panelFields.Name = "panelFields";
            this.panelFields.Size = new System.Drawing.Size(457, 480);
            this.panelFields.TabIndex = 7;
            // 
            // errorProviderValidation
            // 
            this.errorProviderValidation.BlinkStyle = System.Windows.Forms.ErrorBlinkStyle.AlwaysBlink;
            this.errorProviderValidation.ContainerControl = this;
            // 
            // _commentText
            // 
            this._commentText.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this._commentText.Location = new System.Drawing.Point(213, 601);
            this._commentText.MaxLength = 8192;
            this._commentText.Multiline = true;
            this._commentText.Name = "_commentText";
            this._commentText.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this._commentText.Size = new System.Drawing.Size(222, 47);
            this._commentText.TabIndex = 100;
            // 
            // label3
            // 
            this.label3.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(11, 601);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(77, 13);
            this.label3.TabIndex = 99;
            this.label3.Text = "Комментарий";
            // 
            // _mailTextBox
            // 
            this._mailTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this._mailTextBox.Location = new System.Drawing.Point(223, 55);
            this._mailTextBox.MaxLength = 1024;
            this._mailTextBox.Name = "_mailTextBox";
            this._mailTextBox.Size = new System.Drawing.Size(212, 20);
            this._mailTextBox.TabIndex = 6;
            // 
            // _mailAddr
            // 
            this._mailAddr.AutoSize = true;
            this._mailAddr.Location = new System.Drawing.Point(11, 58);
            this._mailAddr.Name = "_mailAddr";
            this._mailAddr.Size = new System.Drawing.Size(90, 13);
            this._mailAddr.TabIndex = 10;
            this._mailAddr.Text = "&Почтовый адрес";
            // 
            // _splitterLbl
            // 
            this._splitterLbl.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this._splitterLbl.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this._splitterLbl.Enabled = false;
            this._splitterLbl.Location = new System.Drawing.Point(0, 78);
            this._splitterLbl.Margin = new System.Windows.Forms.Padding(0);
            this._splitterLbl.Name = "_splitterLbl";
            this._splitterLbl.Size = new System.Drawing.Size(436, 2);
            this._splitterLbl.TabIndex = 11;
            // 
            // _cancelBtn
            // 
            this._cancelBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this._cancelBtn.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this._cancelBtn.Location = new System.Drawing.Point(360, 654);
            this._cancelBtn.Name = "_cancelBtn";
            this._cancelBtn.Size = new System.Drawing.Size(75, 31);
            this._cancelBtn.TabIndex = 101;
            this._cancelBtn.Text = "Отмена";
            this._cancelBtn.UseVisualStyleBackColor = true;
            this._cancelBtn.Click += new System.EventHandler(this.cancelBtn_Click);
            // 
            // _saveBtn
            // 
            this._saveBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this._saveBtn.DialogResult = System.Windows.Forms.DialogResult.OK;
            this._saveBtn.Location = new System.Drawing.Point(279, 654);
            this._saveBtn.Name = "_saveBtn";
            this._saveBtn.Size = new System.Drawing.Size(75, 31);
            this._saveBtn.TabIndex = 102;
            this._saveBtn.Text = "Сохранить";
            this._saveBtn.UseVisualStyleBackColor = true;
            this._saveBtn.Click += new System.EventHandler(this.saveBtn_Click);
            // 
            // errorProviderRequiredValue
            // 
            this.errorProviderRequiredValue.BlinkStyle = System.Windows.Forms.ErrorBlinkStyle.AlwaysBlink;
            this.errorProviderRequiredValue.ContainerControl = this;
            this.errorProviderRequiredValue.Icon = ((System.Drawing.Icon)(resources.GetObject("errorProviderRequiredValue.Icon")));
            // 
            // PackageDefault
            // 
            this.PackageDefault.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.PackageDefault.AutoSize = true;
            this.PackageDefault.Location = new System.Drawing.Point(11, 577);
            this.PackageDefault.Name = "PackageDefault";
            this.PackageDefault.Size = new System.Drawing.Size(112, 13);
            this.PackageDefault.TabIndex = 103;
            this.PackageDefault.Text = "Пачка по умолчанию";
            // 
            // _packageNum
            // 
            this._packageNum.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this._packageNum.Location = new System.Drawing.Point(213, 577);
            this._packageNum.Name = "_packageNum";
            this._packageNum.Size = new System.Drawing.Size(223, 20);
            this._packageNum.TabIndex = 104;
            // 
            // OrganizationEditorPart
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this._packageNum);
            this.Controls.Add(this.PackageDefault);
            this.Controls.Add(this._saveBtn);
            this.Controls.Add(this._cancelBtn);
            this.Controls.Add(this._splitterLbl);
            this.Controls.Add(this._mailAddr);
            this.Controls.Add(this._mailTextBox);
            this.Controls.Add(this.label3);
            this.Controls.Add(this._commentText);
            this.Controls.Add(this.panelFields);
            this.Controls.Add(this.textBoxOkpo);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.textBoxName);
            this.Controls.Add(this._nameLbl);
            this.MinimumSize = new System.Drawing.Size(450, 688);
            this.Name = "OrganizationEditorPart";
            this.Size = new System.Drawing.Size(457, 688);
            ((System.ComponentModel.ISupportInitialize)(this.errorProviderValidation)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.errorProviderRequiredValue)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

		}
		#endregion

		#region Fields
		/// <summary>
		/// OKPO input, limited to 20 characters. Editor mode disables it, and IsOkpoEditingEnabled
		/// reads and sets its enabled state.
		/// </summary>
		private TextBox textBoxOkpo;
		private Label label2;
		private TextBox textBoxName;
		private Label _nameLbl;
		/// <summary>
		/// A scrolling host for all additional-field labels and editors. Editors are looked up
		/// inside it by field code.
		/// </summary>
		private Panel panelFields;
		/// <summary>
		/// Shows format and content errors, and the messages from multi-value additions.
		/// </summary>
		private ErrorProvider errorProviderValidation;
		private Label label3;
		private TextBox _commentText;
		private Label _mailAddr;
		private TextBox _mailTextBox;
		private Label _splitterLbl;
        private Button _saveBtn;
		private Button _cancelBtn;
		/// <summary>
		/// Marks empty required fields with its own icon from the resources.
		/// </summary>
		private ErrorProvider errorProviderRequiredValue;
        /// <summary>
        /// The label for the package number box; both are hidden outside TogsSpec and Rogs mode.
        /// </summary>
        private Label PackageDefault;
        private TextBox _packageNum;
		#endregion
	}

}
