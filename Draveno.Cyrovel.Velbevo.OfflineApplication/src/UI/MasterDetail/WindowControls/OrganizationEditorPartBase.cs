/*
 * Base user control for an organization editor that lays out one editor per additional-info field,
 * tracks edits, validates values and closes its parent form once changes are saved. Subclasses
 * place controls through OrganizeControlInPanel and supply the save logic, the required-field
 * check and the error providers; the Create helpers here build editors named from the field id.
 * GetAdditionalFieldEditorOrNull later finds those editors by field code and caches them. Text and
 * check changes run validation and set IsModified. The save button closes the form only after
 * SaveChanges succeeds, and a FormClosing hook stops an OK close from getting through before that.
 */
namespace Draveno.Cyrovel.Velbevo.OfflineApplication.UI.MasterDetail.WindowControls
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Windows.Forms;
	using System.Xml.Serialization;

	using global::OfflineApplication.Business.Validation;

	using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Business;
	using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Data;
	using Draveno.Cyrovel.Velbevo.OfflineApplication.UI.Helpers;
	using Draveno.Cyrovel.Velbevo.OfflineApplication.UI.MasterDetail.Controls;
	using Draveno.Cyrovel.Velbevo.OfflineApplication.UI.Windows;
	using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Model;

	public abstract class OrganizationEditorPartBase : UserControl
	{
		internal const string ErrorCaptionSaveOrganization = "Ошибка сохранения организации";

		/// <summary>
		/// Filled by InitializeAditionalInfoFields; GetAdditionalFieldEditorOrNull iterates it for
		/// codes not yet cached, so a lookup before initialization throws NullReferenceException.
		/// </summary>
		internal IList<AdditionalInfoField> _fields;

		internal readonly OfflineDbSessionContext _context;

		/// <summary>
		/// True exactly when no context was passed and the constructor created its own.
		/// </summary>
		internal readonly bool _separateContext;

		internal readonly Dictionary<string, FieldEditor> _requiredEditorNameToFieldEditorMap = new Dictionary<string, FieldEditor>();

		/// <summary>
		/// Keyed by control Name, because ValidateEditorValue looks validators up by editor.Name.
		/// </summary>
		internal readonly Dictionary<string, IValueValidator> _validators = new Dictionary<string, IValueValidator>();

		/// <summary>
		/// Filled lazily by GetAdditionalFieldEditorOrNull and never pruned here, so a cached
		/// control is returned even after it leaves its panel.
		/// </summary>
		internal readonly Dictionary<string, Control> _additionalFieldCodeToEditorMap = new Dictionary<string, Control>();

		/// <summary>
		/// Изменения сохранены кнопкой «Сохранить»: окно закрывается
		/// </summary>
		private bool _saved;

		public OrganizationEditorPartBase(OfflineDbSessionContext context = null)
		{
			this._context = (context ?? Database.Instance.CreateContext());
			this._separateContext = (context == null);
		}

		public Control ContentControl
		{
			get
			{
				return this;
			}
		}

		/// <summary>
		/// lastY starts at 2 and is passed by reference, so each OrganizeControlInPanel call places
		/// its field below the previous one and advances the shared cursor.
		/// </summary>
		internal void InitializeAditionalInfoFields(int rightBorder)
		{
			this._fields = Organization.GetAdditionalInfoFieldsCache();
			int lastY = 2;
			foreach (AdditionalInfoField current in this._fields)
			{
				this.OrganizeControlInPanel(current, rightBorder, ref lastY);
			}
		}

		internal void cancelBtn_Click(object sender, EventArgs e)
		{
			this.ParentForm.Close();
		}

		/// <summary>
		/// SaveChanges(true) decides the outcome. _saved is set before Close so the FormClosing
		/// handler lets an OK close through. On failure DialogResult is reset to None so a result
		/// set by the button does not close the form.
		/// </summary>
		internal void saveBtn_Click(object sender, EventArgs e)
		{
			if (this.SaveChanges(true))
			{
				this._saved = true;
				if (this.ParentForm != null)
				{
					this.ParentForm.Close();
				}
			}
			else
			{
				if (this.ParentForm != null)
				{
					this.ParentForm.DialogResult = DialogResult.None;
				}
			}
		}

		/// <summary>
		/// Mono closes a modal form as soon as a button sets its DialogResult, before the button's Click
		/// handler runs; the save button's handler closes the form itself once the changes are saved, so
		/// closing with OK before they are saved (whether or not anything was typed) is cancelled here.
		/// </summary>
		protected override void OnParentChanged(EventArgs e)
		{
			base.OnParentChanged(e);
			var form = this.ParentForm;
			if (form != null)
			{
				// A handler is added each time the control gets a non-null parent form; |= keeps a
				// cancel already requested by earlier handlers.
				form.FormClosing += (sender, args) => args.Cancel |= form.DialogResult == DialogResult.OK && !this._saved;
			}
		}

		internal abstract void OrganizeControlInPanel(AdditionalInfoField field, int rightBorder, ref int lastY);

		internal abstract void textBox_Leave(object sender, EventArgs e);

		internal void textBoxOkpo_Leave(object sender, EventArgs e)
		{
			((TextBox)sender).Text = Organization.GetFullLengthOkpo(((TextBox)sender).Text);
		}

		public bool IsModified { get; internal set; }

		/// <summary>
		/// Also subscribed to AddFieldMultiValueEditorPart.Changed, so the sender is not always a
		/// TextBox. The Change context never shows a dialog, and IsModified is set even when the
		/// value is invalid.
		/// </summary>
		internal void OnTextBoxTextChanged(object sender, EventArgs e)
		{
			var editor = (Control) sender;
			this.ValidateEditorValue(editor, EditorContext.Change);
			this.IsModified = true;
		}

		internal void OnCheckBoxCheckedChanged(object sender, EventArgs e)
		{
			var checkbox = sender as CheckBox;
			if (checkbox == null)
			{
				throw new InvalidOperationException("sender must be of type CheckBox");
			}

			// The is_child_org box is matched through the same lookup that names editors; if the
			// lookup returns null, the comparison is false and nothing is cleared.
			if (checkbox == GetAdditionalFieldEditorOrNull<CheckBox>("is_child_org", checkbox.Parent as Panel) && !checkbox.Checked)
			{
				Control headOrgOkpoEditor = GetAdditionalFieldEditorOrNull("head_org_okpo", checkbox.Parent as Panel);
				this.ClearError(headOrgOkpoEditor, ErrorType.FieldRequiredError);
			}
			this.IsModified = true;
		}

		/// <summary>
		/// Example: a field with Id 15 and code head_org_okpo is looked for as child control
		/// AdditionalInfoField_15 of panelFields. The first field with a matching Code wins. Only
		/// direct children of panelFields are searched. A miss is not cached, so a later call
		/// searches again.
		/// </summary>
		internal Control GetAdditionalFieldEditorOrNull(string additionalFieldCode, Control panelFields)
		{
			Control editorControl;
			if (!this._additionalFieldCodeToEditorMap.TryGetValue(additionalFieldCode, out editorControl))
			{
				AdditionalInfoField field = null;
				foreach (AdditionalInfoField iteratedField in this._fields)
				{
					if (iteratedField.Code == additionalFieldCode)
					{
						field = iteratedField;
						break;
					}
				}

				if (field == null)
				{
					return null;
				}

				string editorControlName = FormFieldEditorControlName(field);
				if (!panelFields.Controls.ContainsKey(editorControlName))
				{
					return null;
				}

				this._additionalFieldCodeToEditorMap.Add(additionalFieldCode, editorControl = panelFields.Controls[editorControlName]);
			}

			return editorControl;
		}

		internal static string FormFieldEditorControlName(AdditionalInfoField field)
		{
			return string.Format(@"AdditionalInfoField_{0}", field.Id);
		}

		/// <summary>
		/// Returns null when no editor exists. It throws InvalidCastException when an editor exists
		/// but has another type.
		/// </summary>
		internal T GetAdditionalFieldEditorOrNull<T>(string additionalFieldCode, Control panelFields) where T : Control
		{
			Control control = this.GetAdditionalFieldEditorOrNull(additionalFieldCode, panelFields);
			if (control == null)
			{
				return default(T);
			}

			var tEditor = control as T;
			if (tEditor == null)
			{
				throw new InvalidCastException(string.Format("Не удалось преобразовать тип '{0}' к типу '{1}'", control.GetType().Name, typeof(T).Name));
			}

			return tEditor;
		}

		/// <summary>
		/// Returns true when the value is acceptable.
		/// Existing marks are cleared first so that at most one error kind is shown. A
		/// required-field error takes precedence and skips validators. A message box appears only
		/// in the SaveChanges context, so typing never raises a dialog.
		/// </summary>
		internal bool ValidateEditorValue(Control editor, EditorContext editorContext)
		{
			bool isValid = true;
			this.ClearAllErrors(editor);
			if (this.HasRequiredFieldError(editor))
			{
				this.SetError(editor, ErrorMessageFieldIsRequired, ErrorType.FieldRequiredError);
				isValid = false;
			}
			else if (!(editor is AddFieldMultiValueEditorPart) && this._validators.ContainsKey(editor.Name))
			{
				var validationResult = this._validators[editor.Name].ValidateValue(editor.Text);
				if (!string.IsNullOrEmpty(validationResult))
				{
					this.SetError(editor, validationResult, ErrorType.ValidationError);
					isValid = false;
					if (editorContext == EditorContext.SaveChanges)
					{
						UserNotifications.ShowErrorMessage(validationResult, "Сохранение изменений", null);
					}
				}
			}
			return isValid;
		}

		internal abstract bool HasRequiredFieldError(Control editor);

		/// <summary>
		/// Top is lastY minus EditorErrorIconPadding, so lastY 30 gives Top 28. lastY is taken by
		/// value and not advanced here; the caller moves the cursor.
		/// </summary>
		internal Control CreateSingleValueFieldEditor(AdditionalInfoField field, int lastY, Control anchorControl)
		{
			string editorName = FormFieldEditorControlName(field);


			if (field.Code == "is_child_org")
			{
				var checkBox = new CheckBox
	            {
	                Left = anchorControl.Left,
	                Top = lastY - EditorErrorIconPadding,
	                Anchor = anchorControl.Anchor,
	                Name = editorName,
	            };
			    // Two handlers run on each change: the first clears the head org error when
			    // unchecked and sets IsModified, the second enables or disables the head_org_okpo
			    // editor.
			    checkBox.CheckedChanged += OnCheckBoxCheckedChanged;
				checkBox.CheckedChanged += (sender, args) =>
				{
					// The check box's parent panel is passed as the search container, so a lookup
					// that is not yet cached finds the sibling editor with that name.
					TextBox headOrgOkpoEditor = this.GetAdditionalFieldEditorOrNull<TextBox>("head_org_okpo", checkBox.Parent);
					if (headOrgOkpoEditor != null)
					{
						bool isChecked = (sender as CheckBox).Checked;
						ChangeEditorEnableStatus(headOrgOkpoEditor, isChecked);
					}
				};
				return checkBox;
			}

			var textBox = new TextBox
                              {
                                  Height = 20,
                                  Width = anchorControl.Width,
                                  Left = anchorControl.Left,
                                  Top = lastY - EditorErrorIconPadding,
                                   
                                  Anchor = anchorControl.Anchor,
                                  Name = editorName,
                              };

			textBox.TextChanged += this.OnTextBoxTextChanged;
			// Leave is handled by the subclass through the abstract textBox_Leave.
			textBox.Leave+=textBox_Leave;

			return textBox;
		}

		/// <summary>
		/// Unlike the single-value helper, this one advances lastY itself. Both dictionary-backed
		/// codes get a fixed 40-pixel step. Other fields get Height + 4, or 1.5 times that for
		/// multi-line labels: Height 60 gives 64, or 96 after rounding.
		/// </summary>
		internal Control CreateMultipleValueFieldEditor(AdditionalInfoField field, ref int lastY, Control anchorControl)
		{
			if (field.Code == "service_attr_codes")
			{
				var inputValueSelector = new TextBoxWithSeparateSelection(TrySelectCodeAttributesValues, FormatCodeAttributesValues, "service_attr_codes", "Выбор из справочника 'Коды служебных признаков'")
				{
					Width = anchorControl.Width,
					Top = lastY - EditorErrorIconPadding,
					Anchor = anchorControl.Anchor,
					Left = anchorControl.Left,
					Name = FormFieldEditorControlName(field),
					IsValueFieldReadonly = true
				};
				lastY += 40;
				// Selector changes only mark the editor modified; they do not run
				// ValidateEditorValue.
				inputValueSelector.SelectedDataChanged += delegate { this.IsModified = true; };
				return inputValueSelector;
			}

			if (field.Code == "prizprinestmon")
			{
				var inputValueSelector = new TextBoxWithSeparateSelection(TrySelectCodeAttributesValues, FormatCodeAttributesValues, "prizprinestmon", "Выбор из справочника 'Признаки субъекты естественных монополий'")
				{
					Width = anchorControl.Width,
					Top = lastY - EditorErrorIconPadding,
					Anchor = anchorControl.Anchor,
					Left = anchorControl.Left,
					Name = FormFieldEditorControlName(field),
					IsValueFieldReadonly = true
				};
				lastY += 40;
				inputValueSelector.SelectedDataChanged += delegate { this.IsModified = true; };
				return inputValueSelector;
			}

			var addFieldMultivalueEditorPart = new AddFieldMultiValueEditorPart
			                                       {
			                                           Width = anchorControl.Width,
			                                           Anchor = anchorControl.Anchor,
			                                           Left = anchorControl.Left-3,
			                                           Top = lastY-EditorErrorIconPadding,
			                                           Name = FormFieldEditorControlName(field),
			                                       };

			// Multi-value edits share the text-change path, so they are validated in the Change
			// context and set IsModified.
			addFieldMultivalueEditorPart.Changed += this.OnTextBoxTextChanged;
			if (field.MultiLineLabel)
			{
				lastY += (int)Math.Round((addFieldMultivalueEditorPart.Height + 4) * 1.5);
			}
			else
			{
				lastY += (addFieldMultivalueEditorPart.Height + 4);
			}
			return addFieldMultivalueEditorPart;
		}

		/// <summary>
		/// Disabling also clears the text, which raises TextChanged on a text box that had text.
		/// Enabling leaves the text as it is.
		/// </summary>
		internal static void ChangeEditorEnableStatus(Control editor, bool enable)
		{
			editor.Enabled = enable;
			if (!enable)
			{
				editor.Text = null;
			}
		}

		/// <summary>
		/// Builds the selection control from the dictionary's display name and contents, both
		/// looked up by the same code. A dialog result other than OK returns false and leaves the
		/// out value null.
		/// </summary>
		internal static bool TrySelectCodeAttributesValues(string nameOfDictionary, out object codeAttrs)
		{
			codeAttrs = null;
			var dictionarySelectionForm = new DictionarySelectionControl(
				true,
				Organization.GetNameMultiDictionaryByCode(nameOfDictionary),
				Organization.GetDictionaryByName(nameOfDictionary));
			if (Program.MainWindow.WindowsManager.ShowManagedFormDialog(dictionarySelectionForm, ManagedFormMode.Undefined) != DialogResult.OK)
			{
				return false;
			}
			codeAttrs = dictionarySelectionForm.SelectedDictionaryElements;
			return true;
		}

		/// <summary>
		/// null gives an empty string and a string array is joined, so {"01","02"} gives "01, 02".
		/// Any other type throws InvalidCastException.
		/// </summary>
		internal static string FormatCodeAttributesValues(object serviceCodeAttrs)
		{
			if (serviceCodeAttrs == null)
			{
				return string.Empty;
			}

			var serviceCodeAttributesValues = serviceCodeAttrs as string[];
			if (serviceCodeAttributesValues == null)
			{
				throw new InvalidCastException(string.Format("Невозможно преобразовать тип '{0}' к типу '{1}'",
				                                             serviceCodeAttrs.GetType().Name, typeof(string[]).Name));
			}
			return string.Join(", ", serviceCodeAttributesValues);
		}

		/// <summary>
		/// Anything that is not a string array, null included, becomes an empty array, so
		/// SetMultipleFieldValues then receives no values.
		/// </summary>
		internal static string[] GetCodeAttributesFriendlyRepresentation(object serviceCodeAttrs)
		{
			return serviceCodeAttrs as string[] ?? new string[0];
		}

		/// <summary>
		/// Copies the list into a new array; null stays null.
		/// </summary>
		internal static object GetCodeAttributesRawRepresentation(IList<string> serviceCodeAttrs)
		{
			if (serviceCodeAttrs == null)
			{
				return null;
			}
			return new List<string>(serviceCodeAttrs).ToArray();
		}

		/// <summary>
		/// Only TextBox editors are supported; any other type throws NotImplementedException.
		/// </summary>
		internal static bool IsEditorFilled(Control editor)
		{
			var textBoxEditor = editor as TextBox;
			if (textBoxEditor != null)
			{
				return !string.IsNullOrEmpty(textBoxEditor.Text);
			}

			throw new NotImplementedException(string.Format("Необрабатываемый тип редактора '{0}'", editor.GetType().Name));
		}

		internal string GenerateZero(int numberOfZero)
		{
			string zeros = string.Empty;
			for (int i = 0; i <= numberOfZero; i++)
			{
				zeros += "0";
			}
			return zeros;
		}

		/// <summary>
		/// Multiple fields read from the two multi-value editor types and throw for others. Single
		/// fields read TextBox text or a converted CheckBox state, and any other editor type leaves
		/// the organization unchanged.
		/// </summary>
		internal static void SetAdditionalFieldValueFromEditorToField(Organization org, Control editor, AdditionalInfoField field)
		{
			if (field.Multiple)
			{
				if (editor is AddFieldMultiValueEditorPart)
				{
					org.SetMultipleFieldValues(field, ((AddFieldMultiValueEditorPart)editor).Values);
				}
				else if (editor is TextBoxWithSeparateSelection)
				{
					org.SetMultipleFieldValues(field, GetCodeAttributesFriendlyRepresentation(((TextBoxWithSeparateSelection)editor).SelectedData));
				}
				else
				{
					throw new NotImplementedException(string.Format("Необробатываемый тип редактора множественного поля: '{0}'", editor.GetType().Name));
				}
			}
			else
			{
				if (editor is TextBox)
				{
					org[field] = editor.Text;
				}
				else if (editor is CheckBox)
				{
					org[field] = AdditionalInfoFieldValue.ConvertBoolToStrRepr(((CheckBox) editor).Checked);
				}
			}
		}

		internal void SetError(Control targetControl, string errorMessage, ErrorType errorType)
		{
			if (string.IsNullOrEmpty(errorMessage))
			{
				throw new ArgumentNullException(errorMessage);
			}

			// The icon goes top right with the same 2-pixel padding that the editor creators
			// subtract from Top.
			ErrorProvider errorProvider = this.GetErrorProvider(errorType);
			errorProvider.SetError(targetControl, errorMessage);
			errorProvider.SetIconAlignment(targetControl, ErrorIconAlignment.TopRight);
			errorProvider.SetIconPadding(targetControl, EditorErrorIconPadding);
		}

		internal void ClearError(Control targetControl, ErrorType errorType)
		{
			// Passing null clears the message on the provider for this error kind only.
			this.GetErrorProvider(errorType).SetError(targetControl, null);
		}

		internal void ClearAllErrors(Control targetControl)
		{
			// Covers every ErrorType member, so ValidateEditorValue starts each check with no
			// marks shown.
			foreach (ErrorType errorType in Enum.GetValues(typeof(ErrorType)))
			{
				this.ClearError(targetControl, errorType);
			}
		}

		private bool IsErrorShown(Control targetControl, ErrorType errorType)
		{
			return !string.IsNullOrEmpty(this.GetErrorProvider(errorType).GetError(targetControl));
		}

		private bool IsErrorShown(Control targetControl)
		{
			foreach (ErrorType errorType in Enum.GetValues(typeof(ErrorType)))
			{
				if (this.IsErrorShown(targetControl, errorType))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Called separately for each error kind, so the two kinds can be set and cleared on their
		/// own.
		/// </summary>
		internal abstract ErrorProvider GetErrorProvider(ErrorType errorType);

		/// <summary>
		/// saveBtn_Click passes true, and the returned value decides whether the parent form
		/// closes.
		/// </summary>
		public abstract bool SaveChanges(bool isChangeAccepted);

		/// <summary>
		/// Only SaveChanges makes ValidateEditorValue show a message box.
		/// </summary>
		internal enum EditorContext
		{
			LostFocus,

			SaveChanges,

			Change,
		}

		internal const string ErrorMessageFieldIsRequired = "Поле является обязательным для заполнения";

		/// <summary>
		/// Used both as the upward shift of each editor's Top and as the error icon padding.
		/// </summary>
		internal const int EditorErrorIconPadding = 2;

		internal string _editorNameHeadOrgOkpo;

		/// <summary>
		/// ClearAllErrors and IsErrorShown walk Enum.GetValues, so a new member is included in both
		/// automatically.
		/// </summary>
		internal enum ErrorType
		{
			FieldRequiredError = 0,

			ValidationError = 1,
		}
	}
}
