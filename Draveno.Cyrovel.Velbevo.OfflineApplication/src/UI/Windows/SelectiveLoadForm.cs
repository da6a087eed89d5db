/*
 * A resizable dialog that lists the given templates in a grid, one row per template and in the
 * list's order. The first column is an editable checkbox that starts out checked.
 * SelectedTemplates matches rows to the list by position. So row i always stands for
 * _templates[i], and that holds only because rows can neither be added nor deleted.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Actions.FileActions;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Misc;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.UI.Windows
{
    /// <summary>
    /// Окно выбора шаблонов для загрузки: список шаблонов сервера с версией в системе и типом загрузки, сначала отмечены все
    /// </summary>
    public class SelectiveLoadForm : Form
    {
        private readonly DataGridView _grid = new DataGridView();
        private readonly List<LoadTemplateInfo> _templates;

        /// <param name="templates">Шаблоны, которые можно загрузить</param>
        public SelectiveLoadForm(List<LoadTemplateInfo> templates)
        {
            _templates = templates;
            Text = "Выбор шаблонов для загрузки";
            ClientSize = new Size(760, 400);
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = false;

            _grid.SetBounds(10, 10, 740, 345);
            _grid.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            // Blocking added and deleted rows keeps row indexes aligned with _templates, and
            // SelectedTemplates depends on that alignment.
            _grid.AllowUserToAddRows = false;
            _grid.AllowUserToDeleteRows = false;
            _grid.RowHeadersVisible = false;
            _grid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.AllCells;
            // Column 0 is the checkbox that SelectedTemplates reads.
            _grid.Columns.Add(new DataGridViewCheckBoxColumn { HeaderText = "Загрузить" });
            foreach (string header in new[] { "ОКУД", "Шифр", "Название", "Версия", "Версия в системе", "Загрузка" })
            {
                // Each header text also serves as the column name. All of these columns are
                // read-only, so only the checkbox can be changed.
                _grid.Columns.Add(header, header);
                _grid.Columns[_grid.Columns.Count - 1].ReadOnly = true;
            }
            foreach (LoadTemplateInfo info in templates)
            {
                // The leading true checks every row at first. The values follow the column order:
                // checkbox, ОКУД, Шифр, Название, Версия, Версия в системе, Загрузка.
                _grid.Rows.Add(true, info.Template.Okud, info.Template.Shifr, info.Template.Name, info.Template.Version,
                               info.Template.ActualVersion, EnumHelper.GetUiText(info.LoadType));
            }

            var okButton = new Button { Text = "Загрузить", Anchor = AnchorStyles.Bottom | AnchorStyles.Right, Location = new Point(590, 365), DialogResult = DialogResult.OK };
            var cancelButton = new Button { Text = "Отмена", Anchor = AnchorStyles.Bottom | AnchorStyles.Right, Location = new Point(675, 365), DialogResult = DialogResult.Cancel };
            Controls.AddRange(new Control[] { _grid, okButton, cancelButton });
            AcceptButton = okButton;
            CancelButton = cancelButton;
        }

        /// <summary>
        /// Отмеченные шаблоны
        /// </summary>
        public List<LoadTemplateInfo> SelectedTemplates
        {
            get
            {
                // EndEdit commits a checkbox the user has just clicked. Without it, the last
                // toggle might not be in the cell's Value yet.
                _grid.EndEdit();
                // Where takes the index of each template in the list and keeps a template when the
                // checkbox in the row with the same index is true.
                return _templates.Where((t, i) => (bool)_grid.Rows[i].Cells[0].Value).ToList();
            }
        }
    }
}
