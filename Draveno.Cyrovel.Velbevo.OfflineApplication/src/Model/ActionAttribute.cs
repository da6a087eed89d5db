using System;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Model
{
    /// <summary>
    /// Описание действия: идентификатор, заголовок, подсказка, тип объектов и картинка.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
    public class ActionAttribute : Attribute
    {
        public ActionAttribute()
        {
        }

        public ActionAttribute(string id, string name, string hint)
            : this(id, name, hint, null)
        {
        }

        public ActionAttribute(string id, string name, string hint, Type targetType)
            : this(id, name, hint, targetType, false)
        {
        }

        public ActionAttribute(string id, string name, string hint, Type targetType, string imageName)
            : this(id, name, hint, targetType, false, imageName)
        {
        }

        public ActionAttribute(string id, string name, string hint, Type targetType, bool allowMultiple)
            : this(id, name, hint, targetType, allowMultiple, null)
        {
        }

        public ActionAttribute(string id, string name, string hint, Type targetType, bool allowMultiple, string imageName)
            : this(id, name, hint, targetType, allowMultiple, imageName, false)
        {
        }

        public ActionAttribute(string id, string name, string hint, Type targetType, bool allowMultiple, string imageName, bool allowIndirect)
        {
            ActionCode = id;
            Text = name;
            ToolTip = hint;
            DocumentType = targetType;
            AllowMultiple = allowMultiple;
            ImagePath = imageName;
            AllowIndirect = allowIndirect;
        }

        /// <summary>
        /// Идентификатор действия
        /// </summary>
        public string ActionCode { get; set; }

        /// <summary>
        /// Заголовок действия (меню, кнопка)
        /// </summary>
        public string Text { get; set; }

        /// <summary>
        /// Подсказка
        /// </summary>
        public string ToolTip { get; set; }

        /// <summary>
        /// Тип объектов, над которыми выполняется действие (null - действие не зависит от выбора)
        /// </summary>
        public Type DocumentType { get; set; }

        /// <summary>
        /// Имя ресурса картинки действия
        /// </summary>
        public string ImagePath { get; set; }

        /// <summary>
        /// Действие допускает несколько выбранных объектов
        /// </summary>
        public bool AllowMultiple { get; set; }

        /// <summary>
        /// Действие берёт из выбора объекты своего типа (косвенный выбор)
        /// </summary>
        public bool AllowIndirect { get; set; }

        /// <summary>
        /// Идентификатор действия
        /// </summary>
        public string Name
        {
            get { return ActionCode; }
        }

        /// <summary>
        /// Тип объектов действия
        /// </summary>
        public Type ObjectType
        {
            get { return DocumentType; }
        }
    }
}
