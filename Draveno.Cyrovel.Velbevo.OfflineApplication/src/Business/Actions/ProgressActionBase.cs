/*
 * Runs a long action on a background thread while a progress window shows its events. Do calls
 * Prepare on the calling thread; only if that returns true does it start an STA background thread
 * that runs Run through workerThreadDelegate and opens the window. The result of Run, or an error
 * message, is passed to Done unless _doneCalled is set. Hiding the window refreshes the main view
 * and aborts the worker if it is still running.
 */
using System;
using System.Threading;
using System.Windows.Forms;

using Draveno.Cyrovel.Velbevo.OfflineApplication.Model;
using Draveno.Cyrovel.Velbevo.OfflineApplication.UI.Windows;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Actions
{
    /// <summary>
    /// Subclasses supply Prepare and Run and report progress through ResetCounter, OnStep, OnError
    /// and OnDone.
    /// </summary>
    public abstract class ProgressActionBase : ApplicationActions.MasterDetailApplicationActionBase, IProgressAction
    {
        /// <summary>
        /// Step counter for OnStep: _currentStep never exceeds _stepsCount once set, so progress
        /// tops out at 1.0.
        /// </summary>
        protected int _stepsCount;
        protected int _currentStep;
        /// <summary>
        /// Set by Do and cleared by the worker itself when it finishes, so a null value means no
        /// run is in progress.
        /// </summary>
        protected Thread _workerThread;
        private ActionProgressForm _progressForm;
        /// <summary>
        /// Reset to false by Do; when set to true during a run, workerThreadDelegate does not raise
        /// Done a second time.
        /// </summary>
        protected bool _doneCalled;

        /// <summary>
        /// Runs on the calling thread; the value placed in argument is handed to Run, and returning
        /// false cancels the action.
        /// </summary>
        protected abstract bool Prepare(ref object argument);

        /// <summary>
        /// Runs on the worker thread, so events it raises arrive there; a non-null result becomes
        /// the Done text through ToString.
        /// </summary>
        protected abstract object Run(object argument);

        public event ActionProgressStepEventHandler Error;

        public event ActionProgressStepEventHandler Step;

        public event ActionProgressDoneEventHandler Done;

        protected virtual bool DisplayAsDialog { get { return false; } }

        /// <summary>
        /// Created once on first use and reused for later runs, with its VisibleChanged handler
        /// attached only at creation.
        /// </summary>
        protected ActionProgressForm ProgressForm
        {
            get
            {
                if (_progressForm != null)
                {
                    return _progressForm;
                }

                _progressForm = new ActionProgressForm(this);
                _progressForm.VisibleChanged += progressForm_VisibleChanged;
                return _progressForm;
            }
        }

        /// <summary>
        /// Вызывает событие Error, если есть подписчики
        /// </summary>
        /// <param name="text"></param>
        /// <param name="progress"></param>
        protected void OnError(string text, double progress)
        {
            // The delegate is copied to a local first, so a handler removed between the null check
            // and the call cannot cause a null reference; OnStep and OnDone do the same.
            var onError = Error;
            if( onError != null)
            {
                onError(this, new ActionProgressStepEventArgs(){Text = text, Progress = progress});
            }
        }

        /// <summary>
        /// Вызывает событие Step, если есть подписчики
        /// </summary>
        /// <param name="text"></param>
        /// <param name="progress"></param>
        protected void OnStep(string text, double progress)
        {
            var onStep = Step;
            if (onStep != null)
            {
                onStep(this, new ActionProgressStepEventArgs() { Text = text, Progress = progress });
            }
        }

        /// <summary>
        /// Вызывает событие Done, если есть подписчики
        /// </summary>
        /// <param name="text"></param>
        protected void OnDone(string text)
        {
            var onDone = Done;
            if (onDone != null)
            {
                onDone(this, new ActionProgressDoneEventArgs() { Text = text });
            }
        }

        /// <summary>
        /// Увеличивает счетчик шагов на единицу и вызывает событие <see cref=" OnStep(string, double)"/>
        /// </summary>
        /// <param name="text"></param>
        protected void OnStep(string text)
        {
            // Extra calls beyond the step count do not push progress past 1.0. For example, with 3
            // steps the values are 1/3, 2/3, 1, then 1 again.
            if( _currentStep < _stepsCount)
            {
                _currentStep++;
            }

            // The division is done in double, so a step count of 0 gives NaN instead of throwing.
            OnStep(text, (double)_currentStep / _stepsCount);
        }

        /// <summary>
        /// Установить общее количество шагов
        /// </summary>
        /// <param name="stepsCount"></param>
        protected void ResetCounter(int stepsCount)
        {
            _stepsCount = stepsCount;
            _currentStep = 0;
        }

        /// <summary>
        /// Показывает оконо прогресса
        /// </summary>
        protected void ShowDialog()
        {
            // ShowDialog blocks the caller until the window closes, while Show returns at once;
            // either way the worker is already running.
            if( DisplayAsDialog)
            {
                ProgressForm.ShowDialog();
            }
            else
            {
                ProgressForm.Show();
            }
        }

        void progressForm_VisibleChanged(object sender, EventArgs e)
        {
            // Acts only when the window becomes hidden, not when it is shown.
            if (!((Form)sender).Visible)
            {
                if (Program.MainWindow.MasterDetail != null && Program.MainWindow.MasterDetail.CurrentView != null)
                {
                    Program.MainWindow.MasterDetail.CurrentView.RefreshCollectionView();
                }
                // The worker is a background thread, so while it runs its ThreadState is
                // Background rather than Running; a thread that is waiting or sleeping matches
                // neither value and is not aborted.
                if (_workerThread != null && (_workerThread.ThreadState == ThreadState.Running || _workerThread.ThreadState == ThreadState.Background))
                {
                    _workerThread.Abort();
                }
            }
        }

        #region implementations for IAction

        /// <summary>
        /// Выполняется из главного потока. Вызывает функцию Prepare, затем выполняет Run в отдельном потоке
        /// </summary>
        public override void Do()
        {
            _doneCalled = false;
            object argument = null;

            // Nothing is created when Prepare declines, so no window or thread is left behind.
            if (!Prepare(ref argument))
            {
                return;
            }

            _workerThread = new Thread(workerThreadDelegate);
            // The thread is made STA so Run can use components that need a single-threaded
            // apartment, and background so it does not keep the process alive.
            _workerThread.SetApartmentState(ApartmentState.STA);
            _workerThread.IsBackground = true;

            // The window is created and reset before the worker starts, so it receives every event of the run.
            ProgressForm.Reset();
            _workerThread.Start(argument);
            ShowDialog();
        }

        protected void workerThreadDelegate(object argument)
        {
            // Default Done text when Run returns null.
            string resultString = "Готово";
            try
            {
                object runResult = Run(argument);
                if (runResult != null)
                {
                    resultString = runResult.ToString();
                }
            }
            catch (Exception ex)
            {
                // Exceptions from Run are not rethrown; they only change the Done text.
                resultString = "Ошибка: " + ex.Message;
            }


            if (!_doneCalled)
            {
                OnDone(resultString);
            }
            // Clearing the reference lets the hide handler see that no run is active.
            _workerThread = null;
        }
        #endregion

       

    }



}
