/*
 * Edits a ReportDocument as sheets of a FarPoint spread: the title sheet first, then one
 * SectionControl sheet per body section unless the editor was created empty. Year and period
 * pickers at the top write back into the document, and a list at the bottom shows control-check
 * results once validation has run. UpdateControls rebuilds the spread only when the document's
 * body object changes, and _isFilling stops the pickers' handlers from firing while they are being
 * filled. Navigation moves through the sheets by index and stays on the title while it refuses to
 * be left. A timer drives AutoSave, which saves a modified draft and swallows any failure.
 */
using System;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Windows.Forms;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Business;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Data;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Controls.ReportEditor;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Controls.ReportEditor.Models.DataGridSettings;
using Draveno.Cyrovel.Velbevo.Reports;
using Draveno.Cyrovel.Velbevo.Reports.Formatters;
using Draveno.Cyrovel.Velbevo.Reports.Validation.Reports;
using FarPoint.Win.Spread;
using OfflineApplication.Controls.Base;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.UI.ViewControls
{
    /// <summary>
    /// Редактор отчёта: отчётный период, титул и разделы на листах таблицы, список ошибок контролей, автосохранение черновика
    /// </summary>
    public class ReportDocumentControl : ViewControlGeneric<ReportDocument>
    {
        /// <summary>
        /// Supplies the session for validation, previous-report lookup, title creation and saving.
        /// </summary>
        private readonly OfflineDbSessionContext _context;
        private readonly bool _isEmpty;
        /// <summary>
        /// CreateSpread replaces this on every rebuild, so do not keep a reference to an older
        /// instance or its sheets.
        /// </summary>
        private FpSpread _spread;
        /// <summary>
        /// UpdateControls clamps the report year into 1990..2100, and any later picker change
        /// writes that clamped year back to the document.
        /// </summary>
        private readonly NumericUpDown _yearBox = new NumericUpDown { Minimum = 1990, Maximum = 2100, Width = 70 };
        /// <summary>
        /// DropDownList allows only the listed captions; the selected index plus one is the period
        /// number.
        /// </summary>
        private readonly ComboBox _periodBox = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 160 };
        /// <summary>
        /// Hidden until ValidateReportControls runs; each rebuild clears and hides it again.
        /// </summary>
        private readonly ListBox _errorsList = new ListBox { Dock = DockStyle.Bottom, Height = 90, Visible = false };
        /// <summary>
        /// A WinForms timer, so AutoSave runs on the UI thread; it stays off until AutoSaveInterval
        /// is set above zero.
        /// </summary>
        private readonly Timer _autoSaveTimer = new Timer();

        /// <summary>
        /// Тело отчёта, по которому построены листы
        /// </summary>
        private WsrReport _shownBody;
        private TitleControl _title;
        /// <summary>
        /// Toggle state for ViewPrevReport; reset on rebuild because the new sheets show no
        /// previous values.
        /// </summary>
        private bool _isPrevReportShown;
        /// <summary>
        /// True while UpdateControls sets the pickers, so OnPeriodChanged ignores those changes.
        /// </summary>
        private bool _isFilling;

        public ReportDocumentControl(OfflineDbSessionContext context, bool isEmpty)
        {
            _context = context;
            _isEmpty = isEmpty;
            var periodPanel = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 30 };
            periodPanel.Controls.Add(new Label { Text = "Отчётный год", AutoSize = true, Margin = new Padding(3, 7, 3, 0) });
            periodPanel.Controls.Add(_yearBox);
            periodPanel.Controls.Add(new Label { Text = "Период", AutoSize = true, Margin = new Padding(3, 7, 3, 0) });
            periodPanel.Controls.Add(_periodBox);
            Controls.Add(_errorsList);
            Controls.Add(periodPanel);
            // An empty spread exists from the start, so the navigation properties work before any
            // document is set.
            CreateSpread();
            _yearBox.ValueChanged += OnPeriodChanged;
            _periodBox.SelectedIndexChanged += OnPeriodChanged;
            _autoSaveTimer.Tick += (sender, e) => AutoSave();
        }

        #region Events

        /// <summary>
        /// Сменился активный раздел
        /// </summary>
        public event EventHandler SectionChanged;

        /// <summary>
        /// Сменились отчётный год или период
        /// </summary>
        public event EventHandler ReportMainInfoChanged;

        #endregion

        #region Properties

        /// <summary>
        /// Не спрашивать о сохранении при закрытии
        /// </summary>
        public bool SuppressCloseConfirmation { get; set; }

        /// <summary>
        /// Титул отчёта
        /// </summary>
        public TitleControl Title
        {
            // Null until the first document with a new body is shown.
            get { return _title; }
        }

        /// <summary>
        /// Активный лист (титул или раздел)
        /// </summary>
        public ReportEditorBaseControl ActiveSection
        {
            // The sheets are the editor controls themselves; this is null when the active sheet is
            // not a ReportEditorBaseControl.
            get { return _spread.ActiveSheet as ReportEditorBaseControl; }
        }

        public bool CanMoveNext
        {
            // Example: an empty report has only the title, so index 0 is not less than 0 and this
            // is false.
            get { return ActiveSheetIndex < _spread.Sheets.Count - 1; }
        }

        public bool CanMovePrev
        {
            // False on the first sheet and when no active sheet is found (index -1).
            get { return ActiveSheetIndex > 0; }
        }

        /// <summary>
        /// Интервал автосохранения черновика; нулевой интервал выключает автосохранение
        /// </summary>
        public TimeSpan AutoSaveInterval
        {
            // Reports zero whenever the timer is off, even if Interval still holds an old value.
            get { return _autoSaveTimer.Enabled ? TimeSpan.FromMilliseconds(_autoSaveTimer.Interval) : TimeSpan.Zero; }
            set
            {
                // Turning the timer off first means a zero or negative value only disables it.
                _autoSaveTimer.Enabled = false;
                if (value > TimeSpan.Zero)
                {
                    // Example: five minutes gives an Interval of 300000 milliseconds.
                    _autoSaveTimer.Interval = (int)value.TotalMilliseconds;
                    _autoSaveTimer.Enabled = true;
                }
            }
        }

        /// <summary>
        /// Строки списка ошибок последней проверки контролей
        /// </summary>
        public ListBox.ObjectCollection ValidationMessages
        {
            get { return _errorsList.Items; }
        }

        private int ActiveSheetIndex
        {
            get
            {
                // Finds the active sheet by reference and returns -1 when none matches.
                for (int i = 0; i < _spread.Sheets.Count; i++)
                {
                    if (_spread.Sheets[i] == _spread.ActiveSheet)
                    {
                        return i;
                    }
                }
                return -1;
            }
        }

        #endregion

        #region Navigation

        public void MoveNextSection()
        {
            // When no sheet is active, -1 + 1 moves to the title at index 0.
            MoveToSection(ActiveSheetIndex + 1);
        }

        public void MovePrevSection()
        {
            MoveToSection(ActiveSheetIndex - 1);
        }

        private void MoveToSection(int index)
        {
            // Out-of-range targets do nothing and raise no SectionChanged, so moving past either
            // end is harmless.
            if (index < 0 || index >= _spread.Sheets.Count)
            {
                return;
            }
            // Commits the open cell first, so the value reaches the sheet before the title decides
            // whether it may be left.
            EndEdit();
            // С титула не уходят, пока он отказывает (например, не заполнены дополнительные идентификаторы)
            if (ActiveSection is TitleControl && !_title.CanLeaveSheet())
            {
                return;
            }
            _spread.ActiveSheet = _spread.Sheets[index];
            // SizeChanged resizes only the active sheet, so the newly shown sheet is sized here.
            ActiveSection.ResizeGrid(this, EventArgs.Empty);
            if (SectionChanged != null)
            {
                SectionChanged(this, EventArgs.Empty);
            }
        }

        #endregion

        /// <summary>
        /// Заканчивает ввод в текущую ячейку
        /// </summary>
        public void EndEdit()
        {
            _spread.StopCellEditing();
        }

        /// <summary>
        /// Проверяет отчёт контролями шаблона (с отчётом предыдущего периода) и показывает ошибки на листах и в списке
        /// </summary>
        public void ValidateReportControls(bool isEmpty)
        {
            // Commits the cell being edited so its value takes part in the check.
            EndEdit();
            // The isEmpty argument is passed through as given and is independent of the _isEmpty
            // field.
            ReportValidationResult result = DocumentObject.ValidateReport(_context.Session, isEmpty);
            _errorsList.Items.Clear();
            foreach (ReportValidationError error in result.Errors)
            {
                // Errors without a rule clause show their cell address; errors with one show the
                // control name and the clause.
                _errorsList.Items.Add(string.IsNullOrEmpty(error.RuleClause)
                                          ? string.Format("{0} {1}", error.GetFullAddress(), error.ErrorMessage)
                                          : string.Format("Контроль {0}: {1} ({2})", error.SourceName, error.ErrorMessage, error.RuleClause));
            }
            // Controls that could not be evaluated are listed after all errors.
            foreach (string control in result.FailedControls)
            {
                _errorsList.Items.Add(string.Format("Контроль {0} не удалось вычислить", control));
            }
            // A single success line appears only when there are neither errors nor failed
            // controls.
            if (_errorsList.Items.Count == 0)
            {
                _errorsList.Items.Add("Контроли пройдены успешно");
            }
            _errorsList.Visible = true;
            // Every sheet gets the same result; the cast requires each sheet to be a
            // ReportEditorBaseControl.
            for (int i = 0; i < _spread.Sheets.Count; i++)
            {
                ((ReportEditorBaseControl)_spread.Sheets[i]).ValidationResult = result;
            }
        }

        /// <summary>
        /// Показывает или прячет значения отчёта предыдущего периода рядом с разделами
        /// </summary>
        public void ViewPrevReport()
        {
            EndEdit();
            // A second call hides the previous values and clears the flag.
            if (_isPrevReportShown)
            {
                ForEachSection(section => section.HidePrevReport());
                _isPrevReportShown = false;
                return;
            }
            // A difference of -1 selects the report for the immediately preceding period.
            ReportDocument prevReport = OfflineDbSessionContext.GetReportByPeriodDifference(DocumentObject, -1, _context.Session);
            if (prevReport == null)
            {
                // The flag stays false, so the next call searches again.
                MessageBox.Show("Отчёт за предыдущий период не найден", "Предыдущий период", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            ForEachSection(section =>
            {
                // Sections are matched by code; a section missing from the previous report gets no
                // previous values.
                WsrSection prevSection = prevReport.WsrBody.Sections.GetByCode(section.Section.Code);
                if (prevSection != null)
                {
                    section.ShowPrevReport(prevSection);
                }
            });
            _isPrevReportShown = true;
        }

        /// <summary>
        /// Показывает новый отчёт в этом же редакторе (после «сохранить и перейти к следующей форме»)
        /// </summary>
        public void ResetUserInputControlsState(ReportDocument report)
        {
            SetDocumentObject(report);
        }

        protected override void UpdateControls()
        {
            ReportDocument report = DocumentObject;
            // Сохранение документа сообщает об изменении, но тело то же: листы не перестраиваются
            if (report == null || report.WsrBody == _shownBody)
            {
                return;
            }
            // Remembering the body lets later notifications for the same body skip the rebuild.
            _shownBody = report.WsrBody;
            _isPrevReportShown = false;
            _errorsList.Items.Clear();
            _errorsList.Visible = false;

            // Without this flag, setting Value and SelectedIndex below would write into the
            // document and raise ReportMainInfoChanged.
            _isFilling = true;
            // Example: year 2150 shows as 2100 and year 1985 as 1990.
            _yearBox.Value = Math.Min(_yearBox.Maximum, Math.Max(_yearBox.Minimum, report.PeriodYear));
            _periodBox.Items.Clear();
            // A null caption list leaves the picker empty and disabled.
            ReadOnlyCollection<string> captions = PeriodFormatter.GetPeriodCaptions(report.PeriodType);
            if (captions != null)
            {
                foreach (string caption in captions)
                {
                    _periodBox.Items.Add(caption);
                }
            }
            _periodBox.Enabled = captions != null && report.CanModify;
            _yearBox.Enabled = report.CanModify;
            // PeriodNumber is 1-based: with four captions, 3 selects index 2; 0 or 5 leaves
            // nothing selected.
            _periodBox.SelectedIndex = report.PeriodNumber > 0 && report.PeriodNumber <= _periodBox.Items.Count ? report.PeriodNumber - 1 : -1;
            _isFilling = false;

            // A fresh spread drops the old sheets together with their handlers.
            CreateSpread();
            // The title and all section sheets share one settings object for the template.
            TemplateSettings settings = GridSettings.Instance.GetTemplateSettings(report.Template);
            _title = new TitleControl(_context);
            _title.SetTemplateSettings(settings);
            _spread.Sheets.Add(_title);
            _title.SetDocument(report, report.CanModify, report.Id == 0);
            // «Пустой» отчёт состоит из одного титула
            if (!_isEmpty)
            {
                foreach (WsrSection section in report.WsrBody.Sections)
                {
                    var sectionControl = new SectionControl(section, report.CanModify);
                    sectionControl.SetTemplateSettings(settings);
                    sectionControl.SetDocument(report);
                    _spread.Sheets.Add(sectionControl);
                }
            }
            // After every rebuild the title is the active sheet.
            _spread.ActiveSheet = _title;
            if (SectionChanged != null)
            {
                SectionChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Ставит новую пустую таблицу для листов отчёта
        /// </summary>
        private void CreateSpread()
        {
            // The old spread is removed from Controls before it is disposed.
            if (_spread != null)
            {
                Controls.Remove(_spread);
                _spread.Dispose();
            }
            _spread = new FpSpread { Dock = DockStyle.Fill };
            Controls.Add(_spread);
            // Bringing it to front makes Fill docking use only the space left by the top panel and
            // the bottom list.
            _spread.BringToFront();
            // Cell button clicks reach only a SectionControl sheet; clicks on the title are
            // ignored here.
            _spread.ButtonClicked += (sender, e) =>
            {
                var section = ActiveSection as SectionControl;
                if (section != null)
                {
                    section.OnGridControlCellButtonClicked(sender, e);
                }
            };
            // Only the active sheet is resized; other sheets are sized when MoveToSection switches
            // to them.
            _spread.SizeChanged += (sender, e) =>
            {
                if (ActiveSection != null)
                {
                    ActiveSection.ResizeGrid(sender, e);
                }
            };
        }

        private void OnPeriodChanged(object sender, EventArgs e)
        {
            if (_isFilling || DocumentObject == null)
            {
                return;
            }
            // The year is always written; the period is written only when one is selected, so an
            // empty picker keeps the document's PeriodNumber.
            DocumentObject.PeriodYear = (int)_yearBox.Value;
            if (_periodBox.SelectedIndex >= 0)
            {
                DocumentObject.PeriodNumber = _periodBox.SelectedIndex + 1;
            }
            if (ReportMainInfoChanged != null)
            {
                ReportMainInfoChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Сохраняет черновик изменённого отчёта
        /// </summary>
        private void AutoSave()
        {
            // Skips when there is no document, nothing has changed, or the control is disabled.
            ReportDocument report = DocumentObject;
            // Без организации (ОКПО титула) отчёт не сохраняется и вручную
            if (report == null || !report.IsModified || report.Organization == null || !Enabled)
            {
                return;
            }
            try
            {
                // The draft is saved through the session first, then the context commits the
                // changes.
                report.SaveDraft(_context.Session);
                _context.SaveChanges();
            }
            catch (Exception ex)
            {
                // Черновик, который не прошёл проверку (нет периода, не уникален), ждёт следующего раза
                System.Diagnostics.Trace.WriteLine("Автосохранение отчёта: " + ex.Message);
            }
        }

        /// <summary>
        /// Skips the title and any sheet that is not a SectionControl.
        /// </summary>
        private void ForEachSection(Action<SectionControl> action)
        {
            for (int i = 0; i < _spread.Sheets.Count; i++)
            {
                var section = _spread.Sheets[i] as SectionControl;
                if (section != null)
                {
                    action(section);
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The timer is not in Controls, so the base disposal does not reach it.
                _autoSaveTimer.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
