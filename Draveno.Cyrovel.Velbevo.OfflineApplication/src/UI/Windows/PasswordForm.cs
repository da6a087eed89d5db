/*
 * A fixed-size modal dialog that asks for a login and a password. The caller can set Login before
 * showing it. When the form appears, focus goes to the password box if a login is already filled
 * in, and to the login box otherwise.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.UI.Windows
{
    /// <summary>
    /// Окно ввода имени и пароля пользователя сервера ТОГС
    /// </summary>
    public class PasswordForm : Form
    {
        private readonly TextBox _loginBox = new TextBox();
        /// <summary>
        /// The password box shows the system mask character instead of the typed text.
        /// </summary>
        private readonly TextBox _passwordBox = new TextBox { UseSystemPasswordChar = true };

        public PasswordForm()
        {
            Text = "Вход на сервер ТОГС";
            ClientSize = new Size(320, 105);
            StartPosition = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;

            var loginLabel = new Label { Text = "Логин:", Location = new Point(10, 13), AutoSize = true };
            var passwordLabel = new Label { Text = "Пароль:", Location = new Point(10, 43), AutoSize = true };
            _loginBox.SetBounds(80, 10, 230, 20);
            _passwordBox.SetBounds(80, 40, 230, 20);
            var okButton = new Button { Text = "ОК", Location = new Point(150, 72), DialogResult = DialogResult.OK };
            var cancelButton = new Button { Text = "Отмена", Location = new Point(235, 72), DialogResult = DialogResult.Cancel };
            Controls.AddRange(new Control[] { loginLabel, _loginBox, passwordLabel, _passwordBox, okButton, cancelButton });
            // Enter confirms with OK and Esc cancels, without any code of their own.
            AcceptButton = okButton;
            CancelButton = cancelButton;
            // с запомненным логином сразу вводится пароль
            Shown += (sender, e) => (_loginBox.Text.Length > 0 ? _passwordBox : _loginBox).Focus();
        }

        /// <summary>
        /// Имя пользователя
        /// </summary>
        public string Login
        {
            // Login reads and writes the text box directly. A value set before the form is shown
            // is therefore already present when the Shown handler chooses where to put focus.
            get { return _loginBox.Text; }
            set { _loginBox.Text = value; }
        }

        /// <summary>
        /// Пароль
        /// </summary>
        public string Password
        {
            // Password is likewise the live text of the masked box. It is read after the dialog
            // closes.
            get { return _passwordBox.Text; }
            set { _passwordBox.Text = value; }
        }
    }
}
