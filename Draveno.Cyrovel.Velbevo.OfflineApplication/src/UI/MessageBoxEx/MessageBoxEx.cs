using System.Drawing;
using System.Windows.Forms;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.MessageBoxEx
{
    /// <summary>
    /// Ответ окна сообщения
    /// </summary>
    public enum MessageBoxExResult
    {
        Yes,
        No,
        YesToAll,
        NoToAll,
        Cancel,
        /// <summary>
        /// Для всех (ответ "Да для всех")
        /// </summary>
        ToAll = YesToAll
    }

    /// <summary>
    /// Значок окна сообщения
    /// </summary>
    public enum MessageBoxExIcon
    {
        Question,
        Warning
    }

    /// <summary>
    /// Набор кнопок окна сообщения
    /// </summary>
    public enum MessageBoxExButtons
    {
        /// <summary>
        /// Да, Нет, Отмена
        /// </summary>
        YesNoCancel,
        /// <summary>
        /// Да, Да для всех, Нет, Нет для всех, Отмена
        /// </summary>
        YesNoAll,
        /// <summary>
        /// Да, Да для всех, Нет, Нет для всех, Отмена
        /// </summary>
        YesNoToAllCancel,
        /// <summary>
        /// Да, Да для всех, Нет, Нет для всех
        /// </summary>
        YesYesToAllNoNoToAll,
        /// <summary>
        /// Да, Нет, Да для всех
        /// </summary>
        YesNoYesToAll,
        /// <summary>
        /// Да, Да для всех, Нет, Нет для всех, Отмена
        /// </summary>
        YesNoToAll,
        /// <summary>
        /// Да, Да для всех, Отмена
        /// </summary>
        OkYesAllToNo
    }

    /// <summary>
    /// Окно сообщения с ответами "для всех"
    /// </summary>
    public static class MessageBoxEx
    {
        /// <summary>
        /// Показать сообщение; закрытие окна без ответа - Cancel
        /// </summary>
        public static MessageBoxExResult ShowMessageBoxEx(string text, string caption, MessageBoxExIcon icon, MessageBoxExButtons buttons, IWin32Window owner = null)
        {
            using (var form = new Form())
            {
                form.Text = caption;
                form.FormBorderStyle = FormBorderStyle.FixedDialog;
                form.StartPosition = FormStartPosition.CenterParent;
                form.MaximizeBox = false;
                form.MinimizeBox = false;
                form.ShowInTaskbar = false;
                form.ClientSize = new Size(520, 130);
                var iconBox = new PictureBox
                {
                    Location = new Point(12, 12),
                    Size = new Size(32, 32),
                    Image = (icon == MessageBoxExIcon.Warning ? SystemIcons.Warning : SystemIcons.Question).ToBitmap()
                };
                var label = new Label { Location = new Point(56, 12), Size = new Size(450, 70), Text = text };
                var panel = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 36, FlowDirection = FlowDirection.RightToLeft };
                var result = MessageBoxExResult.Cancel;
                var answers = GetAnswers(buttons);
                for (int i = answers.Length - 1; i >= 0; i--)
                {
                    var answer = answers[i];
                    var button = new Button { Text = GetCaption(answer), AutoSize = true };
                    button.Click += (sender, e) =>
                    {
                        result = answer;
                        form.Close();
                    };
                    panel.Controls.Add(button);
                }
                form.Controls.AddRange(new Control[] { iconBox, label, panel });
                form.ShowDialog(owner);
                return result;
            }
        }

        private static MessageBoxExResult[] GetAnswers(MessageBoxExButtons buttons)
        {
            switch (buttons)
            {
                case MessageBoxExButtons.YesNoCancel:
                    return new[] { MessageBoxExResult.Yes, MessageBoxExResult.No, MessageBoxExResult.Cancel };
                case MessageBoxExButtons.YesYesToAllNoNoToAll:
                    return new[] { MessageBoxExResult.Yes, MessageBoxExResult.YesToAll, MessageBoxExResult.No, MessageBoxExResult.NoToAll };
                case MessageBoxExButtons.YesNoYesToAll:
                    return new[] { MessageBoxExResult.Yes, MessageBoxExResult.No, MessageBoxExResult.YesToAll };
                case MessageBoxExButtons.OkYesAllToNo:
                    return new[] { MessageBoxExResult.Yes, MessageBoxExResult.YesToAll, MessageBoxExResult.Cancel };
                default:
                    return new[] { MessageBoxExResult.Yes, MessageBoxExResult.YesToAll, MessageBoxExResult.No, MessageBoxExResult.NoToAll, MessageBoxExResult.Cancel };
            }
        }

        private static string GetCaption(MessageBoxExResult answer)
        {
            switch (answer)
            {
                case MessageBoxExResult.Yes:
                    return "Да";
                case MessageBoxExResult.No:
                    return "Нет";
                case MessageBoxExResult.YesToAll:
                    return "Да для всех";
                case MessageBoxExResult.NoToAll:
                    return "Нет для всех";
                default:
                    return "Отмена";
            }
        }
    }
}
