using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Helpers.String
{
	/// <summary>
	/// Class implements extended methodes for the String class
	/// </summary>
	public static class StringExtention
	{
		/// <summary>
		/// Extended method
		/// Function inserts string-wrapper, passed as the parameter, before and after source string and returns result as result
		/// </summary>
		/// <param name="val">String to wrap.</param>
		/// <param name="wrapper">Wrapper-sub string which will be inserted before and after source string.</param>
		/// <returns>Result string. source val with wrapper strings added.</returns>
		public static string Wrap(this string val, string wrapper)
		{
			// A null val or wrapper is concatenated as empty text. For example, "ab".Wrap("'")
			// gives "'ab'".
			return wrapper + val + wrapper;
		}

		/// <summary>
		/// Extended generic method
		/// Performs concatinationof string list with apecified link string.
		/// </summary>
		/// <param name="source">List of strings to union.</param>
		/// <param name="separator">String - separator.</param>
		/// <returns>String. Joined source list on provided args.</returns>
		public static string JoinString(this IEnumerable<string> source, string separator)
		{
			// The source is enumerated once into an array, and null elements are joined as empty
			// text.
			return string.Join(separator, System.Linq.Enumerable.ToArray(source));
		}

		/// <summary>
		/// Extended method
		/// Phormats string - replaces placeholders with the values.
		/// </summary>
		/// <param name="value">String to format.</param>
		/// <param name="args">Arguments passed to string.Format.</param>
		/// <returns>Result string.</returns>
		public static string Fmt(this string value, params Object[] args)
		{
			return string.Format(value, args);
		}

		/// <summary>
		/// Extended method
		/// Returns a substring of the specified string.
		/// </summary>
		/// <param name="value">String to process.</param>
		/// <param name="startIndex">Start index of the returned string.</param>
		/// <param name="length">Number of characters in the returned string.</param>
		/// <returns>Specified substring of the current string, or string.Empty if startIndex is greater than the current string's length.</returns>
		public static string Substr
			(this string value, int startIndex, int length = Int32.MaxValue)
		{
			// A start at or past the end gives an empty string instead of an exception. A null
			// value throws here on Length.
			if (startIndex >= value.Length) return string.Empty;

			// The length is clamped to the characters left. For example, "abcdef".Substr(4) and
			// "abcdef".Substr(4, 10) both give "ef".
			return value.Substring(startIndex, Math.Min(value.Length - startIndex, length));
		}

		/// <summary>
		/// Replaces characters that cannot be typed by keyboard
		/// </summary>
		/// <param name="value">Source string.</param>
		/// <returns>String: source without non-printable characters.</returns>
		public static string NormalizeString(this string value)
		{
			// Every character outside word characters, space and the listed punctuation becomes
			// one space, so the length never changes. Inside the class, ",-." is a range from
			// comma to period, which also covers the hyphen.
			const string REALIZED_SYMBOLS = @"[^\w #$%&'""()*+,-.\\/:;<=>?@[\]^_`{|}~]";
			return Regex.Replace(value, REALIZED_SYMBOLS, " ");
		}
	}
}
