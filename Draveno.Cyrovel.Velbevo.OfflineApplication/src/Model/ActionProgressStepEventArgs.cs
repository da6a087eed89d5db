using System;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Model
{
    /// <summary>
    /// Аргументы события шага процесса с отображением прогресса действия.
    /// </summary>
    public class ActionProgressStepEventArgs : EventArgs
    {
        /// <summary>
        /// Текст отображаемый пользователю на этом шаге.
        /// </summary>
        public string Text
        {
            get;
            set;
        }

        /// <summary>
        /// Текущий прогресс процесса от 0 до 1.
        /// </summary>
        public double Progress
        {
            // Nothing clamps the value, so the producer must keep it within 0 to 1. For example,
            // 0.25 after the first of four steps.
            get;
            set;
        }
    }
}
