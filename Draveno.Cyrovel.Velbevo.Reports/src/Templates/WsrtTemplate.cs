/*
 * Holds a report form template that is read from and written to XML through XmlSerializer, along
 * with helpers that work on its parsed content. Loading runs a format check and then a separate
 * loader; saving serializes the object back to UTF-8 XML as bytes, a string or a document. One
 * private routine maps the codes in the form's period dictionary to a compact numbering, and the
 * period dictionary getter and both period converters call it. Only the dictionary getter caches
 * its result. Comparison helpers build a sorted JSON hash of the form's structure and a text
 * description of changed controls.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Serialization;
using Draveno.Cyrovel.Velbevo.Reports.Dictionaries;
using Draveno.Cyrovel.Velbevo.Reports.Formatters;
using Draveno.Cyrovel.Velbevo.Reports.Templates.Exchange;
using Draveno.Cyrovel.Velbevo.Reports.Templates.Loaders;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Draveno.Cyrovel.Velbevo.Reports.Templates {

  /// <summary>
  /// Serialized root element; properties marked XmlIgnore, Id and Guid among them, are not written
  /// to or read from the XML.
  /// </summary>
  [XmlRoot("metaForm")]
  public class WsrtTemplate {

    /// <summary>
    /// Used as the ArgumentNullException message when the reference hash JSON yields no template.
    /// </summary>
    public const string EtalonErrorMessage = "Ошибка в эталонном хэше формы. \r\nНевозможно получить хэш из БД, либо хранится некорректная версия хэша.";
    /// <summary>
    /// Used as the ArgumentNullException message when the compared hash JSON yields no template.
    /// </summary>
    public const string CompareErrorMessage = "Ошибка в сравниваемом хэше формы. \r\nНевозможно получить хэш из загружаемого шаблона из-за нарушений, либо отсутствия структуры шаблона.";
    public const string DefaultFormatVersion = "1.3";

    #region template outer link

    [XmlIgnore]
    public int Id { get; set; }
    [XmlIgnore]
    public Guid Guid { get; set; }

    #endregion

    /// <summary>
    /// Backing field for Settings; the property creates it on first read.
    /// </summary>
    private WsrtSettings _settings;
    /// <summary>
    /// Параметры отправки
    /// </summary>
    [XmlElement("settings")]
    public WsrtSettings Settings { get { return _settings ?? (_settings = new WsrtSettings()); }
      // A null assignment is replaced by a fresh instance, so Settings never returns null.
      set { _settings = value ?? new WsrtSettings(); }
    }
    /// <summary>
    /// Окончание заголовка шаблона
    /// </summary>
    [XmlArray("title")]
    [XmlArrayItem("item")]
    public WsrtTitleItemList TitleItems { get; set; }
    /// <summary>
    /// Построчные описания разделов анкеты
    /// </summary>
    [XmlArray("sections")]
    [XmlArrayItem("section")]
    public WsrtSectionList Sections { get; set; }
    /// <summary>
    /// Условия проверки введенных данных
    /// </summary>
    [XmlArray("controls")]
    [XmlArrayItem("control")]
    public WsrtControlList Controls { get; set; }
    /// <summary>
    /// Ссылки на справочники, используемые в форме
    /// </summary>
    [XmlArray("dics")]
    [XmlArrayItem("dic")]
    public WsrtDictionaryList Dictionaries { get; set; }

    /// <summary>
    /// Код отчета
    /// </summary>
    [XmlAttribute("code")]
    public long Code { get; set; }
    
    /// <summary>
    /// Typed view over IdpSurrogate, which holds the same value as the int written to the idp
    /// attribute.
    /// </summary>
    [XmlIgnore]
    public WsrtPeriodType PeriodType { get { return (WsrtPeriodType)IdpSurrogate; }
      set { IdpSurrogate = (int) value; }
    }

    /// <summary>
    /// Public int field so that XmlSerializer can write the enum value as a plain number;
    /// PeriodType reads and writes through it.
    /// </summary>
    [XmlAttribute("idp")]
    public int IdpSurrogate = 0;

    /// <summary>
    /// Id сборника, к которому принадлежит отчетная форма
    /// </summary>
    [XmlAttribute("idf")]
    public int Idf { get; set; }
    /// <summary>
    /// Шифр отчетной формы (например, 1-РК)
    /// </summary>
    [XmlAttribute("shifr")]
    public string Shifr { get; set; }
    /// <summary>
    /// Название отчетной формы (например, Ежеквартальное выборочное обследование населения по проблемам трудоспособности, занятости и структуры рабочей силы)
    /// </summary>
    [XmlAttribute("name")]
    public string Name { get; set; }
    /// <summary>
    /// Объекты наблюдения (например, граждане Российской Федерации, иностранные граждане, лица без гражданства в возрасте от 15 до 72 лет, постоянно проживающие на территории Российской Федерации)
    /// </summary>
    [XmlAttribute("obj")]
    public string Object { get; set; }
    /// <summary>
    /// Код по ОКУД
    /// </summary>
    [XmlAttribute("OKUD")]
    public int Okud { get; set; }
    /// <summary>
    /// Версия отчета во формате ДД-ММ-ГГГГ
    /// </summary>
    [XmlAttribute("version")]
    public string Version { get; set; }
    /// <summary>
    /// Версия отчета во формате ДД-ММ-ГГГГ
    /// </summary>
    public const string VersionDateFormat = "dd-MM-yyyy"; // для разбора версии в Version
    /// <summary>
    /// Версия формата (например, 1.3)
    /// </summary>
    [XmlAttribute("format-version")]
    public string FormatVersion { get; set; }

    /// <summary>
    /// Built once and shared because constructing an XmlSerializer for a type is costly.
    /// </summary>
    private static readonly XmlSerializer s_templateSerializer = new XmlSerializer(typeof (WsrtTemplate));
    /// <summary>
    /// UTF-8 without a byte order mark, so GetXmlString does not start with a BOM character.
    /// </summary>
    public static readonly Encoding DefaultEncoding = new UTF8Encoding(false);

    /// <summary>
    /// Checks the stream with CanLoad first. A FormatException passes through unchanged, and any
    /// other failure is wrapped in a FormatException with the original as inner exception.
    /// </summary>
    private static WsrtTemplate LoadTemplate(Stream inputStream) {
      WsrtLoader_2010 loader = new WsrtLoader_2010();
      try {
        string errors;
        if (!loader.CanLoad(inputStream, out errors)) {
          throw new FormatException("Ошибки при проверке формата шаблона: " + errors);
        }
      } catch (FormatException) {
        throw;
      } catch (Exception ex) {
        throw new FormatException("Ошибка при проверки корректности шаблона", ex);
      }

      // The check has read the stream, so it is rewound before loading; the stream must therefore
      // be seekable.
      inputStream.Seek(0, SeekOrigin.Begin);
      return loader.Load(inputStream);
    }

    /// <summary>
    /// Opens and disposes the file stream itself.
    /// </summary>
    public static WsrtTemplate LoadFromFile(string fileName) {
      using (FileStream fs = File.OpenRead(fileName)) {
        return LoadTemplate(fs);
      }
    }
    /// <summary>
    /// Does not dispose the caller's stream; the stream is left wherever the loader stops.
    /// </summary>
    public static WsrtTemplate LoadFromStream(Stream stream) {
      return LoadTemplate(stream);
    }

    public static WsrtTemplate LoadFromBytes(byte[] bytes) {
      // Null and zero-length input are rejected before any stream is built.
      if (bytes == null || bytes.Length == 0) {
        throw new InvalidOperationException("Передано пустое тело шаблона");
      }
      using (var msIn = new MemoryStream(bytes)) {
        return LoadFromStream(msIn);
      }
    }

    /// <summary>
    /// Serializes to bytes, then parses them into a fresh XmlDocument.
    /// </summary>
    public XmlDocument GetXmlDocument() {
      XmlDocument result = new XmlDocument();
      using (MemoryStream swriter = new MemoryStream()) {
        // ToArray is taken from the returned stream; MemoryStream.ToArray still works after the
        // writer has closed it.
        result.Load(new MemoryStream(Serialize(swriter).ToArray()));
      }
      return result;
    }
    /// <summary>
    /// Decodes with the same encoding that Serialize writes, so the text round-trips.
    /// </summary>
    public string GetXmlString() {
      return DefaultEncoding.GetString(GetXmlBytes());
    }
    public byte[] GetXmlBytes() {
      using (var ms = new MemoryStream()) {
        return Serialize(ms).ToArray();
      }
    }

    /// <summary>
    /// Returns the process-wide provider from WsrtConfiguration rather than anything stored in this
    /// template.
    /// </summary>
    public IDictionaryQueryProvider DictionaryProvider
    {
      get
      {
        return WsrtConfiguration.DictionaryQueryProvider;
      }
    }

    /// <summary>
    /// Writes this template as XML into the given stream and returns that same stream; disposing
    /// the writer closes it, so callers read it only through ToArray.
    /// </summary>
    private MemoryStream Serialize(MemoryStream output) {
      XmlSerializerNamespaces namespaces = new XmlSerializerNamespaces();
      // Mapping the empty prefix to the empty namespace stops XmlSerializer from adding its
      // default xsi and xsd declarations to the root.
      namespaces.Add(string.Empty, string.Empty);      
      using (XmlTextWriter xmlWriter = new XmlTextWriter(output, DefaultEncoding)) {
        s_templateSerializer.Serialize(xmlWriter, this, namespaces);
      }
      return output;
    }

    /// <summary>
    /// Compares this template's Version against another version string; see the static overload for
    /// the result values.
    /// </summary>
    public int CheckIfCurrentVersionGreater(string newVersion) {
      return CheckIfCurrentVersionGreater(Version, newVersion);
    }

    /// <summary>
    /// Returns null when no section or no row has the given code; on duplicate codes the first
    /// match wins.
    /// </summary>
    public WsrtSectionRow GetRowTemplate(int sectionCode, int rowCode) {
      WsrtSection section = Sections.FirstOrDefault(a => a.Code == sectionCode);
      if (section == null) {
        return null;
      }
      return section.Rows.FirstOrDefault(a => a.Code == rowCode);
    }

    /// <summary>
    /// Returns 1 when oldVersion is the later date, -1 when newVersion is, and 0 when both are
    /// equal.
    /// </summary>
    public static int CheckIfCurrentVersionGreater(string oldVersion, string newVersion) {
      DateTime newVersionDate;
      // An unparsable newVersion becomes DateTime.MinValue, so any valid oldVersion compares as
      // greater and the method returns 1.
      if (!DateTime.TryParseExact(newVersion, VersionDateFormat, null, DateTimeStyles.None, out newVersionDate)) {
        newVersionDate = DateTime.MinValue;
      }

      // Unlike newVersion, an unparsable oldVersion throws through ParseVersion.
      DateTime currentVersionDate = ParseVersion(oldVersion);
      if (currentVersionDate == newVersionDate) {
        return 0;
      } else if (currentVersionDate > newVersionDate) {
        return 1;
      } else {
        return -1;
      }
    }

    /// <summary>
    /// Parses a dd-MM-yyyy version exactly and throws ApplicationException with the offending value
    /// on any other form.
    /// </summary>
    public static DateTime ParseVersion(string version) {
      DateTime currentVersionDate;
      if (!DateTime.TryParseExact(version, VersionDateFormat, null, DateTimeStyles.None, out currentVersionDate)) {
        throw new ApplicationException(string.Format("Неверное значение версии шаблона ('{0}'). Ожидался формат '{1}'", version, VersionDateFormat));
      }
      return currentVersionDate;
    }

    /// <summary>
    /// Passes this template to each part so that dictionaries, controls, sections and title items
    /// can resolve references among themselves.
    /// </summary>
    public void UpdateInternalLinks() {
      Dictionaries.UpdateInternalLinks(this);
      Dictionaries.UpdateInternalLinks(this);
      Controls.UpdateInternalLinks(this);
      Sections.UpdateInternalLinks(this);
      TitleItems.UpdateInternalLinks(this);
    }

    /// <summary>
    /// Result of the period analysis. CanRecode false means the source dictionary cannot be used.
    /// NeedRecode false means its codes are used as they are. Map maps each compact period number
    /// to the original term id string.
    /// </summary>
    private class PeriodsRecodingMap {
      public PeriodsRecodingMap() {
        Map = new Dictionary<int, string>();
      }
      public Dictionary<int, string> Map { get; private set; }
      public bool CanRecode { get; set; }
      public bool NeedRecode { get; set; }
    }

    /// <summary>
    /// Decides how period dictionary ids map to period numbers 1..n for this template's PeriodType.
    /// A null dictionary, or any id that does not parse as an int, gives CanRecode false.
    /// </summary>
    private PeriodsRecodingMap GetRecoderMap(WsrtDictionary periods) {
      if (periods == null) {
        return new PeriodsRecodingMap {
          CanRecode = false
        };
      }

      PeriodsRecodingMap result = new PeriodsRecodingMap() {
        CanRecode = true, NeedRecode = false
      };

      int maxId = 0;
      foreach (WsrtDictionaryTerm term in periods.Terms) {
        int idAsInt;
        // With PeriodType value p, id 203 gives oldWay 3 and a hundreds part of 2. It is mapped to
        // 3 when p equals 2 or p is at least 3; otherwise it stays 203 for the maximum check.
        if (int.TryParse(term.Id.ToString(), out idAsInt)) {
          if (idAsInt > 100) {
            int oldWay = idAsInt % 100;
            if (((idAsInt - oldWay) / 100) == (int) this.PeriodType || oldWay <= (int) this.PeriodType) {
              idAsInt = oldWay;

              // Dictionary.Add throws if two ids reduce to the same remainder, for example 103 and
              // 203.
              result.Map.Add(idAsInt, term.Id.ToString());
              result.NeedRecode = true;
            }
          }

          if (idAsInt > maxId) {
            maxId = idAsInt;
          }
        } else {
          return new PeriodsRecodingMap {
            CanRecode = false
          };
        }
      }

      // When every id fits within the period count, the dictionary is kept; NeedRecode is still
      // true if a hundreds-coded id was mapped above.
      if(maxId <= (int)PeriodType) {
        // не надо перекодировать
        return result;
      }

      // нестандартная система кодировки периодов
      if (this.PeriodType == WsrtPeriodType.Annual && periods.Terms.Count == 1) {
        // A single annual term, whatever its code, becomes period 1.
        return new PeriodsRecodingMap {
          CanRecode= true, NeedRecode = true, Map = { {1, periods.Terms[0].Id.ToString()} }
        };
      }

      if (this.PeriodType == WsrtPeriodType.Biannual && periods.Terms.Count == 2) {
        PeriodsRecodingMap resultMap = new PeriodsRecodingMap {
          CanRecode = true, NeedRecode = true,
        };
        // The two half-year terms are ordered by WsrtTermId comparison, so the smaller id becomes
        // period 1 and the larger becomes period 2.
        if (periods.Terms[1].Id.CompareTo(periods.Terms[0].Id) > 0) {
          resultMap.Map.Add(1, periods.Terms[0].Id.ToString());
          resultMap.Map.Add(2, periods.Terms[1].Id.ToString());
        } else {
          resultMap.Map.Add(1, periods.Terms[1].Id.ToString());
          resultMap.Map.Add(2, periods.Terms[0].Id.ToString());
        }
        return resultMap;
      }

      if (this.PeriodType == WsrtPeriodType.Quarterly && periods.Terms.Count == 4) {
        PeriodsRecodingMap resultMap = new PeriodsRecodingMap {
          CanRecode = true, NeedRecode = true,
        };
        // SortedList orders the four terms by id, and they are numbered 1 to 4 in that order;
        // duplicate ids make Add throw.
        SortedList<WsrtTermId, WsrtDictionaryTerm> ordered = new SortedList<WsrtTermId, WsrtDictionaryTerm>();
        foreach (WsrtDictionaryTerm term in periods.Terms) {
          ordered.Add(term.Id, term);
        }

        int idx = 1;
        foreach (KeyValuePair<WsrtTermId, WsrtDictionaryTerm> kvp in ordered) {
          resultMap.Map.Add(idx++, kvp.Key.ToString());
        }
        return resultMap;
      }

      // Reaching this point means the codes exceed the period count and no count-based case
      // matched. Only half-year and quarterly templates get a further attempt; other period types
      // throw.
      if (this.PeriodType != WsrtPeriodType.Biannual && this.PeriodType != WsrtPeriodType.Quarterly) {
        throw new Exception("Нестандартное кодирование периодов не поддерживается для шаблонов с периодичностью, отличной от полугодовой или квартальной");
      }

      // A half-year dictionary with other than two terms maps only its first term, as period 2.
      if (this.PeriodType == WsrtPeriodType.Biannual) {
        return new PeriodsRecodingMap() {
          CanRecode = true, NeedRecode = true,
          Map = { {2, periods.Terms[0].Id.ToString()} }
        };
      }

      if (this.PeriodType == WsrtPeriodType.Quarterly) {
        // Every id parsed in the first loop, so each term lands in this list in ascending numeric
        // order.
        SortedList<int, WsrtDictionaryTerm> orderedTerms = new SortedList<int, WsrtDictionaryTerm>();
        foreach (WsrtDictionaryTerm term in periods.Terms) {
          int termIndex;
          if (int.TryParse(term.Id.ToString(), out termIndex)) {
            orderedTerms.Add(termIndex, term);
          }
        }

        // проверяем коды вида (...9-3), (...12-4), т.е. кратные 3, либо коды от 13 до 16
        bool quarterOnly = true;
        // Both flags start true and are cleared by any key that breaks the pattern.
        bool halfYearOnly = true;
        foreach (KeyValuePair<int, WsrtDictionaryTerm> kvp in orderedTerms) {
          // Ids 3, 6, 9 and 12 keep quarterOnly true; an id such as 14 clears it.
          if ((kvp.Key % 3) != 0) {
            quarterOnly = false;
          }
          // Ids 13 to 16 keep halfYearOnly true; an id such as 12 clears it.
          if (kvp.Key < 13 || kvp.Key > 16) {
            halfYearOnly = false;
          }
        }

        PeriodsRecodingMap resultMap = new PeriodsRecodingMap {
          CanRecode = true, NeedRecode = true
        };
        // Multiples of three take priority: 3, 6, 9 and 12 map to 1 to 4, and a lone 15 would map
        // to 5.
        if (quarterOnly) {
          foreach (KeyValuePair<int, WsrtDictionaryTerm> kvp in orderedTerms) {
            resultMap.Map.Add(kvp.Key / 3, kvp.Key.ToString());
          }
          return resultMap;
        }

        // Ids 13 to 16 map to 1 to 4, and missing ids are simply left out of the map.
        if (halfYearOnly) {
          for (int i = 1; i <= 4; i++) {
            if (orderedTerms.ContainsKey(i + 12)) {
              resultMap.Map.Add(i, (i + 12).ToString());
            }
          }
          return resultMap;
        }
      }

      // A quarterly dictionary that fits neither pattern cannot be recoded.
      return new PeriodsRecodingMap() {
        CanRecode = false
      };
    }

    /// <summary>
    /// Cached result of GetPeriodDictionary; it is computed on the first call and never cleared.
    /// </summary>
    private WsrtDictionary _recodedPeriodDictionary;

    /// <summary>
    /// Returns the template's default period dictionary when recoding is impossible, the source
    /// dictionary when no recoding is needed, and otherwise a new dictionary keyed by the compact
    /// period numbers.
    /// </summary>
    public WsrtDictionary GetPeriodDictionary() {
      if (_recodedPeriodDictionary != null) {
        return _recodedPeriodDictionary;
      }
      WsrtDictionary periodsDictionary = Dictionaries.GetPeriodDictionary();

      PeriodsRecodingMap recoderMap = GetRecoderMap(periodsDictionary);
      if (!recoderMap.CanRecode) {
        return _recodedPeriodDictionary = WsrtDictionary.GetDefaultDictionary(PeriodType);
      }
      if (!recoderMap.NeedRecode) {
        return _recodedPeriodDictionary = periodsDictionary;
      }

      // recode
      WsrtDictionary result = new WsrtDictionary(periodsDictionary.Id, periodsDictionary.Name);
      foreach (KeyValuePair<int, string> kvp in recoderMap.Map) {
        // Each new term takes its value from the source term whose id equals the mapped original
        // id, and its id from the compact number.
        WsrtDictionaryTerm term = new WsrtDictionaryTerm(result, new WsrtTermId(kvp.Key.ToString()), periodsDictionary.Terms[kvp.Value].Value);
        result.Terms.Add(term);
      }
      return _recodedPeriodDictionary = result;
    }

    /// <summary>
    /// Turns an original period code into its compact number by searching the map values. A code
    /// that is absent, or any case without recoding, comes back unchanged.
    /// </summary>
    public int RecodePeriod(int statekPeriod) {
      // Unlike GetPeriodDictionary, the map is rebuilt on every call.
      PeriodsRecodingMap recoderMap = GetRecoderMap(Dictionaries.GetPeriodDictionary());

      if (!recoderMap.CanRecode || !recoderMap.NeedRecode) {
        return statekPeriod;
      }

      foreach (KeyValuePair<int, string> kvp in recoderMap.Map) {
        // Invariant culture keeps the string form identical to the stored id digits.
        if (kvp.Value == statekPeriod.ToString(System.Globalization.CultureInfo.InvariantCulture)) {
          return kvp.Key;
        }
      }
      return statekPeriod;
    }

    /// <summary>
    /// Inverse of RecodePeriod: a compact number becomes the original id string, and unknown
    /// numbers are returned as their own digits.
    /// </summary>
    public string DeRecodePeriod(int period) {
      PeriodsRecodingMap recoderMap = GetRecoderMap(this.Dictionaries.GetPeriodDictionary());
      if (!recoderMap.CanRecode || !recoderMap.NeedRecode) {
        return period.ToString();
      }

      if (!recoderMap.Map.ContainsKey(period)) {
        return period.ToString();
      }

      return recoderMap.Map[period];
    }

    /// <summary>
    /// Вспомогательный объект для синхронизации потоков, иниц-ей контроли в шаблоне.
    /// </summary>
    [XmlIgnore]
    private readonly object _initControlsSyncObj = new object();
    /// <summary>
    /// Set only after every control has initialized; if one throws, the flag stays false and the
    /// next call tries again.
    /// </summary>
    [XmlIgnore]
    private bool _controlsInited;

    /// <summary>
    /// Static, so it is shared by every template in the process; the default is 4096.
    /// </summary>
    public static int SmallDictionarySize { get {
      return _smallDictionarySize;
    } set {
      _smallDictionarySize = value;
    } }
    private static int _smallDictionarySize = 4096;

    /// <summary>
    /// Double-checked locking: the unlocked test skips the lock once initialization is done, and
    /// the second test inside the lock stops two threads from both initializing.
    /// </summary>
    public void EnsureControlsInited() {
      if (_controlsInited) {
        return;
      }
      object initControlsSyncObj = _initControlsSyncObj;
      Monitor.Enter(initControlsSyncObj);
      try {
        if (_controlsInited) {
          return;
        }
        foreach (WsrtControl control in Controls) {
          control.EnsureControlExpressionIsInited();
        }
        _controlsInited = true;
      } finally {
        Monitor.Exit(initControlsSyncObj);
      }
    }

    /// <summary>
    /// Возвращает JSON-строку хэша заголовка и разделов шаблона
    ///   для проверки структурного соответствия разделов шаблона.
    /// </summary>
    public string GetTemplateHash() {
      // Each collection in the hash is sorted, so the JSON depends only on the template's
      // structure and not on the order of declaration.
      WsrtTemplate template = this;
      WsrtTemplateHashWrapper wrapper = new WsrtTemplateHashWrapper();
      WsrtTemplateHash hash = new WsrtTemplateHash {
        KeyField = template.Object ?? string.Empty
      };
      // The count entry records how many title items have a dictionary. Adding a FieldId that
      // repeats, or that equals "count", throws.
      Dictionary<string, string> dics = new Dictionary<string, string> {
        { "count", template.TitleItems.Count(a => a.DictionaryId != null).ToString() }
      };
      foreach (WsrtTitleItem titleItem in template.TitleItems.Where(a => a.DictionaryId != null)
                                                              .OrderBy(a => a.FieldId)) {
        dics.Add(titleItem.FieldId, titleItem.DictionaryId);
      }
      hash.Dics = dics;
      // Sized by the total section count; every section is filled, because the loop below does not
      // filter sections.
      WsrtTemplateSectionHash[] sections = new WsrtTemplateSectionHash[template.Sections.Count];
      int sectionIndex = 0,
          columnIndex = 0,
          rowIndex = 0,
          cellIndex = 0;
      // Section codes are sorted as strings, so "10" comes before "2".
      foreach (WsrtSection section in template.Sections.OrderBy(a => a.Code.ToString())) {
        WsrtTemplateSectionHash currSection = new WsrtTemplateSectionHash {
          Code = section.Code.ToString(),
          CollCount = section.Columns.Count,
          RowCount = section.Rows.Count(a => !string.IsNullOrEmpty(a.CodeSurrogate))
        };
        WsrtTemplateColumnHash[] columns = new WsrtTemplateColumnHash[section.Columns.Count];

        // Only rows with a non-empty CodeSurrogate count, which matches the filter used in the row
        // loop.
        WsrtTemplateRowHash[] rows = new WsrtTemplateRowHash[currSection.RowCount];

        foreach (WsrtSectionColumn currColumn
                  in section.Columns.OrderBy(a => a.Code)) {

          WsrtTemplateColumnHash column = new WsrtTemplateColumnHash{
                        Code = currColumn.Code ?? string.Empty,
                        Type = currColumn.ColumnType.GetValue(),
                        Fld = currColumn.SpecificFieldId ?? string.Empty
                    };
          // A column without a default cell gets empty Column and Format strings, so the hash is
          // the same whether or not the cell is missing.
          WsrtTemplateCellHash dcell = new WsrtTemplateCellHash { 
                    Column = currColumn.DefaultCell != null ? currColumn.DefaultCell.ColumnCode : string.Empty,
                    Format = currColumn.DefaultCell != null ? currColumn.DefaultCell.Format.FirstOrDefault().ToString() : string.Empty
                };
          column.Dcell = dcell;
          columns[columnIndex] = column;
          columnIndex++;
        }
        // Row codes are compared in lower case, so codes that differ only by case sort together.
        foreach (WsrtSectionRow currRow
                  in section.Rows.Where(a => !string.IsNullOrEmpty(a.CodeSurrogate))
                                 .OrderBy(a => a.CodeSurrogate.ToLowerInvariant())) {

          WsrtTemplateRowHash row = new WsrtTemplateRowHash {
                        Code = currRow.CodeSurrogate ?? string.Empty,
                        Type = currRow.RowType.GetValue() };
          WsrtTemplateCellHash[] cells = new WsrtTemplateCellHash[currRow.Cells.Count];
          foreach (WsrtSectionCell currCell
                    in currRow.Cells.OrderBy(a => a.ColumnCode)) {
            WsrtTemplateCellHash cell = new WsrtTemplateCellHash {
                            Column = currCell.ColumnCode,
                            Format = currCell.Format.FirstOrDefault().ToString() };

            cells[cellIndex] = cell;
            cellIndex++;
          }
          // cellIndex is reset for each row, and rowIndex and columnIndex for each section,
          // because the counters are declared outside the loops.
          cellIndex = 0;
          row.Cells = cells;
          rows[rowIndex] = row;
          rowIndex++;
        }
        rowIndex = columnIndex = 0;
        currSection.Columns = columns;
        currSection.Rows = rows;
        sections[sectionIndex] = currSection;
        sectionIndex++;
      }
      hash.Sections = sections;

      wrapper.Template = hash;
      // Camel-case property names set the JSON keys, so a stored hash must have been produced with
      // the same settings to match.
      return JsonConvert.SerializeObject(wrapper,
                                          new JsonSerializerSettings {
                                                ContractResolver =
                                                    new CamelCasePropertyNamesContractResolver()
                                              });
    }

    /// <summary>
    /// Both arguments are JSON from GetTemplateHash. A wrapper with no template throws
    /// ArgumentNullException, and the description comes from the compared hash measured against the
    /// reference.
    /// </summary>
    public static string GetTemplateStructureDiffDescription(string etalonTemplateHash,
                                                               string compareTemplateHash) {
      WsrtTemplateHash etalonHash = JsonConvert.DeserializeObject<
                                                  WsrtTemplateHashWrapper
                                                >(etalonTemplateHash).Template,
                        compareHash = JsonConvert.DeserializeObject<
                                                  WsrtTemplateHashWrapper
                                                >(compareTemplateHash).Template;
      if (etalonHash == null) {
        throw new ArgumentNullException("etalonTemplateHash", EtalonErrorMessage);
      }
      if (compareHash == null) {
        throw new
            ArgumentNullException("compareTemplateHash",
                                   CompareErrorMessage);
      }

      return compareHash.GetDiffDescription(etalonHash);
    }

    public string GetControlsDiffDescriptionOrNull(WsrtTemplate compareWsrtTemplate) {
      #region Control deleting

      // Controls here whose Id is absent from the compared template produce a message and an early
      // return. A single missing control gets the singular message; several are listed as "id -
      // name" pairs.
      if (Controls.Any(control => compareWsrtTemplate.Controls.All(a => a.Id != control.Id))) {
        var deletedControls = Controls.Where(control => compareWsrtTemplate.Controls.All(a => a.Id != control.Id));
        if (deletedControls.Any()) {
          if (deletedControls.Count() != 1) {
            return string.Format("В загружаемом шаблоне отсутствуют контроли: {0}",
                                  string.Join(", ",
                                          deletedControls.Select(a => a.Id.ToString() + " - " + a.Name)
                                                         .ToArray()));
          } else {
            return string.Format("В загружаемом шаблоне отсутствует контроль {0} - {1}",
                                 deletedControls.First().Id,
                                 deletedControls.First().Name);
          }
        }
        return null;
      }

      #endregion

      #region Control changed

      // A control is selected only when it differs in at least one of the five attributes from
      // every control of the compared template.
      var changedControls =
          Controls.Where(
              control =>
                compareWsrtTemplate.Controls.All(
                    a =>
                    !Equals(control.ConditionClause, a.ConditionClause) ||
                    !Equals(control.RuleClause, a.RuleClause) ||
                    !Equals(control.PeriodClause, a.PeriodClause) ||
                    !Equals(control.Precision, a.Precision) || !Equals(control.FaultValue, a.FaultValue)));

      if (!changedControls.Any()) {
        return null;
      }

      var sb = new StringBuilder();
      foreach (WsrtControl control in Controls) {
        // First cannot fail here: any control without a matching Id would have caused a return in
        // the block above.
        var compCtrl = compareWsrtTemplate.Controls.First(a => a.Id == control.Id);
        if (!Equals(control.ConditionClause, compCtrl.ConditionClause) ||
            !Equals(control.RuleClause, compCtrl.RuleClause) ||
            !Equals(control.PeriodClause, compCtrl.PeriodClause) ||
            !Equals(control.Precision, compCtrl.Precision) || !Equals(control.FaultValue, compCtrl.FaultValue)) {
          // The header takes Id and Name from the compared control, followed by the names of the
          // attributes that differ.
          sb.Append(string.Format("В загружаемом шаблоне изменен контроль {0} - {1}, в части атрибутов: ", compCtrl.Id,
                          compCtrl.Name));
          if (!Equals(control.ConditionClause, compCtrl.ConditionClause)) {
            sb.Append("сondition, ");
          }
          if (!Equals(control.RuleClause, compCtrl.RuleClause)) {
            sb.Append("rule, ");
          }
          if (!Equals(control.PeriodClause, compCtrl.PeriodClause)) {
            sb.Append("periodClause, ");
          }
          if (!Equals(control.Precision, compCtrl.Precision)) {
            sb.Append("precision, ");
          }
          if (!Equals(control.FaultValue, compCtrl.FaultValue)) {
            sb.Append("fault, ");
          }
          // Drops the trailing ", " after the last attribute name, then ends the line with a
          // period and a newline.
          sb.Remove(sb.Length - 2, 2).Append(".").AppendLine();
        }
      }
      return sb.ToString();

      #endregion
    }
  }
}
