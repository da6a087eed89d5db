using System;
using System.Collections;
using System.Reflection;
using System.Collections.Generic;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Misc
{
	public static class EnumHelper
	{
		/// <summary>
		/// A custom value-to-string converter function.
		/// </summary>
		public static string GetUiText(this Enum value)
		{
		    if (value == null)
		        throw new ArgumentNullException("value");

			// The value must be a single named member. GetField finds no field for a combined or
			// undefined value.
			String valueStr = value.ToString();
		    var attributes =
		            (EnumCaptionAttribute[]) value.GetType().GetField(valueStr).GetCustomAttributes(typeof(EnumCaptionAttribute), false);

		    // Only the first caption attribute is used; a member without one shows its name.
		    if (attributes != null && attributes.Length > 0)
		        return attributes[0].UiText;
		    
			return valueStr;
		}


        public static List<KeyValuePair<int, string>> GetDropDownDataSourse(Type enumType)
        {
            if (enumType == null)
                throw new ArgumentNullException("enumType");

            var list = new List<KeyValuePair<int, string>>();
            foreach (var value in Enum.GetValues(enumType))
            {
                // Unboxing with (int) works only for int-based enums; other underlying types throw
                // InvalidCastException.
                list.Add(new KeyValuePair<int, string>((int) value, GetUiText((Enum) value)));
            }

            return list;
        }



        /// <summary>
        /// Converts a UI-friendly text value to an Enum value.
        /// </summary>
        public static Enum GetEnumByAttribute(Type enumType, string uiText)
        {
            if (uiText == null)
                throw new ArgumentNullException("uiText"); 
            
            // Matching is exact and case-sensitive. The first field whose caption matches wins,
            // and null is returned when none matches.
            foreach (var fi in enumType.GetFields())
            {
                foreach (EnumCaptionAttribute att in fi.GetCustomAttributes(typeof(EnumCaptionAttribute), false))
                {
                    if (att.UiText.Equals(uiText))
                        return (Enum)Enum.Parse(enumType, fi.Name);
                }
            }

            return null;
        }


		/// <summary>
		/// Converts the Enumeration type to an IList interface implementation for use in WinForms control binding.
		/// This uses the GetUiText method on this class to return a friendlier text representation.
		/// </summary>
		public static IList ToList(Type type)
		{
		    if (type == null)
                throw new ArgumentNullException("type");

			// Captions are listed in the order Enum.GetValues returns them, sorted by underlying
			// value.
			ArrayList list = new ArrayList();

            foreach (var value in Enum.GetValues(type))
			{
				list.Add(GetUiText((Enum)value));
			}

			return list;
		}
	}
}
