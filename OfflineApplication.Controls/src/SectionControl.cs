/*
 * Shows one report section in a FarPoint Spread sheet and keeps the sheet and the section model in
 * step. Grid columns come from the template columns and grid rows from the template rows, and each
 * cell's Tag holds the model object that ProcessReportCell reads to set its style, value and lock.
 * User edits go from CellChanged through OnGridControlCellsChanged into UpdateReportCellValue,
 * which writes to the report cell and then validates it. Enter/LeaveGridModification share a
 * nesting counter that detaches that handler while the code writes to the grid itself, so the two
 * calls must always come in pairs. ShowPrevReport puts a read-only previous-period column in front
 * of each paired data column, and GetColumnIndex, GetGridCell and FillPrevReportRowCells all
 * depend on that layout.
 */
namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Controls.ReportEditor
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Text.RegularExpressions;
    using System.Windows.Forms;

    using FarPoint.Win;
    using FarPoint.Win.Spread;
    using FarPoint.Win.Spread.CellType;

    using Draveno.Cyrovel.Velbevo.OfflineApplication.Controls.ReportEditor.Models;
    using Draveno.Cyrovel.Velbevo.Reports;
    using Draveno.Cyrovel.Velbevo.Reports.Templates;

    /// <summary>
    /// Before previous-period columns are inserted, grid column j is template column j. The name
    /// and code columns of each row hold that row's model object (template row or report row) in
    /// their Tag, and most lookups here find a grid row's report row through the Tag of the cell at
    /// NameColumnIndex.
    /// </summary>
    public class SectionControl : ReportEditorBaseControl
    {
        /// <summary>
        /// Индекс строки описывающей названия колонок
        /// </summary>
        protected const int NAME_ROW_INDEX = 0;
        /// <summary>
        /// Индекс строки описывающей коды колонок
        /// </summary>
        protected const int CODE_ROW_INDEX = 1;
        /// <summary>
        /// Отношение ширины колонки с названием строки, к ширине всей таблицы
        /// </summary>
        private const double NAME_COLUMN_WIDTH_RATIO = 0.4;
        /// <summary>
        /// Ширина колонки с кодом строки
        /// </summary>
        private const int CODE_COLUMN_WIDTH = 60;
        /// <summary>
        /// Отношение ширины колонки со  столбцов описывающих колонки шаблонов, к ширине всей таблицы
        /// </summary>
        private const double HEADER_COLUMN_WIDTH_RATIO = 0.1;

        /// <summary>
        /// Раздел
        /// </summary>
        private readonly WsrSection _section;
        /// <summary>
        /// Раздел отчёта прошлого периода
        /// </summary>
        private WsrSection _prevSection;
        /// <summary>
        /// Инициализирован ли отчёт прошлого периода
        /// </summary>
        private bool _isPrevReportInit;
        /// <summary>
        /// Количество колонок превращённых в строку заголовка после инициализации
        /// </summary>
        private int _rowHeaderColumnCount;

        /// <summary>
        /// Зарегистрированные ячейки разделов
        /// </summary>
        protected List<WsrSectionCol> RegistredReportCells;

        /// <summary>
        /// Количество модификаций, в процессе которых не надо обрабатывать события изменения значения в ячейках отчёта
        /// </summary>
        protected int ModificationSections;
        /// <summary>
        /// Есть ли в шаблоне раздела строки с признаком "Многострочности"
        /// </summary>
        protected bool HasMultiRows;

        /// <summary>
        /// Индекс колонки с названием строки
        /// </summary>
        protected int NameColumnIndex = -1;
        /// <summary>
        /// Индекс колонки с кодом строки
        /// </summary>
        protected int CodeColumnIndex = -1;

        /// <summary>
        /// Определяет, является ли колонка наименованием
        /// </summary>
        /// <param name="col"></param>
        /// <returns></returns>
        protected static bool IsNameColumn(WsrtSectionColumn col)
        {
            // The code test uses exact equality after lowercasing, while the name test only checks
            // for the substring. A column coded "А", or one named "Полное наименование", both
            // count as a name column. Code and Name must not be null.
            return col.Code.ToLower().Equals("а") || col.Code.ToLower().Equals("1") ||
                   col.Name.ToLower().Contains("наименование");
        }

        /// <summary>
        /// Определяет, является ли колонка кодом
        /// </summary>
        /// <param name="col"></param>
        /// <returns></returns>
        protected static bool IsCodeColumn(WsrtSectionColumn col)
        {
            // The name test here is exact equality with "№ строки", not a substring test. InitGrid
            // checks IsNameColumn first with else-if, so a column that matches both tests becomes
            // the name column.
            return col.Code.ToLower().Equals("б") || col.Code.ToLower().Equals("2") ||
                   col.Name.ToLower().Equals("№ строки");
        }

        /// <summary>
        /// Инициализировать новый экземпляр класса SectionControl
        /// </summary>
        /// <param name="section"> Раздел</param>
        /// <param name="canModify">Доступно ли редактирование</param>
        public SectionControl(WsrSection section, bool canModify)
        {
            // _section is readonly and never reassigned, so every later method can rely on it
            // being non-null.
            if (section == null) throw new ArgumentNullException("section");
            _section = section;
            _canModify = canModify;
            // InitHeaders must run before UpdateControls because InitGrid writes to
            // ColumnHeader.Cells[CODE_ROW_INDEX, j], which needs the two header rows set up here.
            InitHeaders(section);
            UpdateControls();
        }

        /// <summary>
        /// Раздел
        /// </summary>
        public WsrSection Section
        {
            get { return _section; }
        }

        #region Размеры колонок и строк

        /// <summary>
        /// Задать подходящую для данного раздела ширину колонок
        /// </summary>
        public override void UpdateColumnsWidth()
        {
            // Splits the width left after the name column, the other header columns (counted
            // without the name and code columns, hence - 2), the code column, the scrollbar, the
            // row header and a 5-pixel margin equally among the data columns. Example: width 1000
            // with 3 header columns gives 1000*(1-0.4-0.1)=500; minus 60, a 17-pixel scrollbar, a
            // 40-pixel row header and 5 leaves 378; with 9 columns in all, 378/6 = 63 each before
            // the MIN_COLUMN_WIDTH floor.
            int preferredColumnWidth = (int)((FpSpread.Width * (1 - NAME_COLUMN_WIDTH_RATIO - HEADER_COLUMN_WIDTH_RATIO * (_rowHeaderColumnCount - 2)) - CODE_COLUMN_WIDTH - FpSpread.VerticalScrollBar.Width - RowHeader.Columns[0].Width - 5d) / (ColumnCount - _rowHeaderColumnCount));
            preferredColumnWidth = Math.Max(preferredColumnWidth, MIN_COLUMN_WIDTH);
            for (int i = 0; i < ColumnCount; i++)
            {
                // A stored width for this column in this section wins over every computed width,
                // whatever the column type.
                var sectionSetting = TemplateSettings.GetSectionSetting(Columns[i], Section);

                if (i == NameColumnIndex)
                {
                    // Without a stored setting, the name column gets 40% of the whole spread
                    // width, e.g. 400 pixels for a 1000-pixel spread.
                    Columns[i].Width = sectionSetting != null ? sectionSetting.Width : (int)(NAME_COLUMN_WIDTH_RATIO * FpSpread.Width);
                }
                else if (i == CodeColumnIndex)
                {
                    Columns[i].Width = sectionSetting != null ? sectionSetting.Width : CODE_COLUMN_WIDTH;
                }
                else if (i < _rowHeaderColumnCount)
                {
                    // Header columns other than the name and code columns get 10% of the spread
                    // width each.
                    Columns[i].Width = sectionSetting != null ? sectionSetting.Width : (int)(HEADER_COLUMN_WIDTH_RATIO * FpSpread.Width);
                }
                else
                {
                    if (sectionSetting != null)
                    {
                        Columns[i].Width = sectionSetting.Width;
                    }
                    else
                    {
                        // Data columns start from their content width, are raised to the equal
                        // share computed above, and are then capped. If the share is above
                        // MAX_COLUMN_WIDTH, the cap wins.
                        Columns[i].Width = Columns[i].GetPreferredWidth();
                        if (Columns[i].Width < preferredColumnWidth)
                        {
                            Columns[i].Width = preferredColumnWidth;
                        }

                        if (Columns[i].Width > MAX_COLUMN_WIDTH)
                        {
                            Columns[i].Width = MAX_COLUMN_WIDTH;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Переход на новый размер таблицы
        /// </summary>
        /// <param name="sender">Объект вызвавший метод</param>
        /// <param name="e">Аргументы события</param>
        public override void ResizeGrid(object sender, EventArgs e)
        {
            // UpdateControls sets IsInitialization while it rebuilds the grid, so resize events
            // during a rebuild skip the layout of a half-filled sheet.
            if (IsInitialization) return;
            UpdateColumnsWidth();
            UpdateRowsHeight();
        }

        /// <summary>
        /// Задать подходящую для данного раздела высоту строки
        /// </summary>
        public override void UpdateRowsHeight()
        {
            if (_section == null) return;

            foreach (Row row in Rows)
            {
                // Every body row, previous-period rows included, is fitted to its content with no
                // upper limit.
                row.Height = row.GetPreferredHeight();
            }

            foreach (Row row in ColumnHeader.Rows)
            {
                // Header rows are fitted to their content but capped at MAX_HEADER_ROW_HEIGHT, so
                // a long column name cannot make the header arbitrarily tall.
                row.Height = Math.Min(row.GetPreferredHeight(), MAX_HEADER_ROW_HEIGHT);
            }
        }
        #endregion

        /// <summary>
        /// Обновить информацию о текущем Активном разделе
        /// </summary>
        protected void UpdateControls()
        {
            // The flag is set for the whole rebuild so ResizeGrid, which can fire while the row
            // and column counts change, does nothing until InitGrid is done.
            IsInitialization = true;
            if (_section != null)
            {
                TitleInfo.Text = _section.TemplateSection.Name;
            }

            // The modification guard covers both clearing and filling, so no CellChanged from
            // these writes reaches OnGridControlCellsChanged and gets written back into the
            // report.
            EnterGridModification();
            ClearGrid();
            InitGrid();
            LeaveGridModification();

            IsInitialization = false;
        }

        /// <summary>
        /// Проинициализировать заголовки
        /// </summary>
        private void InitHeaders(WsrSection section)
        {
            // Column headers use automatic numbering, and the grid itself has two header rows
            // (names and codes) and one row-header column.
            ColumnHeaderAutoText = HeaderAutoText.Numbers;
            ColumnHeaderAutoTextIndex = 1;
            // ShowPrevReport later adds a third header row to this count.
            ColumnHeaderRowCount = 2;
            RowHeaderColumnCount = 1;
            // FullSectionName keeps the whole template section name, and the sheet name is only
            // reassigned when that name changes.
            if (FullSectionName != section.TemplateSection.Name)
            {
                FullSectionName = section.TemplateSection.Name;
                // The sheet name is cut to its first 30 characters: a 45-character section name
                // yields a sheet named with characters 0 to 29.
                SheetName = section.TemplateSection.Name.Length > 30 ? section.TemplateSection.Name.Substring(0, 30) : section.TemplateSection.Name;
            }
        }

        /// <summary>
        /// Проинициализировать отчёт
        /// </summary>
        private void InitGrid()
        {
            // With no template section, the grid stays as ClearGrid left it, with no rows or
            // columns.
            if (_section.TemplateSection == null) return;

            // Проверка, есть ли в отчёте многострочные строки
            HasMultiRows = false;
            // HasMultiRows becomes true as soon as any template row is MultilineOpen; the scan
            // stops at the first such row.
            foreach (var templateRow in _section.TemplateSection.Rows)
            {
                if (templateRow.RowType == WsrtSectionRowType.MultilineOpen)
                {
                    HasMultiRows = true;
                    break;
                }
            }

            // The counters and indexes are reset on each rebuild because InitGrid runs again after
            // every OnOwnerReportValueChanged.
            _rowHeaderColumnCount = 0;
            NameColumnIndex = -1;
            CodeColumnIndex = -1;

            // This starts with one grid row per template row; FillGridByTemplateRow inserts the
            // extra rows a multiline template row needs.
            RowCount = _section.TemplateSection.Rows.Count;
            ColumnCount = _section.TemplateSection.Columns.Count;

            for (int j = 0; j < _section.TemplateSection.Columns.Count; j++)
            {
                var column = _section.TemplateSection.Columns[j];

                // Only SimpleText and Index columns count as header columns, and the first one
                // matching each test is taken. Because of the else-if, one column can become the
                // name column or the code column, never both.
                if (column.ColumnType == WsrtSectionColumnType.SimpleText || column.ColumnType == WsrtSectionColumnType.Index)
                {
                    _rowHeaderColumnCount++;
                    if (NameColumnIndex == -1 && IsNameColumn(column))
                    {
                        NameColumnIndex = j;
                    }
                    else if (CodeColumnIndex == -1 && IsCodeColumn(column))
                    {
                        CodeColumnIndex = j;
                    }
                }

                // Both header cells of a column carry the template column object. GetColumnIndex,
                // GetGridCell and the previous-period logic find columns through these Tags.
                ColumnHeader.Cells[NAME_ROW_INDEX, j].Tag = column;
                ColumnHeader.Cells[CODE_ROW_INDEX, j].Tag = column;
                // The column overload of ProcessCell styles the cell as a column header and writes
                // the name into row 0 or the code into row 1. Each header cell is then explicitly
                // left unlocked.
                ProcessCell(ColumnHeader.Cells[NAME_ROW_INDEX, j], column, false);
                ColumnHeader.Cells[NAME_ROW_INDEX, j].Locked = false;
                ProcessCell(ColumnHeader.Cells[CODE_ROW_INDEX, j], column, false);
                ColumnHeader.Cells[CODE_ROW_INDEX, j].Locked = false;

                // A column-wide default cell is put in every row first. FillGridByTemplateRow may
                // later replace it with a template cell, a report cell or null.
                if (column.DefaultCell != null)
                {
                    for (int i = 0; i < RowCount; i++)
                    {
                        Cells[i, j].Tag = column.DefaultCell;
                    }
                }
            }

            // Fallback when the tests found no name or no code column: header-type columns are
            // taken in order. With header columns 0, 1 and 2 and no match, column 0 becomes the
            // name column and column 1 the code column. If only the name column was found, at 1,
            // column 0 becomes the code column. With no header-type columns, both stay -1.
            if (NameColumnIndex == -1 || CodeColumnIndex == -1)
            {
                for (int j = 0; j < _section.TemplateSection.Columns.Count; j++)
                {
                    var column = _section.TemplateSection.Columns[j];

                    if (column.ColumnType == WsrtSectionColumnType.SimpleText || column.ColumnType == WsrtSectionColumnType.Index)
                    {
                        if (NameColumnIndex == -1 && CodeColumnIndex != j)
                        {
                            NameColumnIndex = j;
                        }
                        else if (CodeColumnIndex == -1 && NameColumnIndex != j)
                        {
                            CodeColumnIndex = j;
                        }
                    }
                }
            }

            // The offset grows by the number of grid rows each template row uses. Template rows
            // [simple, multiline with 2 report rows, simple] start at grid rows 0, 1 and 4, in a
            // grid of 5 rows.
            int gridRowOffset = 0;
            for (int i = 0; i < _section.TemplateSection.Rows.Count; i++)
            {
                gridRowOffset += FillGridByTemplateRow(gridRowOffset, _section.TemplateSection.Rows[i]);
            }

            // Фиксируем крайние левые столбцы-заголовки
            FrozenColumnCount = _rowHeaderColumnCount > 0 ? _rowHeaderColumnCount : 0;
        }

        #region Регистрация ячеек

        /// <summary>
        /// Зарегистрировать ячейку отчёта раздела для обработки события, генерируемого при изменении её отображаемых значений
        /// </summary>
        /// <param name="cell"></param>
        private void RegisterReportCell(WsrSectionCol cell)
        {
            // The list is created on first use, and a cell already in it is ignored, so its
            // handler is never attached twice.
            if (RegistredReportCells == null)
            {
                RegistredReportCells = new List<WsrSectionCol>();
            }
            else
            {
                if (RegistredReportCells.Contains(cell)) return;
            }
            // Once hooked, narrowing this cell's dictionary terms calls
            // OnReportCellFilteredTermsChanged, which can set the grid value automatically.
            cell.FilteredTermsChanged += OnReportCellFilteredTermsChanged;
            RegistredReportCells.Add(cell);
        }

        /// <summary>
        /// Обработчик события изменения отображаемых значений ячейки
        /// </summary>
        /// <param name="sender">Объект, вызвавший метод</param>
        /// <param name="e">Аргументы события</param>
        private void OnReportCellFilteredTermsChanged(object sender, EventArgs e)
        {
            // The handler only acts for cells with a bound dictionary whose grid cell can still be
            // found; otherwise the event is ignored.
            WsrSectionCol sectionCol = sender as WsrSectionCol;

            if (sectionCol == null) return;

            if (sectionCol.TemplateCell != null && sectionCol.TemplateCell.Dictionary != null)
            {
                Cell gridCell = GetGridCell(sectionCol);
                if (gridCell != null)
                {
                    EnterGridModification();

                    WsrtDictionaryTermList dictionaryTerms = sectionCol.FilteredTerms;

                    // Only when the filter leaves exactly one term is the grid cell changed; with
                    // zero or several terms nothing is touched.
                    if (dictionaryTerms.Count == 1)
                    {
                        // If the model has no value, the single term's Id is put in the grid. If
                        // the model has a value, that value stays and is validated when it differs
                        // from the term. For example, if only term 7 is left and the model is
                        // empty, the grid gets 7.
                        if (gridCell.Value == null || gridCell.Value.ToString() != dictionaryTerms[0].Id.ToString())
                        {
                            if (sectionCol.Value == null)
                            {
                                gridCell.Value = dictionaryTerms[0].Id;
                            }
                            else
                            {
                                gridCell.Value = sectionCol.Value;
                                if (gridCell.Value.ToString() != dictionaryTerms[0].Id.ToString())
                                {
                                    ValidateCell(sectionCol, gridCell);
                                }
                            }

                            // Writes the grid value back into the report cell while the handler is
                            // still detached, so the model and the grid end up with the same
                            // value.
                            UpdateReportCellValue(gridCell);
                        }
                    }

                    LeaveGridModification();
                }
            }
        }

        /// <summary>
        /// Отменить регистрацию ячейки
        /// </summary>
        /// <param name="cell"></param>
        private void UnregisterReportCell(WsrSectionCol cell)
        {
            // Calling this for a cell that was never registered, or after ClearGrid has set the
            // list to null, does nothing.
            if (RegistredReportCells == null || !RegistredReportCells.Contains(cell)) return;

            cell.FilteredTermsChanged -= OnReportCellFilteredTermsChanged;

            RegistredReportCells.Remove(cell);
        }
        #endregion

        /// <summary>
        /// Очистить таблицу
        /// </summary>
        protected void ClearGrid()
        {
            // Setting both counts to zero drops all cells with their Tags. The previous-period
            // flag is reset because the paired columns go with them, so ShowPrevReport has to
            // build them again.
            RowCount = 0;
            ColumnCount = 0;
            _isPrevReportInit = false;

            if (RegistredReportCells != null)
            {
                // The loop runs backwards because UnregisterReportCell removes each entry from
                // this same list.
                for (int i = RegistredReportCells.Count - 1; i >= 0; i--)
                {
                    UnregisterReportCell(RegistredReportCells[i]);
                }
                RegistredReportCells = null;
            }
        }

        #region Работа с прошлым периодом
        /// <summary>
        /// Заполнить данными из прошлого отчёта и добавить колонки
        /// </summary>
        /// <param name="section">Раздел отчёта предыдущего периода</param>
        public void ShowPrevReport(WsrSection section)
        {
            // Once the columns exist, later calls only make them visible again; the section passed
            // in is then ignored and _prevSection stays as it was.
            if (_isPrevReportInit)
            {
                ShowPrevReport(true);
                return;
            }

            // The extra header row is for the period captions, and header-column code cells span
            // rows 1 and 2 so nothing appears under them.
            ColumnHeaderRowCount += 1;
            for (int i = 0; i < _rowHeaderColumnCount; i++)
            {
                ColumnHeader.Cells[CODE_ROW_INDEX, i].RowSpan = 2;
            }

            // prevHeaderColCount is ColumnCount + 1, so the loop bound prevHeaderColCount - 1 is
            // the column count before any insertion. Example: with 3 header columns and 5 in
            // total, i runs 3..4 while insertedColumnCount shifts the real index past each
            // inserted column.
            int prevHeaderColCount = ColumnCount + 1;
            int insertedColumnCount = 0;
            for (int i = _rowHeaderColumnCount; i < prevHeaderColCount - 1; i++)
            {
                var wsrtSectionColumn = ColumnHeader.Cells[NAME_ROW_INDEX, i + insertedColumnCount].Tag as WsrtSectionColumn;
                // Columns with a positive SpecificIndex get no previous-period pair; their code
                // cell is stretched over the caption row instead.
                if (wsrtSectionColumn != null && wsrtSectionColumn.SpecificIndex > 0)
                {
                    ColumnHeader.Cells[CODE_ROW_INDEX, i + insertedColumnCount].RowSpan = 2;
                }
                else
                {
                    // A new column is inserted at the current position, pushing the original one
                    // right. Its header text and Tag are copied from the original, so both columns
                    // of a pair carry the same template column. Example: header columns 0 and 1
                    // and data columns A (specific), B and C give 2 A, 3 prev B, 4 B, 5 prev C, 6
                    // C.
                    Columns.Add(i + insertedColumnCount, 1);

                    ColumnHeader.Cells[NAME_ROW_INDEX, i + insertedColumnCount].Text = ColumnHeader.Cells[NAME_ROW_INDEX, i + insertedColumnCount + 1].Text;
                    ColumnHeader.Cells[CODE_ROW_INDEX, i + insertedColumnCount].Text = ColumnHeader.Cells[CODE_ROW_INDEX, i + insertedColumnCount + 1].Text;
                    ColumnHeader.Cells[NAME_ROW_INDEX, i + insertedColumnCount].Tag = ColumnHeader.Cells[NAME_ROW_INDEX, i + insertedColumnCount + 1].Tag;
                    ColumnHeader.Cells[CODE_ROW_INDEX, i + insertedColumnCount].Tag = ColumnHeader.Cells[CODE_ROW_INDEX, i + insertedColumnCount + 1].Tag;
                    FormHeaderCell(ColumnHeader.Cells[NAME_ROW_INDEX, i + insertedColumnCount]);
                    FormHeaderCell(ColumnHeader.Cells[CODE_ROW_INDEX, i + insertedColumnCount]);
                    // The name and code header cells of the new left column span both columns of
                    // the pair. The caption row labels the left one "previous period" and the
                    // right one "current period".
                    ColumnHeader.Cells[NAME_ROW_INDEX, i + insertedColumnCount].ColumnSpan = 2;
                    ColumnHeader.Cells[CODE_ROW_INDEX, i + insertedColumnCount].ColumnSpan = 2;
                    ColumnHeader.Cells[NAME_ROW_INDEX + 2, i + insertedColumnCount + 1].Text = "текущий период";
                    ColumnHeader.Cells[NAME_ROW_INDEX + 2, i + insertedColumnCount].Text = "предыдущий период";

                    // insertedColumnCount shifts every later original column by one for each pair
                    // already created, keeping i + insertedColumnCount on the next unprocessed
                    // original column.
                    Columns[i + insertedColumnCount].StyleName = "View";
                    insertedColumnCount++;
                }
            }
            // _prevSection is kept for later row deletions and specific-column edits, which
            // re-pair previous-period rows on their own.
            _prevSection = section;
            FillPrevReportCells(section);
            _isPrevReportInit = true;
            ResizeGrid(null, EventArgs.Empty);
        }

        /// <summary>
        /// Удалить столбцы прошлого периода
        /// </summary>
        public void HidePrevReport()
        {
            // Only hides the previous-period columns, caption row and rows; nothing is removed, so
            // showing them again is cheap.
            ShowPrevReport(false);
        }

        private void ShowPrevReport(bool show)
        {
            // Before ShowPrevReport(WsrSection) has built the layout there is nothing to toggle.
            if (!_isPrevReportInit) return;
            ColumnHeader.Rows[NAME_ROW_INDEX + 2].Visible = show;
            // Steps over pairs by 2, and a specific column steps back one so its net step is 1.
            // With the layout above, i visits 2 (specific), 3 (prev B, toggled) and 5 (prev C,
            // toggled).
            for (int i = _rowHeaderColumnCount; i < ColumnCount; i += 2)
            {
                var wsrtSectionColumn = ColumnHeader.Cells[NAME_ROW_INDEX, i].Tag as WsrtSectionColumn;
                if (wsrtSectionColumn != null && wsrtSectionColumn.SpecificIndex > 0)
                {
                    i--;
                }
                else
                {
                    Columns[i].Visible = show;
                }
            }
            // Rows whose report row belongs to a different section, i.e. rows added from the
            // previous period, are shown or hidden together with the columns.
            foreach (Row gridRow in Rows)
            {
                WsrSectionRow currentRow = Cells[gridRow.Index, NameColumnIndex].Tag as WsrSectionRow;
                if (currentRow != null && currentRow.OwnerSection != Section)
                {
                    gridRow.Visible = show;
                }

            }
        }

        /// <summary>
        /// Заполнить ячейки значениями из отчёта прошлого периода
        /// </summary>
        /// <param name="section">Объект раздела отчёта предыдущего периода</param>
        private void FillPrevReportCells(WsrSection section)
        {
            // Holds, for each row code, the previous-period rows by FullCode. Each code is filled
            // once, on the first grid row with that code, and matched entries are removed, so what
            // is left are previous-period rows with no current counterpart.
            Dictionary<int, Dictionary<string, WsrSectionRow>> prevRows = new Dictionary<int, Dictionary<string, WsrSectionRow>>();
            int prevRowCode = 0;
            for (int i = 0; i < RowCount; i++)
            {
                Row gridRow = Rows[i];
                if (Cells[gridRow.Index, NameColumnIndex].Tag is WsrSectionRow)
                {
                    WsrSectionRow row = (WsrSectionRow)Cells[gridRow.Index, NameColumnIndex].Tag;
                    WsrSectionRow[] foundRows = section.Rows.GetByCode(row.Code);

                    if (!prevRows.ContainsKey(row.Code))
                    {
                        prevRows.Add(row.Code, new Dictionary<string, WsrSectionRow>());
                        foreach (WsrSectionRow sectionRow in foundRows)
                        {
                            // If several previous-period rows share a FullCode, only the first one
                            // found is kept.
                            if (!prevRows[row.Code].ContainsKey(sectionRow.FullCode))
                            {
                                prevRows[row.Code].Add(sectionRow.FullCode, sectionRow);
                            }
                        }
                    }

                    // A grid row is paired with the previous-period row that has the same
                    // FullCode; with no match, prevRow is null and FillPrevReportRowCells leaves
                    // the previous values empty.
                    WsrSectionRow prevRow = prevRows[row.Code].ContainsKey(row.FullCode) ? prevRows[row.Code][row.FullCode] : null;

                    FillPrevReportRowCells(gridRow.Index, prevRow);
                    if (prevRows.ContainsKey(row.Code))
                    {
                        // Removing the matched entry means the same previous row cannot be paired
                        // twice and will not be added again as a separate row.
                        prevRows[row.Code].Remove(row.FullCode);
                    }
                }
                else if (Cells[gridRow.Index, NameColumnIndex].Tag is WsrtSectionRow)
                {
                    WsrtSectionRow row = (WsrtSectionRow)Cells[gridRow.Index, NameColumnIndex].Tag;
                    // Rows still holding a template row mark block boundaries. When a template row
                    // with a new code is reached, the unmatched previous-period rows of the last
                    // code are inserted just before it, i.e. at the end of the preceding block.
                    if (row.Code != null && prevRows.ContainsKey(prevRowCode))
                    {
                        if (row.Code != prevRowCode && prevRows[prevRowCode].Count > 0)
                        {
                            AddPrevReportRows(gridRow.Index, prevRows[prevRowCode], true);
                            prevRows[prevRowCode].Clear();
                        }
                    }
                    if (row.Code != null)
                    {
                        prevRowCode = row.Code.Value;
                    }
                }
            }
            // Unmatched rows of the last code seen are appended after the final grid row.
            if (prevRows.ContainsKey(prevRowCode) && prevRows[prevRowCode].Count > 0)
            {
                AddPrevReportRows(Rows.Count, prevRows[prevRowCode], true);
                prevRows[prevRowCode].Clear();
            }
        }

        /// <summary>
        /// Inserts one grid row per entry, starting at index and going down in order; show sets
        /// each new row's visibility. All entries are filled and rendered as previous-period rows,
        /// which locks them.
        /// </summary>
        private void AddPrevReportRows(int index, Dictionary<string, WsrSectionRow> prevRows, bool show)
        {
            EnterGridModification();
            try
            {
                List<string> inputColumnCodes = null;
                int inc = 0;
                foreach (string code in prevRows.Keys)
                {
                    int rowIndex = index + inc;
                    inc++;
                    Rows.Add(rowIndex, 1);
                    Rows[rowIndex].Visible = show;
                    // The input column codes come from the first entry's template row only, so all
                    // rows passed in are treated as sharing one template row.
                    if (inputColumnCodes == null)
                    {
                        inputColumnCodes = prevRows[code].TemplateRow.GetInputColumnsCodes(_section.OwnerReport);
                    }
                    // prevReport true makes GetColumnIndex return the left, previous-period column
                    // of each pair, so the old values land under the "previous period" caption.
                    FillGridWithReportRow(rowIndex, prevRows[code], inputColumnCodes, true);
                    ProcessReportRowCells(rowIndex, true);
                }
            }
            finally
            {
                LeaveGridModification();
            }
        }

        private void FillPrevReportRowCells(int rowIndex, WsrSectionRow previousRow)
        {
            // i is the previous-period column and i + 1 the current column of the same pair; a
            // specific column has no pair and is stepped past the same way as in
            // ShowPrevReport(bool).
            for (int i = _rowHeaderColumnCount; i < ColumnCount; i += 2)
            {
                var wsrtSectionColumn = ColumnHeader.Cells[NAME_ROW_INDEX, i].Tag as WsrtSectionColumn;
                if (wsrtSectionColumn != null && wsrtSectionColumn.SpecificIndex > 0)
                {
                    i--;
                }
                else
                {
                    Cells[rowIndex, i].StyleName = "View";
                    // If the current column holds a fixed template cell, its value is copied and
                    // shown as a locked header cell, so both columns read the same.
                    if (Cells[rowIndex, i + 1].Tag is WsrtSectionCell)
                    {
                        Cells[rowIndex, i].Value = Cells[rowIndex, i + 1].Value;
                        FormHeaderCell(Cells[rowIndex, i]);
                    }
                    else
                    {
                        // For a report cell, the previous value is looked up by column code in the
                        // paired previous-period row.
                        WsrSectionCol currentReportCell = Cells[rowIndex, i + 1].Tag as WsrSectionCol;
                        if (currentReportCell != null)
                        {
                            // The value is left empty when the previous row has no column with the
                            // same code.
                            var previousCol = previousRow != null ? previousRow.Cols.GetByCode(currentReportCell.Code) : null;
                            Cells[rowIndex, i].Value = previousCol != null ? previousCol.Value : null;
                        }
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Проинициализировать ячейки отчёта из шаблонной строки
        /// </summary>
        /// <param name="rowIndex">Индекс строки, в котору будут добавлены ячейки</param>
        /// <param name="templateRow">Шаблонная строка инициализируемого отчёта</param>
        /// <returns>Количество строк, задействованных под добавленную строку</returns>
        private int FillGridByTemplateRow(int rowIndex, WsrtSectionRow templateRow)
        {
            // Starts at 1 for the template row's own grid row; a multiline row adds one for each
            // report row below it.
            int result = 1;

            // Определяем: является ли колонка наименованием
            if (NameColumnIndex >= 0)
            {
                // These Tags start as the template row; for simple rows with a report row,
                // FillGridWithReportRow replaces them with that report row.
                Cells[rowIndex, NameColumnIndex].Tag = templateRow;
                Cells[rowIndex, NameColumnIndex].Text = templateRow.Name;
            }

            // Определяем: является ли колонка кодом
            if (CodeColumnIndex >= 0)
            {
                Cells[rowIndex, CodeColumnIndex].Tag = templateRow;
                if (templateRow.Code != null)
                {
                    Cells[rowIndex, CodeColumnIndex].Text = templateRow.Code.Value.ToString();
                }
            }

            // Добавляем ячейки в строку
            if (templateRow.RowType != WsrtSectionRowType.MultilineOpen)
            {
                // A multiline template row's own grid row gets no template cells, so it keeps only
                // the default cells and acts as the header of its block.
                foreach (WsrtSectionCell sectionCell in templateRow.Cells)
                {
                    int columnIndex = GetColumnIndex(sectionCell.ColumnCode, false);
                    if (columnIndex >= 0)
                    {
                        Cells[rowIndex, columnIndex].Tag = sectionCell;
                    }
                }
            }

            // A template row without a code matches no report rows, so Simple and MultilineOpen
            // rows stay unbound.
            WsrSectionRow[] foundReportRows = new WsrSectionRow[0];
            if (templateRow.Code != null)
            {
                foundReportRows = _section.Rows.GetByCode(templateRow.Code.Value);
            }

            // The input column codes decide, here and in FillGridWithReportRow, which cells become
            // editable report cells and which become locked defaults.
            List<string> inputColumnCodes = templateRow.GetInputColumnsCodes(_section.OwnerReport);

            switch (templateRow.RowType)
            {
                // если строка пустая (т.е. в ней нет наименования и кода), то блочим все ячейки кроме названий колонок
                case WsrtSectionRowType.Empty:
                    // Empty rows keep only their header-column Tags; all data cells get a null
                    // Tag, which ProcessReportCell renders as an empty "View" cell.
                    for (int i = _rowHeaderColumnCount; i < ColumnCount; i++)
                    {
                        Cells[rowIndex, i].Tag = null;
                    }
                    break;
                // A simple template row is bound only to the first report row with its code; any
                // others with that code are not shown.
                case WsrtSectionRowType.Simple:
                    if (foundReportRows.Length > 0)
                    {
                        FillGridWithReportRow(rowIndex, foundReportRows[0], inputColumnCodes);
                    }
                    break;
                case WsrtSectionRowType.MultilineOpen:
                    if (foundReportRows.Length > 0)
                    {
                        // The report rows are inserted directly below the template row. With 3
                        // report rows, grid rows rowIndex+1 to rowIndex+3 are added and filled,
                        // and the method returns 4.
                        Rows.Add(rowIndex + result, foundReportRows.Length);
                        for (int i = 0; i < foundReportRows.Length; i++)
                        {
                            FillGridWithReportRow(rowIndex + result, foundReportRows[i], inputColumnCodes);
                            result++;
                        }
                    }
                    break;
            }

            // Во всех полях, кроме полей, которые НЕ указаны как вводимые (т.е. указаны специфическими) и не имеют дефолтных
            // значений, если они не соответствуют колонкам, введёным в отчёте, делаем их заблокированными
            for (int j = _rowHeaderColumnCount; j < ColumnCount; j++)
            {
                // This check applies only to the template row's own grid row. A default cell for a
                // column that is not input in this row is kept only when it is Controll input with
                // a default value; otherwise its Tag is cleared.
                WsrtSectionColumnDefaultCell defaultCell = Cells[rowIndex, j].Tag as WsrtSectionColumnDefaultCell;
                if (defaultCell != null && !inputColumnCodes.Contains(defaultCell.ColumnCode))
                {
                    if (defaultCell.DefaultValue == null || defaultCell.InputType != WsrtInputType.Controll)
                    {
                        Cells[rowIndex, j].Tag = null;
                    }
                }
            }
            // Rendering runs after all Tags are final, over the template row and every inserted
            // report row.
            for (int i = 0; i < result; i++)
            {
                ProcessReportRowCells(rowIndex + i);
            }
            return result;
        }

        /// <summary>
        /// Обработать все ячейки указанной строки
        /// </summary>
        /// <param name="rowIndex">Индекс строки</param>
        /// <param name="prevReport"></param>
        private void ProcessReportRowCells(int rowIndex, bool prevReport = false)
        {
            // Each cell is rendered according to its Tag, then the row is fitted to its content.
            for (int columnIndex = 0; columnIndex < ColumnCount; columnIndex++)
            {
                ProcessReportCell(Cells[rowIndex, columnIndex], prevReport);
            }
            // The row height is recomputed after rendering because rendering can change cell text,
            // e.g. multiline captions.
            Rows[rowIndex].Height = Rows[rowIndex].GetPreferredHeight();
        }

        /// <summary>
        /// Заполнить строку данными из строки отчёта
        /// </summary>
        /// <param name="rowIndex">Индекс строки</param>
        /// <param name="row">Объект строки отчёта</param>
        /// <param name="inputColumnsCodes">Коды колонок, которые вводятся в данной строке</param>
        /// <param name="prevReport">Заполняется ли строка из отчёта предыдущего периода</param>
        private void FillGridWithReportRow(int rowIndex, WsrSectionRow row, List<string> inputColumnsCodes, bool prevReport = false)
        {
            // Указываем объект, описывающий название строки и объект, описывающий код строки
            if (NameColumnIndex >= 0)
            {
                // From here on the name and code cells point at the report row, which GetGridCell,
                // ValidateMultiRows and the button handler use to find it.
                Cells[rowIndex, NameColumnIndex].Tag = row;
            }
            if (CodeColumnIndex >= 0)
            {
                Cells[rowIndex, CodeColumnIndex].Tag = row;
            } 

            // Each report column goes into the first matching branch; a column that is input but
            // has Controll input and is not a header column matches none and keeps its existing
            // Tag.
            foreach (WsrSectionCol col in row.Cols)
            {
                int columnIndex = GetColumnIndex(col.Code, prevReport);
                // Editable cells need a grid column, non-Controll input, and a listing among this
                // row's input codes.
                if (columnIndex >= 0 && col.TemplateCell.InputType != WsrtInputType.Controll && inputColumnsCodes.Contains(col.Code))
                {
                    Cells[rowIndex, columnIndex].Tag = col;
                    if (!prevReport)
                    {
                        // Only current-period cells get a text editor (with the template's
                        // MaxLength for text formats) and an event registration; previous-period
                        // cells stay plain.
                        Cells[rowIndex, columnIndex].CellType = new TextCellType();
                        if (col.TemplateCell.CellFormat.FormatType == WsrtCellFormatType.Text)
                        {
                            ((TextCellType)Cells[rowIndex, columnIndex].CellType).MaxLength = col.TemplateCell.CellFormat.MaxLength;
                        }
                        RegisterReportCell(col);
                    }
                }
                else if (!inputColumnsCodes.Contains(col.Code) && col.TemplateColumn.ColumnType != WsrtSectionColumnType.SimpleText && col.TemplateColumn.ColumnType != WsrtSectionColumnType.Index)
                {
                    // For current rows, a non-input data column has its model value reset to the
                    // template default, which changes the report itself, not just the display.
                    if (!prevReport)
                    {
                        col.Value = col.TemplateCell.DefaultValue;
                    }

                    // The template cell is shown only when the value is non-empty; otherwise the
                    // cell keeps its earlier Tag.
                    if (!string.IsNullOrEmpty(col.Value))
                    {
                        Cells[rowIndex, columnIndex].Tag = col.TemplateCell;
                    }
                }
                else if (col.TemplateColumn.ColumnType == WsrtSectionColumnType.SimpleText || col.TemplateColumn.ColumnType == WsrtSectionColumnType.Index)
                {
                    // Header-type columns get the report column itself, so they show the report's
                    // value.
                    Cells[rowIndex, columnIndex].Tag = col;
                }
            }

            // Header-type template cells still without a Tag get the row's column object for that
            // template column, so every header column of the row shows something.
            foreach (WsrtSectionCell templateCell in row.TemplateRow.Cells)
            {
                if (templateCell.Column.ColumnType == WsrtSectionColumnType.SimpleText || templateCell.Column.ColumnType == WsrtSectionColumnType.Index)
                {
                    int columnIndex = GetColumnIndex(templateCell.Column.Code, prevReport);
                    if (Cells[rowIndex, columnIndex].Tag == null)
                    {
                        Cells[rowIndex, columnIndex].Tag = row.GetColumn(templateCell.Column);
                    }
                }
            }
        }

        /// <summary>
        /// Обработать ячейку в зависимости от того, что в ней содержится
        /// </summary>
        /// <param name="gridStyleInfo">Ячейка</param>
        /// <param name="prevReport">Содержит ли ячейка значения отчёта за предыдущий период</param>
        private void ProcessReportCell(Cell gridStyleInfo, bool prevReport)
        {
            // Dispatch is on the runtime type of Tag. The WsrtSectionCell overload forwards to the
            // default-cell overload through a cast.
            if (gridStyleInfo.Tag is WsrSectionCol)
            {
                ProcessCell(gridStyleInfo, (WsrSectionCol)gridStyleInfo.Tag, prevReport);
            }
            else if (gridStyleInfo.Tag is WsrtSectionCell)
            {
                ProcessCell(gridStyleInfo, (WsrtSectionCell)gridStyleInfo.Tag, prevReport);
            }
            else if (gridStyleInfo.Tag is WsrtSectionColumnDefaultCell)
            {
                ProcessCell(gridStyleInfo, (WsrtSectionColumnDefaultCell)gridStyleInfo.Tag, prevReport);
            }
            else if (gridStyleInfo.Tag is WsrtSectionRow)
            {
                ProcessCell(gridStyleInfo, (WsrtSectionRow)gridStyleInfo.Tag, prevReport);
            }
            else if (gridStyleInfo.Tag is WsrtSectionColumn)
            {
                ProcessCell(gridStyleInfo, (WsrtSectionColumn)gridStyleInfo.Tag, prevReport);
            }
            else if (gridStyleInfo.Tag is WsrSectionRow)
            {
                ProcessCell(gridStyleInfo, (WsrSectionRow)gridStyleInfo.Tag, prevReport);
            }
            else
            {
                // Cells with no Tag, or a Tag of any other type, become empty "View" cells.
                gridStyleInfo.StyleName = "View";
                gridStyleInfo.Value = null;
            }
        }

        #region Методы, обрабатывающие ячейку, в зависимости от того, объектом какого класса она представляется
        /// <summary>
        /// Обработать ячейку как заготовочную ячейку (колонка, ячейка, которая вводится в определённой строке таблицы), чтобы задать значение по умолчанию и задать параметры представления
        /// </summary>
        /// <param name="gridStyleInfo">Ячейка таблицы</param>
        /// <param name="defaultCell">Объект, представляющий заранее подготовленную информацию о ячейке</param>
        /// <param name="prevReport"></param>
        private void ProcessCell(Cell gridStyleInfo, WsrtSectionColumnDefaultCell defaultCell, bool prevReport)
        {
            // Column 0 is read here rather than NameColumnIndex. A template row there means the
            // grid row is not bound to a report row, and for a multiline template row its default
            // cells are shown as "View".
            WsrtSectionRow row = Cells[gridStyleInfo.Row.Index, 0].Tag as WsrtSectionRow;
            if (row != null)
            {
                if (row.RowType == WsrtSectionRowType.MultilineOpen)
                {
                    gridStyleInfo.StyleName = "View";
                }
            }
            else
            {
                // Outside unbound template rows, a default cell with Domain validation gets a
                // drop-down list of allowed values, but only for editable current-period cells.
                if (defaultCell.ValidationType == WsrtValidationType.Domain && _canModify && !prevReport)
                {
                    SetCellValuesComboBox(gridStyleInfo, defaultCell);
                }
            }
            // The default value is always written, even if a later step, such as ProcessCellValue
            // for report cells, overwrites it.
            gridStyleInfo.Value = defaultCell.DefaultValue;

            // Reads as (Controll and (header-type column or has a default)) or prevReport. A
            // Controll cell in a data column with no default is not styled as a header, while
            // every previous-period cell is.
            if (defaultCell.InputType == WsrtInputType.Controll && (defaultCell.Column.ColumnType == WsrtSectionColumnType.Index || defaultCell.Column.ColumnType == WsrtSectionColumnType.SimpleText || defaultCell.DefaultValue != null) || prevReport)
            {
                FormHeaderCell(gridStyleInfo);
            }
        }

        /// <summary>
        /// Обработать ячейку как шаблонную ячейку (колонка, ячейка, которая вводится в определённой строке таблицы), чтобы задать значение по умолчанию и задать параметры представления
        /// </summary>
        /// <param name="gridStyleInfo">Ячейка таблицы</param>
        /// <param name="templateCell">Объект, представляющий шаблонную информацию о ячейке</param>
        /// <param name="prevReport"></param>
        private void ProcessCell(Cell gridStyleInfo, WsrtSectionCell templateCell, bool prevReport)
        {
            // Template cells take exactly the default-cell rendering; no separate handling exists
            // for them.
            ProcessCell(gridStyleInfo, (WsrtSectionColumnDefaultCell)templateCell, prevReport);
        }

        /// <summary>
        /// Обработать ячейку как ячейку, описывающую колонку
        /// </summary>
        /// <param name="gridStyleInfo">Ячейка таблицы</param>
        /// <param name="column">Объект, представляющий шаблонную информацию о колонке</param>
        /// <param name="prevReport"></param>
        private void ProcessCell(Cell gridStyleInfo, WsrtSectionColumn column, bool prevReport)
        {
            // Only header rows 0 and 1 get text; in other rows the cell is only styled.
            FormHeaderCell(gridStyleInfo);
            if (gridStyleInfo.Row.Index == NAME_ROW_INDEX)
            {
                gridStyleInfo.Text = column.Name;
            }
            else if (gridStyleInfo.Row.Index == CODE_ROW_INDEX)
            {
                gridStyleInfo.Text = column.Code;
            }
        }

        /// <summary>
        /// Обработать ячейку как ячейку, описывающую строку (название, код)
        /// </summary>
        /// <param name="gridStyleInfo">Ячейка таблицы</param>
        /// <param name="row">Объект, представляющий шаблонную информацию о строке</param>
        /// <param name="prevReport"></param>
        private void ProcessCell(Cell gridStyleInfo, WsrtSectionRow row, bool prevReport)
        {
            FormHeaderCell(gridStyleInfo);
            // The name cell of a multiline template row gets the add-button display (isTop true);
            // clicking it adds a report row via OnGridControlCellButtonClicked.
            if (row.RowType == WsrtSectionRowType.MultilineOpen && gridStyleInfo.Column.Index == NameColumnIndex)
            {
                FormMultiRow(gridStyleInfo, true, row.Name, prevReport);
            }
            else if (gridStyleInfo.Column.Index == NameColumnIndex)
            {
                gridStyleInfo.Text = row.Name;
            }

            // The code column shows the template row's code even when the name column is also
            // handled.
            if (gridStyleInfo.Column.Index == CodeColumnIndex)
            {
                if (row.Code != null)
                {
                    gridStyleInfo.Text = row.Code.Value.ToString();
                }
            }
        }

        /// <summary>
        /// Обработать ячейку как ячейку, описывающую строку и содержащую информацию о строке отчёта (название, код)
        /// </summary>
        /// <param name="gridStyleInfo">Ячейка таблицы</param>
        /// <param name="reportRow">Объект, представляющий информацию о строке разделаотчёта</param>
        /// <param name="prevReport"></param>
        private void ProcessCell(Cell gridStyleInfo, WsrSectionRow reportRow, bool prevReport)
        {
            // For a multiline report row, the name cell gets the button display with isTop false,
            // and its caption is built from the row's specific values.
            if (reportRow.TemplateRow.RowType == WsrtSectionRowType.MultilineOpen && gridStyleInfo.Column.Index == NameColumnIndex)
            {
                FormMultiRow(gridStyleInfo, false, reportRow.TemplateRow.Name, prevReport);
            }
            else if (reportRow.TemplateRow.RowType == WsrtSectionRowType.MultilineOpen && gridStyleInfo.Column.Index == CodeColumnIndex)
            {
                // A multiline report row's code cell shows the report row's Code as text, with
                // Value cleared first.
                FormHeaderCell(gridStyleInfo);
                gridStyleInfo.Value = null;
                gridStyleInfo.Text = reportRow.Code.ToString();
            }
            else if (reportRow.TemplateRow.RowType != WsrtSectionRowType.MultilineOpen || gridStyleInfo.Column.Index != CodeColumnIndex)
            {
                // All other cells of a report row are rendered through the template-row overload.
                ProcessCell(gridStyleInfo, reportRow.TemplateRow, prevReport);
            }
        }

        /// <summary>
        /// Обработать ячейку как ячейку отчёта
        /// </summary>
        /// <param name="gridStyleInfo">Ячейка таблицы</param>
        /// <param name="reportCell">Объект, представляющий информацию о ячейке разделаотчёта</param>
        /// <param name="prevReport"></param>
        private void ProcessCell(Cell gridStyleInfo, WsrSectionCol reportCell, bool prevReport)
        {
            // Template rendering runs first (style, combobox, default value), then
            // ProcessCellValue overwrites the value with the report's. Reversing the order would
            // show defaults instead of data.
            ProcessCell(gridStyleInfo, reportCell.TemplateCell, prevReport);
            ProcessCellValue(gridStyleInfo, reportCell, prevReport);

            // Если ячейка должна вводиться и отчёт предыдущего периода не заполняется, задаем комбобокс, если есть привязанный словарь
            if (reportCell.TemplateCell != null && reportCell.TemplateCell.InputType != WsrtInputType.Controll 
                && !prevReport && _canModify && reportCell.TemplateCell.Dictionary != null)
            {
                // A dictionary drop-down is attached only to editable, non-Controll current-period
                // cells.
                FillComboBox(gridStyleInfo, reportCell);
            }
        }
        #endregion

        #region Методы обработки вида ячейки
        /// <summary>
        /// Обработать ячейку отчёта
        /// </summary>
        /// <param name="gridCell">Объект ячейки таблицы</param>
        /// <param name="reportCell">Объект ячейки отчёта</param>
        /// <param name="prevReport">Заполняется ли ячейка для отчёта прошлого периода</param>
        private void ProcessCellValue(Cell gridCell, WsrSectionCol reportCell, bool prevReport)
        {
            if (gridCell == null || reportCell == null)
            {
                return;
            }

            // The grid shows the model value directly; lock and note depend on the branches below.
            gridCell.Value = reportCell.Value;

            // Lock handling applies only to editable current-period cells and to previous-period
            // cells; in a read-only control, current cells keep the lock set earlier.
            if (_canModify && !prevReport)
            {
                // Если ячейка форматируемая
                if (reportCell.TemplateCell.InputType == WsrtInputType.Controll)
                {
                    // Controll cells are computed rather than typed, so they are locked and shown
                    // as "View".
                    gridCell.Locked = true;
                    gridCell.StyleName = "View";
                }
                // Иначе, если статус неопределённый (например, должна быть заполнена ячейка с признаком "Доступно для выбора", но не заполнена)
                else if (!reportCell.IsReady)
                {
                    // A cell that is not ready is locked, with a note naming the code of its first
                    // master cell, i.e. the cell to fill in first.
                    gridCell.Locked = true;
                    gridCell.Note = "Выберите значение в столбце " + reportCell.MasterCells[0].Code;
                }
                else
                {
                    gridCell.Locked = false;
                    gridCell.Note = string.Empty;
                    // When this column is a specific column of its row's template, the row's name
                    // cell is refreshed with the multiline caption built from the specific values.
                    if (reportCell.OwnerRow.TemplateRow.HasSpecificColumn(reportCell.Code))
                    {
                        Cells[gridCell.Row.Index, NameColumnIndex].Text = GetChildMultirowText(reportCell.OwnerRow);
                    }
                }
            }
            else if (prevReport)
            {
                // Previous-period cells are always read-only, and still refresh the name caption
                // for specific columns.
                gridCell.Locked = true;
                gridCell.StyleName = "View";
                if (reportCell.OwnerRow.TemplateRow.HasSpecificColumn(reportCell.Code))
                {
                    Cells[gridCell.Row.Index, NameColumnIndex].Text = GetChildMultirowText(reportCell.OwnerRow);
                }
            }

            // Errors are checked only for current-period cells, by the report cell's address.
            if (!prevReport)
            {
                CheckError(gridCell, reportCell.Address);
            }
        }

        /// <summary>
        /// Оформить ячейку как ячейку-заголовок
        /// </summary>
        /// <param name="gridCell">Объект ячейки таблицы</param>
        private void FormHeaderCell(Cell gridCell)
        {
            // Cells in the column header just get the "ColumnHeader" style and are left unlocked.
            if (gridCell.Parent.Parent is FarPoint.Win.Spread.ColumnHeader)
            {
                gridCell.StyleName = "ColumnHeader";
                return;
            }
            // Body header cells are locked; they are centred when they are in the code column or
            // hold a non-empty value.
            gridCell.StyleName = "Header";
            if (((gridCell.Column.Index == CodeColumnIndex) || ((gridCell.Value != null) && (!string.IsNullOrEmpty(gridCell.Value.ToString())))))
            {
                gridCell.HorizontalAlignment = CellHorizontalAlignment.Center;
            }
            gridCell.Locked = true;
        }

        /// <summary>
        /// Задать представление значений ячейки списком
        /// </summary>
        /// <param name="gridStyleInfo">Ячейка таблицы</param>
        /// <param name="cell">Шаблонная ячейка отчёта</param>
        private static void SetCellValuesComboBox(Cell gridStyleInfo, WsrtSectionColumnDefaultCell cell)
        {
            // The list items are the validation clause split on commas, without trimming: "да,нет"
            // gives two items, and "да, нет" gives "да" and " нет".
            string[] items = cell.ValidationClause.Split(',');

            // The drop-down shows at most 10 items at a time.
            ComboBoxCellType comboBoxCellType = new ComboBoxCellType
                                                    {
                                                        Items = items,
                                                        ListAlignment = ListAlignment.AlignLeft,
                                                        MaxDrop = 10
                                                    };
            gridStyleInfo.CellType = comboBoxCellType;
        }
        #endregion

        /// <summary>
        /// Обработать изменение в отчёте, при котором могли быть изменены колонки
        /// </summary>
        /// <param name="sender">Объект, вызвавший метод</param>
        /// <param name="e">Аргументы события</param>
        public void OnOwnerReportValueChanged(object sender, EventArgs e)
        {
            // A full rebuild also clears the previous-period layout, because ClearGrid resets its
            // flag; ShowPrevReport must be called again to bring it back.
            InitHeaders(_section);
            UpdateControls();
        }

        /// <summary>
        /// Получить ячейку grid-таблицы, соответствующую ячейке отчёта
        /// </summary>
        /// <param name="reportCell"></param>
        /// <returns></returns>
        private Cell GetGridCell(WsrSectionCol reportCell)
        {
            // The grid row is found by reference equality of the name cell Tag with the report
            // cell's owning row; rows showing a template row never match.
            int rowIndex = -1;
            for (int i = 0; i < RowCount; i++)
            {
                if (Cells[i, NameColumnIndex].Tag == reportCell.OwnerRow)
                {
                    rowIndex = i;
                    break;
                }
            }

            var columnIndex = -1;
            var columnTemplate = reportCell.TemplateColumn;
            // When the report cell has no template column, its template cell's owning column is
            // used instead.
            if (columnTemplate == null && reportCell.TemplateCell != null)
            {
                columnTemplate = reportCell.TemplateCell.OwnerColumn;
            }
            if (columnTemplate != null)
            {
                for (int i = 0; i < ColumnCount; i++)
                {
                    if (ColumnHeader.Cells[NAME_ROW_INDEX, i].Tag == columnTemplate)
                    {
                        // A spanned header marks a previous/current pair, so the current value is
                        // at i+1.
                        if (ColumnHeader.Cells[NAME_ROW_INDEX, i].ColumnSpan > 1)
                        {
                            columnIndex = i + 1;
                            break;
                        }
                        columnIndex = i;
                        break;
                    }
                }
            }
            else if (rowIndex >= 0)
            {
                for (int i = 0; i < ColumnCount; i++)
                {
                    if (Cells[rowIndex, i].Tag == reportCell)
                    {
                        columnIndex = i;
                        break;
                    }
                }
            }

            // Returns null when either the row or the column is not found, so callers must check
            // before using the cell.
            if (rowIndex < 0 || columnIndex < 0)
            {
                return null;
            }
            return Cells[rowIndex, columnIndex];
        }

        /// <summary>
        /// Возвращает индекс, соответствующий коду колонки
        /// </summary>
        /// <param name="code">Код колонки</param>
        /// <param name="prevReport"></param>
        /// <returns></returns>
        private int GetColumnIndex(string code, bool prevReport)
        {
            // Returns the first grid column whose header Tag has exactly this code
            // (case-sensitive), or -1.
            for (int i = 0; i < ColumnCount; i++)
            {
                // Once previous-period columns exist, the left column of each pair has a spanned
                // header and is skipped for current lookups, so they land on the right column.
                // With prev B at 3 and B at 4, a current lookup of B gives 4 and a previous lookup
                // gives 3.
                if (!_isPrevReportInit || ColumnHeader.Cells[NAME_ROW_INDEX, i].ColumnSpan <= 1 || prevReport)
                {
                    var wsrtSectionColumn = ColumnHeader.Cells[NAME_ROW_INDEX, i].Tag as WsrtSectionColumn;
                    if (wsrtSectionColumn != null && wsrtSectionColumn.Code.Equals(code))
                    {
                        return i;
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// Обработать ячейки с признаком многострочности
        /// </summary>
        /// <param name="cell">Ячейка</param>
        /// <param name="isTop">Расположена ли ячейка в шапке отчёта</param>
        /// <param name="text">Название ячейки</param>
        /// <param name="prevReport"></param>
        private void FormMultiRow(Cell cell, bool isTop, string text, bool prevReport)
        {
            // Editable controls show a button cell whose IsTop is true for template rows and for
            // previous-period rows; read-only controls show wrapped text.
            cell.StyleName = "Header";
            if (_canModify)
            {
                cell.CellType = new AddButtonCellType
                                    {
                                        IsTop = isTop || prevReport,
                                        LabelText = text
                                    };
            }
            else
            {
                // In a read-only control the cell keeps its default alignment and only gets word
                // wrap.
                cell.CellType = new TextCellType
                                    {
                                        WordWrap = true,
                                    };
            }
            if (_canModify)
            {
                cell.HorizontalAlignment = CellHorizontalAlignment.Left;
                cell.VerticalAlignment = CellVerticalAlignment.Top;

            }

            // A read-only template row shows the plain template name.
            if (isTop && !_canModify)
            {
                cell.Value = text;
            }
            else
            {
                // Otherwise the caption is built from the report row in the Tag; for a template
                // row the cast gives null, so the caption is empty and the template name is used.
                // The button label follows the value.
                string childMultirowText = GetChildMultirowText(cell.Tag as WsrSectionRow);
                cell.Value = !string.IsNullOrEmpty(childMultirowText) ? childMultirowText : text;
                if (_canModify)
                {
                    ((AddButtonCellType)cell.CellType).LabelText = cell.Value.ToString();
                } 
            }
            cell.Locked = !_canModify;
        }

        /// <summary>
        /// Обработать изменение комбобокса многострочных строк
        /// </summary>
        /// <param name="cell">Ячейка, в которой содержится комбобокс</param>
        public void MultiRowComboChanged(Cell cell)
        {
            // Runs when a specific column changes; it only refreshes the row's name caption from
            // the report row.
            Cell nameCell = Cells[cell.Row.Index, NameColumnIndex];
            WsrSectionRow row = nameCell.Tag as WsrSectionRow;
            if (row == null)
            {
                return;
            }

            // An empty caption leaves the current name unchanged.
            string childMultirowText = GetChildMultirowText(row);
            if (string.IsNullOrEmpty(childMultirowText))
            {
                return;
            }

            // The caption is trimmed, shown as the value and as the button label, and the row
            // height refitted to it.
            nameCell.Value = childMultirowText.Trim();
            AddButtonCellType cellType = nameCell.CellType as AddButtonCellType;
            if (cellType != null)
            {

                cellType.LabelText = nameCell.Value.ToString();
            }
            nameCell.Row.Height = nameCell.Row.GetPreferredHeight();
        }

        /// <summary>
        /// Возвращает строку с признаками многострочности, для которых была выбрана не пустое значение для текстового представления, 
        /// разделённых знаком запятой и без пробела
        /// </summary>
        /// <param name="row">Строка</param>
        /// <returns></returns>
        private static string GetChildMultirowText(WsrSectionRow row)
        {
            // Returns an empty string for a null row or a row with no template, which FormMultiRow
            // and MultiRowComboChanged treat as "keep the template name".
            if (row == null || row.TemplateRow == null)
            {
                return string.Empty;
            }
            return row.GetCaptionForMultiLine();
        }

        /// <summary>
        /// Обработать нажатие на кнопку
        /// </summary>
        /// <param name="sender">Объект, вызвавший метод</param>
        /// <param name="e">Аргументы события</param>
        public void OnGridControlCellButtonClicked(object sender, EditorNotifyEventArgs e)
        {
            // A click on a template row's button adds a report row; a click on a report row's
            // button either deletes it (current period) or copies it into the current report
            // (previous period).
            if (e == null)
            {
                return;
            }

            int currentRowIndex = e.Row;
            if (Cells[e.Row, e.Column].Tag is WsrtSectionRow)
            {
                WsrtSectionRow templateRow = (WsrtSectionRow)Cells[e.Row, e.Column].Tag;
                AddNewMultiRow(currentRowIndex, templateRow);
                return;
            }
            if (Cells[e.Row, e.Column].Tag is WsrSectionRow)
            {
                WsrSectionRow selectedRow = (WsrSectionRow)Cells[e.Row, e.Column].Tag;

                if (selectedRow.OwnerSection == _section)
                {
                    // needAdd is true when this is the only report row with this code; a blank
                    // only row cannot be deleted.
                    bool needAdd = _section.Rows.GetByCode(selectedRow.Code).Length == 1;
                    if (selectedRow.IsEmpty && needAdd)
                    {
                        return;
                    }
                    string rowName = ((AddButtonCellType)Cells[e.Row, e.Column].CellType).LabelText;
                    if (MessageBox.Show(string.Format("Удалить строку отчёта {0}?", !string.IsNullOrEmpty(rowName) ? rowName : ""), "Подтвердите удаление строки", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                    {
                        return;
                    }
                    // The row is removed from the model before the grid, and its cells are
                    // unregistered so no filtered-terms event reaches a removed cell.
                    _section.RemoveRow(selectedRow);

                    // Отменяем регистрацию ячеек, связанных с этой строкой, в списке обработки событий FilteredTermsChanged
                    foreach (WsrSectionCol col in selectedRow.Cols)
                    {
                        UnregisterReportCell(col);
                    }
                    // The grid row is removed only when other rows of the code remain; an only row
                    // keeps its grid row, which is refilled below.
                    if (!needAdd)
                    {
                        Rows.Remove(currentRowIndex, 1);
                    }
                    // The previous-period row with the same FullCode was paired with the deleted
                    // row, so it is inserted again as its own row at that position. Its visibility
                    // follows the caption row, and currentRowIndex moves past it.
                    if (_isPrevReportInit && _prevSection != null)
                    {
                        WsrSectionRow[] foundRows = _prevSection.Rows.GetByCode(selectedRow.Code);
                        Dictionary<string, WsrSectionRow> prevRows = new Dictionary<string, WsrSectionRow>();
                        foreach (WsrSectionRow row in foundRows)
                        {
                            if (row.FullCode == selectedRow.FullCode)
                            {
                                prevRows.Add(row.FullCode, row);
                                break;
                            }
                        }

                        // If no previous-period row matches, nothing is inserted and
                        // currentRowIndex stays on the deleted row's position.
                        if (prevRows.Count > 0)
                        {
                            AddPrevReportRows(currentRowIndex, prevRows, ColumnHeader.Rows[NAME_ROW_INDEX + 2].Visible);
                            currentRowIndex++;
                        }
                    }
                    // Deleting a multiline row can remove a duplicate, so the remaining rows are
                    // re-validated.
                    if (selectedRow.IsMultiline)
                    {
                        ValidateMultiRows();
                    }

                    // Если удалялась единственная строка, то необходимо добавить отображение новой строки
                    if (needAdd)
                    {
                        // The kept grid row is refilled from the first row of this code the
                        // section returns after RemoveRow.
                        WsrSectionRow newReportRow = _section.Rows.GetByCode(selectedRow.Code)[0];
                        List<string> inputColumnCodes = newReportRow.TemplateRow.GetInputColumnsCodes(_section.OwnerReport);
                        EnterGridModification();
                        try
                        {
                            FillGridWithReportRow(currentRowIndex, newReportRow, inputColumnCodes);
                            ProcessReportRowCells(currentRowIndex);
                        }
                        finally
                        {
                            LeaveGridModification();
                        }
                    }
                }
                else
                {
                    // Here the clicked row comes from the previous period and is copied into the
                    // current section.
                    string rowName = ((AddButtonCellType)Cells[e.Row, e.Column].CellType).LabelText;

                    DialogResult dialogResult = MessageBox.Show(
                        string.Format("Заполнить строку отчёта {0} данными отчёта предыдущего периода при создании?", !string.IsNullOrEmpty(rowName) ? rowName : ""), 
                        "Подтвердите заполнение строки", 
                        MessageBoxButtons.YesNoCancel, 
                        MessageBoxIcon.Question);

                    // Cancel does nothing; Yes and No both create a new current row.
                    if (dialogResult != DialogResult.Cancel)
                    {
                        var templateRow = _section.TemplateSection.Rows.GetByCode(selectedRow.Code);
                        // The new row is added to the current section from the template row with
                        // the same code.
                        var newPrevReportRow = _section.AddRow(templateRow);

                        foreach (WsrSectionCol prevReportCol in newPrevReportRow.Cols)
                        {
                            var selectedCol = selectedRow.Cols.GetByCode(prevReportCol.Code);
                            if (selectedCol != null)
                            {
                                // Specific columns are always copied, and other values only on
                                // Yes. Answering No keeps the row's identity but leaves its data
                                // empty.
                                if (prevReportCol.SpecificIndex > 0 || dialogResult == DialogResult.Yes)
                                {
                                    prevReportCol.Value = selectedCol.Value;
                                }
                            }
                        }
                        EnterGridModification();
                        try
                        {
                            List<string> inputColumnCodes = newPrevReportRow.TemplateRow.GetInputColumnsCodes(_section.OwnerReport);
                            // The clicked grid row is rebound to the new current row, and its
                            // previous-period columns are filled from the row it was copied from.
                            FillGridWithReportRow(e.Row, newPrevReportRow, inputColumnCodes);
                            ProcessReportRowCells(e.Row);
                            FillPrevReportRowCells(e.Row, selectedRow);
                        }
                        finally
                        {
                            LeaveGridModification();
                        }

                        if (selectedRow.IsMultiline)
                        {
                            ValidateMultiRows();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Добавляет новую многострочную строку в таблицу после определённого индекса
        /// </summary>
        /// <param name="rowIndex">Индекс строки, после которой будет добавлена новая многострочная строка</param>
        /// <param name="templateRow">Объект, представляющий шаблонную информацию о строке</param>
        private int AddNewMultiRow(int rowIndex, WsrtSectionRow templateRow)
        {
            // The report row is created first, so counts taken after this include it.
            WsrSectionRow newReportRow = _section.AddRow(templateRow);
            if (_isPrevReportInit)
            {
                // With previous-period rows shown, the new row goes after the last current row of
                // this code's block below rowIndex; previous-period rows of the same code in
                // between are stepped over.
                int insertIndex = rowIndex + 1;
                if (rowIndex + 1 < Rows.Count)
                {
                    int firstColumnIndex = -1;
                    for (int columnIndex = 0; columnIndex < ColumnCount; columnIndex++)
                    {
                        if (Cells[rowIndex + 1, columnIndex].Tag is WsrSectionCol)
                        {
                            firstColumnIndex = columnIndex;
                            break;
                        }
                    }
                    // The probe column is the first column holding a report cell in the row below;
                    // if there is none, an exception is thrown.
                    if (firstColumnIndex == -1)
                    {
                        throw new Exception("Не удалось определить индекс хотя бы одного столбца со значением");
                    }
                    for (int firstRowIndex = rowIndex + 1; firstRowIndex < Rows.Count; firstRowIndex++)
                    {
                        WsrSectionCol firstCol = Cells[firstRowIndex, firstColumnIndex].Tag as WsrSectionCol;
                        if (firstCol == null)
                        {
                            break;
                        }
                        if (firstCol.OwnerRow.Code != templateRow.Code)
                        {
                            break;
                        }
                        // insertIndex moves only on rows of the current section, so a trailing
                        // previous-period row stays after the new row.
                        if (firstCol.OwnerRow.OwnerSection == _section)
                        {
                            insertIndex = firstRowIndex + 1;
                        }
                    }
                }
                rowIndex = insertIndex;
            }
            else
            {
                // Without previous-period rows, the block is the template row followed by all
                // report rows of the code, new one included. With the template row at 5 and two
                // existing rows at 6 and 7, the count is 3 and the new row goes to 8. A template
                // row with no code is looked up as code -1.
                rowIndex += _section.Rows.GetByCode(templateRow.Code ?? -1).Length;
            }

            // A grid row is inserted before filling because FillGridWithReportRow writes to
            // existing cells.
            Rows.Add(rowIndex, 1);

            List<string> inputColumnsCodes = templateRow.GetInputColumnsCodes(_section.OwnerReport);
            EnterGridModification();
            try
            {
                FillGridWithReportRow(rowIndex, newReportRow, inputColumnsCodes);
                ProcessReportRowCells(rowIndex);
            }
            finally
            {
                LeaveGridModification();
            }
            return rowIndex;
        }

        #region Обработка изменения ячейки
        /// <summary>
        /// Обработать событие изменения таблицы
        /// </summary>
        /// <param name="sender">Объект, вызвавший метод</param>
        /// <param name="e">Аргументы события</param>
        private void OnGridControlCellsChanged(object sender, SheetViewEventArgs e)
        {
            // Changes reported with a negative row or column are ignored.
            if (e.Column < 0 || e.Row < 0)
            {
                return;
            }
            
            Cell cell = Cells[e.Row, e.Column];

            // Commas in real numbers are changed before the value is read, so the model receives
            // "12.5" rather than "12,5".
            FixTextCellRealNumberValueSeparator(cell);

            WsrSectionCol reportCell = cell.Tag as WsrSectionCol;
            // The row's FullCode is saved before the update because changing a specific column
            // changes it, and the old code is needed to re-pair previous-period rows.
            string fullRowCode = reportCell != null ? reportCell.OwnerRow.FullCode : string.Empty;
            // Nothing further runs unless the model value actually changed.
            if (reportCell != null && UpdateReportCellValue(cell))
            {
                EnterGridModification();
                // A positive SpecificIndex marks an identifying column, which changes the row
                // caption, can create duplicates and changes previous-period pairing.
                bool multiRowCombo = reportCell.SpecificIndex > 0;
                if (multiRowCombo)
                {
                    MultiRowComboChanged(cell);
                }

                ValidateCell(reportCell, cell);
                if (multiRowCombo)
                {
                    ValidateMultiRows();
                    // Re-pairing runs only when the previous period is shown and the FullCode
                    // really changed.
                    if (_isPrevReportInit && _prevSection != null && fullRowCode != reportCell.OwnerRow.FullCode)
                    {
                        var foundPrevRows = _prevSection.Rows.GetByCode(reportCell.OwnerRow.Code);

                        // Устаревшая строка из отчёта прошлого периода
                        var oldPrevRows = new Dictionary<string, WsrSectionRow>();

                        var newPrevRows = new Dictionary<string, WsrSectionRow>();

                        // The scan stops once a previous-period row is found for both the old and
                        // the new FullCode.
                        foreach (var foundPrevRow in foundPrevRows)
                        {
                            if (foundPrevRow.FullCode == fullRowCode && !oldPrevRows.ContainsKey(foundPrevRow.FullCode))
                            {
                                oldPrevRows.Add(foundPrevRow.FullCode, foundPrevRow);
                            }

                            if (foundPrevRow.FullCode == reportCell.OwnerRow.FullCode && !newPrevRows.ContainsKey(foundPrevRow.FullCode))
                            {
                                newPrevRows.Add(foundPrevRow.FullCode, foundPrevRow);
                            }

                            if (oldPrevRows.Count > 0 && newPrevRows.Count > 0)
                            {
                                break;
                            }
                        }

                        // oldIndex is the previous-period row that now matches the edited row's
                        // new FullCode and must be removed; blockLastRowIndex ends on the last row
                        // of this code's block and is where the row for the old FullCode is
                        // re-inserted.
                        int blockLastRowIndex = -1, oldIndex = -1;
                        // Walks up from the edited row while the cells in the edited column belong
                        // to rows with the same code, to find the top of the block.
                        int prevInsertIndex = e.Row + 1;
                        for (int i = e.Row; i >= 0; i--)
                        {
                            var blockCell = Cells[i, e.Column].Tag as WsrSectionCol;
                            if (blockCell == null || blockCell.OwnerRow.Code != reportCell.OwnerRow.Code)
                            {
                                break;
                            }
                            prevInsertIndex = i;
                        }

                        // Walks down the block, tracking its last row and any previous-period row
                        // that already has the new FullCode; it stops at the first row of a
                        // different code.
                        for (int i = prevInsertIndex; i < Rows.Count; i++)
                        {
                            var blockCell = Cells[i, e.Column].Tag as WsrSectionCol;
                            if (blockCell != null)
                            {
                                if (blockCell.OwnerRow.Code != reportCell.OwnerRow.Code)
                                {
                                    break;
                                }
                                // A previous-period row matching the new FullCode is now paired
                                // with the edited row, so its separate grid row is marked for
                                // removal.
                                if (blockCell.OwnerRow.OwnerSection != _section && blockCell.OwnerRow.FullCode == reportCell.OwnerRow.FullCode)
                                {
                                    oldIndex = i;
                                }
                                blockLastRowIndex = i;
                            }
                        }

                        // If no block row was found, the re-insert position falls back to just
                        // below the edited row.
                        if (blockLastRowIndex == -1)
                        {
                            blockLastRowIndex = e.Row + 1;
                        }
                        // The edited row's previous-period columns show the row for its new
                        // FullCode, or are cleared if there is none.
                        FillPrevReportRowCells(e.Row, newPrevRows.Count > 0 ? newPrevRows[reportCell.OwnerRow.FullCode] : null);
                        if (oldIndex >= 0)
                        {
                            // When the removed row lies above the block end, the block end moves
                            // up by one so the re-insert position stays at the block's end.
                            Rows.Remove(oldIndex, 1);
                            if (oldIndex < blockLastRowIndex)
                            {
                                blockLastRowIndex--;
                            }
                        }
                        // The previous-period row for the old FullCode has lost its partner and is
                        // inserted after the block, visible only if the caption row is.
                        if (oldPrevRows.Count > 0)
                        {
                            AddPrevReportRows(blockLastRowIndex + 1, oldPrevRows, ColumnHeader.Rows[NAME_ROW_INDEX + 2].Visible);
                        }
                    }
                }
                LeaveGridModification();
            }
        }

        /// <summary>
        /// Matches an optional sign with an optional space, then digits, then an optional comma
        /// fraction: "- 12,5" and "12" match, "12.5" does not.
        /// </summary>
        private static readonly Regex RealNumberRegex = new Regex(@"^([-+] ?)?[0-9]+(,[0-9]+)?$");

        /// <summary>
        /// Needs a leading digit 1-9 and no sign: "12,5" matches, while "0,5" and "-3,2" do not.
        /// </summary>
        private static readonly Regex NumberRegex = new Regex(@"^[1-9]\d*(,\d+)?$", RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.Singleline);

        /// <summary>
        /// Исправить текстовые ячейки, значение которых является числом с разделителем десятичных знаков запятой, заменив запятую точкой
        /// </summary>
        /// <param name="cell">Ячейка, спред</param>
        private static void FixTextCellRealNumberValueSeparator(Cell cell)
        {
            // Only cells whose type is exactly TextCellType are changed, and every comma is
            // replaced: "12,5" becomes "12.5".
            if (cell == null)
            {
                return;
            }

            string cellValue = cell.Value as string;

            // The exact-type comparison leaves combo boxes and other cell types, including
            // subclasses of TextCellType, untouched.
            if (cell.CellType != null && cell.CellType.GetType() == typeof(TextCellType) 
                && cellValue != null && RealNumberRegex.IsMatch(cellValue))
            {
                cell.Text = cellValue.Replace(",", ".");
            }
        }

        /// <summary>
        /// Проверить, не повторяются ли строки с многострочными признаками
        /// </summary>
        private void ValidateMultiRows()
        {
            // FullCodes seen so far are the keys; only multiline rows of this section are checked,
            // in grid order.
            Hashtable rowCodes = new Hashtable();
            for (int rowIndex = 0; rowIndex < RowCount; rowIndex++)
            {
                // Строка отчёта берётся из колонки наименования, как в MultiRowComboChanged: колонки кода в разделе может не быть
                WsrSectionRow row = Cells[rowIndex, NameColumnIndex].Tag as WsrSectionRow;
                // The report row is read from the name column.
                if (row != null && row.IsMultiline && row.OwnerSection == _section)
                {
                    // The second and later rows with the same FullCode get the duplicate message
                    // on each specific column, unless that cell already has a note.
                    if (rowCodes.ContainsKey(row.FullCode))
                    {
                        string message = string.Format("Строка с такими идентифицирующими признаками ({0}) уже есть в отчёте", row.FullCode);
                        for (int specIndex = 0; specIndex < row.SpecificsCount; specIndex++)
                        {
                            WsrSectionCol specCol = row.GetSpecificColumn(specIndex + 1);
                            int columnIndex = GetColumnIndex(specCol.Code, false);

                            Cell cell = Cells[rowIndex, columnIndex];
                            if (string.IsNullOrEmpty(cell.Note))
                            {
                                UpdateCell(cell, message);
                            }
                        }
                    }
                    else
                    {
                        // The first row with a FullCode is re-validated on its specific columns,
                        // except the active cell, which can clear a duplicate note left from an
                        // earlier state.
                        rowCodes.Add(row.FullCode, null);
                        for (int specIndex = 0; specIndex < row.SpecificsCount; specIndex++)
                        {
                            WsrSectionCol specCol = row.GetSpecificColumn(specIndex + 1);
                            int columnIndex = GetColumnIndex(specCol.Code, false);

                            Cell cell = Cells[rowIndex, columnIndex];
                            if (cell != ActiveCell)
                            {
                                ValidateCell(specCol, cell);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Calls must balance Enter; the handler is reattached only when the count returns exactly
        /// to zero.
        /// </summary>
        private void LeaveGridModification()
        {
            ModificationSections--;
            if (ModificationSections == 0)
            {
                CellChanged += OnGridControlCellsChanged;
            }
        }

        /// <summary>
        /// Only the outermost Enter detaches the handler. Nesting Enter, Enter, Leave, Leave
        /// detaches once and reattaches once.
        /// </summary>
        private void EnterGridModification()
        {
            if (ModificationSections == 0)
            {
                CellChanged -= OnGridControlCellsChanged;
            }
            ModificationSections++;
        }
        #endregion

        #region Обработка ошибок и предупреждений
        /// <summary>
        /// Задать значение ячейки
        /// </summary>
        /// <param name="cell">Ячейка</param>
        private bool UpdateReportCellValue(Cell cell)
        {
            // Returns false only when the grid and the model already hold the same value. If an
            // exception occurs, the message is shown as an error note on the cell and the result
            // stays true.
            var isResult = true;
            try
            {
                EnterGridModification();
                if (cell.Tag is WsrSectionCol)
                {
                    WsrSectionCol reportCell = (WsrSectionCol)cell.Tag;
                    string gridCellValue = cell.Value != null ? cell.Value.ToString() : null;

                    // String comparison here is by value; a null grid value counts as a change
                    // against any non-null model value.
                    if (reportCell.Value != gridCellValue)
                    {
                        // For formats starting with "N", a comma-decimal value is converted and
                        // written back to the cell before it is stored, e.g. "1234,56" becomes
                        // "1234.56".
                        if (reportCell.TemplateCell.Format.Substring(0, 1) == "N")
                        {
                            cell.Text = gridCellValue = ReplacementCommaForPoint(gridCellValue);
                        }

                        reportCell.Value = gridCellValue;
                        CheckError(cell, reportCell.Address);
                    }
                    else
                    {
                        isResult = false;
                    }
                }
            }
            catch (Exception e)
            {
                // Failures while storing the value are shown on the cell instead of being passed
                // up the event chain.
                SetErrorNote(cell, e.Message);
            }
            finally
            {
                LeaveGridModification();
            }

            return isResult;
        }

        /// <summary>
        /// Замена запятой на точку
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static string ReplacementCommaForPoint(string value)
        {
            // Only values matching NumberRegex are changed, so "0,5" and negative numbers are
            // returned unchanged.
            if (!string.IsNullOrEmpty(value) && NumberRegex.IsMatch(value))
            {
                return value.Replace(',', '.');
            }
            return value;
        }

        /// <summary>
        /// Обработать все ошибки отчёта
        /// </summary>
        protected override void UpdateValidationErrors()
        {
            // Rechecks every cell bound to a report cell against the errors stored for its
            // address; other cells are left alone.
            for (int i = 0; i < RowCount; i++)
            {
                for (int j = 0; j < ColumnCount; j++)
                {
                    if (Cells[i, j].Tag is WsrSectionCol)
                    {
                        CheckError(Cells[i, j], ((WsrSectionCol)Cells[i, j].Tag).Address);
                    }
                }
            }
        }

        /// <summary>
        /// Выполнить валидацию значения ячейки и отобразить ошибки как пометки на ячейке 
        /// </summary>
        /// <param name="sectionCol">Ячейка раздела слоя данных</param>
        /// <param name="gridCell">Ячейка-грид</param>
        private void ValidateCell(WsrSectionCol sectionCol, Cell gridCell)
        {
            // The grid text, not the stored model value, is validated, and the result is shown
            // through UpdateCell.
            var error = sectionCol.Validate(gridCell.Text, false);
            UpdateCell(gridCell, error);
        }
        #endregion
    }
}
