using System;

namespace Draveno.Cyrovel.Velbevo.Reports
{
    /// <summary>
    /// Класс хранит параметры вызова события "Значение ячейки изменено"
    /// </summary>
    public class ValueChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Старое значение ячейки, может содержать null
        /// </summary>
        public string OldValue { get; set; }
    }
}
