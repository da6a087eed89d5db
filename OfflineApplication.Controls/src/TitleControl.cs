/*
 * Shows and edits a report's title in a one-column spread sheet, with one row per title item and
 * each cell tagged with its WsrTitleItem. SetDocument stores the document, the title list and the
 * edit permission. It then has UpdateControls build the rows, the dictionary combo cells and the
 * OKPO organization lookup, and record which rows hold the OKPO and name items. Cell edits go
 * through OnGridControlCurrentCellChanged back into the title items. An OKPO change goes to
 * ProcessOrganizationChanged, which looks the organization up through the session context, puts it
 * into the document and offers to overwrite the title fields from it.
 * GetDifferentFieldsForOrganization and UpdateOrganizationFieldValueFromTitleField carry values
 * the other way, from the title to the organization.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Business;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Data;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;

using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Helpers.String;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Controls.ReportEditor.DictionaryLookup;
using Draveno.Cyrovel.Velbevo.Reports;
using Draveno.Cyrovel.Velbevo.Reports.Templates;
using OfflineApplication.Business.Validation;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Controls.ReportEditor
{
    /// <summary>
    /// Представление титула отчета и абстрактного отчета.
    /// Титул содержок информацию об организации-респонденте.
    /// </summary>
    public class TitleControl : ReportEditorBaseControl
    {
        /// <summary>
        /// Title item name of the organization name row; the OKPO row is found by the template's
        /// Object name instead.
        /// </summary>
        private const string ORG_NAME_TITLEITEM = "name";
        /// <summary>
        /// Compared ignoring case when the mail address is filled from the organization.
        /// </summary>
        private const string ORG_POST_TITLEITEM = "MailAddress";
        /// <summary>
        /// Sentinel meaning that a row index field below has no matching title row.
        /// </summary>
        private const int INVALID_INDEX_VALUE = -1;

        /// <summary>
        /// Title items of the current document; grid row i shows item i, and UpdateDocumentObject
        /// relies on this.
        /// </summary>
        private WsrTitleItemList _title;
        
        /// <summary>
        /// Индекс ОКЧПО организации респондента в титуле
        /// </summary>
        private int _okpoCellIndex = INVALID_INDEX_VALUE;
        /// <summary>
        /// Индекс названия организации респондента в титуле
        /// </summary>
        private int _nameOrganizationCellRowIndex = INVALID_INDEX_VALUE;

        /// <summary>
        /// Можно менять ячейку
        /// </summary>
        private bool _canLeaveCell = true;

        /// <summary>
        /// Used for organization lookup by OKPO and as the data source of the OKPO dictionary cell;
        /// the constructor sets it and rejects null.
        /// </summary>
        private readonly OfflineDbSessionContext _context;

        public string Okpo
        {
            get
            {
                // Throws when UpdateControls found no item named like the template's Object, so
                // callers need a title that has an OKPO row.
                if (_okpoCellIndex == INVALID_INDEX_VALUE)
                {
                    throw new InvalidOperationException("Не найдено поле ОКПО организации в титуле отчёта");
                }

                // Reads the displayed cell text, not the title item's stored Value.
                return this.Cells[_okpoCellIndex, 0].Text;
            }
        }

        public string Name
        {
            get
            {
                if (_nameOrganizationCellRowIndex == INVALID_INDEX_VALUE)
                {
                    // Название организации можнет не входить в список необходимых титульных полей по шаблону и формы отчетности
                    // Например, отчетность, по которым собирается фиксированный список организаций ЦБ или ИСРС не содержит
                    // в списке необходимых полей название организации
                    return _reportDocument == null || _reportDocument.Organization == null ? string.Empty : _reportDocument.Organization.ShortName;
                }

                // Like Okpo, this reads the displayed text of the name row.
                return this.Cells[_nameOrganizationCellRowIndex, 0].Text;
            }
        }

        public WsrTitleItemList WsrTitle
        {
            get { return _title; }
        }

        /// <summary>
        /// Содержит ли титул поле с названием организации
        /// </summary>
        public bool HasName
        {
            get
            {
                // Asks the title list instead of the row index, so it works before the grid is
                // built, but SetDocument must have set the title.
                return WsrTitle.ContainsName(ORG_NAME_TITLEITEM); 
            }
        }

        public override void ResizeGrid(object sender, EventArgs e)
        {
            // Skipped while UpdateControls is rebuilding the grid.
            if (IsInitialization)
            {
                return;
            }

            UpdateColumnsWidth();
            UpdateRowsHeight();
        }

        /// <summary>
        /// Заполняет editor.GridControlPlan ячейками таблицы титула в соответствии с содержимым TitleItemList
        /// </summary>
        /// <param name="organization">
        /// Организация по умолчанию для титула отчёта (организация, выбранная пользователем сразу на главной странице перед созданием отчёта)
        /// </param>
        protected void UpdateControls(Organization organization)
        {
            // Marks the rebuild so that ResizeGrid returns at once until IsInitialization is
            // cleared again.
            IsInitialization = true;
            // Reset so that a rebuild from a title without an OKPO or name item doesn't keep a row
            // index from the previous title.
            _okpoCellIndex = INVALID_INDEX_VALUE;
            _nameOrganizationCellRowIndex = INVALID_INDEX_VALUE;
            
            ColumnHeader.Cells[0, 0].Text = "Значение";

            // One grid row per title item, in title order, so the row index is also the title
            // index.
            this.RowCount = _title.Count;
            this.ColumnCount = 1;

            this.Columns[0].CellType = new TextCellType();

            this.RowHeader.Columns[ColumnCount - 1].Resizable = true;

            for (int j = 0; j < _title.Count; j++)
            {
                var itm = _title[j];
               
                this.RowHeader.Cells[j, 0].StyleName = "Header";
                // Shows the template's name for the item, or a placeholder when the item has no
                // template entry.
                this.RowHeader.Cells[j, 0].Text = itm.TemplateTitleItem == null ? "неизвестное поле" : itm.TemplateTitleItem.Name;
                this.RowHeader.Cells[j, 0].BackColor = _headerCellColor;
                this.RowHeader.Cells[j, 0].HorizontalAlignment = CellHorizontalAlignment.Left;

                this.Cells[j, 0].Value = itm.Value;
                this.Cells[j, 0].HorizontalAlignment = CellHorizontalAlignment.Left;

                // Installs a template dictionary combo first when there is one; the null CellType
                // checks below then keep that combo instead of replacing it with an organization
                // value list.
                FillTitleCombo(itm, organization, Cells[j, 0], false);
              
                // условие на то, что организазия должна быть выбрана - первый титульный лист новооткрытого отчёта
                if (organization != null && itm.Name == "okved" && this.Cells[j, 0].CellType == null)
                {
                    // режим создания нового отчёта + работа с видом отчётности, которая собирает ОКВЭД как многозначенное доп. поле
                    FormOkvedValueCell(Cells[j, 0], organization, false);
                }
                else if (organization != null && organization[itm.Name] != null && organization[itm.Name].Field.Multiple && this.Cells[j, 0].CellType == null)
                {
                    // Lists the organization's values for a multi-valued field; the cell value
                    // stays as loaded from the title.
                    FormMultiValueCell(Cells[j, 0], organization[itm.Name].Field, organization);
                } 

                // Определяем здесь индексы неединичных полей титульника для дальнейшего использоваания
                if (itm.Name == _title.OwnerReport.Template.Object)
                {
                    // The OKPO row is the item named like the template's Object; its cell type
                    // becomes an organization lookup keyed on Okpo, replacing any combo installed
                    // above.
                    _okpoCellIndex = j;

                    OrganizationDataSource dataSource = new OrganizationDataSource(dictionaryOrganizationFields, _context);
                    DictionaryCellType<Organization> okpoCellType = new DictionaryCellType<Organization>(
                        dataSource, "Okpo", dictionaryOrganizationFields,
                        new OrganizationDictionaryForm { CreateAction = CreateNewOrg })
                    {
                        IsMandatory = false
                    };

                    this.Cells[j, 0].CellType = okpoCellType;

                    // Commits the chosen OKPO when the editor stops, in addition to the
                    // cell-changed path.
                    this.Cells[j, 0].Editor.EditingStopped += Okpo_EditingStopped;
                }

                if (itm.Name == ORG_NAME_TITLEITEM)
                {
                    _nameOrganizationCellRowIndex = j;
                }

                // Read-only documents lock every cell; FillTitleCombo also builds no combos when
                // editing isn't allowed.
                this.Cells[j, 0].Locked = !_canModify;
                // The tag links the cell to its title item; the change handler, validation and
                // UpdateTitleFieldsFromOrganization all read it back.
                this.Cells[j, 0].Tag = itm;
            }
            
            ResizeGrid(null, EventArgs.Empty);
            IsInitialization = false;
        }

        private void Okpo_EditingStopped(object sender, EventArgs e)
        {
            // Only attached to the OKPO row's editor, so _okpoCellIndex is set whenever this runs.
            this.ProcessOrganizationChanged(Cells[_okpoCellIndex, 0]);
        }


        public EventHandler<NewOrgEventArgs> CreateNewOrgClick { get; set; }

        private void CreateNewOrg(object sender, NewOrgEventArgs e)
        {
            // Clears the OKPO cell text, then passes the lookup form's request on to
            // CreateNewOrgClick if it is set.
            Cells[_okpoCellIndex, 0].Text = string.Empty;
            if (CreateNewOrgClick != null)
            {
                CreateNewOrgClick(sender,e);
            }
        }
        
        /// <summary>
        /// обновляет значение элемента боковика, в котором находится курсор
        /// </summary>
        public void UpdateDocumentObject()
        {
            // SetDocument must have run first.
            if (_title == null)
            {
                throw new InvalidOperationException("Пустой титул");
            }

            var cell = ActiveCell;

            // An index of -1 means there is no active cell position, so nothing is written.
            if (cell.Row.Index == -1 || cell.Column.Index == -1)
            {
                return;
            }

            int row = cell.Row.Index;

            // The row index maps straight to the title item because UpdateControls built the rows
            // in title order.
            _title[row].Value = Cells[cell.Row.Index, cell.Column.Index].Text;
        }

        /// <summary>
        /// Устанавливает данные титульника согласно описанию и дополнительным полям, прикрепленным к организации
        /// Если данный документ создается впервые (свойство IsNew), то если это титул и НЕ соответствует заданным
        /// правилам, проставляет первый ОКЧПО из представленного списка, чтобы не происходило ошибки при открытии на редактирование.
        /// если организация не выбрана, то проставляются данные по умолчанию.
        /// </summary>
        /// <param name="document"></param>
        /// <param name="canModify"></param>
        /// <param name="isCreationMode"></param>
        public void SetDocument(ReportDocument document, bool canModify, bool isCreationMode)
        {
            // обновляем данные о документе и позволении/запрещении изменения значений ячеек
            _reportDocument = document;
            // Edits written back from cells go to items of this list.
            _title = document.WsrBody.TitleItems;
            _canModify = canModify;

            // Lets OnLeaveCell block leaving a cell after a failed edit when the user chose to
            // keep editing.
            FpSpread.LeaveCell += OnLeaveCell;

            // The document's organization may be null; in that case no organization values are
            // filled in.
            UpdateControls(_reportDocument.Organization);
        }

        public void UpdateTitleFieldsFromOrganization()
        {
            // Assumes the document has an organization; ProcessOrganizationChanged calls this only
            // after setting one that isn't null.
            var org = _reportDocument.Organization;

            DialogResult choice = MessageBox.Show(
                string.Format("Заменить значения титульных полей отчёта значениями полей организации {0} {1}?", org.Okpo, org.ShortName),
                "Смена организации", MessageBoxButtons.YesNo, MessageBoxIcon.Question);

            // Declining leaves every title cell as it is.
            if (choice != DialogResult.Yes)
            {
                return;
            }

            for (int i = 0; i < RowCount; i++)
            {
                var cell = Cells[i, 0];
                DictionaryCellType<string> dict = cell.CellType as DictionaryCellType<string>;

                // A cell with any cell type except an optional string list (a template combo, the
                // OKPO lookup or a mandatory string list) first tries FillTitleCombo with forced
                // override. A true result means a template dictionary handles the cell, even if no
                // organization value matched, so the row is skipped.
                if (cell.CellType != null && (dict == null || dict.IsMandatory))
                {
                    var itm = cell.Tag as WsrTitleItem;
                    // When the template item has no dictionary, FillTitleCombo returns false and
                    // the row falls through; the OKPO row keeps its lookup cell type and only its
                    // value is set below.
                    if (itm == null || FillTitleCombo(itm, org, cell, true))
                    {
                        continue; // комбобокс  заполнен нормально, больше тут делать ничего не надо
                    }
                }

                if (dict != null)
                {
                    // Drops optional string lists built from the old organization's values, so the
                    // okved and multi-value branches below rebuild them from the new one.
                    cell.CellType = null;
                }

                var titleItem = (WsrTitleItem)cell.Tag;

                // Name, OKPO and mail address come from the organization's own properties; other
                // items come from its additional info field with the same code.
                if (titleItem.Name == ORG_NAME_TITLEITEM)
                {
                    cell.Value = org.ShortName;
                }
                else if (titleItem.Name == _title.OwnerReport.Template.Object)
                {
                    cell.Value = org.Okpo;
                }
                else if (titleItem.Name.ToLower() == ORG_POST_TITLEITEM.ToLower())
                {
                    cell.Value = org.MailAddress;
                }
                else
                {
                    var info = org[titleItem.Name];
                    // okved is tested before the missing-field case, so it gets a list even when
                    // the organization has no okved entry; true forces the first option into the
                    // cell.
                    if (titleItem.Name == "okved")
                    {
                        // наличие ОКВЭД обязательно
                        FormOkvedValueCell(cell, org, true);
                    }
                    else if (info == null)
                    {
                        // If the organization has no such field, the cell is cleared.
                        cell.Value = string.Empty;
                    }
                    else
                    {
                        if (!info.Field.Multiple)
                        {
                            cell.Value = info.Value;
                        }
                        else
                        {
                            // если в ячейке лежит тот же обработчик, не разрушаем его и его свойства
                            if (cell.CellType == null)
                            {
                                FormMultiValueCell(cell, info.Field, org);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns false when the item has no template dictionary or the grid is read-only, meaning
        /// no combo applies; otherwise it returns true, whether or not an organization value was
        /// set.
        /// </summary>
        private bool FillTitleCombo(WsrTitleItem item, Organization organization, Cell cell, bool forceOverride)
        {
            if (item.TemplateTitleItem == null || !_canModify || item.TemplateTitleItem.Dictionary == null)
            {
                return false;
            }

            // Builds the combo from the template's terms only when the cell has no type yet, so an
            // existing combo keeps its state.
            if (cell.CellType == null)
            {
                FillComboBox(cell, item.TemplateTitleItem.Dictionary.Terms);
            }

            // Takes values from the organization only when the cell is empty, unless forceOverride
            // asks to replace the value.
            if (organization != null && (cell.Value == null || forceOverride))
            {
                // For okved, the organization's main code wins if it is one of the dictionary
                // terms.
                if (item.Name == "okved" && organization["main_okved"] != null && item.TemplateTitleItem.Dictionary.Terms.ContainsId(organization["main_okved"].Value))
                {
                    cell.Value = organization["main_okved"].Value;
                    return true;
                }

                // Otherwise it takes the first organization value, in the order
                // GetMultipleFieldValues returns them, that is a dictionary term; for example,
                // values [A, B] with only B among the terms give B.
                if (organization[item.Name] != null && organization[item.Name].Field.Multiple)
                {
                    foreach (string value in organization.GetMultipleFieldValues(organization[item.Name].Field))
                    {
                        if (item.TemplateTitleItem.Dictionary.Terms.ContainsId(value))
                        {
                            cell.Value = value;

                            return true;
                        }
                    }
                }
            }
            return true;
        }

        private static void FormOkvedValueCell(Cell cell, Organization org, bool forceUpdateCellValue)
        {
            // заполнение списка вариантов ОКВЭДов
            // должны предлагаться варианты основного ОКВЭДа и ОКВЭДов
            var okveds = new List<string>();
            // The options are the main code, when set, followed by the organization's extra okved
            // values; for example, main X and extras [Y, Z] give [X, Y, Z].
            string mainOkved = org["main_okved"] == null ? string.Empty : org["main_okved"].Value;
            if (!string.IsNullOrEmpty(mainOkved))
            {
                okveds.Add(mainOkved);
            }
            okveds.AddRange(org.GetMultipleFieldValues("okved"));

            // IsMandatory false makes this an optional string list, which
            // UpdateTitleFieldsFromOrganization drops and rebuilds.
            var okvedComboBox = new DictionaryCellType<string>(
                new InMemoryDataSource<string>(okveds, new Dictionary<string, string>()), "ОКВЭД") { IsMandatory = false };
            cell.CellType = okvedComboBox;
            // An existing value stays unless forced, and an empty list leaves the cell as it is;
            // otherwise the first option, the main code when present, is selected.
            if ((cell.Value != null && !forceUpdateCellValue) || okveds.Count <= 0)
            {
                return;
            }
            cell.Value = okveds[0];
        }

        private static void FormMultiValueCell(Cell cell, AdditionalInfoField field, Organization org)
        {
            // заполнение списка вариантов значений поля
            var dataSource = new InMemoryDataSource<string>(org.GetMultipleFieldValues(field), new Dictionary<string, string>());
            // Unlike the okved list, this one never sets the cell value.
            cell.CellType = new DictionaryCellType<string>(dataSource, field.Name) { IsMandatory = false };
        }

        /// <summary>
        /// Returns the title items whose value passes the organization's validator but differs from
        /// the organization's data, each mapped to its matching additional info field, or to null
        /// for the name and OKPO rows.
        /// </summary>
        public IDictionary<WsrTitleItem, AdditionalInfoField> GetDifferentFieldsForOrganization(Organization organization)
        {
            IList<AdditionalInfoField> fieldsCache = Organization.GetAdditionalInfoFieldsCache();
            // титул со значениями, не попадающими в заданные шаблоном рамки
            IDictionary<WsrTitleItem, AdditionalInfoField> result = new Dictionary<WsrTitleItem, AdditionalInfoField>();

            foreach (WsrTitleItem titleItem in WsrTitle)
            {
                if (titleItem.Name == ORG_NAME_TITLEITEM && !string.IsNullOrEmpty(titleItem.Value))
                {
                    // название
                    IValueValidator nameValidator = organization.GetFieldValidator("ShortName", null);
                    // Only values whose validator is missing or returns null are compared; all
                    // others are left out of the result.
                    if (nameValidator == null || nameValidator.ValidateValue(titleItem.Value) == null)
                    {
                        if (titleItem.Value != organization.ShortName)
                        {
                            result.Add(titleItem, null);
                        }
                    }
                }
                else if (titleItem.Name == _title.OwnerReport.Template.Object)
                {
                    // ОКПО
                    IValueValidator okpoValidator = organization.GetFieldValidator("Okpo", null);
                    // Unlike the name, an empty OKPO value is still validated and compared.
                    if (okpoValidator == null || okpoValidator.ValidateValue(titleItem.Value) == null)
                    {
                        if (titleItem.Value != organization.Okpo)
                        {
                            result.Add(titleItem, null);
                        }
                    }
                }
                else
                {
                    // доп. информация
                    // узкое место - необходимо для каждого степени-одного элемента титула проверять
                    // наличие в базе кодов из этого титула.
                    AdditionalInfoField field = null;
                    // Searches the fields cache by code, one by one; a title item whose name
                    // matches no field code is ignored.
                    foreach (AdditionalInfoField infoField in fieldsCache)
                    {
                        if (infoField.Code == titleItem.Name)
                        {
                            field = infoField;
                            break;
                        }
                    }
                    
                    if (field != null)
                    {
                        if (!string.IsNullOrEmpty(titleItem.Value))
                        {
                            IValueValidator itemValidator = organization.GetFieldValidator("AdditionalInfoFieldValue", titleItem.Name);
                            if (itemValidator == null || itemValidator.ValidateValue(titleItem.Value) == null)
                            {
                                // A single-valued field counts when the value differs from the
                                // organization's value, and a multi-valued one when the value
                                // isn't among its values. okved counts only if it also differs
                                // from the main code: with values [Y] and main X, title X is not
                                // reported and title W is.
                                if ((field.Multiple || (organization[field] != titleItem.Value))
                                    && (!field.Multiple || !organization.GetMultipleFieldValues(field).Contains(titleItem.Value))
                                    && (field.Code != "okved" || organization["main_okved"] == null || titleItem.Value != organization["main_okved"].Value))
                                {
                                    result.Add(titleItem, field);
                                }
                            }
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Обновляет или добавляет значение дополнительного поля организации в соответствии со значением титула
        /// Значение считается отлличным от указанного в титуле
        /// </summary>
        /// <param name="infoField"></param>
        /// <param name="organization"> </param>
        /// <param name="item"></param>
        public void UpdateOrganizationFieldValueFromTitleField(AdditionalInfoField infoField, Organization organization, WsrTitleItem item)
        {
            if (item.Name == ORG_NAME_TITLEITEM)
            {
                organization.ShortName = item.Value;
                return;
            }
            if (item.Name == _title.OwnerReport.Template.Object)
            {
                organization.Okpo = item.Value;
                return;
            }

            if (infoField.Multiple)
            {
                // Appends a new value to a multi-valued field; OrderIndex is the current count, so
                // with two existing values the new one gets 2.
                organization.AdditionalInfoFieldValues.Add(new AdditionalInfoFieldValue
                {
                    Value = item.Value,
                    Field = infoField,
                    OrderIndex = ((ICollection<AdditionalInfoFieldValue>)organization.AdditionalInfoFieldValues).Count,
                    Organization = organization
                });
            }
            else
            {
                // Single-valued fields are overwritten through the organization's indexer.
                organization[infoField] = item.Value;
            }
        }

        public override void UpdateColumnsWidth()
        {
            // Splits the usable width evenly over the data and row header columns: a spread width
            // of 620, a scroll bar of 17 and 1 + 1 columns give (620 - 17 - 3) / 2 = 300, and
            // integer division drops any remainder.
            int width = (FpSpread.Width - FpSpread.VerticalScrollBar.Width - 3) / (ColumnCount + RowHeaderColumnCount);

            // обновление ширин колонок основного грида
            foreach (Column column in Columns)
            {
                // A saved template setting for the column takes the place of the even width.
                var setting = TemplateSettings.GetTitleSetting(column);
                column.Width = setting != null ? setting.Width : width;
            }

            // обновление ширины колонки-боковика
            foreach (Column rowHeaderColumn in RowHeader.Columns)
            {
                var setting = TemplateSettings.GetTitleSetting(rowHeaderColumn);
                rowHeaderColumn.Width = setting != null ? setting.Width : width;
            }
        }

        public override void UpdateRowsHeight()
        {
            // There is nothing to measure before SetDocument.
            if (_reportDocument == null)
            {
                return;
            }

            // автоматическое изменение высоты боковика
            foreach (Row row in Rows)
            {
                row.Height = row.GetPreferredHeight();
            }

            // автоматическое изменение высоты заголовка столбов
            foreach (Row row in ColumnHeader.Rows)
            {
                // Header rows fit their text but never grow beyond MAX_HEADER_ROW_HEIGHT.
                row.Height = Math.Min(row.GetPreferredHeight(), MAX_HEADER_ROW_HEIGHT);
            }
        }        
        
        /// <summary>
        /// При выходе пользователем ячейки титульника во время её редактирования прописывает в SwxAbstractReportBody значение соответствующего поля титульника
        /// </summary>
        public void OnGridControlCurrentCellChanged(object sender, SheetViewEventArgs e)
        {
            // The constructor hooks this to CellChanged; read-only grids, negative indices and
            // cells not tagged with a title item are ignored.
            if (!_canModify || e.Column < 0 || e.Row < 0)
            {
                return;
            }
            
            Cell cell = Cells[e.Row, e.Column];
            
            if (!(cell.Tag is WsrTitleItem))
            {
                return;
            }

            try
            {
                // Compared as strings, so a null cell value matches a null item value.
                string value = cell.Value == null ? null : cell.Value.ToString();
                var itm = (WsrTitleItem)cell.Tag;

                if (itm.Value != value)
                {
                    // был изменен ОКПО организации
                    if (itm.Name == (_title.OwnerReport.Template.Object) && _reportDocument.Id > 0 && _reportDocument.Body != null)
                    {
                        // For a saved report (Id above 0 and a body present), an OKPO change needs
                        // confirmation; declining puts the old value back into the cell and leaves
                        // the item as it was.
                        if (MessageBox.Show("Внимание! Будет изменена организация, по которой сдается данная отчётность.\nИзменить ОКПО отчёта?",
                            "Изменение организации", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation) != DialogResult.Yes)
                        {
                            cell.Value = itm.Value;
                            return;
                        }
                    }

                    // Written back before ProcessOrganizationChanged, which reads the cell and not
                    // the item.
                    itm.Value = value;

                    if (itm.Name == (_title.OwnerReport.Template.Object))
                    {
                        ProcessOrganizationChanged(cell);
                    }
                }
                // Success, including an unchanged value, allows leaving the cell again.
                _canLeaveCell = true;
            }
            catch (Exception ex)
            {
                // On any error the user chooses: Yes blocks leaving the cell through OnLeaveCell
                // so editing can go on, and No restores the cell from the item's stored value.
                if (MessageBox.Show(ex.Message + "\nВернуться к редактированию?", "Произошла ошибка", MessageBoxButtons.YesNo) == DialogResult.Yes)
                {
                    _canLeaveCell = false;
                    return;
                }

                _canLeaveCell = true;
                cell.Value = ((WsrTitleItem)cell.Tag).Value;
            }
        }

        /// <summary>
        /// Проверка ОКПО на 14 символов и занесение его в organization
        /// </summary>
        /// <param name="cell"></param>
        private void ProcessOrganizationChanged(Cell cell)
        {
            // Stays null when the cell is empty, which removes the organization below.
            string modifiedValue = null;

            if (cell.Value != null)
            {
                ulong number;
                // Если значение длиннее 14 символов или содержит не только цифры,
                // нужно показать пользователю соответствующее предупреждение
                string value = cell.Value.ToString();
                string errorMessage = null;
                // The length is checked first, then the text must parse as an unsigned 64-bit
                // integer; either failure shows an error, clears the cell and leaves the
                // organization unchanged.
                if (value.Length > Organization.MAX_OKPO_LENGTH)
                {
                    errorMessage = string.Format("Неверное значение в ячейке 'Код предприятия': количество символов - {0}, максимальное количество символов - {1}.",
                       value.Length, Organization.MAX_OKPO_LENGTH);
                }
                else if (!ulong.TryParse(value, out number))
                {
                    errorMessage = "Неверное значение в ячейке 'Код предприятия': значение должно состоять из символов '0'-'9'.";
                }
                
                if (!string.IsNullOrEmpty(errorMessage))
                {
                    MessageBox.Show(errorMessage, "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    cell.Value = null;
                    return;
                }

                // Normalized with Organization.GetFullLengthOkpo and written back, so the cell
                // shows the value used for the lookup.
                modifiedValue = Organization.GetFullLengthOkpo(cell.Value.ToString());
                cell.Value = modifiedValue;
            }

            // организация совпадает с той, что уже находится в отчётности
            if (_reportDocument.Organization != null && _reportDocument.Organization.Okpo == modifiedValue)
            {
                // Same OKPO as the current organization, so there is nothing to change and no
                // overwrite prompt appears.
                return;
            }

            Organization organization = null;

            if (!string.IsNullOrEmpty(modifiedValue))
            {
                // An OKPO the session context doesn't know leaves organization null.
                organization = _context.GetByOkpo(modifiedValue);
            }

            // меняем организацию
            _reportDocument.Organization = organization;

            // The overwrite prompt appears only when an organization was found; a null one just
            // clears the document's organization.
            if (organization != null)
            {
                UpdateTitleFieldsFromOrganization();
            }
        }

        private void OnLeaveCell(object sender, LeaveCellEventArgs e)
        {
            // This is false only when the user chose to keep editing after an error in the change
            // handler.
            e.Cancel = !_canLeaveCell;
        }

        public bool CanLeaveSheet()
        {
            // Refreshes the document's extra key values first, so the check uses current ones.
            _reportDocument.RefreshExtraKeysValues();

            // Stops at the first empty extra key, shows its caption to the user and returns false.
            foreach (ExtraKey field in _reportDocument.Template.ExtraKeys)
            {
                // если все нормативные поля не заполнены - сообщаем об этом пользователю
                if (string.IsNullOrEmpty(_reportDocument[field]))
                {
                    MessageBox.Show(string.Format("Титульные поля, являющиеся дополнительными идентификаторами, должны быть заполнены.\nНе заполнено поле {0}", field.TitledFieldCaption), "Не заполнены обязательные поля", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
            }

            return true;
        }

        protected override void UpdateValidationErrors()
        {
            for (int row = 0; row < RowCount; row++)
            {
                // корректировка элементов управления ввода данных титула в соответствии со значением W0_Header
                CheckError(Cells[row, 0], ((WsrTitleItem)Cells[row, 0].Tag).FriendlyName);
            }
        }


        public TitleControl(OfflineDbSessionContext context)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }
            _context = context;
            // конфигурация внешнего вида таблицы титула - цвет, наименование и т.д.
            ColumnHeaderRowCount = 1;
            ColumnHeaderAutoText = HeaderAutoText.Blank;
            ColumnHeader.Cells[0, 0].Text = @"Значение";

            ColumnHeader.DefaultStyleName = "Header";

            // Sends every cell change to the handler that writes values back into the title items.
            CellChanged += OnGridControlCurrentCellChanged;

            FullSectionName = SheetName = "Общая информация";
            DefaultStyleName = "Standard";

            NamedStyles.Find("Standard").HorizontalAlignment = CellHorizontalAlignment.Left;

            // Cells with the ErrorCell style show a red triangle note and are left-aligned.
            NamedStyle style = NamedStyles.Find("ErrorCell");
            style.NoteStyle = NoteStyle.RedTriangleNote;
            style.HorizontalAlignment = CellHorizontalAlignment.Left;
        }
    }
}
