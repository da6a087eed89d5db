/*
 * A SheetView base class for report editor grids. Its constructor registers the named styles
 * Header, ColumnHeader, Standard, ErrorCell and View. It also holds the document, template
 * settings and validation result, which derived grids set through virtual setters and hooks that
 * are empty here. Setting ValidationResult calls UpdateValidationErrors. Derived classes can then
 * use GetErrorText, CheckError and UpdateCell to switch cells between the Standard and ErrorCell
 * styles, with the error message attached as a note. The FillComboBox overloads give a cell a
 * dictionary cell type and unlock it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Business;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Controls.ReportEditor.Models.DataGridSettings;
using Draveno.Cyrovel.Velbevo.Reports;
using Draveno.Cyrovel.Velbevo.Reports.Templates;
using Draveno.Cyrovel.Velbevo.Reports.Validation.Reports;
using FarPoint.Win;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Controls.ReportEditor
{
    /// <summary>
    /// Базовый класс для обёрток над FpSpread. Отвечает за предоставление 
    /// грида-редактора определённого типа.
    /// 
    /// Наследники на основе настроек (TemplateSettings) строят грид на 
    /// основе секции или раздела.
    /// </summary>
    public class ReportEditorBaseControl : SheetView
    {
        /// <summary>
        /// Stays false unless a derived class sets it. The derived class decides how it is used.
        /// </summary>
        protected bool _canModify;

        const string VALUE_CELL_FONT = "Courier New";
        const float HEADER_FONT_SIZE = 10.25f;
        protected const int MAX_COLUMN_WIDTH = 350;
        protected const int MIN_COLUMN_WIDTH = 150;
        protected const int MAX_HEADER_ROW_HEIGHT = 200;
        protected static readonly Color _headerCellColor = Color.FromArgb(0xdd, 0xdd, 0xdd);
        private static readonly Color s_viewCellColor = Color.FromArgb(0xee, 0xee, 0xee);
        private static readonly Color s_valueCellColor = Color.White;
        private static readonly Color s_errorCellColor = Color.FromArgb(0xee, 0x88, 0x88);

        /// <summary>
        /// Fonts are tried in this order when the header font is chosen. The first one found
        /// installed is used.
        /// </summary>
        protected static readonly string[] _headerFontOrder = new[] { VALUE_CELL_FONT, @"Verdana", @"Arial" };

        protected bool IsInitialization;

        /// <summary>
        /// Результат валидации документа. Может быть выставлен перед вызовом
        /// FillSpread.
        /// </summary>
        public ReportValidationResult ValidationResult
        {
            set
            {
                _validationResult = value;
                // The new result is applied at once, so derived grids repaint their error
                // highlights whenever it is set.
                UpdateValidationErrors();
            }
        }
        protected ReportValidationResult _validationResult;
        /// <summary>
        /// Указывает имя секции/раздела на момент инициализации YearsGrid - элемента.
        /// А также раздела/секции, на основе которых были построены столбцы.
        /// </summary>
        public string FullSectionName { get; protected set; }
        /// <summary>
        /// Maps dictionary term properties to the popup's column captions. FillComboBox uses it
        /// both as the data source's field map and as the popup's captions.
        /// </summary>
        protected readonly Dictionary<string, string> dictionaryInMemoryFields = new Dictionary<string, string>
                                                                                     {{"Id", "Код"}, {"Value", "Значение"}};
        /// <summary>
        /// A property-to-caption map in the same form, for organization records.
        /// </summary>
        protected readonly Dictionary<string, string> dictionaryOrganizationFields = new Dictionary<string, string>
                                                                                         {
                                                                                             {"Okpo", "ОКПО"},
                                                                                             {
                                                                                                 "ShortName",
                                                                                                 "Наименование"
                                                                                             }
                                                                                         };
        /// <summary>
        /// Документ с клиентской стороны для получения сведений об организации.
        /// </summary>
        protected ReportDocument _reportDocument;
        /// <summary>
        /// Combines a zero-width gray line with an aquamarine line, one pixel apart, using the view
        /// background colour. The Standard style uses it as its border.
        /// </summary>
        protected IBorder _textCellBorder = new CompoundBorder(new LineBorder(Color.Gray, 0), new LineBorder(Color.Aquamarine), 1, s_viewCellColor);

        protected TemplateSettings TemplateSettings;

        /// <summary>
        /// Устанавливает документ отчёта для передачи информации об организации
        /// </summary>
        /// <param name="document"></param>
        public virtual void SetDocument(ReportDocument document)
        {
            _reportDocument = document;
        }

        public virtual void SetTemplateSettings(TemplateSettings templateSettings)
        {
            TemplateSettings = templateSettings;
        }

        /// <summary>
        /// Необходимо сообщить этому классу, чтобы он подгонял свои размеры под размер высоты грида и ширины контрола
        /// </summary>
        public virtual void ResizeGrid(object sender, EventArgs e)
        { }

        public virtual void UpdateColumnsWidth()
        { }

        public virtual void UpdateRowsHeight()
        { }

        /// <summary>
        /// Проверка ввода перед сменой периода
        /// </summary>
        public virtual bool CheckState()
        {
            return true;
        }

        /// <summary>
        /// Подсвечивает соответствующие ячейки в случае наличия ошибок в результатах валидации
        /// </summary>
        protected virtual void UpdateValidationErrors()
        {
        }

        #region Вспомогательные методы для валидации грида

        /// <summary>
        /// Поиск ошибки по адресу ячейки (gridCell.address)
        /// </summary>
        /// <param name="cellAddress"></param>
        protected string GetErrorText(string cellAddress)
        {
            // Null means no validation result has been set. This is different from the empty
            // string returned when a result exists but has no error for this address, and
            // CheckError relies on that difference.
            if (_validationResult == null)
            {
                return null;
            }

            ReportValidationError error = null;
            // The first error whose SourceName equals the address exactly wins. Any later errors
            // for the same cell are ignored.
            foreach (var err in _validationResult.Errors)
            {
                if (err.SourceName == cellAddress)
                {
                    error = err;
                    break;
                }
            }

            if (error == null)
            {
                return string.Empty;
            }
            return error.ErrorMessage;
        }

        /// <summary>
        /// Установить ошибку для ячейки относительно gridCell.Tag (WsrSectionCol)
        /// </summary>
        /// <param name="gridCell"></param>
        /// <param name="address"></param>
        protected void CheckError(Cell gridCell, string address)
        {
            var error = GetErrorText(address);
            // Only when no validation result exists does the cell check itself, using the
            // WsrSectionCol stored in its Tag. An empty string from GetErrorText clears the error
            // without running this check.
            if (error == null)
            {
                var wsrSectionCol = gridCell.Tag as WsrSectionCol;
                if (wsrSectionCol != null)
                {
                    error = wsrSectionCol.Validate(gridCell.Text, false);
                }
            }
            UpdateCell(gridCell, error);
        }

        /// <summary>
        /// Установка заданной ошибки для заданной ячейки
        /// </summary>
        /// <param name="gridCell"></param>
        /// <param name="error"></param>
        protected void SetErrorNote(Cell gridCell, string error)
        {
            // Locked (view) cells never get error styling.
            if (!gridCell.Locked)
            {
                gridCell.StyleName = "ErrorCell";
                gridCell.Note = error;
                // Sizing the note indicator to the whole cell, together with ErrorCell's
                // transparent indicator and mouse-over note style, shows the message when the
                // pointer is anywhere on the cell.
                gridCell.NoteIndicatorSize = new Size((int)gridCell.Column.Width, (int)gridCell.Row.Height);
            }
        }

        /// <summary>
        /// Установка и сброс ошибок для заданной ячейки
        /// </summary>
        /// <param name="gridCell"></param>
        /// <param name="error"></param>
        protected void UpdateCell(Cell gridCell, string error)
        {
            // Locked cells are left untouched, both when setting and when clearing an error.
            if (gridCell.Locked)
            {
                return;
            }
            var cellType = gridCell.CellType;
            // CellType and Locked are read before the style changes and assigned again afterwards,
            // so the cell keeps its own editor and lock state whatever the named style carries.
            var locked = gridCell.Locked;
            if (!string.IsNullOrEmpty(error))
            {
                SetErrorNote(gridCell, error);
            }
            else
            {
                // A null or empty error returns the cell to Standard and removes its note.
                gridCell.StyleName = "Standard";
                gridCell.Note = string.Empty;
            }
            gridCell.CellType = cellType;
            gridCell.Locked = locked;
        }

        #endregion

        public ReportEditorBaseControl()
        {
            // The styles must exist before derived classes assign StyleName values, so they are
            // built during construction.
            FillNamedStyles();
        }

        /// <summary>Создает стили Header, ColumnHeader, Standard, ErrorCell, View</summary>
        protected void FillNamedStyles()
        {
            NamedStyles = new NamedStyleCollection();

            // This font is replaced on the first pass of the loop below, because the font list is
            // never empty.
            Font font = new Font("System", HEADER_FONT_SIZE);
            for (int i = 0; i < _headerFontOrder.Length; i++)
            {
                font = new Font(_headerFontOrder[i], 12f, FontStyle.Bold);
                // If the resolved family name differs from the requested one, the font is treated
                // as not installed and the next name is tried. If no name matches, the last one
                // tried is kept.
                if (font.Name.ToLower().Equals(_headerFontOrder[i].ToLower()))
                {
                    break;
                }
            }

            // Only the chosen family is kept for the header. Its size comes from HEADER_FONT_SIZE,
            // not from the 12-point font used to test which fonts are installed.
            NamedStyle cStyle = new NamedStyle("Header")
            {
                Font = new Font(font.FontFamily, HEADER_FONT_SIZE, FontStyle.Bold),
                BackColor = _headerCellColor,
                HorizontalAlignment = CellHorizontalAlignment.Justify,
                VerticalAlignment = CellVerticalAlignment.Justify,
                ForeColor = Color.Black,
                CellPadding = new CellPadding(3),
                Formatter = new TextCellType()
            };
            NamedStyles.Add(cStyle);

            //Стиль шапки столбца
            NamedStyle columnHeaderStyle = new NamedStyle("ColumnHeader", "Header", cStyle)
            {
                VerticalAlignment = CellVerticalAlignment.Center,
                HorizontalAlignment = CellHorizontalAlignment.Center
            };
            NamedStyles.Add(columnHeaderStyle);


            NamedStyle cellStyle = new NamedStyle("Standard")
            {
                Font = new Font(VALUE_CELL_FONT, 9f),
                BackColor = s_valueCellColor,
                HorizontalAlignment = CellHorizontalAlignment.Center,
                VerticalAlignment = CellVerticalAlignment.Justify,
                Border = _textCellBorder
            };
            NamedStyles.Add(cellStyle);

            // Inherits from Standard and changes only the background and note settings, so error
            // cells keep the value font and border.
            NamedStyle errorStyle = new NamedStyle("ErrorCell", "Standard", cellStyle)
                                        {
                                            BackColor = s_errorCellColor,
                                            NoteStyle = NoteStyle.CellMouseOver,
                                            NoteIndicatorPosition = NoteIndicatorPosition.UpperLeft,
                                            NoteIndicatorColor = Color.Transparent
                                        };
            NamedStyles.Add(errorStyle);

            // Inherits from Standard but is locked and has a plain gray border, so cells in this
            // style cannot be edited.
            NamedStyle viewStyle = new NamedStyle("View", "Standard", cellStyle)
            {
                BackColor = s_viewCellColor,
                Locked = true,
                Border = new LineBorder(Color.Gray, 0)
            };
            NamedStyles.Add(viewStyle);
        }

        public bool FillComboBox(Cell gridCell, WsrtDictionaryTermList values)
        {
            if (values != null)
            {
                var cellType = new DictionaryCellType<WsrtDictionaryTerm>(
                    new Business.Data.InMemoryDataSource<WsrtDictionaryTerm>(values, dictionaryInMemoryFields), "Id", dictionaryInMemoryFields);
                gridCell.CellType = cellType;
                gridCell.Locked = false;
                // When the list has exactly one term, the cell gets that term without the user
                // choosing. Values are compared as strings. With a single term whose Id is 5, a
                // cell holding null or 3 is set to 5 and the method returns true; a cell already
                // holding 5 returns false.
                if (values.Count == 1)
                {
                    if (gridCell.Value == null || gridCell.Value.ToString() != values[0].Id.ToString())
                    {
                        gridCell.Value = values[0].Id;
                        return true;
                    }
                }
            }
            // False means the cell value was not changed, including when values is null. In that
            // case the cell type and lock are also left alone.
            return false;
        }

        public void FillComboBox(Cell gridCell, WsrSectionCol sectionCol)
        {
            // A null column leaves the cell's type and lock state unchanged.
            if (sectionCol != null)
            {
                var cellType = new WsrSectionColDictCellType(sectionCol);
                gridCell.CellType = cellType;
                gridCell.Locked = false;
            }
        }
    }
}
