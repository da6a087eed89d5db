/*
 * Represents one dictionary term: an id, a text value and optional extra attributes whose names
 * point to master dictionaries. XmlSerializer fills IdSurrogate, ExtraAttributesArray (any
 * unmapped attributes) and ValueSurrogate (the element text). ExtraAttributes turns the array into
 * a map on first read. Value falls back to the term with the same id in the parent dictionary when
 * its own text is empty. The owner link is set when the term is added to a term list, and Pass
 * uses the attribute map to decide whether the term fits a set of master terms.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;

namespace Draveno.Cyrovel.Velbevo.Reports.Templates
{
    /// <summary>
    /// Элемент словаря WSR-формы (термин)
    /// </summary>
    [XmlRoot("term")]
    public class WsrtDictionaryTerm
    {
        /// <summary>
        /// Filled on the first read of ExtraAttributes; it stays null while ExtraAttributesArray is
        /// null.
        /// </summary>
        private Dictionary<string, WsrtTermId> _extraAttributes;
        private string _value;
        private WsrtDictionary _owner;

        /// <summary>
        /// Идентификатор
        /// </summary>
        [XmlIgnore]
        public WsrtTermId Id { get; private set; }
        
        /// <summary>
        /// Идентификатор
        /// </summary>
        [XmlAttribute("id")]
        public string IdSurrogate
        {
            // Converts between the string attribute and WsrtTermId, so Id exists only for terms
            // read from XML or built through a constructor that takes an id.
            get { return Id.ToString(); }
            set { Id = new WsrtTermId(value); }
        }

        /// <summary>
        /// Дополнительные атрибуты
        /// </summary>
        [XmlAnyAttribute]
        public XmlAttribute[] ExtraAttributesArray { get; set; }

        private readonly object _extraAttributesSync = new object();

        /// <summary>
        /// Дополнительные атрибуты
        /// </summary>
        [XmlIgnore]
        public Dictionary<string, WsrtTermId> ExtraAttributes
        {
            get
            {
                // Double-checked: the lock is taken only while the map is unbuilt, and the inner
                // check returns a map that another thread finished first.
                if (_extraAttributes == null && ExtraAttributesArray != null)
                {
                    lock (_extraAttributesSync)
                    {
                        if (_extraAttributes != null)
                            return _extraAttributes;
                        var extraAttributes = new Dictionary<string, WsrtTermId>();
                        foreach (var attribute in ExtraAttributesArray)
                        {
                            // An "id" attribute is left out of the map even if it appears among
                            // the extra attributes.
                            if (attribute.Name != "id")
                            {
                                // A repeated attribute name throws. The message reads
                                // OwnerDictionary and its OwnerTemplate, so both must be set by
                                // then.
                                if (extraAttributes.ContainsKey(attribute.Name))
                                    throw new System.Exception(string.Format("Для элемента {1} справочника {2} формы {3} указано несколько атрибутов {0}", attribute.Name,
                                                                             Id, OwnerDictionary.Name, OwnerDictionary.OwnerTemplate.Name));
                                extraAttributes.Add(string.Intern(attribute.Name), new WsrtTermId(attribute.Value));
                            }
                        }
                        // Assigned only after the whole map is built, so a throw leaves it null
                        // and the next read rebuilds it.
                        _extraAttributes = extraAttributes;
                    }
                }
                return _extraAttributes;
            }
        }

        /// <summary>
        /// Значение / наименование
        /// </summary>
        [XmlText]
        public string ValueSurrogate
        {
            get { return _value; }
            set { _value = string.Intern(value); }
        }

        [XmlIgnore]
        public string Value
        {
            get
            {
                // Example: a term with id 7 and empty text, in a dictionary whose parent has term
                // 7 "North", returns "North". The parent term can fall back further up its own
                // chain.
                if (string.IsNullOrEmpty(_value) && _owner != null && _owner.ParentDictionary != null)
                {
                    var term = _owner.ParentDictionary.Terms[Id];
                    if (term != null)
                        return term.Value;
                }
                return _value;
            }
        }

        public WsrtDictionary OwnerDictionary
        {
            get { return _owner; }
        }

        internal void UpdateInternalLinks(WsrtDictionaryTermList wsrtDictionaryTermList)
        {
            // The term takes the list's owner, so it stays null if the list has no owner yet.
            _owner = wsrtDictionaryTermList.OwnerDictionary;
        }

        public List<string> GetMasters()
        {
            var masters = new List<string>();
            if (ExtraAttributes != null && ExtraAttributes.Count > 0)
            {
                foreach (var attr in ExtraAttributes.Keys)
                {
                    // Example: an attribute "region" gives "s_region". The keys "region" and
                    // "s_region" both give the same id, so the list can repeat an id.
                    masters.Add(WsrtDictionary.GetMasterDictionaryId(attr));
                }
            }
            return masters;
        }

        // без расщепления, только доп. атрибуты
        internal bool Pass(IEnumerable<WsrtDictionaryTerm> masterTerms)
        {
            // Reads ExtraAttributes so the map is built first; a term without extra attributes
            // passes.
            if (ExtraAttributes == null)
                return true;
            // Shortcut for one master term against one attribute: only the ids are compared,
            // whatever dictionary the master term belongs to.
            if (masterTerms.Count() == 1 && _extraAttributes.Keys.Count == 1)
                return masterTerms.First().Id == _extraAttributes[_extraAttributes.Keys.First()];
            // Holds the attributes not yet matched. Each master term is matched by its dictionary
            // id without the prefix, then by the full id; master terms for no attribute are
            // ignored.
            var ea = new List<string>(_extraAttributes.Keys);
            foreach (var term in masterTerms)
            {
                var key = WsrtDictionary.GetMasterDictionaryAttrib(term.OwnerDictionary.Id);
                if (!ea.Contains(key))
                {
                    key = term.OwnerDictionary.Id;
                    if (!ea.Contains(key))
                        continue;
                }
                if (term.Id != _extraAttributes[key])
                    return false;
                ea.Remove(key);
            }
            // Every attribute must be matched. Example: region=5, type=2 against master terms
            // s_region:5 and s_type:2 passes, but s_region:5 alone leaves "type" and fails.
            return ea.Count == 0;
        }

        /// <summary>
        /// Used by XmlSerializer; the owner stays null until the term is added to a list.
        /// </summary>
        public WsrtDictionaryTerm()
        {
        }

        public WsrtDictionaryTerm(WsrtDictionary owner, string id, string value) : this(owner, new WsrtTermId(id), value)
        {
        }

        public WsrtDictionaryTerm(WsrtDictionary owner, WsrtTermId id, string value) : this(owner)
        {
            Id = id;
            // Stored without interning, unlike values set through ValueSurrogate.
            _value = value;
        }

        /// <summary>
        /// Конструктор с указанием словаря-владельца
        /// </summary>
        /// <param name="owner">Словарь-родитель</param>
        internal WsrtDictionaryTerm(WsrtDictionary owner)
        {
            _owner = owner;
        }
    }
}
