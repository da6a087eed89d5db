// Стоит вместо: SecureBlackbox, пространство SBUtils (только члены, которые вызывает CertificateHelper из Draveno.Stat.Signature).
namespace SBUtils
{
	/// <summary>
	/// Общие функции библиотеки
	/// </summary>
	public static class __Global
	{
		/// <summary>
		/// Регистрация ключа лицензии. Замена ничего не регистрирует и ничего не открывает.
		/// </summary>
		/// <param name="key">Ключ лицензии</param>
		public static void SetLicenseKey(string key)
		{
		}
	}
}
