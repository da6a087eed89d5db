using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Actions.OrganizationActions;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Business;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Model;
using OfflineApplication.Business.Validation;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Configuration;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Model;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Model.ViewModel;
using Draveno.Cyrovel.Velbevo.OfflineApplication.UI.Helpers;
using Draveno.Cyrovel.Velbevo.OfflineApplication.UI.MasterDetail.Controls.Filter;
using FarPoint.Win.Spread;
using NHibernate;
using NHibernate.Criterion;
using SortOrder = System.Windows.Forms.SortOrder;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.UI.MasterDetail.Controls
{
    /// <summary>
    /// Контрол отображения и редактирования организаций
    /// </summary>
    public class OrganizationMasterDetail :
    MasterDetailGridControlBase<Organization, OrganizationViewModel>
  {
    #region Fields
    /// <summary>
    /// Заголовок для окна сообщения об ошибке при сохранении ячейки
    /// </summary>
    private const string WindowsCaptionCellEdit = "Редактирование ячейки";

    /// <summary>
    /// ячейка грида, редактирование которой было инициировано, но еще не обработано
    /// </summary>
    private DataGridViewCell _lastBeginEditedAndNotHandledCell = null;

    /// <summary>
    /// текст ячейки в редактировании, отклоненный проверкой (сообщение о нем уже показано)
    /// </summary>
    private object _refusedCellText = null;

    private DataColumn[] _dataColumns;

        #region aliases for queries

        /// <summary>
        /// Алиас для таблицы значений поля организации
        /// </summary>
        public const string AliasForAdditionalInfoFieldValuesTable = "fieldValue";
    
        /// <summary>
        /// Алиас для таблицы полей организации
        /// </summary>
        public const string AliasForAdditionalInfoFieldsTable = "fields";

        /// <summary>
        /// Алиас для таблицы с организациями
        /// </summary>
        public const string AliasForOrganizationsTable = "org";
        #endregion

        #endregion

        #region Constructors
        /// <summary>
        /// Базовый конструктор
        /// </summary>
    public OrganizationMasterDetail()
    {
      Filter = new OrganizationFilter(200);
      Controls.Add((Control) Filter);

      var actionCreateOrganization =
        (CreateOrganizationAction) ActionsManager.Instance["CreateOrganizationAction"];
      var actionEdit =
        (EditOrganizationAction) ActionsManager.Instance["EditOrganizationAction"];
      var actionMultiEdit =
        (EditGroupOrganizationsAction)ActionsManager.Instance["EditGroupOrganizationsAction"];
      var actionDelete =
        (DeleteOrganizationAction) ActionsManager.Instance["DeleteOrganizationAction"];
      var actionDownloadRespondentsInfo =
          (DownloadRespondentsInfo)ActionsManager.Instance["DownloadRespondentsInfo"];
      var actionUploadRespondentsInfo =
          (UploadRespondentsInfo)ActionsManager.Instance["UploadRespondentsInfo"];

      // Edit is the action run by default, for example when a row is activated.
      DefaultAction = actionEdit;
      ToolbarActions.Add(actionCreateOrganization.ActionAttribute.Name, actionCreateOrganization);
      ToolbarActions.Add(actionEdit.ActionAttribute.Name, actionEdit);
      ToolbarActions.Add(actionMultiEdit.ActionAttribute.Name, actionMultiEdit);
      ToolbarActions.Add(actionDelete.ActionAttribute.Name, actionDelete);

      // Download and upload of respondent data exist only in the TogsSpec and Rogs modes. The same
      // check gates their menu entries and the PackageNum column.
      if (OfflineConfiguration.Default.Mode == OfflineApplicationMode.TogsSpec || OfflineConfiguration.Default.Mode == OfflineApplicationMode.Rogs)
      {
          ToolbarActions.Add(actionDownloadRespondentsInfo.ActionAttribute.Name, actionDownloadRespondentsInfo);
          ToolbarActions.Add(actionUploadRespondentsInfo.ActionAttribute.Name, actionUploadRespondentsInfo);
      }

      addMenuActionToOperations(actionCreateOrganization);
      addMenuActionToOperations(actionEdit);
      addMenuActionToOperations(actionMultiEdit);
      addMenuActionToOperations(actionDelete);

      if (OfflineConfiguration.Default.Mode == OfflineApplicationMode.TogsSpec || OfflineConfiguration.Default.Mode == OfflineApplicationMode.Rogs)
      {
          addMenuActionToOperations(actionDownloadRespondentsInfo);
          addMenuActionToOperations(actionUploadRespondentsInfo);
      }
        


      // All six actions first try to complete a pending cell edit, and they are cancelled if it
      // fails validation. The download and upload actions are hooked even in modes where they are
      // not on the toolbar or menu.
      actionCreateOrganization.BeforeDo += OnOrganizationActionBeforeDo;
      actionEdit.BeforeDo += OnOrganizationActionBeforeDo;
      actionMultiEdit.BeforeDo += OnOrganizationActionBeforeDo;
      actionDelete.BeforeDo += OnOrganizationActionBeforeDo;
      actionDownloadRespondentsInfo.BeforeDo += OnOrganizationActionBeforeDo;
      actionUploadRespondentsInfo.BeforeDo += OnOrganizationActionBeforeDo;

      // This must run before the column settings below, because the "Okpo" column has to exist by
      // then.
      setupDataGridView();

      SetGridCheckBoxSelectReadOnly();

      dataGridView.ScrollBars = ScrollBars.Both;
      dataGridView.SelectionMode = DataGridViewSelectionMode.CellSelect;
      // Значение в колонке ОКПО запрещается к изменениям 
      dataGridView.Columns["Okpo"].ReadOnly = true;


      dataGridView.CellValidating += OnDataGridViewCellValidating;
      dataGridView.CellBeginEdit += OnDataGridViewCellBeginEdit;
      dataGridView.CellEndEdit += OnDataGridViewCellEndEdit;
      dataGridView.CellClick+=DataGridViewOnCellClick;
    }

        #endregion

        #region Event handling

        private void DataGridViewOnCellClick(Object sender, DataGridViewCellEventArgs e)
        {
            //Реализация решения проблемы, когда выбор отметки checkbox'а в гриде был неявным для пользователя
            //т.е необходимо  было нажим на сам checkbox, а не на ячейку, в которой он расположен.
            if (e.ColumnIndex == 0 && e.RowIndex >= 0)
            {
                ((DataGridViewCheckBoxCell) dataGridView.Rows[e.RowIndex].Cells[e.ColumnIndex]).Value =
                    !(Boolean) ((DataGridViewCheckBoxCell) dataGridView.Rows[e.RowIndex].Cells[e.ColumnIndex]).Value;
            }
        }


        /// <summary>
        /// Обработчик события, возникающего перед действием создания/редактирования организации
        /// </summary>
        private void OnOrganizationActionBeforeDo(object sender, CancelEventArgs e)
        {
            // A cell still in edit (Mono starts one with a click on the current cell, so a
            // double-click leaves one open) is ended first, as before hiding: its value is saved
            // here, not again later over the action's changes. If the pending value fails
            // validation, the action is cancelled so it does not run against unsaved or invalid data.
            e.Cancel = !this.CheckCanBeHidden();
        }

        /// <summary>
        /// Обработчик события, возникающего при начале редактирования ячейки таблицы
        /// </summary>
        private void OnDataGridViewCellBeginEdit(object sender, DataGridViewCellCancelEventArgs e)
        {
            // The cell is remembered so that a pending edit can still be saved when an action
            // starts or the control is hidden before CellEndEdit has run.
            this._lastBeginEditedAndNotHandledCell = this.dataGridView.Rows[e.RowIndex].Cells[e.ColumnIndex];
            this._refusedCellText = null;
        }

        /// <summary>
        /// Обработчик события, возникающего после окончания редактирования ячейки таблицы
        /// </summary>
        private void OnDataGridViewCellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
            // просто попытаемся завершить сохранить измененное ранее значение, если это еще не сделали
            bool dummyCanceled;
            this.CompleteLastNotHandledCellEdit(out dummyCanceled);
        }

        /// <summary>
        /// Обработчик события валидации ячейки таблицы
        /// </summary>
        private void OnDataGridViewCellValidating(object sender, DataGridViewCellValidatingEventArgs e)
        {
            try
            {
                var organization = this.SelectedDocument as Organization;
                if (organization == null)
                {
                    return;
                }
                // CellValidating also fires when the user just moves off a cell that was not being
                // edited. Only real edits are validated and saved.
                if (e.RowIndex >= 0 && e.ColumnIndex >= 0 &&
                    !this.dataGridView.Rows[e.RowIndex].Cells[e.ColumnIndex].IsInEditMode)
                {
                    return;
                }
                // The text already refused is refused again without a new message: closing the
                // message activates the window, focus leaves the grid, and the grid ends the edit.
                if (Equals(e.FormattedValue, this._refusedCellText))
                {
                    e.Cancel = true;
                    return;
                }
                bool canceled;
                // A validation failure sets e.Cancel, which keeps the cell in edit mode until a
                // valid value is entered or the edit is dropped with Escape.
                this.SaveEditedCellValue(organization, e.ColumnIndex, e.FormattedValue, out canceled);
                e.Cancel = canceled;
                this._refusedCellText = canceled ? e.FormattedValue : null;
            }
            catch (Exception exc)
            {
                // After an exception e.Cancel stays false, so the user is not trapped in the cell.
                // The message is shown and editing ends.
                UserNotifications.ShowScrollableErrorMessage(exc.Message, WindowsCaptionCellEdit);
            }
        }

        #endregion
  
        #region DocumentControlBase<Organization> members

        public override bool CheckCanBeHidden()
        {
            bool canceled;
            // The control refuses to hide while a pending edit fails validation. A cell still in
            // edit is ended first, as before an action: its typed value is saved here.
            this._refusedCellText = null;
            if (!this.dataGridView.EndEdit())
            {
                return false;
            }
            this.CompleteLastNotHandledCellEdit(out canceled);
            return !canceled;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Заканчивает редактирование ячейки, если оно еще не обработано
        /// </summary>
        /// <param name="editCanceled"> отр. был ли отменен процесс обработки редактирования 
        /// (в том числе, когда агрегированное значение не сохранено и окно сообщения об ошибке не показано) </param>
        private void CompleteLastNotHandledCellEdit(out bool editCanceled)
        {
            editCanceled = false;
            try
            {
                if (this._lastBeginEditedAndNotHandledCell == null ||
                    this._lastBeginEditedAndNotHandledCell.RowIndex < 0)
                {
                    return;
                }
                // найдем, какая организация редактировалась
                var org = this.SelectedDocument as Organization;
                if (org == null)
                {
                    // With nothing selected, the organization is found from the row of the
                    // remembered cell instead.
                    org = this.GetDocumentByRowIndex(this._lastBeginEditedAndNotHandledCell.RowIndex) as Organization;
                }
                this.SaveEditedCellValue(org, this._lastBeginEditedAndNotHandledCell.ColumnIndex,
                                         this._lastBeginEditedAndNotHandledCell.FormattedValue, out editCanceled);
                // On a validation failure the cell stays remembered, so the next action or hide
                // tries to save it again.
                if (!editCanceled)
                {
                    this._lastBeginEditedAndNotHandledCell = null;
                }
            }
            catch (Exception)
            {
                // On an exception the remembered cell is dropped, so the same failing save is not
                // repeated on every later action or hide.
                this._lastBeginEditedAndNotHandledCell = null;
            }
        }

        /// <summary>
        /// Сохраняет измененное в ячейке значение
        /// </summary>
        private void SaveEditedCellValue(Organization editedOrganization, int cellColumnIndex, object newValue, out bool canceled)
        {
            // canceled becomes true only on a validation failure. Exceptions from saving propagate
            // to the caller.
            canceled = false;

            // The column name is either a standard field name or an additional field code. The
            // validator lookup and the update both use it as is.
            string fieldNameOrcode = this.dataGridView.Columns[cellColumnIndex].Name;
            IValueValidator validator = this.GetOrganizationFieldValidatorByFieldNameOrNull(editedOrganization, fieldNameOrcode);
            if (validator != null)
            {
                string validationErrorMessage = validator.ValidateValue(newValue);
                if (validationErrorMessage != null)
                {
                    string fieldHumanReadableName = this.dataGridView.Columns[cellColumnIndex].HeaderText;
                    string errorMessage = string.Format("Введенное значение в колонке \"{0}\" неверно: {1}",
                        fieldHumanReadableName, validationErrorMessage);
                    UserNotifications.ShowErrorMessage(errorMessage, "Ошибка ввода данных");
                    canceled = true;
                    return;
                }
            }

            // Every value is stored as the string form of the formatted cell value.
            editedOrganization.UpdateOrInsertNotMultipleFieldValue(fieldNameOrcode, newValue.ToString());
            this.Context.SaveChanges();
            // The pending cell is cleared, so the saved value is not saved again when the edit ends.
            // The table's changes are not accepted here: that resets the grid, whose end of edit
            // validates the cell and saves it again, without end.
            this._lastBeginEditedAndNotHandledCell = null;
        }

        /// <summary>
        /// Выделенный документ
        /// </summary>
        public override DocumentObjectBase SelectedDocument
        {
            get
            {
                if (dataGridView.SelectedCells.Count == 0)
                {
                    return null;
                }
                 return GetDocumentByRowIndex(dataGridView.SelectedCells[0].RowIndex);
            }
        }

        private DocumentObjectBase GetDocumentByRowIndex(int rowIndex)
        {
            var rowView = dataGridView.Rows[rowIndex].DataBoundItem as DataRowView;
            if (rowView == null)
            {
                return null;
            }
            // ObjectID holds the organization's Id, and the organization is loaded from the
            // session by that Id.
            return Context.Session.Get<Organization>((int)rowView.Row["ObjectID"]);
        }

        private IValueValidator GetOrganizationFieldValidatorByFieldNameOrNull(Organization org, string fieldName)
        {
            // Standard organization fields are tried first, and then the name is treated as an
            // additional field code. If neither has a validator, the value is saved without
            // validation.
            IValueValidator validator = org.GetFieldValidator(fieldName, null);
            // если не является стандартным - пробуем как дополнительное
            if (validator == null)
            {
                validator = org.GetFieldValidator("AdditionalInfoFieldValue", fieldName);
            }
            return validator;
        }
        #endregion

        #region Virtual methods implementation
        /// <summary>
        /// Правило, как автонастраивать размер колонок.
        /// Лучше для колонок-текстбоксов задавать None и указывать самостоятельно ширину в конструкторе.
        /// Для комбобокса - указывать в датагриде ширину.
        /// </summary>
        protected override DataGridViewAutoSizeColumnMode TextBoxColumnsAutoSizeMode
        {
            get { return DataGridViewAutoSizeColumnMode.None; }
        }

       

        /// <summary>
        /// Значение, доступности для редактирования колонок в датагриде
        /// </summary>
        protected override bool ColumnsReadOnlyDefaultValue
        {
          // Columns are editable unless set otherwise, such as Okpo or the fields in
          // AdditionalFieldCodeToIsColumnReadOnlyMap.
          get { return false; }
        }

        /// <summary>
        /// карта атрибутов для доп. полей, по которым определять свойство ReadOnly у колонок
        /// карта имеет вид имя доп. поля - логическое значение "только для чтения"
        /// </summary>
        protected override IDictionary<string, bool> AdditionalFieldCodeToIsColumnReadOnlyMap
        {
            get
            {
                // These additional fields are shown but cannot be edited in this grid. Keys are
                // additional field codes.
                return new Dictionary<string, bool>
                           {
                               {"is_child_org", true},//по требованию: поля is_child_org, head_org_okpo, service_attr_codes 
                               {"head_org_okpo", true},//могут редактировать только руководители ЦА.
                               {"service_attr_codes", true},//В данном фрейворке редактировать эти поля по этому нелья.
                           };
            }
        }

        /// <summary>
        /// Получение колонок для датасета
        /// </summary>
        /// <returns> Массив колонок для датасета </returns>
        protected override DataColumn[] getDataColumns()
        {
            // Columns are built once and cached, so the mode and the set of additional fields in
            // effect at the first call fix the columns for this control's lifetime.
            if (_dataColumns == null)
            {
                var list = new List<DataColumn>      
                               {
                                   new DataColumn("ShortName", typeof (string)) {Caption = "Наименование"},
                                   new DataColumn("Okpo", typeof (string)) {Caption = "ОКПО"},
                                   new DataColumn("MailAddress", typeof (string)) {Caption = "Почтовый адрес"},
                               };

                if (OfflineConfiguration.Default.Mode == OfflineApplicationMode.TogsSpec || OfflineConfiguration.Default.Mode == OfflineApplicationMode.Rogs)
                {
                    // PackageNum goes directly after MailAddress. getDocumentColumnValues finds
                    // its value's position from the grid column index, so the two orders must stay
                    // in step.
                    list.Insert(list.IndexOf(list.Find(c => c.ColumnName == "MailAddress")) + 1, new DataColumn("PackageNum", typeof(string)) { Caption = "Номер пачки по умолчанию" });
                }

                // добавим колонки для доп. полей 
                foreach (var fieldOrNotMultiple in EnumerateAdditionalFieldsShownInGrid())
                {
                    DataColumn newColumn;
                    if (fieldOrNotMultiple.Multiple)
                    {
                        if (fieldOrNotMultiple.Code == "service_attr_codes")
                        {
                            newColumn = new DataColumn("service_attr_codes", typeof(string)) { Caption = "Коды служебных признаков" };
                        }
                        else
                        {
                            // другие multiple-поля мы не обрабатываем
                            throw new NotImplementedException(string.Format("Создание колонки для доп. поля '{0}' не реализовано",
                                fieldOrNotMultiple.Code));
                        }
                    }
                    else
                    {
                        newColumn = new DataColumn(fieldOrNotMultiple.Code, typeof(string)) { Caption = fieldOrNotMultiple.Name };
                    }
                    list.Add(newColumn);
                }

                this._dataColumns = list.ToArray();
            }
            return this._dataColumns;
        }

        /// <summary>
        /// Получение критерии запроса привязанные к типу данных Грида
        /// </summary>
        /// <returns> ICriteria </returns>
        protected override ICriteria getObjectTypeCriteria()
        {
            // The alias "org" set here is what the projections and the correlated subqueries in
            // getResultListCriteria refer to as "org.Id", "org.ShortName" and so on. Renaming
            // either side breaks the query.
            return Context.Session.CreateCriteria(typeof (Organization), OrganizationMasterDetail.AliasForOrganizationsTable);
        }

        /// <summary>
        /// Нужно ли добавлять колонку с чекбоксами выбора
        /// </summary>
        /// <returns> bool: да/нет </returns>
        protected override bool gridRequiresCheckBoxSelect()
        {
            // This checkbox column is column 0, which is why other code here offsets indexes by
            // one or selects column 1.
            return true;
        }

        /// <summary>
        /// Получение значения колонки для одного из документов в таблице
        /// </summary>
        /// <param name="document"> Документ таблицы </param>
        /// <returns> Значения для колонок для одного из документов в таблице </returns>
        protected override object[] getDocumentColumnValues(OrganizationViewModel document)
        {
            var rowValues = new List<object>
                                {
                                    document.ShortName,
                                    document.Okpo,
                                    document.MailAddress
                                };
            // The PackageNum column exists only in the modes that add it in getDataColumns, so its
            // presence in the grid stands in for the mode check here.
            if(dataGridView.Columns.Contains("PackageNum"))
            {
                // Column 0 of the grid is the checkbox column, which has no entry in rowValues, so
                // a grid index maps to a list position one lower. For example, with checkbox=0,
                // ShortName=1, Okpo=2, MailAddress=3 and PackageNum=4, the value goes in at
                // position 3, right after MailAddress.
                rowValues.Insert(dataGridView.Columns.IndexOf(dataGridView.Columns["PackageNum"]) - 1, document.PackageNum);
            } 

            // добавим значения доп. полей (единичных)
            foreach (var field in EnumerateAdditionalFieldsShownInGrid())
            {
                if (field.Multiple)
                {
                    throw new NotImplementedException(string.Format("Получение значения для множественного доп. поля '{0}' не реализовано",
                                                                    field.Code));
                }
                rowValues.Add(document.GetAdditionalFieldValueOrNull(field.Code));
            }

            return rowValues.ToArray();
        }

        /// <summary>
        /// Перечисляет доп. поля, для которых нужно создавать колонки в гриде и вычислять для них значение
        /// </summary>
        private static IEnumerable<AdditionalInfoField> EnumerateAdditionalFieldsShownInGrid()
        {
            // Only single-value fields are yielded, so the Multiple branches in the callers are
            // not reached with these fields.
            foreach (var field in Organization.GetAdditionalNotMultipleFields())
            {
                yield return field;
            }
            // множественные поля не обрабатываем
        }

        /// <summary>
        /// Получение НАПРАВЛЕНИЯ сортировки строк
        /// </summary>
        /// <returns> путь до поля документа (может быть составным, через точку), по которому идет сортировка </returns>
        protected override Dictionary<string, bool> GetSortExpression()
        {
            // The default sort is by name. The bool is the sort direction, and true means
            // ascending.
            return new Dictionary<string, bool>()
              {
                {"ShortName", true}
              };
        }

        /// <summary>
        /// Получение критерии запроса для получения необходимых значений данных таблицы 
        /// </summary>
        protected override ICriteria getResultListCriteria(ICriteria root)
        {
            // Each projection alias must match a property name the result transformer fills.
            var resultListPropertiesList = Projections.ProjectionList()
                .Add(Projections.Property("org.Id"), "Id")
                .Add(Projections.Property("org.ShortName").As("ShortName"))
                .Add(Projections.Property("org.Okpo").As("Okpo"))
                .Add(Projections.Property("org.MailAddress").As("MailAddress"))
                .Add(Projections.Property("org.PackageNum").As("PackageNum"));

            // добавим значения для дополнительных полей организации которые содержат одно значение
            foreach (var field in Organization.GetAdditionalNotMultipleFields())
            {
                // One correlated subquery per single-value additional field, tied to the current
                // organization through "org.Id". Each result is aliased by the field code, which
                // is also that field's column name in getDataColumns.
                var additionalFieldCriteria = DetachedCriteria.For<AdditionalInfoFieldValue>(field.Code)
                  .Add(Restrictions.Eq("Field.Id", field.Id))
                  .Add(Restrictions.EqProperty("Organization.Id", "org.Id"))
                  .SetProjection(Projections.Property("Value"));
                resultListPropertiesList.Add(Projections.Alias(Projections.SubQuery(additionalFieldCriteria), field.Code));
            }

            return root
                .SetProjection(resultListPropertiesList)
                .SetResultTransformer(OrganisationViewModelResultTransformer.Instance);
        }

        /// <summary>
        /// Получение критерии запроса для сортировки 
        /// </summary>
        protected override ICriteria getSortListCriteria(ICriteria root, KeyValuePair<string, bool> order)
        {
            // Okpo is stored as a string, and a plain string sort puts "10" before "9". Casting to
            // Int64 gives numeric order instead. The match is case-insensitive and by substring,
            // so any sort key containing "okpo" takes this branch.
            if (order.Key.ToLowerInvariant().Contains("Okpo".ToLowerInvariant()))
            {
                // для корректной сортировки приводим к числу
                var orderByCast = Projections.Cast(NHibernate.NHibernateUtil.Int64,
                                 Projections.SqlProjection(string.Format("{0} as OkpoToInt", "Okpo"), new[] { order.Key },
                                                           new[] { NHibernate.NHibernateUtil.String }));
                root = 
                    root.AddOrder(order.Value
                    ? Order.Asc(orderByCast)
                    : Order.Desc(orderByCast));

            }
            else
            {
                base.getSortListCriteria(root, order);
            }
            return root;
        }

        /// <summary>
        /// Устанавливает выделенным документом документ (для того, чтобы знать, что выделено в таблице)
        /// </summary>
        /// <param name="document"> Документ, который выделен в оболочке </param>
        /// <returns> Успешно ли был выделен данный документ </returns>
        public override bool SetSelectedObject(DocumentObjectBase document)
        {
            Organization org = document as Organization;
            if (org == null || _objects == null || !_objects.ContainsKey(org.Id))
            {
                // If the document is not in the grid, the first row is selected through column 1,
                // because column 0 is the checkbox. If that cell is already selected, setting it
                // again raises no event, so the selection change is reported directly.
                if (dataGridView.Rows.Count > 0 && !dataGridView.Rows[0].Cells[1].Selected)
                {
                    // Mono keeps the earlier selected cell when another is selected from code
                    dataGridView.ClearSelection();
                    dataGridView.Rows[0].Cells[1].Selected = true;
                    dataGridView.Rows[0].Selected = true;
                }
                else
                {
                    OnSelectedRowChanged(GetSelectionChangedEventArgs());
                }
                return false;
            }
            foreach (DataGridViewRow item in dataGridView.Rows)
            {
                if ((int)((DataRowView)item.DataBoundItem).Row["ObjectID"] == org.Id)
                {
                    // Selecting through column 1 keeps the checkbox column out of the selection.
                    if (!item.Selected || !item.Cells[1].Selected)
                    {
                        dataGridView.ClearSelection();
                        item.Cells[1].Selected = true;
                        // Mono raises SelectionChanged for a row selected from code, not for a cell
                        item.Selected = true;
                    }
                    else
                    {
                        // The row is already selected, so no SelectionChanged event would fire. It
                        // is raised by hand so that listeners still learn about the selected
                        // document.
                        OnDataGridViewSelectionChanged(this, EventArgs.Empty);
                    }
                    return true;
                }
            }
            // A document listed in _objects but not found among the grid rows counts as not
            // selected.
            return false;
        }

        /// <summary>
        /// Обработчик горячих клавиш
        /// </summary>
        /// <param name="sender"> Объект вызывающий событие </param>
        /// <param name="e"> Аргументы </param>
        public override void DataGridView_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Control)
            {
                if (e.KeyCode == Keys.N)
                {
                    var action = (CreateOrganizationAction)ActionsManager.Instance["CreateOrganizationAction"];
                    // The shortcut does nothing when the action is not registered or currently
                    // unavailable.
                    if (action == null || !action.CanDo) return;
                    action.Do();
                }

                if (e.KeyCode == Keys.O)
                {
                    var action = (EditOrganizationAction)ActionsManager.Instance["EditOrganizationAction"];
                    if (action == null || !action.CanDo) return;
                    action.Do();
                }
                if (e.KeyCode == Keys.End && dataGridView.RowCount > 0)
                {
                    // Ctrl+End selects column 1 of the last row, leaving out the checkbox column.
                    // The RowCount check avoids indexing an empty grid.
                    dataGridView.Rows[dataGridView.RowCount-1].Cells[1].Selected = true;
                }
            }
            // The base handler still runs for every key, including the shortcuts handled above.
            base.DataGridView_KeyUp(sender, e);
        }
        #endregion
    }
}
