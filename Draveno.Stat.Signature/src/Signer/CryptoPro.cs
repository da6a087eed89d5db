namespace Draveno.Stat.Signature.Signer
{
    using System;
    using System.Xml;
    using System.Security.Cryptography.Xml;
    using System.Security.Cryptography.X509Certificates;

    /// <summary>
    /// Реализация подписания xml-документа с использованием библиотек составляющих продукта КриптоПро CSP
    /// </summary>
    class CryptoPro : IXmlSigner
    {
        /// <summary>
        /// Набор используемых в алгоритме значений констант
        /// </summary>
        private const string
            DIGEST_METHOD = "http://www.w3.org/2001/04/xmldsig-more#gostr3411",  // алгоритм хэширования ГОСТ Р 34.11-94
            SIGNATURE_METHOD = "http://www.w3.org/2001/04/xmldsig-more#gostr34102001-gostr3411"; // алгоритм подписания ГОСТ Р 34.10-2001

        /// <summary>
        /// Метод подписи заявки подписанной сертификатом переданным в качестве аргумента
        /// </summary>
        /// <param name="xmlDoc">Заявка, которую нужно подписать</param>
        /// <param name="cert">Выбранный пользователем сертификат для подписи</param>
        /// <returns>Документ xml, подписанный сертификатом</returns> 
        public XmlDocument Sign(XmlDocument xmlDoc, X509Certificate2 cert)
        {
            if (xmlDoc == null)
            {
                throw new System.ArgumentException("xmlDoc");
            }
            if (cert == null)
            {
                throw new System.ArgumentException("cert");
            }

            // инициализация подписываемого xml
            SignedXml signedXml = new SignedXml(xmlDoc);
            signedXml.SigningKey = cert.PrivateKey;
            signedXml.SignedInfo.SignatureMethod = SIGNATURE_METHOD;

            // добавление в подпись информации о сертификате
            KeyInfo keyInfo = new KeyInfo();
            keyInfo.AddClause(new KeyInfoX509Data(cert));
            signedXml.KeyInfo = keyInfo;

            // Наборы параментров, определяющих какая часть документа подписывается
            Reference reference = new Reference();
            // An empty Uri references the whole document that contains the signature.
            reference.Uri = "";
            reference.DigestMethod = DIGEST_METHOD;
            // подписывается только документ целиком
            XmlDsigEnvelopedSignatureTransform transformEnveloped = new XmlDsigEnvelopedSignatureTransform();
            // Excludes the Signature element from the digest, so appending it after
            // ComputeSignature does not change the signed content.
            reference.AddTransform(transformEnveloped);
            XmlDsigC14NTransform transformC14 = new XmlDsigC14NTransform();
            reference.AddTransform(transformC14);
            signedXml.AddReference(reference);

            // получение документа с подписью
            signedXml.ComputeSignature();
            XmlElement xmlDigitalSignature = signedXml.GetXml();

            // добавление подписи в документ
            xmlDoc.DocumentElement.AppendChild(xmlDoc.ImportNode(xmlDigitalSignature, true));
            return xmlDoc;
        }

        /// <summary>
        /// Метод проверки подписи
        /// </summary>
        /// <param name="signedXml">Подписанный xml-документ</param>
        /// <param name="cert">Сертификат, которым был подписан документ</param>
        /// <param name="error">Описание ошибки верификации</param>
        /// <param name="errStack">Стек ошибки верификации</param>
        /// <returns>Вернет true если подпись верна, false если документ или подпись были изменены</returns>
        public virtual bool Verify(SignedXml signedXml, X509Certificate2 cert, out string error, out string errStack)
        {
            try
            {
                // Always runs first so that error and errStack are assigned on every path, even
                // when the caller supplies cert.
                X509Certificate2 certificate = GetCertificate(signedXml, out error, out errStack);
                if (cert != null)
                    return signedXml.CheckSignature(cert, true);
                if (certificate != null)
                    return signedXml.CheckSignature(certificate, false);
                else
                    error = "Подпись не содержит сертификата";
            }
            catch (Exception ex)
            {
                // Any exception, such as a missing or malformed KeyInfo, is reported as a failed
                // check rather than thrown.
                error = ex.Message;
                errStack = ex.StackTrace;
            }
            return false;
        }

        /// <summary>
        /// Получение используемого при подписи сертификата
        /// </summary>
        internal X509Certificate2 GetCertificate(SignedXml signedXml, out string error, out string errStack)
        {
            error = String.Empty;
            errStack = String.Empty;
            X509Certificate2 cert = null;
            foreach (object key in signedXml.KeyInfo)
            {
                if (key is KeyInfoX509Data)
                {
                    // Only the first certificate of the first X509Data clause is used; any later
                    // clauses are ignored.
                    cert = (X509Certificate2)((KeyInfoX509Data)key).Certificates[0];
                    break;
                }
            }
            // Null when KeyInfo holds no X509Data clause.
            return cert;
        }

        /// <summary>
        /// Открывает форму выбора действительного сертификата из CMSTORE подключенных к системе
        /// </summary>
        public X509Certificate2 PromptCertificate()
        {
            X509Store CMSTORE = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            try
            {
                CMSTORE.Open(OpenFlags.ReadOnly);
                X509Certificate2Collection certs = X509Certificate2UI.SelectFromCollection(CMSTORE.Certificates,
                    "Выберите сертификат для подписи", "Выберите сертификат для подписи", X509SelectionFlag.SingleSelection);
                // A cancelled dialog returns an empty collection, which the caller receives as
                // null.
                if (certs.Count == 0)
                {
                    return null;
                }
                else
                {
                    return certs[0];
                }
            }
            finally
            {
                // Runs on every path, including the early null return.
                CMSTORE.Close();
            }
        }
    }
}
