/*
 * Wraps text to a column width by splitting it after spaces, hyphens and tabs, and breaks words
 * that are too long with a trailing hyphen. The static isMultiLineString flag is reset by the
 * field overload and set by the string overload whenever it inserts a break. Its value is copied
 * into MultiLineLabel, and the flag is shared by all callers.
 */
using System.Collections.Generic;
using System.Text;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Misc
{
    public static class WordWrapHelper
    {
        private static char[] splitChars = new char[] { ' ', '-', '\t' };
        private static bool isMultiLineString = false;

        public static string WordWrap(Business.Business.AdditionalInfoField field, int width)
        {
            isMultiLineString = false;
            var result = WordWrap(field.Name, width);
            field.MultiLineLabel = isMultiLineString;
            return result;
        }

        public static string WordWrap(string str, int width)
        {
            string[] words = Explode(str, splitChars);
            int curLineLength = 0;
            StringBuilder strBuilder = new StringBuilder();

            for (int i = 0; i < words.Length; i += 1)
            {
                string word = words[i];
                // A word that would overflow starts a new line. For "Hello world" at width 10,
                // "world" would reach 11, so the result is "Hello " and then "world" on the next
                // line.
                if (curLineLength + word.Length > width)
                {
                    if (curLineLength > 0)
                    {
                        strBuilder.Append(System.Environment.NewLine);
                        curLineLength = 0;
                        isMultiLineString = true;
                    }
                    // Cuts width-1 characters plus a hyphen per line: "abcdefg" at width 4 gives
                    // "abc-" and then "defg".
                    while (word.Length > width)
                    {
                        strBuilder.Append(word.Substring(0, width - 1) + "-");
                        word = word.Substring(width - 1);

                        strBuilder.Append(System.Environment.NewLine);
                        isMultiLineString = true;
                    }
                    word = word.TrimStart();
                }
                strBuilder.Append(word);
                curLineLength += word.Length;
            }
            return strBuilder.ToString();
        }

        /// <summary>
        /// Whitespace separators become parts of their own and hyphens stay on the preceding word,
        /// so "a-b c" gives "a-", "b", " ", "c"; two separators in a row produce an empty part.
        /// </summary>
        private static string[] Explode(string str, char[] splitChars)
        {
            List<string> parts = new List<string>();
            int startIndex = 0;
            while (true)
            {
                int index = str.IndexOfAny(splitChars, startIndex);

                if (index == -1)
                {
                    parts.Add(str.Substring(startIndex));
                    return parts.ToArray();
                }

                string word = str.Substring(startIndex, index - startIndex);
                char nextChar = str.Substring(index, 1)[0];
                if (char.IsWhiteSpace(nextChar))
                {
                    parts.Add(word);
                    parts.Add(nextChar.ToString());
                }
                else
                {
                    parts.Add(word + nextChar);
                }
                startIndex = index + 1;
            }
        }
    }
}
