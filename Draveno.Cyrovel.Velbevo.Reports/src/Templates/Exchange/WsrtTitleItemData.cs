/*
 * Holds a title item's field id, name and dictionary id. It is built either from an explicit field
 * and name or by copying a template title item.
 */
using System;

namespace Draveno.Cyrovel.Velbevo.Reports.Templates.Exchange
{
    /// <summary>
    /// Модель  данных элемента титульной страницы
    /// </summary>
    public class WsrtTitleItemData
    {
        protected WsrtTitleItemData()
        { }
        public WsrtTitleItemData(string field, string name)
        {
            // Both field and name must be non-empty. DictionaryId is left null by this
            // constructor.
            if (string.IsNullOrEmpty(field))
                throw new ArgumentNullException("field");
            if (string.IsNullOrEmpty(name))
                throw new ArgumentNullException("name");

            this.Field = field;
            this.Name = name;
        }
        public WsrtTitleItemData(WsrtTitleItem titleItem)
        {
            // Only the item itself is checked for null. Its FieldId and Name are copied as they
            // are, whether empty or not.
            if (titleItem == null)
                throw new ArgumentNullException("titleItem");

            this.Field = titleItem.FieldId;
            this.Name = titleItem.Name;
            this.DictionaryId = titleItem.DictionaryId;
        }

        /// <summary>
        /// ID поля
        /// </summary>
        public string Field { get; protected set; }
        /// <summary>
        /// Имя поля
        /// </summary>
        public string Name { get; protected set; }
        /// <summary>
        /// Код (id) словаря
        /// </summary>
        public string DictionaryId { get; protected set; }
    }
}
