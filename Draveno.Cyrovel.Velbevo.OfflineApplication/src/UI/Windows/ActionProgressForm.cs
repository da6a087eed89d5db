using System;
using System.Drawing;
using System.Windows.Forms;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Model;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.UI.Windows
{
    /// <summary>
    /// Окно прогресса действия: шаги, ошибки и итог действия, выполняемого в фоновом потоке
    /// </summary>
    public class ActionProgressForm : Form
    {
        private readonly Label _label = new Label();
        private readonly ProgressBar _progressBar = new ProgressBar();
        private readonly ListBox _log = new ListBox();
        private readonly Button _closeButton = new Button();
        private bool _isDone;

        /// <summary>
        /// Для дизайнера наследников
        /// </summary>
        protected ActionProgressForm()
        {
            Text = CaptionText;
            ClientSize = new Size(692, 373);
            StartPosition = FormStartPosition.CenterScreen;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            _label.SetBounds(12, 9, 668, 20);
            _progressBar.SetBounds(12, 32, 668, 23);
            _log.SetBounds(12, 64, 668, 264);
            _log.HorizontalScrollbar = true;
            _closeButton.SetBounds(580, 338, 100, 23);
            _closeButton.Text = "Закрыть";
            _closeButton.Click += (sender, e) => Close();
            Controls.AddRange(new Control[] { _label, _progressBar, _log, _closeButton });
        }

        public ActionProgressForm(IProgressAction action)
            : this()
        {
            action.Step += onActionStep;
            action.Error += onActionError;
            action.Done += onActionDone;
            // Окно создаётся до запуска фонового потока, чтобы события потока можно было передать в него
            CreateHandle();
        }

        /// <summary>
        /// Можно ли закрыть окно до окончания действия
        /// </summary>
        public bool IsClosable { get; set; }

        /// <summary>
        /// Заголовок окна
        /// </summary>
        public string CaptionText
        {
            get { return Text; }
            set { Text = value; }
        }

        /// <summary>
        /// Надпись над индикатором прогресса
        /// </summary>
        public string LabelText
        {
            get { return _label.Text; }
            set { _label.Text = value; }
        }

        /// <summary>
        /// Возвращает окно в начальное состояние перед новым запуском действия
        /// </summary>
        public void Reset()
        {
            _isDone = false;
            _progressBar.Value = 0;
            _log.Items.Clear();
            _closeButton.Enabled = IsClosable;
        }

        /// <summary>
        /// Добавляет текст действия в журнал целиком: каждую его строку отдельным пунктом
        /// </summary>
        private void addToLog(string text)
        {
            _log.Items.AddRange(text.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None));
        }

        protected virtual void onActionStep(object sender, ActionProgressStepEventArgs e)
        {
            if (InvokeRequired)
            {
                Invoke(new ActionProgressStepEventHandler(onActionStep), sender, e);
                return;
            }
            _progressBar.Value = Math.Max(0, Math.Min(100, (int)(e.Progress * 100)));
            _label.Text = e.Text;
            addToLog(e.Text);
        }

        protected virtual void onActionError(object sender, ActionProgressStepEventArgs e)
        {
            if (InvokeRequired)
            {
                Invoke(new ActionProgressStepEventHandler(onActionError), sender, e);
                return;
            }
            _progressBar.Value = Math.Max(0, Math.Min(100, (int)(e.Progress * 100)));
            addToLog(e.Text);
        }

        protected virtual void onActionDone(object sender, ActionProgressDoneEventArgs e)
        {
            if (InvokeRequired)
            {
                Invoke(new ActionProgressDoneEventHandler(onActionDone), sender, e);
                return;
            }
            _isDone = true;
            _progressBar.Value = 100;
            _label.Text = e.Text;
            addToLog(e.Text);
            _closeButton.Enabled = true;
        }

        /// <summary>
        /// Пользователь окно не закрывает, а скрывает (окно используется повторно); до окончания действия - только если это разрешено
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            if (e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                if (_isDone || IsClosable)
                {
                    Hide();
                }
            }
            base.OnFormClosing(e);
        }
    }
}
