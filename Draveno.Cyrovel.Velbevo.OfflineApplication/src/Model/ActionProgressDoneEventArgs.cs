using System;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Model
{
    /// <summary>
    /// Аргументы события окончания процесса с отображением прогресса действия.
    /// </summary>
    public class ActionProgressDoneEventArgs : EventArgs
    {
        /// <summary>
        /// Текст выводимый пользователю после успешного окончания.
        /// </summary>
        public string Text
        {
            // Plain auto-property with no checks, so the code that shows the message decides what
            // to do with null.
            get;
            set;
        }
    }
}
