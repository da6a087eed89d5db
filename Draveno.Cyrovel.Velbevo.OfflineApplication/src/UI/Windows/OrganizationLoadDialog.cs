/*
 * A fixed-size confirmation dialog for loading organizations. It shows the three counts it was
 * given and closes with OK on "Загрузить" or with Cancel on "Отмена". The caller chooses what the
 * report link does by setting ReportShow before it shows the dialog.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.UI.Windows
{
    /// <summary>
    /// Подтверждение загрузки справочника организаций: сколько организаций в файле, новых и обновляемых;
    /// по ссылке - отчёт о загрузке
    /// </summary>
    public class OrganizationLoadDialog : Form
    {
        /// <param name="totalCount">Всего организаций в файле</param>
        /// <param name="newCount">Новых организаций</param>
        /// <param name="updatedCount">Обновляемых организаций</param>
        public OrganizationLoadDialog(int totalCount, int newCount, int updatedCount)
        {
            Text = "Загрузка справочника респондентов из файла";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            ClientSize = new Size(400, 150);

            Controls.Add(new Label
            {
                Location = new Point(12, 12),
                Size = new Size(376, 60),
                Text = string.Format("Всего организаций в файле: {0}\r\nНовых организаций: {1}\r\nОбновленных организаций: {2}",
                                     totalCount, newCount, updatedCount)
            });
            var reportLink = new LinkLabel { Location = new Point(12, 78), AutoSize = true, Text = "Отчёт о загрузке" };
            // Clicking the link only calls ReportShow, when it is set, and leaves the dialog open.
            // An unset ReportShow makes the link do nothing.
            reportLink.LinkClicked += (sender, e) =>
            {
                if (ReportShow != null) ReportShow();
            };
            Controls.Add(reportLink);

            // The buttons' DialogResult values close the modal dialog, so the caller only has to
            // check the result of ShowDialog.
            var loadButton = new Button { Text = "Загрузить", DialogResult = DialogResult.OK, Location = new Point(232, 112), Size = new Size(75, 27) };
            var cancelButton = new Button { Text = "Отмена", DialogResult = DialogResult.Cancel, Location = new Point(313, 112), Size = new Size(75, 27) };
            Controls.Add(loadButton);
            Controls.Add(cancelButton);
            // Enter acts as "Загрузить" and Esc as "Отмена".
            AcceptButton = loadButton;
            CancelButton = cancelButton;
        }

        /// <summary>
        /// Показ отчёта о загрузке
        /// </summary>
        public Action ReportShow { get; set; }
    }
}
