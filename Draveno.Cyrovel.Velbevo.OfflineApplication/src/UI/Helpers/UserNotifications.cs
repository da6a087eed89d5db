using System;
using System.Windows.Forms;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.UI.Helpers
{
    /// <summary>
    /// Сообщения пользователю
    /// </summary>
    public static class UserNotifications
    {
        /// <summary>
        /// Сообщение об ошибке
        /// </summary>
        public static void ShowErrorMessage(string message, string caption)
        {
            ShowErrorMessage(null, message, caption, null);
        }

        /// <summary>
        /// Сообщение об ошибке; при заданном исключении его подробности можно раскрыть
        /// </summary>
        public static void ShowErrorMessage(string message, string caption, Exception exception)
        {
            ShowErrorMessage(null, message, caption, exception);
        }

        /// <summary>
        /// Сообщение об ошибке поверх заданного окна
        /// </summary>
        public static void ShowErrorMessage(IWin32Window owner, string message, string caption, Exception exception)
        {
            if (exception == null)
            {
                MessageBox.Show(owner, message, caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            using (var messageBox = new MessageBoxDetails(message, caption, MessageBoxIcon.Error))
            {
                messageBox.SetDetailText(exception.ToString());
                messageBox.ShowDialog(owner);
            }
        }

        /// <summary>
        /// Длинное сообщение об ошибке с прокруткой
        /// </summary>
        public static void ShowScrollableErrorMessage(string message, string caption)
        {
            ShowScrollableErrorMessage(null, message, caption);
        }

        /// <summary>
        /// Длинное сообщение об ошибке с прокруткой поверх заданного окна
        /// </summary>
        public static void ShowScrollableErrorMessage(IWin32Window owner, string message, string caption)
        {
            FlexibleMessageBox.Show(owner, message, caption, MessageBoxIcon.Error);
        }

        /// <summary>
        /// Информационное сообщение
        /// </summary>
        public static void ShowInformationMessage(string message, string caption)
        {
            MessageBox.Show(message, caption, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// Предупреждение
        /// </summary>
        public static void ShowWarningMessage(string message, string caption)
        {
            MessageBox.Show(message, caption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }
    }
}
