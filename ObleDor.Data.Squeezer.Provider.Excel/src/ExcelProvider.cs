/*
 * Public entry point for the Excel provider. A template is loaded from a file, a byte array or an
 * open workbook into a Template, and Transform expands it against an XML document to produce a new
 * workbook. OpenTemplate must be called before Transform, because Transform passes the stored
 * template straight to Document; CloseTemplate drops the stored template.
 */
using System.Drawing.Printing;
using System.IO;
using System.Threading;
using System.Xml;

using Aspose.Cells;
using WK = Aspose.Cells;
using ObleDor.Data.Squeezer.Provider.Excel;

namespace ObleDor.Data.Squeezer.Provider.Excel
{
    public class ExcelProvider
    {
        public WK.Workbook Transform(XmlDocument data)
        {
            // Expansion starts from the document's root element, and the caller receives the
            // generated workbook.
            return new Document(this._template, data.DocumentElement)._workbook;
        }

        public void OpenTemplate(string fileName)
        {
            byte[] fileBytes;
            // The whole file is read into memory and then parsed through the byte-array overload,
            // so every load path ends in the Workbook overload.
            using (FileStream stream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                fileBytes = new byte[stream.Length];
                stream.Read(fileBytes, 0, fileBytes.Length);
            }
            this.OpenTemplate(fileBytes);   
        }

        public void OpenTemplate(byte[] fileBytes)
        {
            MemoryStream ms = new MemoryStream(fileBytes);

            this.OpenTemplate(new Workbook(ms));   
        }

        public void OpenTemplate(Workbook workbook)
        {
            // Each call replaces the previously stored template.
            this._template = new Template(null, workbook);
        }

        public void Dispose()
        {
        }

        public string DocumentType
        {
            get { return "xls"; }
        }

        public void Print(string printer)
        {
        }

        private int Find(byte[] inBytes, byte[] pattern)
        {
            // Tries every start position in turn and compares pattern bytes until one differs; a
            // full match returns that position, and if the loop finishes, -1 is returned.
            for (int pos = 0; pos < inBytes.Length; pos++)
            {
                for (int i = 0; i < pattern.Length; i++)
                {
                    if (inBytes[pos + i] != pattern[i])
                        break;
                    if (i == pattern.Length - 1)
                        return pos;
                }
            }
            return -1;
        }

        private Template _template;

        public void CloseTemplate()
        {
            this._template = null;
        }

        internal static AutoResetEvent _LoadSaveSync = new AutoResetEvent(true);
    }
}
