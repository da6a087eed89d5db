// Стоит вместо: подпись уведомлений сертификатом ТОГС (тестовый сертификат RSA, создаётся в папке сервера).
using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Xml;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;

namespace IntegrationServer
{
    /// <summary>
    /// Подписывает XML ключом тестового сертификата ТОГС (togs.cer и togs.key.xml в папке сервера).
    /// </summary>
    public class TogsSigner
    {
        private readonly RSA _key;

        /// <summary>
        /// Сертификат ТОГС (DER).
        /// </summary>
        public byte[] Certificate { get; private set; }

        public TogsSigner(string folder)
        {
            string certFile = Path.Combine(folder, "togs.cer");
            string keyFile = Path.Combine(folder, "togs.key.xml");
            if (!File.Exists(certFile) || !File.Exists(keyFile))
            {
                Create(certFile, keyFile);
            }
            Certificate = File.ReadAllBytes(certFile);
            _key = new RSACryptoServiceProvider();
            _key.FromXmlString(File.ReadAllText(keyFile));
        }

        private static void Create(string certFile, string keyFile)
        {
            var generator = new RsaKeyPairGenerator();
            generator.Init(new KeyGenerationParameters(new SecureRandom(), 2048));
            AsymmetricCipherKeyPair pair = generator.GenerateKeyPair();

            var name = new X509Name("CN=Test TOGS");
            var certificateGenerator = new X509V3CertificateGenerator();
            certificateGenerator.SetSerialNumber(BigInteger.ValueOf(DateTime.UtcNow.Ticks));
            certificateGenerator.SetIssuerDN(name);
            certificateGenerator.SetSubjectDN(name);
            certificateGenerator.SetNotBefore(DateTime.UtcNow.AddDays(-1));
            certificateGenerator.SetNotAfter(DateTime.UtcNow.AddYears(10));
            certificateGenerator.SetPublicKey(pair.Public);
            File.WriteAllBytes(certFile, certificateGenerator.Generate(new Asn1SignatureFactory("SHA256WITHRSA", pair.Private)).GetEncoded());

            using (var rsa = new RSACryptoServiceProvider())
            {
                rsa.ImportParameters(DotNetUtilities.ToRSAParameters((RsaPrivateCrtKeyParameters)pair.Private));
                File.WriteAllText(keyFile, rsa.ToXmlString(true));
            }
        }

        /// <summary>
        /// Возвращает отдельный файл подписи (корень - ds:Signature) документа <paramref name="xml"/>:
        /// подпись всего документа с преобразованием enveloped, как её проверяет программа, добавив узел в корень документа.
        /// </summary>
        public byte[] Sign(byte[] xml)
        {
            var document = new XmlDocument { PreserveWhitespace = true, XmlResolver = null };
            document.Load(new MemoryStream(xml));

            var signedXml = new SignedXml(document) { SigningKey = _key };
            signedXml.SignedInfo.SignatureMethod = SignedXml.XmlDsigRSASHA256Url;
            var reference = new Reference { Uri = "", DigestMethod = SignedXml.XmlDsigSHA256Url };
            reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
            signedXml.AddReference(reference);
            signedXml.KeyInfo.AddClause(new KeyInfoX509Data(new X509Certificate2(Certificate)));
            signedXml.ComputeSignature();

            var signature = new XmlDocument();
            signature.AppendChild(signature.ImportNode(signedXml.GetXml(), true));
            return Encoding.UTF8.GetBytes(signature.OuterXml);
        }
    }
}
