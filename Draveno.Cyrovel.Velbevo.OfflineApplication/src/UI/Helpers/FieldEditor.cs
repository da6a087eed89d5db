using System.Windows.Forms;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.UI.Helpers
{
    /// <summary>
    /// Редактор поля с описанием поля (для сообщения о незаполненных обязательных полях)
    /// </summary>
    public class FieldEditor
    {
        public FieldEditor(Control editor, string description)
        {
            Editor = editor;
            Description = description;
        }

        /// <summary>
        /// Элемент управления, в котором редактируется поле
        /// </summary>
        public Control Editor { get; private set; }

        /// <summary>
        /// Наименование поля
        /// </summary>
        public string Description { get; private set; }
    }
}
