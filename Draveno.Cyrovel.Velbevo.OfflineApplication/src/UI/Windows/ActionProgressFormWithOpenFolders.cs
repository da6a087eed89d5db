using System;
using System.Windows.Forms;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Model;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.UI.Windows
{
    /// <summary>
    /// форма прогресса действия
    /// </summary>
    public partial class ActionProgressFormWithOpenFolders : ActionProgressForm
    {
        //путь открытия папки с файлом при нажатии на кнопку
        private string _pathOpenFolderWithFile;

        /// <summary>
        /// Must be set before the action completes, otherwise the button stays hidden.
        /// </summary>
        public string PathOpenFolderWithFile
        {
            get { return _pathOpenFolderWithFile; }
            set { _pathOpenFolderWithFile = value; }
        }

        //путь открытия второй папки (папки секретных отчётов) с файлом
        private string _pathOpenSuperSecretFolderWithFile;

        /// <summary>
        /// Must be set before the action completes, otherwise the second button stays hidden.
        /// </summary>
        public string PathOpenSuperSecretFolderWithFile
        {
            get { return _pathOpenSuperSecretFolderWithFile; }
            set { _pathOpenSuperSecretFolderWithFile = value; }
        }

        public ActionProgressFormWithOpenFolders(IProgressAction action)
            :base(action)
        {
            InitializeComponent();
        }

        protected override void onActionDone(object sender, ActionProgressDoneEventArgs e)
        {
            base.onActionDone(sender, e);

            // The button is shown only when this runs on the UI thread and a path was set before
            // the action finished.
            if (!this.InvokeRequired && (!String.IsNullOrEmpty(_pathOpenFolderWithFile)))
            {
                //включить отображение кнопки открытия папки
                buttonOpenFolder.Visible = true;
            }
            if (!this.InvokeRequired && (!String.IsNullOrEmpty(_pathOpenSuperSecretFolderWithFile)))
            {
                buttonOpenSuperSecretFolder.Visible = true;
            }
        }

        /// <summary>
        /// открыть папку где сохранен файл.
        /// и выделить его
        /// </summary>
        private void buttonOpenFolder_Click(object sender, EventArgs e)
        {
            OpenFolderWithFile(_pathOpenFolderWithFile);
        }

        private void buttonOpenSuperSecretFolder_Click(object sender, EventArgs e)
        {
            OpenFolderWithFile(_pathOpenSuperSecretFolderWithFile);
        }

        private static void OpenFolderWithFile(string pathOpenFolderWithFile)
        {
            // Checked on each click, since the file may be moved or deleted after the action
            // finishes; a null or empty path also fails here and shows the error.
            if (!System.IO.File.Exists(pathOpenFolderWithFile))
            {
                MessageBox.Show("Не корректный путь к файлу", "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // Explorer's "/select," switch opens the parent folder with the file highlighted; the
            // path is wrapped in quotes so spaces don't split it into separate arguments.
            string argument = @"/select, " + "\"" + pathOpenFolderWithFile + "\"";
            System.Diagnostics.Process.Start("explorer.exe", argument);
        }
    }
}
