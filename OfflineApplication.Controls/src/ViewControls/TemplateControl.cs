/*
 * Shows a template's controls (check rules) in a read-only grid, one row per control, with its
 * number, name, rule, condition and periodicity clauses. UpdateControls clears the grid and
 * refills it from the current template each time it runs.
 */
using System.Windows.Forms;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Business;
using Draveno.Cyrovel.Velbevo.Reports.Templates;
using OfflineApplication.Controls.Base;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.UI.ViewControls
{
    /// <summary>
    /// Контроли (правила проверки) шаблона: номер, наименование, правило, условие, периодичность
    /// </summary>
    public class TemplateControl : ViewControlGeneric<Template>
    {
        /// <summary>
        /// Users cannot edit, add or delete rows; whole rows are selected.
        /// </summary>
        private readonly DataGridView _controlsGrid = new DataGridView
        {
            Dock = DockStyle.Fill,
            ReadOnly = true,
            AllowUserToAddRows = false,
            AllowUserToDeleteRows = false,
            RowHeadersVisible = false,
            SelectionMode = DataGridViewSelectionMode.FullRowSelect,
            AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill
        };

        public TemplateControl()
        {
            _controlsGrid.Columns.Add("Id", "№");
            _controlsGrid.Columns.Add("Name", "Наименование");
            _controlsGrid.Columns.Add("Rule", "Правило");
            _controlsGrid.Columns.Add("Condition", "Условие");
            _controlsGrid.Columns.Add("Period", "Периодичность");
            // Against the default weight of 100, a weight of 15 keeps the number column narrow.
            _controlsGrid.Columns[0].FillWeight = 15;
            Controls.Add(_controlsGrid);
        }

        protected override void UpdateControls()
        {
            // Clearing first means a null template or one with no controls leaves the grid empty.
            _controlsGrid.Rows.Clear();
            WsrtControlList controls = DocumentObject == null ? null : DocumentObject.WsrBody.Controls;
            if (controls == null)
            {
                return;
            }
            foreach (WsrtControl control in controls)
            {
                // The value order must match the order in which the constructor adds the columns.
                _controlsGrid.Rows.Add(control.Id, control.Name, control.RuleClause, control.ConditionClause, control.PeriodClause);
            }
        }
    }
}
