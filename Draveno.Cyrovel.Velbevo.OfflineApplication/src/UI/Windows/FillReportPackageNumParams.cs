/*
 * Asks for a package number. In its reports mode it also shows one editable package-number row per
 * report and writes the rows back into the reports on OK. The reports constructor runs the plain
 * one first, then enlarges the window and adds the grid. Typing in the top box copies the text
 * into every row. SaveReports copies each row into the report at the same index, saves it in the
 * given session and commits the context.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using ReportDocument = Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Business.ReportDocument;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Data;
using Draveno.Cyrovel.Velbevo.OfflineApplication.UI.Helpers;
using OfflineApplication.Business.Validation;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.UI.Windows
{
    /// <summary>
    /// Окно ввода номера пачки; с отчётами - таблица номеров пачек выбранных отчётов с сохранением
    /// </summary>
    public class FillReportPackageNumParams : Form
    {
        private readonly TextBox _packageNumBox = new TextBox();
        /// <summary>
        /// Null when the plain constructor is used, as are _reports and _context; the OK handler
        /// uses _reports to tell the two modes apart.
        /// </summary>
        private readonly DataGridView _grid;
        private readonly IList<ReportDocument> _reports;
        private readonly OfflineDbSessionContext _context;

        /// <summary>
        /// Окно ввода номера пачки
        /// </summary>
        public FillReportPackageNumParams()
        {
            Text = "Номер пачки";
            ClientSize = new Size(360, 75);
            StartPosition = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;

            var label = new Label { Text = "Номер пачки:", Location = new Point(10, 13), AutoSize = true };
            _packageNumBox.Location = new Point(100, 10);
            _packageNumBox.Width = 250;
            var okButton = new Button { Text = "ОК", Anchor = AnchorStyles.Bottom | AnchorStyles.Right, Location = new Point(190, 42) };
            // Only Cancel carries a DialogResult. OK sets one in its handler, so the window stays
            // open when saving fails.
            var cancelButton = new Button { Text = "Отмена", Anchor = AnchorStyles.Bottom | AnchorStyles.Right, Location = new Point(275, 42), DialogResult = DialogResult.Cancel };
            okButton.Click += (sender, e) =>
            {
                // Without reports there is nothing to save, so OK closes at once. With reports the
                // dialog closes only when SaveReports returns true.
                if (_reports == null || SaveReports())
                {
                    DialogResult = DialogResult.OK;
                }
            };
            Controls.Add(label);
            Controls.Add(_packageNumBox);
            Controls.Add(okButton);
            Controls.Add(cancelButton);
            AcceptButton = okButton;
            CancelButton = cancelButton;
        }

        /// <summary>
        /// Окно редактирования номеров пачек отчётов: номер, введённый сверху, ставится всем строкам
        /// </summary>
        /// <param name="reports">Отчёты</param>
        /// <param name="context">Контекст БД, в котором отчёты сохраняются</param>
        public FillReportPackageNumParams(IList<ReportDocument> reports, OfflineDbSessionContext context)
            : this()
        {
            _reports = reports;
            _context = context;
            Text = "Редактирование группы отчетов";
            FormBorderStyle = FormBorderStyle.Sizable;
            // OK and Cancel are anchored bottom-right, so they follow this resize. Cancel, at the
            // default 75 by 23 size, sits 10 pixels from the right and bottom of the 360 by 75
            // window. It moves from (275, 42) to (515, 327), just below the grid, which ends at
            // 323.
            ClientSize = new Size(600, 360);

            _grid = new DataGridView
            {
                Location = new Point(10, 38),
                Size = new Size(580, 285),
                Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                AllowUserToAddRows = false,
                AllowUserToDeleteRows = false,
                RowHeadersVisible = false,
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill
            };
            _grid.Columns.Add("Report", "Отчёт");
            _grid.Columns.Add("PackageNum", "Номер пачки");
            _grid.Columns[0].ReadOnly = true;
            _grid.Columns[0].FillWeight = 300;
            // Rows are added in the order of reports, and users can neither add nor delete rows,
            // so row i stays matched to report i in SaveReports.
            foreach (var report in reports)
            {
                _grid.Rows.Add(report.ToString(), report.PackageNum);
            }
            // The top number overwrites every row, including values typed into single rows. Cell
            // edits made after the last change to the top box are kept.
            _packageNumBox.TextChanged += (sender, e) =>
            {
                foreach (DataGridViewRow row in _grid.Rows)
                {
                    row.Cells[1].Value = _packageNumBox.Text;
                }
            };
            Controls.Add(_grid);
        }

        /// <summary>
        /// Введённый номер пачки
        /// </summary>
        public string PackageNum
        {
            get { return _packageNumBox.Text; }
            set { _packageNumBox.Text = value; }
        }

        /// <summary>
        /// Записывает номера пачек из таблицы в отчёты и сохраняет их
        /// </summary>
        /// <returns>true - отчёты сохранены</returns>
        public bool SaveReports()
        {
            try
            {
                for (int i = 0; i < _reports.Count; i++)
                {
                    _reports[i].PackageNum = (string)_grid.Rows[i].Cells[1].Value;
                    // Each report is saved into the context's session, and one SaveChanges
                    // afterwards commits them together.
                    _reports[i].Save(_context.Session);
                }
                _context.SaveChanges();
                return true;
            }
            catch (ValidationFailedException ve)
            {
                // A validation failure from any report is shown to the user and returns false, so
                // the dialog stays open for correction.
                UserNotifications.ShowErrorMessage(string.Format("При задании номера пачки произошла ошибка: {0}", ve.Message), "Невозможно задать номер пачки", ve);
                return false;
            }
        }
    }
}
