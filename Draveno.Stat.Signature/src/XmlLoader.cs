/*
 * Builds a SignedXml from a document whose dsig:Signature sits directly under the root, or comes
 * from a separate document and is first appended under the root. If a certificate is given, its
 * public key becomes the SigningKey.
 */
namespace Draveno.Stat.Signature
{
	using System;
	using System.Security.Cryptography.X509Certificates;
	using System.Security.Cryptography.Xml;
	using System.Xml;

	/// <summary>
	/// Загружает XML с электронной подписью
	/// </summary>
	public static class XmlLoader
	{
		public static SignedXml LoadSignedXml(XmlDocument doc, X509Certificate2 cert)
		{
			if (doc.DocumentElement == null)
				throw new ArgumentNullException("doc", "передан пустой документ");

			XmlNamespaceManager nsmgr = new XmlNamespaceManager(doc.NameTable);
			nsmgr.AddNamespace("dsig", "http://www.w3.org/2000/09/xmldsig#");
			// The relative path matches only Signature elements that are direct children of the
			// root, and only the first is loaded.
			XmlNodeList signatures = doc.DocumentElement.SelectNodes("dsig:Signature", nsmgr);
			if (signatures == null || signatures.Count == 0)
				throw new ApplicationException("Не найден узел подписи в отчёте");

			var signedXml = new SignedXml(doc);
			if (cert != null)
			{
				signedXml.SigningKey = cert.PublicKey.Key;
			}
			signedXml.LoadXml((XmlElement)signatures[0]);
			return signedXml;
		}

		public static SignedXml LoadSignedXml(XmlDocument document, XmlDocument signature, X509Certificate2 cert)
		{
			if (document.DocumentElement == null)
				throw new ArgumentNullException("document", "передан пустой документ");

			XmlNamespaceManager nsmgr = new XmlNamespaceManager(signature.NameTable);
			nsmgr.AddNamespace("dsig", "http://www.w3.org/2000/09/xmldsig#");
			// Evaluated on the document node, so this matches only when the root element of
			// signature is itself dsig:Signature.
			XmlNodeList signatures = signature.SelectNodes("dsig:Signature", nsmgr);
			if (signatures == null || signatures.Count == 0)
				throw new ApplicationException("Не найден узел подписи в файле");

			// Importing gives the node the target document as owner, which AppendChild requires;
			// the caller's document is changed by the append.
			XmlNode node = document.ImportNode(signatures[0], true);
			document.DocumentElement.AppendChild(node);
			var signedXml = new SignedXml(document);
			if (cert != null)
			{
				signedXml.SigningKey = cert.PublicKey.Key;
			}
			signedXml.LoadXml((XmlElement)node);
			return signedXml;
		}
	}
}
