/*
 * Orders row keys by ordinal comparison of their parts, where a part i above 0 counts only when
 * flag i-1 of SpecificFilter is set; RawMatrix uses it to sort grouped rows.
 */
using System;
using System.Collections.Generic;

namespace Draveno.Cyrovel.Velbevo.DalmeVia.Grammars.Runtime.Types
{
	/// <summary>
	/// Класс для сравнения строк матриц по условию
	/// </summary>
	public class SpecificComparer : IComparer<string[]>
	{
		public int Length;
		public bool[] SpecificFilter;
		public bool WithRowNumbers;

		public int Compare(string[] x, string[] y)
		{
			var length = Length;
			if (length == 0)
			{
				length = Math.Min(x.Length, y.Length);
			}
			if (x.Length == y.Length &&  x.Length < length)
			{
				length = x.Length;
			}
			if (x.Length >= length && y.Length >= length)
			{
				// Part 0 is compared only for one-part keys or when WithRowNumbers is set.
				for (var i = (length == 1 || WithRowNumbers) ? 0 : 1; i < length; i++)
				{
					if(i >= 1 && !SpecificFilter[i-1])
					{
						continue;
					}
					var t = string.CompareOrdinal(x[i], y[i]);
					if (t != 0)
					{
						return t;
					}
				}
				return 0;
			}

			// If a key is shorter than Length, the keys are equal when both have several parts and
			// no shared part is filtered; otherwise the shorter key sorts first.
			var cmp = false;
			if (Math.Min(x.Length, y.Length) > 1)
			{
				cmp = true;
				for (var i = 1; i < Math.Min(x.Length, y.Length); i++)
				{
					if (SpecificFilter[i-1])
					{
						cmp = false;
						break;
					}
				}
			}
			return cmp ? 0 : x.Length - y.Length;
		}
	}
}
