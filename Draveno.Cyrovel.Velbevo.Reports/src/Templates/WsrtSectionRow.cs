/*
 * Describes one row of a report template section, read from XML, and works out which of the
 * section's columns can take input or a dictionary value for this row. After deserialization,
 * UpdateInternalLinks must run first: it sets OwnerSection, which the lazy Specifics map, the
 * column lookups and OwnerTemplate all depend on. The grv attribute becomes the Specifics map,
 * which limits which Specific-type columns this row accepts. Row, column and cell inactivity
 * clauses are run as Control-grammar rules against the report, and a True result switches the row,
 * column or cell off.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Draveno.Cyrovel.Velbevo.DalmeVia;
using Draveno.Cyrovel.Velbevo.DalmeVia.Grammars.Runtime;

namespace Draveno.Cyrovel.Velbevo.Reports.Templates
{
    [XmlRoot(ElementName = "row")]
    public class WsrtSectionRow
    {
        [XmlIgnore]
        public WsrtTemplate OwnerTemplate {
            get { return OwnerSection.OwnerTemplate; }
        }

        [XmlIgnore]
        public WsrtSection OwnerSection { get; set; }

        [XmlElement("cell")]
        public WsrtSectionCellList Cells { get; set; }

        [XmlIgnore]
        public int? Code { get; private set; }

        private string _codeSurrogate;
        [XmlAttribute("code")]
        public string CodeSurrogate {
            get { return _codeSurrogate; }
            // Code changes only when the text parses as an integer; an empty or non-numeric value
            // keeps the previous Code, which starts as null.
            set
            {
                _codeSurrogate = value;
                int tryCode;
                if (!string.IsNullOrEmpty(_codeSurrogate) && Int32.TryParse(_codeSurrogate, out tryCode))
                {
                    Code = tryCode;
                }
            }
        }

        [XmlAttribute("type")]
        public WsrtSectionRowType RowType { get; set; }

        [XmlAttribute("grv")]
        public string KeyColumnCodes { get; set; }

        private readonly object _specificLockObject = new object();
        private Dictionary<int, string> _specifics;
        [XmlIgnore]
        public Dictionary<int, string> Specifics {
            // Built once on first read from the comma-separated grv list, mapping each column's
            // SpecificIndex to its trimmed code; e.g. "3, 5" gives {SpecificIndex of
            // column 3: "3", SpecificIndex of column 5: "5"}.
            get
            {
                if (_specifics == null && KeyColumnCodes != null)
                {
                    var codes = KeyColumnCodes.Split(',');
                    if (codes.Length > 0)
                    {
                        lock (_specificLockObject)
                        {
                            _specifics = new Dictionary<int, string>();
                            for (int i = 0; i < codes.Length; i++)
                            {
                                // Needs OwnerSection, so this must not be read before
                                // UpdateInternalLinks; a code not found among the section columns
                                // is skipped.
                                string code = codes[i].Trim();
                                WsrtSectionColumn column = OwnerSection.Columns.GetByCode(code);
                                if (column == null)
                                    continue;
                                _specifics[column.SpecificIndex] = code;
                            }
                        }
                    }
                }
                return _specifics;
            }
        }

        /// <summary>
        /// Matches the code case-insensitively against the Specifics values and returns false when
        /// the row has no grv list. A null columnCode throws on Trim once Specifics exists.
        /// </summary>
        public bool ContainsSpecifics(string columnCode)
        {
            if (Specifics == null)
            {
                return false;
            }

            // Stored codes are trimmed, and so is the argument.
            var code = columnCode.Trim();
            foreach (var pair in Specifics)
            {
                if (String.Compare(pair.Value, code, StringComparison.OrdinalIgnoreCase) == 0)
                    return true;
            }
            return false;
        }

        [XmlIgnore]
        public int SpecificColumnCount {
            get {
                if (Specifics != null)
                    return Specifics.Count;
                return 0;
            }
        }

        [XmlAttribute("name")]
        public string Name { get; set; }

        [XmlAttribute("pr_inp")]
        public string InactiveClause { get; set; }

        [XmlAttribute("nb")]
        public String _Nb { get; set; }
        [XmlAttribute("id")]
        public String _Id { get; set; }

        /// <summary>
        /// Scans the map for the key equal to specificNumber and returns the stored column code, or
        /// null when the key is absent or there is no grv list.
        /// </summary>
        public string GetSpecificColumn(int specificNumber)
        {
            if (Specifics == null)
            {
                return null;
            }

            foreach (KeyValuePair<int, string> pair in Specifics)
            {
                if (pair.Key == specificNumber)
                {
                    return pair.Value;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the SpecificIndex for a code, matched case-insensitively after trimming. It
        /// returns 0 for no grv list, a blank code or no match, so 0 also means "not found".
        /// </summary>
        public int GetSpecificNumber(string code)
        {
            if (Specifics == null)
            {
                return 0;
            }

            if(string.IsNullOrEmpty(code))
                return 0;
            code = code.Trim();
            if(code == string.Empty)
                return 0;

            foreach (var pair in Specifics)
            {
                if (String.Compare(pair.Value, code, StringComparison.OrdinalIgnoreCase) == 0)
                    return pair.Key;
            }
            return 0;
        }

        /// <summary>
        /// Only a positive specific number counts as present, so a column whose SpecificIndex is 0
        /// is treated as missing.
        /// </summary>
        public bool HasSpecificColumn(string columnCode)
        {
            return GetSpecificNumber(columnCode) > 0;
        }

        public bool HasSpecificColumn(WsrtSectionColumn column)
        {
            return HasSpecificColumn(column.Code);
        }

        /// <summary>
        /// OwnerSection is set before anything else so that later Specifics reads can resolve
        /// columns.
        /// </summary>
        internal void UpdateInternalLinks(WsrtSection wsrtSection)
        {
            OwnerSection = wsrtSection;

            // проверим на наличие одинаковых колонок
            var doubledKeys = new Dictionary<string, string>();
            // processedKeys records each code the first time it is seen, and doubledKeys records a
            // code once on its second sighting. For cell codes 1, 2, 1, 1 the error lists only
            // "1".
            var processedKeys = new Dictionary<string, string>();
            foreach (WsrtSectionCell cell in Cells)
            {
                if (!processedKeys.ContainsKey(cell.ColumnCode))
                {
                    processedKeys.Add(cell.ColumnCode, string.Empty);
                }
                else if (!doubledKeys.ContainsKey(cell.ColumnCode))
                {
                    doubledKeys.Add(cell.ColumnCode, string.Empty);
                }
            }

            if (doubledKeys.Count > 0)
            {
                var keyArray = new string[doubledKeys.Keys.Count];
                doubledKeys.Keys.CopyTo(keyArray, 0);
                throw new System.FormatException(string.Format("В строке {0} раздела {1} содержатся одинаковые ячейки с кодами колонок {2}", Code, wsrtSection.Code, String.Join(", ", keyArray)));
            }

            // Cell links are updated only after the duplicate check passes, so a row that throws
            // leaves its cells unlinked.
            Cells.UpdateInternalLinks(this);
        }

        /// <summary>
        /// Список номеров колонок раздела
        /// </summary>
        public List<string> GetInputColumnsCodes(WsrReport report)
        {
            // Rows of any type other than SingleInput or MultipleInput get an empty list.
            var result = new List<string>();

            if (RowType != WsrtSectionRowType.SingleInput && RowType != WsrtSectionRowType.MultipleInput)
            {
                return result;
            }

            if (!string.IsNullOrEmpty(InactiveClause))
            {
                // The row's inactivity clause is run against the report, and a True result
                // disables the whole row.
                var rule = new Rule(InactiveClause, GrammarType.Control);
                if (rule.Run(report, null, true) == RunResult.True)
                {
                    return result;
                }
            }

            // Candidate columns come from the section's column defaults. The row's own cells can
            // then only remove columns, never add them.
            foreach (WsrtSectionColumn column in OwnerSection.Columns)
            {
                if (column.ColumnType != WsrtSectionColumnType.Label && IsInputColumn(column, report))
                {
                    result.Add(column.Code);
                }
            }

            // An explicit cell overrides its column: if the cell is read-only, inactive, or
            // outside the grv list, the column is dropped even though its default allowed input.
            foreach (WsrtSectionCell cell in Cells)
            {
                if (result.Contains(cell.ColumnCode) && !IsInputCell(cell, report))
                {
                    result.Remove(cell.ColumnCode);
                }
            }

            return result;
        }

        /// <summary>
        /// A column is an input column if it is not a label, its inactivity clause does not return
        /// True, its default cell, if any, is not read-only, and, for a Specific column, its code
        /// is in this row's grv list. The checks stop at the first one that fails.
        /// </summary>
        private bool IsInputColumn(WsrtSectionColumn col, IExternalRuntime periodSource)
        {
            bool result = col.ColumnType != WsrtSectionColumnType.Label;

            if (result && !String.IsNullOrEmpty(col.InactiveClause))
            {
                var rule = new Rule(col.InactiveClause, GrammarType.Control);
                result = rule.Run(periodSource, null, true) != RunResult.True;
            }

            if (result && col.DefaultCell != null)
            {
                result = col.DefaultCell.InputType != WsrtInputType.ReadOnly;
            }

            if (result && col.ColumnType == WsrtSectionColumnType.Specific)
            {
                result = HasSpecificColumn(col.Code);
            }

            return result;
        }

        /// <summary>
        /// Same tests as IsInputColumn but on the row's own cell. The Specific check reads
        /// cell.Column, so the cell must already be linked to its column.
        /// </summary>
        private bool IsInputCell(WsrtSectionCell cell, IExternalRuntime periodSource)
        {
            bool result = cell.InputType != WsrtInputType.ReadOnly;

            if (result)
            {
                if (!string.IsNullOrEmpty(cell.InactiveClause))
                {
                    var rule = new Rule(cell.InactiveClause, GrammarType.Control);
                    result = rule.Run(periodSource, null, true) != RunResult.True;
                }

                if (result && cell.Column.ColumnType == WsrtSectionColumnType.Specific)
                {
                    result = HasSpecificColumn(cell.ColumnCode);
                }
            }

            return result;
        }

        /// <summary>
        /// Список номеров колонок раздела
        /// </summary>
        public List<string> GetDictionaryColumnsCodes(WsrReport report)
        {
            // Unlike GetInputColumnsCodes, this does not filter by row type; only the row's
            // inactivity clause can empty the result.
            var result = new List<string>();
            if (!string.IsNullOrEmpty(InactiveClause))
            {
                var rule = new Rule(InactiveClause, GrammarType.Control);
                if (rule.Run(report, null, true) == RunResult.True)
                {
                    return result;
                }
            }

            foreach (WsrtSectionColumn column in OwnerSection.Columns)
            {
                // A column qualifies only if it is an input column and its default cell names a
                // dictionary.
                if (column.ColumnType != WsrtSectionColumnType.Label && IsInputColumn(column, report) &&
                    column.DefaultCell != null && column.DefaultCell.Dictionary != null)
                {
                        result.Add(column.Code);
                }
            }

            foreach (WsrtSectionCell cell in Cells)
            {
                // A row cell for that column removes it if the cell is not input or has no
                // dictionary of its own.
                if (result.Contains(cell.ColumnCode) &&
                    (!IsInputCell(cell, report) || cell.Dictionary == null))
                {
                    result.Remove(cell.ColumnCode);
                }
            }

            return result;
        }

        public string GetDictionaryId(string columnCode)
        {
            // A cell present in the row wins even when its DictionaryId is empty; the column's
            // default cell is used only when the row has no cell for that code. With neither, the
            // result is string.Empty.
            string dictionaryId = string.Empty;
            // выставленный справочник соответствует ячейке
            var cell = Cells.GetByCode(columnCode);
            if (cell != null)
            {
                dictionaryId = cell.DictionaryId;
            }
            else
            {
                // справочник по умолчанию, если выставленного справочника нет
                var col = OwnerSection.Columns.GetByCode(columnCode);
                if (col != null && col.DefaultCell != null)
                {
                    dictionaryId = col.DefaultCell.DictionaryId;
                }
            }
            return dictionaryId;
        }

        public WsrtDictionary GetDictionary(string columnCode)
        {
            // Resolves the id through the template's dictionary list, so the row must be linked to
            // a section that is linked to a template.
            return OwnerTemplate.Dictionaries.GetById(GetDictionaryId(columnCode));
        }

        /// <summary>
        /// Returns null when no dictionary resolves for the column, otherwise the dictionary's
        /// masters.
        /// </summary>
        public List<WsrtDictionary> GetMasterDictionaries(string columnCode)
        {
            var d = GetDictionary(columnCode);
            if (d != null)
            {
                return d.GetMasters();
            }
            return null;
        }

        /// <summary>
        /// Returns null when the column has no dictionary. Otherwise it returns every section
        /// column whose own dictionary is among those masters, in section order. It resolves one
        /// dictionary per section column.
        /// </summary>
        public List<WsrtSectionColumn> GetMasterColumns(string columnCode)
        {
            var masters = GetMasterDictionaries(columnCode);
            var cols = new List<WsrtSectionColumn>();

            if (masters == null)
                return null;

            foreach (WsrtSectionColumn col in OwnerSection.Columns)
            {
                if (masters.Contains(GetDictionary(col.Code)))
                {
                    cols.Add(col);
                }
            }
            return cols;
        }
    }
}
