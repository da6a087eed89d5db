/*
 * Tests XML signature checks and CRL reading, with key material made at run time by BouncyCastle:
 * a 2048-bit RSA key, a self-signed certificate and a CRL signed with the same key. Sign adds an
 * enveloped RSA-SHA256 signature over a small notification, with the certificate in KeyInfo. The
 * tests verify that signature when it sits inside the document and when it is kept in a separate
 * document. They also change a value to see verification fail, and read revoked serials from a CRL
 * file. Static fields are initialized in textual order, so Key, Issuer and Serial must stay
 * declared before Certificate, which uses them.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;
using Draveno.Stat.Signature;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using Xunit;

namespace OfflineApplication.Tests.Signature
{
    public class SignatureTests
    {
        private static readonly AsymmetricCipherKeyPair Key = MakeKey();
        private static readonly X509Name Issuer = new X509Name("CN=Test CA");
        // The high bit of the first byte is set, so the DER serial has a leading zero byte.
        private static readonly BigInteger Serial = BigInteger.ValueOf(0x8001);
        private static readonly X509Certificate2 Certificate = MakeCertificate();

        private static AsymmetricCipherKeyPair MakeKey()
        {
            var generator = new RsaKeyPairGenerator();
            generator.Init(new KeyGenerationParameters(new SecureRandom(), 2048));
            return generator.GenerateKeyPair();
        }

        /// <summary>
        /// Issuer and subject are the same name, so the certificate is self-signed. Its validity
        /// starts a day back, so it is already valid when the tests run. The DER bytes give an
        /// X509Certificate2 without a private key, which is why Sign takes the key from Key.
        /// </summary>
        private static X509Certificate2 MakeCertificate()
        {
            var generator = new X509V3CertificateGenerator();
            generator.SetSerialNumber(Serial);
            generator.SetIssuerDN(Issuer);
            generator.SetSubjectDN(Issuer);
            generator.SetNotBefore(DateTime.UtcNow.AddDays(-1));
            generator.SetNotAfter(DateTime.UtcNow.AddYears(1));
            generator.SetPublicKey(Key.Public);
            return new X509Certificate2(generator.Generate(new Asn1SignatureFactory("SHA256WITHRSA", Key.Private)).GetEncoded());
        }

        private static XmlDocument MakeNotification()
        {
            // PreserveWhitespace keeps the newline and indent as text nodes. The document
            // element's first child is therefore whitespace, and its next sibling is the report
            // element that a later test changes.
            var doc = new XmlDocument { PreserveWhitespace = true };
            doc.LoadXml("<notification>\n  <report id=\"0601001\">Принят</report>\n</notification>");
            return doc;
        }

        /// <summary>Enveloped signature of the whole document with the certificate in KeyInfo.</summary>
        private static XmlElement Sign(XmlDocument doc)
        {
            var rsa = RSA.Create();
            // The BouncyCastle private key is converted to .NET RSA parameters so that SignedXml
            // can sign with it.
            rsa.ImportParameters(DotNetUtilities.ToRSAParameters((RsaPrivateCrtKeyParameters)Key.Private));
            var signedXml = new SignedXml(doc) { SigningKey = rsa };
            signedXml.SignedInfo.SignatureMethod = SignedXml.XmlDsigRSASHA256Url;
            // An empty Uri references the whole document, and the enveloped transform leaves the
            // Signature element out of the digest. Appending the signature to the document
            // afterwards therefore keeps the digest valid.
            var reference = new Reference { Uri = "", DigestMethod = SignedXml.XmlDsigSHA256Url };
            reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
            signedXml.AddReference(reference);
            signedXml.KeyInfo.AddClause(new KeyInfoX509Data(Certificate));
            signedXml.ComputeSignature();
            return signedXml.GetXml();
        }

        [Theory]
        [InlineData(XmlSignerType.CryptoProNet)]
        [InlineData(XmlSignerType.WindowsCryptoAPI)]
        public void SignedXmlPassesVerifyAndFailsOnceAValueIsChanged(XmlSignerType signerType)
        {
            var doc = MakeNotification();
            // The signature is computed first, then imported into the document and appended under
            // the root.
            doc.DocumentElement.AppendChild(doc.ImportNode(Sign(doc), true));
            var signer = XmlSignerFactory.Create(signerType, String.Empty);
            string error, errStack;

            Assert.True(signer.Verify(XmlLoader.LoadSignedXml(doc, null), Certificate, out error, out errStack), error);

            // Changing the report text after signing changes the digest, so verification must
            // fail.
            doc.DocumentElement.FirstChild.NextSibling.InnerText = "Не принят";
            Assert.False(signer.Verify(XmlLoader.LoadSignedXml(doc, null), Certificate, out error, out errStack));
            // Only the WindowsCryptoAPI signer is required to explain the failure in error.
            if (signerType == XmlSignerType.WindowsCryptoAPI)
            {
                Assert.False(string.IsNullOrEmpty(error));
            }
        }

        [Fact]
        public void DetachedSignatureFileIsJoinedToTheDocumentAndChecked()
        {
            var doc = MakeNotification();
            var signature = new XmlDocument { PreserveWhitespace = true };
            // The signature is computed over doc but kept in its own document, and LoadSignedXml
            // joins the two before the check.
            signature.AppendChild(signature.ImportNode(Sign(doc), true));
            var signer = XmlSignerFactory.Create(XmlSignerType.WindowsCryptoAPI, String.Empty);
            string error, errStack;

            // No certificate given: the one in the signature's KeyInfo is used.
            Assert.True(signer.Verify(XmlLoader.LoadSignedXml(doc, signature, null), null, out error, out errStack), error);

            var unsigned = MakeNotification();
            var noSignature = new XmlDocument();
            noSignature.LoadXml("<Signature/>");
            // A document without a signature, and a Signature element with no content, are both
            // refused with ApplicationException.
            Assert.Throws<ApplicationException>(() => XmlLoader.LoadSignedXml(unsigned, null));
            Assert.Throws<ApplicationException>(() => XmlLoader.LoadSignedXml(unsigned, noSignature, null));
        }

        [Fact]
        public void CrlListsRevokedSerialNumbersWithTheFlagOfTheirFirstEntry()
        {
            var generator = new X509V2CrlGenerator();
            generator.SetIssuerDN(Issuer);
            generator.SetThisUpdate(DateTime.UtcNow.AddDays(-1));
            generator.SetNextUpdate(DateTime.UtcNow.AddDays(7));
            // The result holds one flag per serial, two in all. Each flag comes from that serial's
            // first entry: true for Serial, whose first reason is RemoveFromCrl, and false for
            // 0A01, whose first reason is KeyCompromise. The later RemoveFromCrl entry for 0A01
            // does not change its flag.
            generator.AddCrlEntry(Serial, DateTime.UtcNow.AddDays(-1), CrlReason.RemoveFromCrl);
            generator.AddCrlEntry(BigInteger.ValueOf(0x0A01), DateTime.UtcNow.AddDays(-1), CrlReason.KeyCompromise);
            generator.AddCrlEntry(BigInteger.ValueOf(0x0A01), DateTime.UtcNow.AddDays(-1), CrlReason.RemoveFromCrl);
            byte[] crl = generator.Generate(new Asn1SignatureFactory("SHA256WITHRSA", Key.Private)).GetEncoded();

            string file = Path.GetTempFileName();
            // The helper reads from a path, so the CRL goes to a temp file, which finally removes
            // even if an assertion fails.
            try
            {
                File.WriteAllBytes(file, crl);
                var revoked = CertificateHelper.GetRevocatedCertNumbersFromCRL(file);

                Assert.Equal(2, revoked.Count);
                // Looking up by Certificate.SerialNumber checks that the keys use the same hex
                // form as X509Certificate2.
                Assert.True(revoked[Certificate.SerialNumber]);
                Assert.False(revoked["0A01"]);
            }
            finally
            {
                File.Delete(file);
            }

            // Bytes that are not a CRL and a path that does not exist both throw
            // ApplicationException; for the missing file, the message includes the path.
            Assert.Throws<ApplicationException>(() => CertificateHelper.GetRevocatedCertNumbersFromCRL(new byte[] { 1, 2, 3 }));
            var missing = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".crl");
            Assert.Contains(missing, Assert.Throws<ApplicationException>(() => CertificateHelper.GetRevocatedCertNumbersFromCRL(missing)).Message);
        }
    }
}
