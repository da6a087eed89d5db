using System.Collections.Generic;

namespace Draveno.Cyrovel.Velbevo.DalmeVia.Grammars.Runtime.Types {
	/// <summary>
	/// Класс списка значений - аналог List
	/// </summary>
	public class ValueList : List<string> {
		public override string ToString() {
			// Joins the values with commas, for display.
			return string.Join(",", ToArray());
		}
	}
}
