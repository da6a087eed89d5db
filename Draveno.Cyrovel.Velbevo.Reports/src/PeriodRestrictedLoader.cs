using System;

namespace Draveno.Cyrovel.Velbevo.Reports
{
	/// <summary>
	/// Загрузчик справочников за определённый период
	/// </summary>
	public class PeriodRestrictedLoader : IDictionaryLoader
	{
		#region IDictionaryLoader Members

		/// <summary>
		/// Метод, определяющий, должен ли загружаться заданный справочник
		/// </summary>
		/// <param name="id">Идентификатор справочника</param>
		/// <returns>true, если загружать</returns>
		public bool MustBeLoaded(string id)
		{
			// The comparison ignores case, so "S_MES" also loads.
			return String.Compare(id, "s_time", true) == 0  // почасовка
				|| String.Compare(id, "s_mes", true) == 0;  // месяц
		}

		/// <summary>
		/// Метод, запаковывающий загруженный справочник
		/// </summary>
		/// <param name="sourceData">Исходные данные</param>
		/// <returns>Запакованные данные</returns>
		public byte[] Pack(byte[] sourceData)
		{
			// No packing is done; the same array is returned, so callers share it with the source.
			return sourceData;
		}

		/// <summary>
		/// Метод, распаковывающий загруженный справочник
		/// </summary>
		/// <param name="compressedData">Запакованные данные</param>
		/// <returns>Распакованные данные</returns>
		public byte[] Unpack(byte[] compressedData)
		{
			// Returns the same array untouched, mirroring Pack.
			return compressedData;
		}

		#endregion
	}
}
