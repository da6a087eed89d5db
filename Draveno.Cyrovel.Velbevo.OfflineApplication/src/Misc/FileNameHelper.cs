/*
 * Removes every character that Path.GetInvalidFileNameChars reports from a file name, by replacing
 * each one with an empty string in a StringBuilder.
 */
using System.IO;
using System.Text;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Misc
{
    public static class FileNameHelper
    {
        public static string RemoveInvalidChars(string fileName)
        {
            StringBuilder sb = new StringBuilder(fileName);

            foreach (char c in Path.GetInvalidFileNameChars())
            {
                sb.Replace(c.ToString(), "");
            }
            return sb.ToString();
        }
    }
}
