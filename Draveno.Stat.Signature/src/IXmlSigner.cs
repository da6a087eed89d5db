namespace Draveno.Stat.Signature
{
    using System.Xml;
    using System.Security.Cryptography.X509Certificates;

    /// <summary>
    /// Выбор провайдера подписания
    /// </summary>
    public enum XmlSignerType
    {
        /// <summary>
        /// CryptoPro.Net
        /// </summary>
        CryptoProNet,
        /// <summary>
        /// CryptoPro.Net2012
        /// </summary>
        CryptoProNet2012,
        /// <summary>
        /// Microsoft windows cryptoapi
        /// </summary>
        WindowsCryptoAPI
    }

    /// <summary>
    /// Набор методов подписи и верификации подписанных документов
    /// </summary>
    public interface IXmlSigner
    {

        /// <summary>
        /// Метод подписи документа выбранным сертификатом
        /// </summary>
        /// <param name="xmlDoc">Документ</param>
        /// <param name="cert">Сертификат</param>
        /// <returns>Подписанный документ</returns>
        XmlDocument Sign(XmlDocument xmlDoc, X509Certificate2 cert);

        /// <summary>
        /// Метод проверки подписи документа
        /// </summary>
        /// <param name="signedXml">Подписанный документ</param>
        /// <param name="cert">Сертификат</param>
        /// <param name="error">Ошибки</param>
        /// <param name="errStack">Стек ошибки</param>
        /// <returns>Результат проверки подписи</returns>
        bool Verify(System.Security.Cryptography.Xml.SignedXml signedXml, X509Certificate2 cert, out string error, out string errStack);

        /// <summary>
        /// Метод показа формы выбора личного сертификата для подписи
        /// </summary>
        /// <returns>Возвращает выбранный сертификат</returns>
        X509Certificate2 PromptCertificate();
    }
}
