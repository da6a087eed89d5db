using System;
using System.Reflection;
using System.Xml.Serialization;

namespace Draveno.Cyrovel.Velbevo.Reports.Formatters
{
	public static class XmlEnumAttributeHelper
	{
		#region Методы

		public static string GetValue(this Enum en)
		{
			// ToString returns a combined or numeric string for flag combinations and undefined
			// values, so the lookup finds no member and that string is returned instead.
			var memInfo = en.GetType().GetMember(en.ToString());
			if (memInfo != null && memInfo.Length > 0)
			{
				var attrs = memInfo[0].GetCustomAttributes(typeof(XmlEnumAttribute), false);
				if (attrs != null && attrs.Length > 0)
					return ((XmlEnumAttribute)attrs[0]).Name;
			}

			// ToString may name an alias of the value (a member without XmlEnum): the member of the
			// same value that has the attribute gives the name.
			foreach (var field in en.GetType().GetFields(BindingFlags.Public | BindingFlags.Static))
			{
				var attrs = field.GetCustomAttributes(typeof(XmlEnumAttribute), false);
				if (attrs.Length > 0 && Equals(field.GetValue(null), en))
					return ((XmlEnumAttribute)attrs[0]).Name;
			}

			return en.ToString();
		}

		#endregion
	}
}
