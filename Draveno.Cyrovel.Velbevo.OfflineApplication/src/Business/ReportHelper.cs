/*
 * Helpers for reports selected by the user, plus text printing. The static methods split a report
 * list by TargetState into bad, not-signed and signed groups, remove bad ones from a selection,
 * and join the distinct state names into one line. TextPrintDocument prints a string across as
 * many pages as it needs, keeping its position between OnPrintPage calls and starting again from
 * the beginning once the text is done.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Drawing;
using System.Drawing.Printing;

using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Business;
using OfflineApplication.Business.Misc;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Business
{
    public class ReportHelper
    {
        /// <summary>
        /// Keeps the order of selectedReports and any duplicates; membership in badReps is checked
        /// with List.Contains, so it relies on ReportDocument equality.
        /// </summary>
        public static List<ReportDocument> ExcludeBadReps(IEnumerable<ReportDocument> selectedReports, List<ReportDocument> badReps)
        {
            List<ReportDocument> goodReps = new List<ReportDocument>();
            foreach (ReportDocument doc in selectedReports)
            {
                if (!badReps.Contains(doc))
                {
                    goodReps.Add(doc);
                }
            }
            return goodReps;
        }

        /// <summary>
        /// A report is bad when its target state is NotAllowed, AllowedToEdit or Allowed; any other
        /// state is left out.
        /// </summary>
        public static List<ReportDocument> GetBadReports(IEnumerable<ReportDocument> selectedReports)
        {
            List<ReportDocument> badReps = new List<ReportDocument>();
            foreach (ReportDocument doc in selectedReports)
            {
                if (doc.TargetState == ReportState.NotAllowed
                    || doc.TargetState == ReportState.AllowedToEdit
                    || doc.TargetState == ReportState.Allowed)
                {
                    badReps.Add(doc);
                }
            }
            return badReps;
        }

        /// <summary>
        /// Collects reports whose target state is Validated or ValidatedSignRequest; signed reports
        /// are not included.
        /// </summary>
        public static List<ReportDocument> GetNotSignedReports(IEnumerable<ReportDocument> selectedReports)
        {
            List<ReportDocument> notSignedReps = new List<ReportDocument>();
            foreach (ReportDocument doc in selectedReports)
            {
                if (doc.TargetState == ReportState.ValidatedSignRequest
                    || doc.TargetState == ReportState.Validated)
                {
                    notSignedReps.Add(doc);
                }
            }
            return notSignedReps;
        }

        public static List<ReportDocument> GetSignedReports(IEnumerable<ReportDocument> selectedReports)
        {
            List<ReportDocument> signedReps = new List<ReportDocument>();
            foreach (ReportDocument doc in selectedReports)
            {
                if (doc.TargetState == ReportState.Signed)
                {
                    signedReps.Add(doc);
                }
            }
            return signedReps;
        }

        /// <summary>
        /// Lists each distinct target state once, in first-seen order; for example, Signed,
        /// Validated, Signed gives two names separated by a comma. An empty input gives an empty
        /// string.
        /// </summary>
        public static string GetStateString(IEnumerable<ReportDocument> reps)
        {
            List<ReportState> states = new List<ReportState>();
            foreach (ReportDocument rep in reps)
            {
                if (!states.Contains(rep.TargetState))
                {
                    states.Add(rep.TargetState);
                }
            }
            StringBuilder sb = new StringBuilder();

            foreach (ReportState state in states)
            {
                sb.Append(ReportStateFormatter.GetReportStateName(state));
                sb.Append(", ");
            }

            // Cuts off the trailing separator; the length check keeps the empty case from going
            // negative.
            if (sb.Length >= 2)
            {
                sb.Length -= 2;
            }

            return sb.ToString();
        }
    }

    /// <summary>
    /// Prints plain text page by page; _currentChar holds the offset of the first character not yet
    /// printed.
    /// </summary>
    public class TextPrintDocument : PrintDocument
    {
        /// <summary>
        /// Конструктор
        /// </summary>
        public TextPrintDocument()
        { }

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="textToPrint">Текст для печати</param>
        public TextPrintDocument(string textToPrint)
            : this()
        {
            TextToPrint = textToPrint;
        }

        /// <summary>
        /// Текст для печати
        /// </summary>
        public string TextToPrint { get; set; }

        /// <summary>
        /// Шрифт для печати
        /// </summary>
        public Font Font { get; set; }

        /// <summary>
        /// Вызывается при начале печати
        /// </summary>
        protected override void OnBeginPrint(PrintEventArgs e)
        {
            base.OnBeginPrint(e);
            // Any Font assigned before printing is replaced here by Verdana 10, and it is disposed
            // again in OnEndPrint.
            Font = new Font("Verdana", 10);
            _printStream = new StringReader(TextToPrint);
        }

        /// <summary>
        /// Вызывается при окончании печати
        /// </summary>
        protected override void OnEndPrint(PrintEventArgs e)
        {
            base.OnEndPrint(e);
            Font.Dispose();
            _printStream.Dispose();
        }

        /// <summary>
        /// Вызывается при печати очередной страницы. Отрисуйте текущую страницу здесь
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPrintPage(PrintPageEventArgs e)
        {
            base.OnPrintPage(e);
            // Print area is the page inside the margins, turned to its orientation, e.g. 827 wide
            // with 100 left and right margins gives 627 in portrait; in landscape the 1169 side is
            // the width.
            int printHeight = e.MarginBounds.Height;            
            int printWidth = e.MarginBounds.Width;
            
            // The drawing rectangle takes its origin from the default page margins and its size
            // from the margin bounds of this page.
            RectangleF printArea = new RectangleF(DefaultPageSettings.Margins.Left, DefaultPageSettings.Margins.Top, printWidth, printHeight);
            
            // LineLimit lays out only whole lines, so a line that would be cut at the bottom moves
            // to the next page.
            StringFormat stringFormat = new StringFormat(StringFormatFlags.LineLimit);
                     
            int charactersOnPage;
            int linesFilled;
            
            // Measures the remaining text with the same font, size and format used for drawing, so
            // charactersOnPage matches exactly what DrawString fits on this page.
            e.Graphics.MeasureString(TextToPrint.Substring(_currentChar),
                Font, new SizeF(printWidth, printHeight), stringFormat,
                out charactersOnPage, out linesFilled);
            
            e.Graphics.DrawString(TextToPrint.Substring(_currentChar),
                Font, Brushes.Black, printArea, stringFormat);
                                    
            // Advances by the measured count. For example, 5000 characters with 1800 per page
            // print from offsets 0, 1800 and 3600.
            _currentChar += charactersOnPage;
            
            if (_currentChar < TextToPrint.Length)
            {
                e.HasMorePages = true;
            }
            else
            {
                e.HasMorePages = false;
                // Reset after the last page so printing the same document again starts from the
                // beginning.
                _currentChar = 0;
            }
        }

        int _currentChar = 0;

        private TextReader _printStream;
    }
}
