/*
 * Signs and verifies XML documents through the IBSCyrovelXmlSigner signer and verifier classes,
 * and hands certificate selection to CryptoPro. Signing sends the serialized document and the
 * certificate thumbprint to the signer and parses the returned text into a new document.
 * Verification first settles on a certificate. It then writes that certificate to a temporary file
 * under its short Win32 path and passes the whole owning document plus that path to the verifier.
 * Sign reports failures by throwing, while Verify reports them through its out parameters and a
 * false result.
 */
using System;
using System.Text;
using System.IO;
using System.Xml;
using System.Diagnostics;
using System.Security.Cryptography.Xml;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using System.Runtime.InteropServices;

namespace Draveno.Stat.Signature.Signer
{
    /// <summary>
    /// Класс для работы с ЭЦП
    /// </summary>
    internal class Ibs: IXmlSigner
    {
        /// <summary>
        /// Получение короткого пути файла в Win32
        /// </summary>
        /// <param name="path">Исходный путь</param>
        /// <param name="shortPath">Результирующий путь</param>
        /// <param name="shortPathLength">Длина результирующего пути</param>
        /// <returns>Результат выполнения процедуры</returns>
        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        private static extern int GetShortPathName([MarshalAs(UnmanagedType.LPTStr)]string path, [MarshalAs(UnmanagedType.LPTStr)]StringBuilder shortPath, int shortPathLength);

        #region Реализация IXmlSigner

        /// <summary>
        /// Подпись Xml-документа
        /// </summary>
        /// <param name="xmlDoc">Подписываемый документ</param>
        /// <param name="cert">Сертификат на последовательности</param>
        /// <returns></returns>
        public XmlDocument Sign(XmlDocument xmlDoc, X509Certificate2 cert)
        {
            // Missing arguments are rejected before any signer object is created.
            if (xmlDoc == null)
            {
                throw new ArgumentException("xmlDoc");
            }

            if (cert == null)
            {
                throw new ArgumentException("cert");
            }

            // Подписание
            IBSCyrovelXmlSigner.CMSXmlSignerClass signer = new IBSCyrovelXmlSigner.CMSXmlSignerClass();
            // Only the thumbprint of cert is used: the signer looks the certificate up in the "My"
            // store. Success is judged by the signer's last error code rather than by the returned
            // text, so a nonzero code becomes an exception carrying the signer's message.
            string signedText = signer.SignWithCertStorePass(xmlDoc.OuterXml, "My", cert.Thumbprint, null);
            if (signer.SignGetLastErrorCode() != 0)
                throw new Exception("Ошибка при получении подписи: " + signer.SignGetLastError());

            XmlDocument signedXmlDoc;
            // Whitespace is preserved so the loaded document keeps the signed text as returned.
            signedXmlDoc = new XmlDocument() { PreserveWhitespace = true };
            signedXmlDoc.LoadXml(signedText);
            return signedXmlDoc;
        }

        /// <summary>
        /// Проверка ЭЦП
        /// </summary>
        /// <param name="signedXml">Подписанный документ</param>
        /// <param name="cert">Сертификат на последовательности</param>
        /// <param name="error">Ошибка при проверке</param>
        /// <param name="errStack">Список ошибок</param>
        /// <returns>Результат валидации подписи документа</returns>
        public bool Verify(SignedXml signedXml, X509Certificate2 cert, out string error, out string errStack)
        {
            try
            {
                // Both out values start empty, so a successful check with no verifier error leaves
                // them empty.
                error = String.Empty;
                errStack = String.Empty;

                // A passed certificate takes precedence, and the loop then changes nothing;
                // otherwise the first certificate of the first X509 clause in KeyInfo is used.
                X509Certificate2 certificate = cert;
                // Поиск реального (ключевого) сертификата среди сертификатов, если он не передан
                foreach (var element in signedXml.KeyInfo)
                {
                    if (certificate == null && element is KeyInfoX509Data)
                    {
                        // If no such clause or certificate exists, the exception raised here or at
                        // the later RawData access is handled by the catch, and the method returns
                        // false.
                        certificate = (X509Certificate2)((KeyInfoX509Data)element).Certificates[0];
                        break;
                    }
                }

                // The verifier reads the certificate from a file, so the temp path is converted to
                // its short form in a 255-character buffer, and that form replaces the path.
                StringBuilder shortFileNameText = new StringBuilder(255);
                string tempFileName = Path.GetTempFileName();
                GetShortPathName(tempFileName, shortFileNameText, shortFileNameText.Capacity);
                tempFileName = shortFileNameText.ToString();
                // Reading the raw bytes as ASCII detects PEM text. When the marker is found, the
                // header, footer and CRLFs are stripped and the Base64 is decoded to binary.
                // Otherwise the bytes are written unchanged.
                string certData = System.Text.Encoding.ASCII.GetString(certificate.RawData);
                if (certData.IndexOf("BEGIN CERTIFICATE") != -1)
                {
                    certData = certData.Replace("-----BEGIN CERTIFICATE-----", "").Replace("-----END CERTIFICATE-----", "").Replace("\r\n", "");
                    File.WriteAllBytes(tempFileName, Convert.FromBase64String(certData));
                }
                else
                {
                    File.WriteAllBytes(tempFileName, certificate.RawData);
                }

                XmlElement el = signedXml.GetXml();
                // A signature element with no owning document yields false with a message, and
                // errStack stays empty.
                if (el.OwnerDocument == null)
                {
                    error = "Невозможно проверить подпись: отсутствует тело документа";
                    return false;
                }

                IBSCyrovelXmlSigner.CMSXmlVerifierClass verifier = new IBSCyrovelXmlSigner.CMSXmlVerifierClass();
                // The entire owning document is verified, not just the Signature element.
                bool verifyResult = verifier.VerifyUsingCertFile(el.OwnerDocument.OuterXml, tempFileName);
                // Если проверка возвратила ошибку, то получить ее
                if (verifier.SignGetLastErrorCode() != 0)
                {
                    // Error text and stack are read only for a nonzero code, and verifyResult is
                    // returned either way.
                    error = verifier.SignGetLastError();
                    errStack = verifier.SignGetLastErrorStack();
                }
                return verifyResult;
            }
            catch (Exception ex)
            {
                // Any exception, whether from certificate lookup, file access or the verifier, is
                // reported through the outs.
                error = ex.Message;
                errStack = ex.StackTrace;
            }
            return false;
        }

        /// <summary>
        /// Открывает форму выбора личного сертификата для подписи
        /// </summary>
        /// <returns>Выбранный сертификат</returns>
        public X509Certificate2 PromptCertificate()
        {
            return new CryptoPro().PromptCertificate();
        }
        #endregion
    }
}
