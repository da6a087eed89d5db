/*
 * Holds a template's sections in order and finds one by its integer code with a linear scan that
 * returns the first match or null. UpdateInternalLinks starts owner linking for the whole tree. It
 * records the template here and hands it to every section, and each section then links its columns
 * and rows.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Draveno.Cyrovel.Velbevo.Reports.Templates
{
    /// <summary>
    /// Коллекция разделов
    /// </summary>
    [Serializable()]
    public class WsrtSectionList : IEnumerable<WsrtSection>
    {
        private readonly List<WsrtSection> _items = new List<WsrtSection>();

        public WsrtTemplate OwnerTemplate { get; set; }

        /// <summary>
        /// Получить количество разделов
        /// </summary>
        public int Count
        {
            get { return _items.Count; }
        }

        /// <summary>
        /// Получить раздел по индексу
        /// </summary>
        /// <param name="index">индекс раздела</param>
        public WsrtSection this[int index]
        {
            get { return _items[index]; }
        }


        public IEnumerator<WsrtSection> GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        /// <summary>
        /// Добавить раздел
        /// </summary>
        /// <param name="obj">Объект раздела</param>
        public void Add(object obj)
        {
            // Items that are not sections are ignored.
            var item = obj as WsrtSection;
            if (item != null)
            {
                _items.Add(item);
            }
        }

        public bool ContainsCode(int code)
        {
            foreach (WsrtSection item in _items)
            {
                if (item.Code == code)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// When codes are duplicated, only the first section added is returned.
        /// </summary>
        public WsrtSection GetByCode(int code)
        {
            foreach (WsrtSection item in _items)
            {
                if (item.Code == code)
                {
                    return item;
                }
            }

            return null;
        }

        /// <summary>
        /// Must run after the sections are loaded, because each section reaches the template
        /// through these links. Any exception from column validation propagates out of this call.
        /// </summary>
        internal void UpdateInternalLinks(WsrtTemplate wsrtTemplate)
        {
            OwnerTemplate = wsrtTemplate;
            foreach (WsrtSection section in this)
            {
                section.UpdateInternalLinks(wsrtTemplate);
            }
        }
    }
}
