namespace Draveno.Stat.Signature
{
	using System;
	using System.Collections.Generic;
	using System.Net;
	using System.Text;

	/// <summary>
	/// Загружает список отозванных сертификатов из УЦ
	/// </summary>
	public static class CertifyingCenterWebClient
	{
		/// <summary>
		/// Пытается выделить массив байт, представленный в кодировке base64 из строки
		/// Если закодированный массив найден, то его декодирует в исходны массив байтов, записывает его в decoded и возвращает true
		/// Если нет - возвращает false
		/// </summary>
		/// <param name="encoded">Массив байтов, начиная начала и конца которого может содержаться содержаться закодированный с помощью base64 массив</param>
		/// <param name="decoded">Исходный массив байтов</param>
		/// <returns>Проверяет закодирован ли массив байтов с помощью base64</returns>
		private static bool TryDecodeBase64(byte[] encoded, out byte[] decoded)
		{
			decoded = null;
			try
			{
				string str = Encoding.ASCII.GetString(encoded);
				// Both markers are matched ignoring case. Without them the method returns false,
				// and the caller passes the downloaded bytes on unchanged.
				if (!str.ToUpper().Contains("BEGIN X509 CRL"))
				{
					return false;
				}

				if (!str.ToUpper().Contains("END X509 CRL"))
				{
					return false;
				}

				str = str.Replace("\\r\\n", "").Replace("\\n", "");
				// Positions are found with exact case. If a marker only occurs in another case,
				// IndexOf gives -1, end falls below begin, and the method returns false.
				int begin = str.IndexOf("BEGIN X509 CRL") + "BEGIN X509 CRL".Length;
				int end = str.IndexOf("END X509 CRL");
				if (end < begin)
				{
					return false;
				}

				var base64 = str.Substring(begin, end - begin).Trim('-', '\r', '\n', ' ', '\t');

				if (string.IsNullOrEmpty(base64))
				{
					return false;
				}

				// A decoding error is caught below, so any failure leaves decoded null and returns
				// false.
				decoded = Convert.FromBase64String(base64);
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// Возвращает номера отозванных сертификатов выпустивших УЦ без настроек прокси
		/// </summary>
		/// <param name="uri">Url УЦ</param>
		/// <returns>Коллекция с номерами отозванных сертификатов</returns>
		public static Dictionary<string, bool> DownloadRevokedCertificateNumbers(string uri)
		{
			// Without proxy settings, the request goes out with the default credentials of the
			// current security context.
			return DownloadRevokedCertificateNumbers(uri, null);
		}

		/// <summary>
		/// Возвращает номера отозванных сертификатов выпустивших УЦ
		/// </summary>
		/// <param name="uri">Url УЦ с которого необходимо скачать CRL</param>
		/// <param name="proxySettings">Настройки для прокси сервера</param>
		/// <returns>Коллекция с номерами отозванных сертификатов</returns>
		public static Dictionary<string, bool> DownloadRevokedCertificateNumbers(string uri, ProxySettings proxySettings)
		{
			var client = new WebClient();

			if (proxySettings != null)
			{
				// The second argument makes local addresses bypass the proxy.
				var proxy = new WebProxy("http://" + proxySettings.Address.Trim() + ":" + proxySettings.Port, true);

				if (!string.IsNullOrEmpty(proxySettings.UserName))
				{
					var proxyCredentials = new NetworkCredential
					{
						UserName = proxySettings.UserName,
						Password = proxySettings.Password
					};

					if (!string.IsNullOrEmpty(proxySettings.Domain))
					{
						proxyCredentials.Domain = proxySettings.Domain;
					}

					proxy.Credentials = proxyCredentials;
				}
				else
				{
					// With no proxy user name, the default credentials go to the target server,
					// not to the proxy.
					client.Credentials = CredentialCache.DefaultCredentials;
				}

				client.Proxy = proxy;
			}
			else
			{
				client.Credentials = CredentialCache.DefaultCredentials;
			}

			// Download errors are not caught here and reach the caller unwrapped.
			var crl = client.DownloadData(uri);

			byte[] decodedCRL;
			if (TryDecodeBase64(crl, out decodedCRL))
			{
				crl = decodedCRL;
			}

			return CertificateHelper.GetRevocatedCertNumbersFromCRL(crl);
		}
	}
}
