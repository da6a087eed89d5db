/*
 * Loads an Aspose.Cells worksheet as a report template and splits it into column roles. The
 * rightmost non-empty cell of the first used row marks the markup column, and the column to its
 * left holds format tags. Everything from the leftmost used column up to two columns left of the
 * markup column is the data area. The constructor finds these columns and parses show(...) and
 * hide(...) XPath conditions from the first row's data cells and from non-tag markup cells, then
 * builds the root TemplateElement. HideColumns later tests the column conditions against an XML
 * data element.
 */
using System;
using System.Collections;
using Aspose.Cells;

namespace ObleDor.Data.Squeezer.Provider.Excel
{
    public class TemplateWorksheet
    {
        /// <summary>
        /// Pairs a data column with an XPath from a show(...) entry; HideColumns keeps the column
        /// visible only when the XPath selects a node.
        /// </summary>
        private class ShowColumnFunction
        {
            public int Column;
            public string XPath;

            public ShowColumnFunction(int column, string xPath)
            {
                Column = column;
                XPath = xPath;
            }
        }

        /// <summary>
        /// Pairs a data column with an XPath from a hide(...) entry; HideColumns hides the column
        /// when the XPath selects a node.
        /// </summary>
        private class HideColumnFunction
        {
            public int Column;
            public string XPath;

            public HideColumnFunction(int column, string xPath)
            {
                Column = column;
                XPath = xPath;
            }
        }

        /// <summary>
        /// Pairs a row with an XPath parsed from a show(...) entry in its markup cell.
        /// </summary>
        private class ShowRowFunction
        {
            public int Row;
            public string XPath;

            public ShowRowFunction(int row, string xPath)
            {
                Row = row;
                XPath = xPath;
            }
        }

        /// <summary>
        /// Pairs a row with an XPath parsed from a hide(...) entry in its markup cell.
        /// </summary>
        private class HideRowFunction
        {
            public int Row;
            public string XPath;

            public HideRowFunction(int row, string xPath)
            {
                Row = row;
                XPath = xPath;
            }
        }

        internal Template _ownerTemplate;
        internal Worksheet _worksheet;
        internal TemplateElement _rootElement;
        /// <summary>
        /// First used row; passed by ref to the TemplateElement constructor, so it may hold a
        /// different row afterwards.
        /// </summary>
        internal int _rootRow;
        internal int _markupColumn;
        internal int _formatColumn;
        /// <summary>
        /// Leftmost data column; together with _rightColumn it bounds the area GetRange returns and
        /// SetColumnFunctions scans.
        /// </summary>
        internal int _leftColumn;
        internal int _rightColumn;
        private ArrayList _ShowColumnFunctions = new ArrayList();
        private ArrayList _HideColumnFunctions = new ArrayList();
        private ArrayList _ShowRowFunctions = new ArrayList();
        private ArrayList _HideRowFunctions = new ArrayList();

        public string GetMarkupTag(int row)
        {
            // The cell is a tag only if its trimmed text starts with "<"; for example, " <Order> "
            // yields "Order", "</Order>" yields "/Order" because only '<' is stripped, and "<>"
            // yields null.
            string value = _worksheet.Cells[row, _markupColumn].StringValue;
            if (value == null) return (null);
            value = value.Trim();
            if (!value.StartsWith("<")) return (null);
            value = value.TrimStart(' ', '<').TrimEnd(' ', '>');
            return (value.Length == 0 ? null : value);
        }

        public string GetRowFunction(int row)
        {
            // A markup cell holds either a tag or row functions, never both, so tags are excluded
            // here.
            if (GetMarkupTag(row) != null) return (null);
            string value = _worksheet.Cells[row, _markupColumn].StringValue;
            return (value == null ? null : value.Trim());
        }

        public string GetFormatTag(int row)
        {
            string value = _worksheet.Cells[row, _formatColumn].StringValue;
            if (value == null) return (null);
            // Brackets are optional: both "[Header]" and "Header" yield "Header", while "[]"
            // yields null.
            value = value.TrimStart(' ', '[').TrimEnd(' ', ']');
            return (value.Length == 0 ? null : value);
        }

        public Range GetRange(int startRow, int endRow)
        {
            // Both row bounds are inclusive, so rows 3 to 5 give 3 rows; the width covers the data
            // columns only, leaving out the format and markup columns.
            return (_worksheet.Cells.CreateRange(startRow, _leftColumn, endRow - startRow + 1, _rightColumn - _leftColumn + 1));
        }

        internal TemplateWorksheet(Template ownerTemplate, Worksheet worksheet)
        {
            _ownerTemplate = ownerTemplate;
            _worksheet = worksheet;

            _rootRow = worksheet.Cells.MinRow;

			_markupColumn = worksheet.Cells.MaxColumn;
			string columnFunctions = worksheet.Cells[_rootRow, _markupColumn].StringValue;
			// Walks left from the last used column until the first row has non-blank text there;
			// if the leftmost used column is reached and is still blank, the template is rejected.
			while (columnFunctions == null || columnFunctions.Trim().Length == 0)
			{
				if(_markupColumn <= worksheet.Cells.MinColumn) // Throw an exception. We can't find the mapping (aka root) column.
					throw new Exception("Unable to locate markup column. Markup column should have an opening tag in row 1.");

				_markupColumn--;
				columnFunctions = worksheet.Cells[_rootRow, _markupColumn].StringValue;
			}

            _leftColumn = worksheet.Cells.MinColumn;
			// The format and data columns are fixed offsets from the markup column, so the sheet
			// layout must follow this order.
			_formatColumn = _markupColumn - 1;
			_rightColumn = _markupColumn - 2;

			// Both parsers read the column positions set above, so they must run after them and
			// before the root element is built.
			SetColumnFunctions();
			SetRowFunctions();

			_rootElement = new TemplateElement(this, null, ref _rootRow);
        }

        internal void HideColumns(System.Xml.XmlElement data)
        {
            foreach (ShowColumnFunction func in _ShowColumnFunctions)
            {
                // An XPath is evaluated relative to data; a show condition hides its column when
                // nothing matches.
                if (data.SelectSingleNode(func.XPath) == null)
                    _worksheet.Cells.HideColumn(func.Column);
            }

            foreach (HideColumnFunction func in _HideColumnFunctions)
            {
                if (data.SelectSingleNode(func.XPath) != null)
                    _worksheet.Cells.HideColumn(func.Column);
            }
        }

        private void SetColumnFunctions()
        {
            for (int column = _leftColumn; column <= _rightColumn; column++)
            {
                string functions = _worksheet.Cells[_rootRow, column].StringValue;
                if (functions != null)
                {
                    // A cell may hold several ";"-separated functions; entries that start with
                    // neither prefix are ignored.
                    string[] funcArray = functions.Split(";".ToCharArray());
                    foreach (string fn in funcArray)
                    {
                        string showFn = "show(";
                        string hideFn = "hide(";
                        // The prefix test ignores case and surrounding spaces, but the XPath is
                        // taken from the untrimmed text.
                        if (fn.Trim().ToLower().StartsWith(showFn))
                        {
                            int start = fn.IndexOf("(") + 1;
                            // The XPath runs from the first "(" to the last ")": for
                            // "show(Customer/Name)", start is 5 and the length is 13. Without a
                            // ")", the length is negative and Substring throws
                            // ArgumentOutOfRangeException.
                            int len = fn.LastIndexOf(")") - start;
                            string xPath = fn.Substring(start, len);
                            _ShowColumnFunctions.Add(new ShowColumnFunction(column, xPath));
                        }
                        else if (fn.Trim().ToLower().StartsWith(hideFn))
                        {
                            int start = fn.IndexOf("(") + 1;
                            int len = fn.LastIndexOf(")") - start;
                            string xPath = fn.Substring(start, len);
                            _HideColumnFunctions.Add(new HideColumnFunction(column, xPath));
                        }
                    }
                }
            }
        }

        private void SetRowFunctions()
        {
            for (int row = _worksheet.Cells.MinRow; row <= _worksheet.Cells.MaxRow; row++)
            {
                // Only markup cells without a tag are parsed, so the root row's opening tag is
                // skipped.
                string functions = GetRowFunction(row);
                if (functions != null)
                {
                    string[] funcArray = functions.Split(";".ToCharArray());
                    foreach (string fn in funcArray)
                    {
                        string showFn = "show(";
                        string hideFn = "hide(";
                        if (fn.Trim().ToLower().StartsWith(showFn))
                        {
                            int start = fn.IndexOf("(") + 1;
                            int len = fn.LastIndexOf(")") - start;
                            string xPath = fn.Substring(start, len);
                            _ShowRowFunctions.Add(new ShowRowFunction(row, xPath));
                        }
                        else if (fn.Trim().ToLower().StartsWith(hideFn))
                        {
                            int start = fn.IndexOf("(") + 1;
                            int len = fn.LastIndexOf(")") - start;
                            string xPath = fn.Substring(start, len);
                            _HideRowFunctions.Add(new HideRowFunction(row, xPath));
                        }
                    }
                }
            }
        }
    }

    public enum ExcelTableStyle : ushort
    {
        Entity = 0,
        Header = 1,
        Footer = 2,
        Delimiter = 3,
        Repeated = 4,
        /// <summary>
        /// RepeatedHeader and RepeatedFooter share the value 0 with Entity, so a stored or compared
        /// value cannot tell the three apart.
        /// </summary>
        RepeatedHeader = Entity,
        RepeatedFooter = Entity
    }

    public enum ExcelHeightStyle : ushort
    {
        Default = 0,
        Fixed = 1,
        Auto = 2
    }

    enum XmlSearchResult
    {
        None,
        NotFound,
        Found
    }
}
