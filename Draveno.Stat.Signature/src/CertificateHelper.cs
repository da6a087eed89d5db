namespace Draveno.Stat.Signature
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using SBCRL;
	using SBUtils;

	/// <summary>
	/// Содержит методы для работы с сертификатами
	/// </summary>
	public static class CertificateHelper
	{
		// Временный ключ лицензии
		private const string LICENSE_KEY = "YOUR_SECUREBLACKBOX_LICENSE_KEY";

		/// <summary>
		/// Инициализация
		/// </summary>
		static CertificateHelper()
		{
			// Регистрируем лицензию для работы с компонентов /s/box
			SBUtils.__Global.SetLicenseKey(LICENSE_KEY);
		}

		/// <summary>
		/// Получаем из переданного файла CRL список сертификатов, которые были отозваны
		/// </summary>
		/// <param name="crlFilePath">Путь к файлу CRL</param>
		/// <returns>Список с информацией об отозванных сертификатах</returns>
		public static Dictionary<string, bool> GetRevocatedCertNumbersFromCRL(string crlFilePath)
		{
			// A missing file is reported before any read, and the path is included in the message.
			if (!File.Exists(crlFilePath))
			{
				throw new ApplicationException("Не найден файл " + crlFilePath);
			}

			try
			{
				// Load errors from the byte overload arrive as ApplicationException and are
				// wrapped again with the path. I/O errors from the read itself are not
				// ApplicationException and pass through unwrapped.
				return GetRevocatedCertNumbersFromCRL(File.ReadAllBytes(crlFilePath));
			}
			catch (ApplicationException exc)
			{
				throw new ApplicationException("Ошибка загрузки crl из файла " + crlFilePath, exc);
			}
		}

		/// <summary>
		/// Получаем из переданного файла CRL список сертификатов, которые были отозваны
		/// </summary>
		/// <param name="crlData">Тело CRL</param>
		/// <returns>Список с информацией об отозванных сертификатах</returns>
		public static Dictionary<string, bool> GetRevocatedCertNumbersFromCRL(byte[] crlData)
		{
			try
			{
				// Keys are serial numbers in hex. Each value is the RemoveFromCRL flag of that
				// entry's reason code.
				var result = new Dictionary<string, bool>();
				var certificateList = new TElCertificateRevocationList();
				int loadResult = certificateList.LoadFromBuffer(crlData);

				// A non-zero load result is thrown here and then wrapped by the catch below, so
				// callers always get an ApplicationException.
				if (loadResult != 0)
				{
					throw new ApplicationException("Не удалось загрузить crl. Результат загрузки " + loadResult);
				}

				var revokedItems = ExtractCertificateItems(certificateList);
				foreach (var item in revokedItems)
				{
					string certNumber = ConvertSerialNumberArrayToString(item.SerialNumber);

					// Если сертификата с таким серийным номером еще нет в списке, добавим его туда
					if (!result.ContainsKey(certNumber))
					{
						// For a repeated serial number, the flag of the first entry is kept.
						result.Add(certNumber, item.Extensions.ReasonCode.RemoveFromCRL);
					}
				}

				return result;
			}
			catch (Exception exc)
			{
				throw new ApplicationException("Ошибка загрузки crl.", exc);
			}
		}

		/// <summary>
		/// Преобразование серийного номера из массива байтов в строку
		/// </summary>
		/// <param name="serialNumberArray">Массив байтов</param>
		/// <returns>Преобразованный серийный номер</returns>
		public static string ConvertSerialNumberArrayToString(byte[] serialNumberArray)
		{
			// Each byte becomes two uppercase hex digits, in array order and with no separators:
			// {0x0A, 0xFF, 0x01} gives "0AFF01". An empty array gives an empty string.
			string result = string.Empty;

			for (var i = 0; i < serialNumberArray.Length; i++)
			{
				string byteAsHexString = Convert.ToString(serialNumberArray[i], 16).ToUpper();
				result += (byteAsHexString.Length > 1) ? byteAsHexString : byteAsHexString.Insert(0, "0");
			}

			return result;
		}

		/// <summary>
		/// Возвращает все отмененные сертификаты из указанного списка отзыва.
		/// </summary>
		/// <param name="crList">Список отзыва сертификатов.</param>
		/// <returns>Массив с отменёнными сертификатами.</returns>
		/// <exception cref="ApplicationException">Возникла ошибка при получении информации из crList.</exception>
		public static TElRevocationItem[] ExtractCertificateItems(TElCertificateRevocationList crList)
		{
			List<TElRevocationItem> result = new List<TElRevocationItem>();

			try
			{
				// An empty list yields an empty array. Any failure while reading items is rethrown
				// as ApplicationException.
				for (int i = 0; i < crList.Count; i++)
				{
					result.Add(crList.get_Items(i));
				}
			}
			catch (Exception ex)
			{
				throw new ApplicationException("Ошибка при получении отозванных сертификатов из списка CRL.", ex);
			}

			return result.ToArray();
		}
	}
}
