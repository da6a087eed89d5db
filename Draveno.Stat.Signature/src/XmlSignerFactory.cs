namespace Draveno.Stat.Signature
{
	using System;
	using Draveno.Stat.Signature.Signer;

	/// <summary>
	/// Создаёт провайдер подписания по выбранному типу
	/// </summary>
	public static class XmlSignerFactory
	{
		/// <summary>
		/// Возвращает провайдер подписания и проверки подписи
		/// </summary>
		/// <param name="signerType">Тип провайдера</param>
		/// <param name="parameters">Параметры провайдера (провайдеры этой сборки их не требуют)</param>
		/// <returns>Провайдер подписания</returns>
		public static IXmlSigner Create(XmlSignerType signerType, string parameters)
		{
			switch (signerType)
			{
				case XmlSignerType.CryptoProNet:
				case XmlSignerType.CryptoProNet2012:
					return new CryptoPro();
				case XmlSignerType.WindowsCryptoAPI:
					return new Ibs();
				default:
					throw new ArgumentOutOfRangeException("signerType", signerType, "Неизвестный тип провайдера подписания");
			}
		}
	}
}
