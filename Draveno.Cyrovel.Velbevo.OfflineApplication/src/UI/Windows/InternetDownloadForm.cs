/*
 * Runs a caller-supplied download delegate on a BackgroundWorker behind a small modal dialog and
 * hands back its result through DownloadedResult and DialogResult. Work starts from the Get button
 * or, with AutoRun, when the window is shown. The delegate receives the chosen TemplatesToGetMode
 * and the form itself. Through the form it reports progress with ResetCounter and onActionStep and
 * polls CancellationPending. A non-null result closes the dialog with OK; an error or a null
 * result closes it with Cancel.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Draveno.Cyrovel.Velbevo.OfflineApplication.IntegrationClient.PublicOnlineIntegrationService;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Model;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.UI.Windows
{
    /// <summary>
    /// Работа окна получения данных с сервера ТОГС; результат - <see cref="InternetDownloadForm.DownloadedResult"/>, null - не получено
    /// </summary>
    public delegate object InternetDownloadWork(TemplatesToGetMode templatesToGet, InternetDownloadForm form);

    /// <summary>
    /// Окно получения данных с сервера ТОГС: выбор шаблонов (все или только действующие), ход получения в фоновом потоке, отмена
    /// </summary>
    public class InternetDownloadForm : Form
    {
        private readonly RadioButton _actualButton = new RadioButton { Text = "Только действующие шаблоны", Checked = true };
        private readonly RadioButton _allButton = new RadioButton { Text = "Все шаблоны, включая архивные" };
        private readonly Label _label = new Label();
        private readonly ProgressBar _progressBar = new ProgressBar();
        private readonly Button _startButton = new Button { Text = "Получить" };
        private readonly Button _cancelButton = new Button { Text = "Отмена" };
        /// <summary>
        /// Cancellation is cooperative: CancelAsync only raises a flag, which the work delegate has
        /// to read through CancellationPending.
        /// </summary>
        private readonly BackgroundWorker _worker = new BackgroundWorker { WorkerSupportsCancellation = true };

        public InternetDownloadForm()
        {
            Text = "Получение шаблонов из ТОГС";
            ClientSize = new Size(420, 150);
            StartPosition = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            _actualButton.SetBounds(10, 10, 400, 20);
            _allButton.SetBounds(10, 32, 400, 20);
            _label.SetBounds(10, 60, 400, 20);
            _progressBar.SetBounds(10, 82, 400, 20);
            _startButton.Location = new Point(250, 115);
            _cancelButton.Location = new Point(335, 115);
            Controls.AddRange(new Control[] { _actualButton, _allButton, _label, _progressBar, _startButton, _cancelButton });
            AcceptButton = _startButton;

            _startButton.Click += (sender, e) => RunWork();
            // While the worker runs, Cancel only requests cancellation, and the dialog stays open
            // until the work returns. When the worker is idle, Cancel closes the dialog directly.
            _cancelButton.Click += (sender, e) =>
            {
                if (_worker.IsBusy)
                {
                    _worker.CancelAsync();
                }
                else
                {
                    DialogResult = DialogResult.Cancel;
                }
            };
            // DoWork never sets e.Cancel, so the completion handler can read e.Result even after a
            // cancel request.
            _worker.DoWork += (sender, e) => e.Result = WorkMethodDelegate(TemplatesToGetMode, this);
            _worker.RunWorkerCompleted += (sender, e) =>
            {
                // Error is checked first because reading Result after a failed run throws; a
                // failed run therefore counts as no result.
                DownloadedResult = e.Error == null ? e.Result : null;
                // Setting DialogResult on the modal form closes it, so a delegate that returns
                // null after a cancel request ends the dialog with Cancel.
                DialogResult = DownloadedResult != null ? DialogResult.OK : DialogResult.Cancel;
            };
            Shown += (sender, e) =>
            {
                if (AutoRun)
                {
                    RunWork();
                }
            };
        }

        /// <summary>
        /// Работа, выполняемая в фоновом потоке
        /// </summary>
        public InternetDownloadWork WorkMethodDelegate { get; set; }

        /// <summary>
        /// Какие шаблоны получать
        /// </summary>
        public TemplatesToGetMode TemplatesToGetMode
        {
            get { return _allButton.Checked ? TemplatesToGetMode.All : TemplatesToGetMode.Actual; }
            // Checking one radio button unchecks the other in the same container, so the getter
            // returns All only while the second button is checked.
            set { (value == TemplatesToGetMode.All ? _allButton : _actualButton).Checked = true; }
        }

        /// <summary>
        /// Выбор шаблонов недоступен пользователю
        /// </summary>
        public bool LockSelection
        {
            get { return !_allButton.Enabled; }
            set { _allButton.Enabled = _actualButton.Enabled = !value; }
        }

        /// <summary>
        /// Работа начинается сразу при открытии окна
        /// </summary>
        public bool AutoRun { get; set; }

        /// <summary>
        /// Результат работы
        /// </summary>
        public object DownloadedResult { get; private set; }

        /// <summary>
        /// Задаёт число шагов работы
        /// </summary>
        public void ResetCounter(int stepsCount)
        {
            // A zero or negative step count becomes 1, so the bar always has a non-empty range.
            _progressBar.Maximum = Math.Max(1, stepsCount);
            _progressBar.Value = 0;
        }

        /// <summary>
        /// Пользователь отменил работу
        /// </summary>
        public bool CancellationPending()
        {
            return _worker.CancellationPending;
        }

        /// <summary>
        /// Шаг работы: текст и доля выполненного
        /// </summary>
        public void onActionStep(object sender, ActionProgressStepEventArgs e)
        {
            if (InvokeRequired)
            {
                // BeginInvoke queues the update on the UI thread without making the worker thread
                // wait for it.
                BeginInvoke(new ActionProgressStepEventHandler(onActionStep), sender, e);
                return;
            }
            _label.Text = e.Text;
            // Progress is a fraction scaled to the current Maximum. After ResetCounter(4), 0.5
            // gives 2, and 1.3 gives 5, which is clamped to 4.
            _progressBar.Value = Math.Max(0, Math.Min(_progressBar.Maximum, (int)(e.Progress * _progressBar.Maximum)));
        }

        private void RunWork()
        {
            // Stops a second click, or the Shown handler, from starting the worker twice;
            // RunWorkerAsync throws while the worker is busy.
            if (_worker.IsBusy)
            {
                return;
            }
            // Nothing in this form re-enables the start button, so each window runs the work once.
            LockSelection = true;
            _startButton.Enabled = false;
            _worker.RunWorkerAsync();
        }
    }
}
