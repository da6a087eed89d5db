using System.Collections.Generic;
using JetBrains.Annotations;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Misc
{
	/// <summary>
	/// Фабрика для <see cref="Tuple{T1,T2}"/>.
	/// </summary>
	[PublicAPI]
	public static class Tuple
	{
		/// <summary>
		/// Создает экземляр кортежа.
		/// </summary>
		/// <typeparam name="T1">Тип первого объекта кортежа.</typeparam>
		/// <typeparam name="T2">Тип второго объекта кортежа.</typeparam>
		/// <param name="item1">Первый объект кортежа.</param>
		/// <param name="item2">Второй объект кортежа.</param>
		/// <returns>Созданный кортеж из двух объектов.</returns>
		public static Tuple<T1, T2> Create<T1, T2>(T1 item1, T2 item2)
		{
			return new Tuple<T1, T2>(item1, item2);
		}
	}

	/// <summary>
	/// Кортеж (состав двух объектов, возможно разного типа).
	/// </summary>
	/// <typeparam name="T1">Тип первого объекта.</typeparam>
	/// <typeparam name="T2">Тип второго объекта.</typeparam>
	[PublicAPI]
	public class Tuple<T1, T2> 
	{
		/// <summary>
		/// Cached default comparers use IEquatable&lt;T&gt; when the type provides it, otherwise
		/// object.Equals; two nulls compare equal.
		/// </summary>
		private static readonly IEqualityComparer<T1> Item1Comparer = EqualityComparer<T1>.Default;
		private static readonly IEqualityComparer<T2> Item2Comparer = EqualityComparer<T2>.Default;

        /// <summary>
        /// Первый объект кортежа.
        /// </summary>
        public T1 Item1 { get; private set; }
		
        /// <summary>
        /// Второй объект кортежа.
        /// </summary>
        public T2 Item2 { get; private set; }

		/// <summary>
		/// Создает экземпляр кортежа.
		/// </summary>
		/// <param name="item1">Первый объект кортежа.</param>
		/// <param name="item2">Второй объект кортежа.</param>
		public Tuple(T1 item1, T2 item2)
		{
			Item1 = item1;
			Item2 = item2;
		}

		/// <summary>
		/// Вычисляет код объекта.
		/// </summary>
		/// <returns>Код.</returns>
		/// <remarks>См. также <see cref="object.GetHashCode()"/>.</remarks>
		public override int GetHashCode()
		{
			int hash = 0;

			if (null != Item1)
			{
				hash = Item1Comparer.GetHashCode(Item1);
			}

			if (null != Item2)
			{
				// Shifting before XOR makes (a, b) and (b, a) usually hash differently when both
				// types match. A null item adds nothing, so (null, x) hashes the same as x alone.
				hash = ((hash << 3) ^ Item2Comparer.GetHashCode(Item2));
			}

			return hash;
		}

		/// <summary>
		/// Сравнивает кортежи.
		/// </summary>
		/// <param name="obj">Кортеж, с которым производится сравнение текущего.</param>
		/// <returns><c>true</c>, если кортежы равны.</returns>
		/// <remarks>
		/// <para>См. также <see cref="object.Equals(object)"/>.</para>
		/// </remarks>
		public override bool Equals(object obj)
		{
			Tuple<T1, T2> tpl = obj as Tuple<T1, T2>;

			if (null == tpl)
			{
				return false;
			}

			// Only Item1 and Item2 take part, so Item3 and Item4 of derived tuples never affect
			// equality.
			return Item1Comparer.Equals(Item1, tpl.Item1) &&
			       Item2Comparer.Equals(Item2, tpl.Item2);
		}
	}

	[PublicAPI]
	public class Tuple<T1, T2, T3> : Tuple<T1, T2>
	{
		public Tuple(T1 item1, T2 item2, T3 item3)
			: base(item1, item2)
		{
			Item3 = item3;
		}

		/// <summary>
		/// Unlike Item1 and Item2, this is publicly settable and takes no part in Equals or
		/// GetHashCode.
		/// </summary>
		public T3 Item3 { get; set; }
	}

	[PublicAPI]
	public class Tuple<T1, T2, T3, T4> : Tuple<T1, T2, T3>
	{
		public Tuple(T1 item1, T2 item2, T3 item3, T4 item4)
			: base(item1, item2, item3)
		{
			Item4 = item4;
		}

		public T4 Item4 { get; set; }
	}
}
