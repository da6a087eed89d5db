/*
 * Parses a short cell format string such as "N(10,2)" or "C(50)" into a format type and a list of
 * integer parameters. The word character just before the opening parenthesis selects the type: N
 * gives a number and C gives text. Any other letter, or a missing letter or digit list, makes
 * Parse return null rather than throw.
 */
using System;
using System.Text.RegularExpressions;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Controls.ReportEditor
{
    public class CellFormat
    {
        public CellFormatType Type { get; protected set; }
        public int[] Parameters { get; protected set; }

        /// <summary>
        /// A text format has one parameter, its maximum length. A number format uses its first two
        /// parameters as the integral and decimal digit limits, so "N(10,2)" gives 10 and 2. Asking
        /// for an index past the parsed count throws.
        /// </summary>
        public int TextMaxLength { get { return Parameters[0]; } }
        public int IntegralPartMaxLength { get { return Parameters[0]; } }
        public int DecimalPartMaxLength { get { return Parameters[1]; } }

        public static CellFormat Parse(string format)
        {
            string typeString = null;
            string[] paramString = null;
            Regex reg = new Regex(@"\w(?=\()");
            Match match = reg.Match(format);
            if (!match.Success)
            {
                return null;
            }
            typeString = match.Value;

            // Captures the comma-separated digit run inside the parentheses. For "N(10,2)" this is
            // "10,2", which the next split turns into "10" and "2".
            Regex reg1 = new Regex(@"(?<=\()((\d+),*)+(?=\))");
            Match match1 = reg1.Match(format);

            if (!match1.Success)
            {
                return null;
            }
            string pat = match1.Value;

            Regex reg2 = new Regex(@", | |,");
            paramString = reg2.Split(pat);

            CellFormat result = new CellFormat();

            switch (typeString)
            {
                case "N":
                    result.Type = CellFormatType.Number;
                    break;
                case "C":
                    result.Type = CellFormatType.Text;
                    break;
                default:
                    return null;
            }

            int len = paramString.Length;
            int[] values = new int[len];
            for (int i = 0; i < len; i++)
            {
                // int.Parse throws when a digit run is too large for int.
                values[i] = int.Parse(paramString[i]);
            }

            result.Parameters = values;

            return result;
        }
    }
}
