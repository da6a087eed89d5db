/*
 * Orders strings so that runs of digits compare by numeric value instead of character by
 * character, and it is the order used when row identifiers are sorted. Compare walks both strings
 * in step and cuts each into maximal runs that are either all digits or all non-digits, with
 * InChunk deciding whether the next character stays in the current run. Each pair of runs is
 * compared numerically when both parse as long, and with string.CompareTo otherwise. The first
 * nonzero result decides, and a string that runs out of characters first sorts lower.
 */
namespace Draveno.Cyrovel.Velbevo.DalmeVia
{
    using System.Collections.Generic;

    /// <summary>
    /// A comparator that sorts elements using alphanumeric string sorting order
    /// </summary>
    public class AlphanumComparator : IComparer<string>
    {
        #region Types

        /// <summary>
        /// Type of a chunk of character
        /// </summary>
        private enum ChunkType : int
        {
            /// <summary>
            /// Alphanumeric character
            /// </summary>
            Alphanumeric,

            /// <summary>
            /// Numeric character
            /// </summary>
            Numeric
        };

        #endregion

        #region Methods

        /// <summary>
        /// Determines what type of chunk is character
        /// </summary>
        /// <param name="ch">Character to check</param>
        /// <param name="otherCh">Another character to check of the same chunk</param>
        /// <returns>Indication of the character type</returns>
        private bool InChunk(char ch, char otherCh)
        {
            // Only whether otherCh, the chunk's first character, is a digit sets the chunk type,
            // so the method returns true exactly when ch and otherCh are both digits or both
            // non-digits as char.IsDigit sees them.
            ChunkType type = ChunkType.Alphanumeric;
            if (char.IsDigit(otherCh))
            {
                type = ChunkType.Numeric;
            }

            if ((type == ChunkType.Alphanumeric && char.IsDigit(ch))
                || (type == ChunkType.Numeric && !char.IsDigit(ch)))
            {
                return false;
            }
            return true;
        }

        /// <see cref="IComparer&lt;&gt;.Compare"/>
        public int Compare(string x, string y)
        {
            // If either argument is null the strings compare as equal: 0 is returned whatever the
            // other one holds.
            string s1 = x; if (s1 == null) { return 0; }
            string s2 = y; if (s2 == null) { return 0; }

            int thisMarker = 0;
            long thisNumericChunk = 0;
            int thatMarker = 0;
            long thatNumericChunk = 0;
            while ((thisMarker < s1.Length) || (thatMarker < s2.Length))
            {
                // One string is used up while the other still has characters, so the shorter one
                // sorts first; "a" against "a1" ties on the chunk "a", then returns -1.
                if (thisMarker >= s1.Length) return -1;
                if (thatMarker >= s2.Length) return 1;
                char thisCh = s1[thisMarker];
                char thatCh = s2[thatMarker];
                System.Text.StringBuilder thisChunk = new System.Text.StringBuilder();
                System.Text.StringBuilder thatChunk = new System.Text.StringBuilder();
                // The first character is appended unconditionally because the chunk is still
                // empty; later ones join only while InChunk keeps them in the same run.
                while ((thisMarker < s1.Length) && (thisChunk.Length == 0 || InChunk(thisCh, thisChunk[0])))
                {
                    thisChunk.Append(thisCh);
                    thisMarker++;

                    // The character is refreshed only while in range; the loop condition above
                    // stops the run at the end of the string.
                    if (thisMarker < s1.Length)
                    {
                        thisCh = s1[thisMarker];
                    }
                }

                while ((thatMarker < s2.Length) && (thatChunk.Length == 0 || InChunk(thatCh, thatChunk[0])))
                {
                    thatChunk.Append(thatCh);
                    thatMarker++;

                    if (thatMarker < s2.Length)
                    {
                        thatCh = s2[thatMarker];
                    }
                }

                int result = 0;
                // If both chunks contain numeric characters, sort them numerically
                if (long.TryParse(thisChunk.ToString(), out thisNumericChunk) && long.TryParse(thatChunk.ToString(), out thatNumericChunk))
                {
                    // Equal numbers leave result at 0 and the loop moves on, so "007" and "7"
                    // compare as equal; "file9" against "file10" ties on "file", then 9 < 10 gives
                    // -1.
                    if (thisNumericChunk < thatNumericChunk)
                    {
                        result = -1;
                    }

                    if (thisNumericChunk > thatNumericChunk)
                    {
                        result = 1;
                    }
                }
                else
                {
                    // Reached for letter runs, for a digit run paired with a letter run, and for
                    // digit runs too long to fit in a long; string.CompareTo here is
                    // culture-sensitive.
                    result = thisChunk.ToString().CompareTo(thatChunk.ToString());
                }

                if (result != 0)
                {
                    return result;
                }
            }
            // Both strings were consumed with every pair of chunks equal.
            return 0;
        }

        #endregion
    }
}
