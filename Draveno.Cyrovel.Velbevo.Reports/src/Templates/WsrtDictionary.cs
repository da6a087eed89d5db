/*
 * Holds one dictionary of a template: an id, a name, an optional parent id and a list of terms.
 * The terms get one of three states in ReadXml: parsed at once, kept as a packed XML body that
 * Terms unpacks on first access through WsrtConfiguration.DictionaryLoader, or skipped, leaving an
 * empty list and a flag that makes WriteXml throw. A parent and "master" dictionaries are looked
 * up through OwnerTemplate.Dictionaries.GetById with check set, which runs Check on the candidate.
 * So UpdateInternalLinks must set OwnerTemplate before ParentDictionary, Split, GetMasters or
 * Filter are used. Split, GetMasters and Filter link terms to master dictionaries by turning each
 * extra attribute name of a term into a dictionary id with the "s_" prefix. Static
 * GetDefaultDictionary builds synthetic period dictionaries and caches one per period type.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;

namespace Draveno.Cyrovel.Velbevo.Reports.Templates
{
    /// <summary>
    /// Словарь WSRT-формы
    /// </summary>
    public class WsrtDictionary : IXmlSerializable
    {
        /// <summary>
        /// Marks master dictionary ids. GetMasterDictionaryId adds it and GetMasterDictionaryAttrib
        /// strips it, so an attribute "region" refers to dictionary "s_region".
        /// </summary>
        private const string IdPrefix = "s_";
        /// <summary>
        /// The old ids are fallbacks: WsrtDictionaryList.GetPeriodDictionary and GetYearDictionary
        /// try the new id first and the old one second.
        /// </summary>
        public const string PeriodDictionaryId = "s_time";
        public const string OldPeriodDictionaryId = "s_mes";
        public const string YearDictionaryId = "s_year";
        public const string OldYearDictionaryId = "s_god";
        
        /// <summary>
        /// One cached dictionary per period type, filled on demand by GetDefaultDictionary; every
        /// access goes through Sync.
        /// </summary>
        private static readonly Dictionary<WsrtPeriodType, WsrtDictionary> DefaultDictionaries = new Dictionary<WsrtPeriodType, WsrtDictionary>();
        private static readonly object Sync = new object();
        /// <summary>
        /// Monthly has no entry because its captions come from month names. The Annual format has
        /// no placeholder, so each of its terms gets the same caption.
        /// </summary>
        private static readonly Dictionary<WsrtPeriodType, string> PeriodCaptionFormat = new Dictionary<WsrtPeriodType, string>
            {
                {WsrtPeriodType.Annual,"за год"},
                {WsrtPeriodType.Biannual,"{0} полугодие"},
                {WsrtPeriodType.Quarterly,"{0} квартал"},
                {WsrtPeriodType.Decadely, "{0} декада"},
                {WsrtPeriodType.Weekly,"{0} неделя"}
            };

        /// <summary>
        /// Cached result of the parent lookup; the ParentDictionary getter looks it up again
        /// whenever ParentDictionaryId no longer matches its Id.
        /// </summary>
        private WsrtDictionary _parentDictionary;
        private WsrtDictionaryTermList _termList;
        /// <summary>
        /// Packed bytes of the whole dic element. It is non-null only between ReadXml and the first
        /// Terms access.
        /// </summary>
        private byte[] _lazyBody;
        /// <summary>
        /// Set by ReadXml and GetDefaultDictionary. ReadXml clears it when it skips the body, and
        /// WriteXml then refuses to write the dictionary.
        /// </summary>
        private bool _wasLoaded;

        /// <summary>
        /// Получить периодный словарь по умолчанию
        /// </summary>
        /// <param name="periodType">Период, для которого нужен словарь</param>
        /// <returns>Словарь</returns>
        public static WsrtDictionary GetDefaultDictionary(WsrtPeriodType periodType)
        {
            // The check and the add run under one lock, so concurrent callers get the same
            // instance for a period type.
            lock (Sync)
            {
                if (!DefaultDictionaries.ContainsKey(periodType))
                {
                    // Built with the private constructor and marked as loaded, so Terms returns
                    // the list directly and WriteXml serializes it.
                    var dic = new WsrtDictionary { Id = PeriodDictionaryId, Name = PeriodDictionaryId, _wasLoaded = true, _termList = new WsrtDictionaryTermList() };
                    if (periodType == WsrtPeriodType.Monthly)
                    {
                        // Captions come from the current culture at the first call for this period
                        // type; later calls reuse those cached captions whatever the culture is
                        // then.
                        var names = CultureInfo.CurrentCulture.DateTimeFormat;
                        for (int i = 1; i <= (int)periodType; i++)
                        {
                            dic._termList.Add(new WsrtDictionaryTerm(dic, i.ToString(), names.GetMonthName(i)));
                        }
                    }
                    else
                    {
                        var count = (int)periodType;
                        // Weekly ignores the numeric value of the enum member and always gets 53
                        // terms.
                        if (periodType == WsrtPeriodType.Weekly)
                            count = 53;
                        for (int i = 1; i <= count; i++)
                        {
                            // Term ids run from "1" to count; for Quarterly with i = 3 the caption
                            // is "3 квартал".
                            dic._termList.Add(new WsrtDictionaryTerm(dic, i.ToString(), string.Format(PeriodCaptionFormat[periodType], i)));
                        }
                    }
                    DefaultDictionaries.Add(periodType, dic);
                }
                // The instance is shared, so changes made to its terms are seen by every later
                // caller.
                return DefaultDictionaries[periodType];
            }
        }

        /// <summary>
        /// Example: "region" becomes "s_region", while "s_region" is returned unchanged.
        /// </summary>
        internal static string GetMasterDictionaryId(string key)
        {
            if (key.StartsWith(IdPrefix))
                return key;
            return IdPrefix + key;
        }

        internal static string GetMasterDictionaryAttrib(string dicId)
        {
            // Inverse of GetMasterDictionaryId: "s_region" gives "region"; ids without the prefix
            // are returned unchanged.
            return dicId.StartsWith(IdPrefix) ? dicId.Substring(IdPrefix.Length) : dicId;
        }

        /// <summary>
        /// Форма, которой принадлежит данный словарь
        /// </summary>
        [XmlIgnore]
        public WsrtTemplate OwnerTemplate { get; set; }

        /// <summary>
        /// Словарь-родитель
        /// </summary>
        [XmlIgnore]
        public WsrtDictionary ParentDictionary
        {
            get
            {
                // An empty or null parent id clears the cache, so a dictionary without a parent
                // returns null.
                if (string.IsNullOrEmpty(ParentDictionaryId))
                    _parentDictionary = null;
                else if (_parentDictionary == null || _parentDictionary.Id != ParentDictionaryId)
                {
                    // A null result is not cached, so the next read tries again. Each successful
                    // new lookup appends this dictionary to the parent's ChildDictionaries.
                    _parentDictionary = OwnerTemplate.Dictionaries.GetById(ParentDictionaryId, true);
                    if (_parentDictionary != null)
                        _parentDictionary.ChildDictionaries.Add(this);
                }
                return _parentDictionary;
            }
        }

        /// <summary>
        /// Словари-потомки
        /// </summary>
        [XmlIgnore]
        public WsrtDictionaryList ChildDictionaries { get; set; }

        /// <summary>
        /// Наименование
        /// </summary>
        [XmlAttribute("name")]
        public string Name { get; set; }

        /// <summary>
        /// Идентификатор
        /// </summary>
        [XmlAttribute("id")]
        public string Id { get; set; }
       
        /// <summary>
        /// Идентификатор словаря-родителя
        /// </summary>
        [XmlAttribute("parent")]
        public string ParentDictionaryId
        {
            get; set;
        }
        
        /// <summary>
        /// Словарные "термины"
        /// </summary>
        [XmlElement("term")]
        public WsrtDictionaryTermList Terms
        {
            get
            {
                // When ReadXml skipped the body it left an empty list here, so that case returns
                // no terms instead of throwing.
                if (_termList == null)
                {
                    if (_lazyBody == null || WsrtConfiguration.DictionaryLoader == null)
                    {
                        throw new InvalidOperationException("пустое тело (_lazyBody) или не установлен распаковщик");
                    }
                    // The unpacked bytes are the full dic element saved by ReadXml, which is the
                    // root that Deserialize expects.
                    using (var reader = XmlReader.Create(new MemoryStream(WsrtConfiguration.DictionaryLoader.Unpack(_lazyBody))))
                        Deserialize(reader);
                    // The body is dropped after parsing, so it is unpacked only once; later reads
                    // return _termList.
                    _lazyBody = null;
                }
                return _termList;
            }
        }

        private void Deserialize(XmlReader reader)
        {
            // SerializationHelper is rooted at "dic", so the reader must hold a whole dic element.
            // Afterwards every term's owner link points to this dictionary.
            var ser = new XmlSerializer(typeof(SerializationHelper));
            var helper = (SerializationHelper)ser.Deserialize(reader);
            _termList = helper.Terms;
            _termList.UpdateInternalLinks(this);
        }

        /// <summary>
        /// Конструктор без параметров — нужен для сериализации
        /// </summary>
        private WsrtDictionary()
        {
            // ChildDictionaries is created here, so it is non-null for both constructors.
            ChildDictionaries = new WsrtDictionaryList();
        }

        /// <summary>
        /// Конструктор словаря с пустым списком терминов
        /// </summary>
        /// <param name="id">id словаря</param>
        /// <param name="name">наименование словаря</param>
        public WsrtDictionary(string id, string name) : this()
        {
            Name = name;
            Id = id;
            _termList = new WsrtDictionaryTermList();
        }

        #region IXmlSerializable Members

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            // Attributes that are absent become empty strings. An empty parent id then means "no
            // parent" for ParentDictionary and Check.
            reader.MoveToContent();
            
            Name = string.Intern(reader.GetAttribute("name") ?? string.Empty);
            Id = string.Intern(reader.GetAttribute("id") ?? string.Empty);
            ParentDictionaryId = string.Intern(reader.GetAttribute("parent") ?? string.Empty);
            _wasLoaded = true;
            // ReadOuterXml consumes the whole element and moves the reader past it. The text is
            // needed in all three branches below.
            var rawText = reader.ReadOuterXml();
            // Only text longer than WsrtTemplate.SmallDictionarySize, with a loader configured,
            // may be deferred; smaller dictionaries are always parsed at once.
            if (WsrtConfiguration.DictionaryLoader != null && rawText.Length > WsrtTemplate.SmallDictionarySize)
            {
                if (WsrtConfiguration.DictionaryLoader.MustBeLoaded(Id))
                {
                    // Kept encoded and packed; Terms or WriteXml unpack it later.
                    _lazyBody = WsrtConfiguration.DictionaryLoader.Pack(WsrtTemplate.DefaultEncoding.GetBytes(rawText));
                }
                else
                {
                    // The loader declined this dictionary: it gets no terms, and _wasLoaded stays
                    // false so WriteXml cannot write an empty dictionary in place of the real one.
                    _termList = new WsrtDictionaryTermList();
                    _wasLoaded = false;
                }
            }
            else
            {
                using (var sr = XmlReader.Create(new StringReader(rawText)))
                    Deserialize(sr);
            }
        }

        public void WriteXml(XmlWriter writer)
        {
            // The serializer has already written the element's start tag, so only attributes and
            // child content are written here.
            writer.WriteAttributeString("name", Name);
            writer.WriteAttributeString("id", Id);
            if (!string.IsNullOrEmpty(ParentDictionaryId))
                writer.WriteAttributeString("parent", ParentDictionaryId);

            // The check runs after the attributes are written, so on failure the output already
            // holds a partial element.
            if (!_wasLoaded)
                throw new InvalidOperationException("словарь " + Id + " не был загружен");

            if (_lazyBody != null)
            {
                if (WsrtConfiguration.DictionaryLoader == null)
                    throw new InvalidOperationException("не установлен распаковщик");
                using (var reader = XmlReader.Create(new MemoryStream(WsrtConfiguration.DictionaryLoader.Unpack(_lazyBody))))
                {
                    // Moves to the dic element and copies its term elements verbatim, without
                    // parsing them into objects.
                    reader.ReadToFollowing("dic");
                    writer.WriteRaw(reader.ReadInnerXml());
                }
            }
            else
            {
                var xmlns = new XmlSerializerNamespaces();
                // An empty prefix mapping stops each term element from getting xsi/xsd namespace
                // declarations.
                xmlns.Add(string.Empty, string.Empty);
                var ser = new XmlSerializer(typeof(WsrtDictionaryTerm));
                foreach (var term in Terms)
                {
                    ser.Serialize(writer, term, xmlns);
                }
            }
        }

        /// <summary>
        /// Used only as a deserialization root, so a whole dic element can be read into a term
        /// list.
        /// </summary>
        [XmlRoot("dic")]
        // ReSharper disable once ClassNeverInstantiated.Local
        public struct SerializationHelper
        {
            // ReSharper disable once UnusedAutoPropertyAccessor.Local
            [XmlElement("term")]
            public WsrtDictionaryTermList Terms { get; set; }
        }

        #endregion

        internal void UpdateInternalLinks(WsrtTemplate owner)
        {
            OwnerTemplate = owner;
        }

        /// <summary>
        /// Starts the parent walk with an empty list of visited dictionaries.
        /// </summary>
        internal bool Check()
        {
            return Check(new List<WsrtDictionary>());
        }

        private bool Check(List<WsrtDictionary> parents)
        {
            // Meeting this dictionary again in the visited list means the parent chain loops back,
            // so the check fails.
            if (parents.Contains(this))
                return false;
            if (string.IsNullOrEmpty(ParentDictionaryId))
                return true;
            parents.Add(this);
            // A parent id that does not resolve fails the check. The parent lookup itself runs
            // GetById with check set, which calls the parent's own Check with a new list.
            return ParentDictionary != null && ParentDictionary.Check(parents);
        }

        /// <summary>
        /// Проверяет словарь на возможность расщепления по мастер-словарям
        /// </summary>
        private bool IsSplittable()
        {
            // Returns true as soon as one term has an extra attribute whose master dictionary
            // exists, passes Check and contains the attribute's value as a term id.
            bool res = false;
            foreach (var term in Terms)
            {
                if (term.ExtraAttributes.Count > 0)
                {
                    foreach (string attr in term.ExtraAttributes.Keys)
                    {
                        string master = GetMasterDictionaryId(attr);
                        var masterDic = OwnerTemplate.Dictionaries.GetById(master, true);
                        if (masterDic != null && masterDic.Terms.ContainsId(term.ExtraAttributes[attr]))
                        { // мастер-словарь существует
                            res = true;
                            break;
                        }
                    }
                    if (res)
                        break;
                }
            }
            return res;
        }

        /// <summary>
        /// Расщепляет словарь по мастер-словарям
        /// </summary>
        /// <returns></returns>
        public IDictionary<WsrtDictionaryTerm, WsrtDictionaryTermList> Split()
        {
            // Maps each master term to the terms that refer to it. A term with several extra
            // attributes can appear under several master terms.
            var res = new SortedList<WsrtDictionaryTerm, WsrtDictionaryTermList>();

            foreach (WsrtDictionaryTerm term in Terms)
            {
                if (term.ExtraAttributes != null && term.ExtraAttributes.Count > 0)
                {
                    foreach (string key in term.ExtraAttributes.Keys)
                    {
                        string master = GetMasterDictionaryId(key);
                        var masterDic = OwnerTemplate.Dictionaries.GetById(master, true);
                        if (masterDic != null)
                        {
                            // Returns the first term with that id, or null. Values with no
                            // matching master term, and attributes with no master dictionary, are
                            // skipped without error.
                            var masterTerm = masterDic.Terms[term.ExtraAttributes[key]];
                            if (masterTerm != null)
                            {
                                if (!res.ContainsKey(masterTerm))
                                    res[masterTerm] = new WsrtDictionaryTermList();
                                res[masterTerm].Add(term);
                            }
                        }
                    }
                }
            }
            return res;
        }

        /// <summary>
        /// Collects the distinct master dictionaries used by any term, in first-seen order;
        /// masterIds keeps each id from being looked up twice.
        /// </summary>
        public List<WsrtDictionary> GetMasters()
        {
            var masters = new List<WsrtDictionary>();
            var masterIds = new List<string>();

            foreach (var term in Terms)
                foreach (string masterId in term.GetMasters())
                    if (!masterIds.Contains(masterId))
                    {
                        masterIds.Add(masterId);
                        var master = OwnerTemplate.Dictionaries.GetById(masterId, true);
                        // Ids that do not resolve, or whose dictionary fails Check, are skipped.
                        if (master != null && !masters.Contains(master))
                        {
                            masters.Add(master);
                        }
                    }

            return masters;
        }

        public WsrtDictionaryTermList Filter(IEnumerable<WsrtDictionaryTerm> masterTerms)
        {
            // OwnerDictionary is set before Add, so each term's owner link is set back to this
            // dictionary and not to null.
            var res = new WsrtDictionaryTermList { OwnerDictionary = this };
            // Materialized once because Pass counts and enumerates the master terms several times.
            var mTerms = masterTerms.ToList();
            foreach (var term in Terms)
                if (term.Pass(mTerms))
                    res.Add(term);
            return res;
        }
    }
}
