using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;
using System;

namespace Draveno.Cyrovel.Velbevo.Reports.Templates
{
    /// <summary>
    /// Список словарей WSR-формы
    /// </summary>
    public class WsrtDictionaryList : IEnumerable<WsrtDictionary>
    {
        private readonly List<WsrtDictionary> _dictionaries = new List<WsrtDictionary>();
        private WsrtTemplate _ownerTemplate;

        /// <summary>
        /// Prefers the current period dictionary id and falls back to the older one.
        /// </summary>
        public WsrtDictionary GetPeriodDictionary()
        {
            return GetById(WsrtDictionary.PeriodDictionaryId) ?? GetById(WsrtDictionary.OldPeriodDictionaryId);
        }

        public WsrtDictionary GetYearDictionary()
        {
            return GetById(WsrtDictionary.YearDictionaryId) ?? GetById(WsrtDictionary.OldYearDictionaryId);
        }

        /// <summary>
        /// Форма-родитель
        /// </summary>
        [XmlIgnore]
        public WsrtTemplate OwnerTemplate
        {
            get { return _ownerTemplate; }
        }

        /// <summary>
        /// Количество словарей
        /// </summary>
        [XmlIgnore]
        public int Count
        {
            get { return _dictionaries.Count; }
        }

        /// <summary>
        /// Получить словарь по индексу
        /// </summary>
        /// <param name="index">Индекс</param>
        /// <returns>Словарь</returns>
        [XmlIgnore]
        public WsrtDictionary this[int index] { get { return _dictionaries[index]; } }

        /// <summary>
        /// Получить найти словарь по идентификатору
        /// </summary>
        [XmlIgnore]
        [Obsolete("Use GetById instead")]
        public WsrtDictionary this[string id] { get { return GetById(id); } }

        /// <summary>
        /// Получить объект-перечислитель словарей
        /// </summary>
        /// <returns>Перечислитель</returns>
        public IEnumerator<WsrtDictionary> GetEnumerator()
        {
            return _dictionaries.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _dictionaries.GetEnumerator();
        }

        /// <summary>
        /// Добавить словарь
        /// </summary>
        /// <param name="obj">Словарь</param>
        public void Add(object obj)
        {
            if (obj is WsrtDictionary)
                _dictionaries.Add((WsrtDictionary) obj);
        }

        /// <summary>
        /// Проверка существования словаря по идентификатору
        /// </summary>
        /// <param name="id">Идентификатор словаря</param>
        /// <returns>Признак существования</returns>
        public bool ContainsId(string id)
        {
            return GetById(id) != null;
        }

        /// <summary>
        /// Получить найти словарь по идентификатору
        /// </summary>
        /// <param name="id">Идентификатор</param>
        /// <returns>Ссылка на найденный словарь</returns>
        public WsrtDictionary GetById(string id)
        {
            return GetById(id, false);
        }
        /// <summary>
        /// With check set, a dictionary whose parent chain loops or breaks is treated as absent and
        /// the search moves on to later dictionaries with the same id.
        /// </summary>
        public WsrtDictionary GetById(string id, bool check)
        {
            // First match wins when ids repeat.
            if (_dictionaries != null)
                foreach (var d in _dictionaries)
                    if (d.Id == id)
                        if (!check || d.Check())
                            return d;
            return null;
        }

        /// <summary>
        /// Sets the owner template on the list and each dictionary; ParentDictionary and master
        /// lookups depend on it.
        /// </summary>
        internal void UpdateInternalLinks(WsrtTemplate wsrtTemplate)
        {
            _ownerTemplate = wsrtTemplate;
            foreach (var dic in this)
            {
                dic.UpdateInternalLinks(wsrtTemplate);
            }
        }
    }
}
