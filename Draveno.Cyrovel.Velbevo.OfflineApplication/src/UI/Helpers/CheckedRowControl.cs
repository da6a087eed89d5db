using System.Windows.Forms;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.UI.Helpers
{
    /// <summary>
    /// Строка группового редактора: редактор доп. поля, код поля и флажок "изменять поле"
    /// </summary>
    public class CheckedRowControl
    {
        public CheckedRowControl(Control editor, string codeField, CheckBox checkedField)
        {
            Editor = editor;
            CodeField = codeField;
            CheckedField = checkedField;
        }

        /// <summary>
        /// Редактор значения поля
        /// </summary>
        public Control Editor { get; private set; }

        /// <summary>
        /// Код доп. поля
        /// </summary>
        public string CodeField { get; private set; }

        /// <summary>
        /// Флажок: поле изменяется у всех организаций группы
        /// </summary>
        public CheckBox CheckedField { get; private set; }
    }
}
