/*
 * Two message dialogs built in code. MessageBoxDetails lays out an icon, a message label, an OK
 * button and a details box that starts hidden. A caller sets the detail text with SetDetailText
 * before showing the dialog; the details button appears only when that text is non-empty, and it
 * grows or shrinks the window. FlexibleMessageBox.Show builds a throwaway form whose height
 * follows the line count of the text and returns the dialog result.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.UI.Helpers
{
    /// <summary>
    /// Окно сообщения с раскрываемыми подробностями (например, стеком ошибки)
    /// </summary>
    public class MessageBoxDetails : Form
    {
        /// <summary>
        /// Read-only detail text placed at y=130, just below the collapsed client height, so it is
        /// seen only once ToggleDetails enlarges the window.
        /// </summary>
        private readonly TextBox _details = new TextBox();
        private readonly Button _detailsButton = new Button();

        public MessageBoxDetails(string text, string caption, MessageBoxIcon icon)
        {
            Text = caption;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            // The collapsed height of 130 ends where the details box starts, and the OK and
            // details buttons at y=92 fit inside it.
            ClientSize = new Size(460, 130);

            var iconBox = new PictureBox { Location = new Point(12, 12), Size = new Size(32, 32), Image = GetIcon(icon) };
            var message = new Label { Location = new Point(56, 12), Size = new Size(390, 70), Text = text };
            // The DialogResult makes a click close the modal dialog with OK, and the AcceptButton
            // set below maps Enter to the same button.
            var okButton = new Button { Text = "ОК", Location = new Point(370, 92), DialogResult = DialogResult.OK };
            _detailsButton.Text = "Подробнее >>";
            _detailsButton.Location = new Point(12, 92);
            _detailsButton.Size = new Size(110, 23);
            _detailsButton.Visible = false;
            _detailsButton.Click += (sender, e) => ToggleDetails();
            _details.Multiline = true;
            _details.ReadOnly = true;
            _details.ScrollBars = ScrollBars.Both;
            _details.Location = new Point(12, 130);
            _details.Size = new Size(436, 180);
            _details.Visible = false;
            Controls.AddRange(new Control[] { iconBox, message, okButton, _detailsButton, _details });
            AcceptButton = okButton;
        }

        /// <summary>
        /// Текст подробностей
        /// </summary>
        public void SetDetailText(string detailText)
        {
            _details.Text = detailText;
            // Null or empty text hides the button, so the details box cannot be opened when there
            // is nothing to show.
            _detailsButton.Visible = !string.IsNullOrEmpty(detailText);
        }

        private void ToggleDetails()
        {
            _details.Visible = !_details.Visible;
            _detailsButton.Text = _details.Visible ? "Скрыть <<" : "Подробнее >>";
            // The expanded height of 320 covers the details box (130 + 180 = 310) plus a margin;
            // going back to 130 hides the box again.
            ClientSize = new Size(ClientSize.Width, _details.Visible ? 320 : 130);
        }

        /// <summary>
        /// Enum members that share a value, such as Hand and Stop with Error, map to the same
        /// picture; None and any other value fall back to the information icon.
        /// </summary>
        private static Image GetIcon(MessageBoxIcon icon)
        {
            switch (icon)
            {
                case MessageBoxIcon.Error:
                    return SystemIcons.Error.ToBitmap();
                case MessageBoxIcon.Warning:
                    return SystemIcons.Warning.ToBitmap();
                case MessageBoxIcon.Question:
                    return SystemIcons.Question.ToBitmap();
                default:
                    return SystemIcons.Information.ToBitmap();
            }
        }
    }

    /// <summary>
    /// Окно сообщения, размер которого подстраивается под текст; длинный текст прокручивается
    /// </summary>
    public static class FlexibleMessageBox
    {
        /// <summary>
        /// Показать сообщение
        /// </summary>
        public static DialogResult Show(IWin32Window owner, string text, string caption, MessageBoxIcon icon)
        {
            using (var form = new Form())
            {
                form.Text = caption;
                form.StartPosition = FormStartPosition.CenterParent;
                form.ShowInTaskbar = false;
                form.MinimizeBox = false;
                // Only Error gets the error icon; every other value shows the information icon.
                form.Icon = icon == MessageBoxIcon.Error ? SystemIcons.Error : SystemIcons.Information;
                var lines = text.Split('\n').Length;
                // Height grows by 15 pixels per line over a base of 120 and is capped at 500. For
                // example, 10 lines give 270, while 30 lines would give 570 and are cut to 500,
                // with the text box scrolling the rest.
                form.ClientSize = new Size(520, System.Math.Min(120 + lines * 15, 500));

                // Line breaks are first collapsed to \n and then widened to \r\n, so lone \n
                // breaks show as new lines in the multiline box and existing \r\n pairs do not
                // turn into \r\r\n.
                var textBox = new TextBox
                {
                    Multiline = true,
                    ReadOnly = true,
                    ScrollBars = ScrollBars.Vertical,
                    Text = text.Replace("\r\n", "\n").Replace("\n", "\r\n"),
                    Dock = DockStyle.Fill
                };
                var panel = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 36, FlowDirection = FlowDirection.RightToLeft };
                panel.Controls.Add(new Button { Text = "ОК", DialogResult = DialogResult.OK });
                form.Controls.Add(textBox);
                form.Controls.Add(panel);
                return form.ShowDialog(owner);
            }
        }
    }
}
