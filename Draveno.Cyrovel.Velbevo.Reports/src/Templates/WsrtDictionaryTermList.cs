/*
 * Keeps dictionary terms in insertion order and also indexes them by id. Several terms may share
 * an id: the index maps each id to all of them, and lookup by id returns the first one added. Add
 * and Remove keep both collections in step, and Add sets each term's owner link to this list's
 * OwnerDictionary. OwnerTemplate dereferences OwnerDictionary, so it needs an owner set first.
 */
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Draveno.Cyrovel.Velbevo.Reports.Templates
{
    /// <summary>
    /// Список значений словаря внутри WSR-формы
    /// </summary>
    public class WsrtDictionaryTermList : IEnumerable<WsrtDictionaryTerm>
    {
        /// <summary>
        /// Insertion order, used for enumeration and positional access.
        /// </summary>
        [XmlIgnore] private readonly List<WsrtDictionaryTerm> _terms = new List<WsrtDictionaryTerm>();
        /// <summary>
        /// The id index; each bucket keeps its terms in the order they were added.
        /// </summary>
        [XmlIgnore] private readonly SortedList<WsrtTermId, List<WsrtDictionaryTerm>> _sortedList = new SortedList<WsrtTermId, List<WsrtDictionaryTerm>>();

        /// <summary>
        /// Форма-родитель
        /// </summary>
        [XmlIgnore]
        public WsrtTemplate OwnerTemplate
        {
            get
            {
                return OwnerDictionary.OwnerTemplate;
            }
        }

        /// <summary>
        /// Словарь-родитель
        /// </summary>
        [XmlIgnore]
        public WsrtDictionary OwnerDictionary { get; set; }

        /// <summary>
        /// Количество значений словаря
        /// </summary>
        public int Count
        {
            get { return _terms.Count; }
        }

        /// <summary>
        /// Получить по индексу значение элемента словаря
        /// </summary>
        /// <param name="index">Индекс</param>
        /// <returns>Наименование элемента</returns>
        public WsrtDictionaryTerm this[int index] { get { return _terms[index]; } }

        /// <summary>
        /// Получить по идентификатору значение элемента словаря
        /// </summary>
        public WsrtDictionaryTerm this[WsrtTermId id]
        {
            get
            {
                if (id == null)
                    return null;
                // With duplicate ids, this returns the first term added under that id.
                return _sortedList.ContainsKey(id) ? _sortedList[id][0] : null;
            }
        }

        public WsrtDictionaryTerm this[string id] { get { return this[new WsrtTermId(id)]; } }

        public List<WsrtDictionaryTerm> GetAllById(WsrtTermId id)
        {
            // Returns the live bucket when the id is present, so changing the returned list
            // changes the index; a missing id gets a new empty list.
            return _sortedList.ContainsKey(id) ? _sortedList[id] : new List<WsrtDictionaryTerm>();
        }

        /// <summary>
        /// Получить объект-перечислитель значений словаря
        /// </summary>
        /// <returns>Перечислитель</returns>
        public IEnumerator<WsrtDictionaryTerm> GetEnumerator()
        {
            return _terms.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _terms.GetEnumerator();
        }

        public void Add(WsrtDictionaryTerm term)
        {
            _terms.Add(term);
            // Called before indexing, so the term's owner becomes this list's OwnerDictionary,
            // which may still be null during deserialization.
            term.UpdateInternalLinks(this);
            // The term's Id must be set before Add, because the index is keyed by it; SortedList
            // rejects a null key.
            if (!_sortedList.ContainsKey(term.Id))
                _sortedList.Add(term.Id, new List<WsrtDictionaryTerm>());
            _sortedList[term.Id].Add(term);
        }

        public void Remove(WsrtDictionaryTerm term)
        {
            // The index is changed only if the term was actually in the list. An emptied bucket is
            // dropped so that ContainsId and GetIds stop reporting the id.
            if (_terms.Remove(term) && _sortedList.ContainsKey(term.Id))
            {
                _sortedList[term.Id].Remove(term);
                if (_sortedList[term.Id].Count == 0)
                    _sortedList.Remove(term.Id);
            }
        }
        
        public bool ContainsId(string id)
        {
            return ContainsId(new WsrtTermId(id));
        }
        
        public bool ContainsId(WsrtTermId id)
        {
            return _sortedList.ContainsKey(id);
        }

        /// <summary>
        /// Конструктор без параметров — нужен для сериализации
        /// </summary>
        public WsrtDictionaryTermList()
        {
        }

        internal void UpdateInternalLinks(WsrtDictionary owner)
        {
            // Sets owner links again after XmlSerializer has filled the list through Add, when no
            // owner was known yet.
            OwnerDictionary = owner;
            foreach (var term in _terms)
            {
                term.UpdateInternalLinks(this);
            }
        }

        public IList<WsrtTermId> GetIds()
        {
            // Returns the distinct ids in WsrtTermId sort order, as a live view of the index keys.
            return _sortedList.Keys;
        }
    }
}
