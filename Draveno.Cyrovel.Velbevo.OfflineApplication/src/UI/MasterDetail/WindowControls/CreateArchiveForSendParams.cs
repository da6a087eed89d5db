/*
 * Modal dialog for the settings used to build an archive for sending. It collects a TOGS code
 * prefilled from configuration, a target directory that is typed or picked with a folder browser,
 * and whether original report file names are kept. Controls are placed by hand on a fixed,
 * non-resizable form. The three properties read the controls' current values, and the text values
 * are trimmed.
 */
using System.Drawing;
using System.Windows.Forms;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Configuration;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.UI.MasterDetail.WindowControls
{
    /// <summary>
    /// Параметры формирования архива для отправки: код НСИ ТОГС, каталог архива, исходные имена файлов
    /// </summary>
    public class CreateArchiveForSendParams : Form
    {
        private readonly TextBox _togsNumber = new TextBox { Location = new Point(230, 12), Width = 270 };
        /// <summary>
        /// Narrower than the code box to leave room for the browse button. The button starts at x
        /// 474 with width 26, ending at 500, the same right edge as the code box (230 + 270).
        /// </summary>
        private readonly TextBox _directory = new TextBox { Location = new Point(230, 42), Width = 240 };
        private readonly CheckBox _withOriginalFileName = new CheckBox { Location = new Point(12, 72), Width = 480, Text = "Сохранять в архиве исходные имена файлов отчётов" };

        public CreateArchiveForSendParams()
        {
            Text = "Формирование архива для отправки";
            ClientSize = new Size(512, 140);
            StartPosition = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;

            var browseButton = new Button { Text = "...", Location = new Point(474, 41), Width = 26 };
            browseButton.Click += (sender, e) =>
            {
                // The folder browser opens at whatever path is typed. Cancelling leaves the text
                // unchanged, and the using block disposes the dialog.
                using (var dialog = new FolderBrowserDialog { SelectedPath = _directory.Text })
                {
                    if (dialog.ShowDialog(this) == DialogResult.OK)
                    {
                        _directory.Text = dialog.SelectedPath;
                    }
                }
            };
            // A button with a DialogResult closes the modal form with that result. AcceptButton
            // and CancelButton below bind Enter and Esc to these buttons.
            var okButton = new Button { Text = "ОК", Location = new Point(344, 105), DialogResult = DialogResult.OK };
            var cancelButton = new Button { Text = "Отмена", Location = new Point(425, 105), DialogResult = DialogResult.Cancel };
            Controls.AddRange(new Control[]
            {
                new Label { Text = "Код НСИ ТОГС для выгрузки", Location = new Point(12, 15), Width = 215 }, _togsNumber,
                new Label { Text = "Каталог архива (пусто - выбрать файл)", Location = new Point(12, 45), Width = 215 }, _directory, browseButton,
                _withOriginalFileName, okButton, cancelButton
            });
            AcceptButton = okButton;
            CancelButton = cancelButton;

            // Prefilled from the saved configuration. This form does not write edits back.
            _togsNumber.Text = OfflineConfiguration.Default.TogsNumber;
        }

        /// <summary>
        /// Код НСИ ТОГС для выгрузки
        /// </summary>
        public string TogsNumber
        {
            // Trimmed, so input made only of spaces comes back empty.
            get { return _togsNumber.Text.Trim(); }
        }

        /// <summary>
        /// Каталог, в котором формируется архив (пусто - путь к архиву выбирается отдельно)
        /// </summary>
        public string Directory
        {
            // Trimmed. An empty result means no directory was entered, which the label says leads
            // to choosing a file instead.
            get { return _directory.Text.Trim(); }
        }

        /// <summary>
        /// Сохранять исходные имена файлов отчётов
        /// </summary>
        public bool WithOriginalFileName
        {
            get { return _withOriginalFileName.Checked; }
        }
    }
}
