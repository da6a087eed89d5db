/*
 * Wraps a loaded workbook under a name and parses each of its worksheets, in workbook order, into
 * a TemplateWorksheet that Document later expands against the data.
 */
using System.Collections;
using Aspose.Cells;

namespace ObleDor.Data.Squeezer.Provider.Excel
{
    internal class Template
    {
        internal string _name;
        internal Workbook _workbook;

        public string Name
        {
            get
            {
                return this._name;
            }
        }

        /// <summary>
        /// Holds only the worksheets that parsed without error.
        /// </summary>
        internal ArrayList _worksheets = new ArrayList();

        public Template(string name, Workbook workbook)
        {
            this._name = name;
            this._workbook = workbook;
            // Worksheets whose parse throws are silently skipped and never appear in the output.
            foreach (Worksheet worksheet in workbook.Worksheets)
            {
                try
                {
                    this._worksheets.Add(new TemplateWorksheet(this, worksheet));
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Runs once, before the first Template is created, so the license is set before any
        /// worksheet is parsed.
        /// </summary>
        static Template()
        {
            License license = new License();
            license.SetLicense("Aspose.Total.lic");
        }
    }
}
