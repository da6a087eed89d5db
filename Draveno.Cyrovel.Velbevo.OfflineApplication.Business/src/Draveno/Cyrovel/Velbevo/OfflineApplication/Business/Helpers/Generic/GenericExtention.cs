using System;
using System.Linq;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Helpers.Generic
{
	/// <summary>
	/// Extended methods for the object class
	/// </summary>
	public static class GenericExtention
	{
        /// <summary>
		/// Проверяет, содержится ли данное значение в указанных элементах "списка".
		/// </summary>
		/// <typeparam name="T">Класс объекта в списке.</typeparam>
		/// <param name="value">Value to find.</param>
		/// <param name="list">List of the elements.</param>
		/// <returns>true if list contains specified value, otherwise false</returns>
        public static bool In<T>(this T value, params T[] list) where T : IEquatable<T>
        {
            // Equals is called on each list element, so a null element throws. An empty list gives
            // false.
            return list.Any(x => x.Equals(value));
        }
	}
}
