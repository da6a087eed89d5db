// Стоит вместо: COM-библиотека IBS подписи и проверки XML (CMSXmlSigner/CMSXmlVerifier), работа передана System.Security.Cryptography.Xml.
namespace IBSCyrovelXmlSigner
{
	using System;
	using System.IO;
	using System.Security.Cryptography.X509Certificates;
	using System.Security.Cryptography.Xml;
	using System.Xml;

	/// <summary>
	/// Ошибка последней операции
	/// </summary>
	public abstract class CMSXmlErrorHolder
	{
		private int _errorCode;
		private string _error = String.Empty;
		private string _errorStack = String.Empty;

		/// <summary>
		/// Код ошибки последней операции (0 - без ошибок)
		/// </summary>
		public int SignGetLastErrorCode()
		{
			return _errorCode;
		}

		/// <summary>
		/// Текст ошибки последней операции
		/// </summary>
		public string SignGetLastError()
		{
			return _error;
		}

		/// <summary>
		/// Стек ошибки последней операции
		/// </summary>
		public string SignGetLastErrorStack()
		{
			return _errorStack;
		}

		protected void SetError(int code, string error, string errorStack)
		{
			_errorCode = code;
			_error = error ?? String.Empty;
			_errorStack = errorStack ?? String.Empty;
		}

		protected static XmlDocument LoadXml(string xml)
		{
			var doc = new XmlDocument { PreserveWhitespace = true, XmlResolver = null };
			doc.LoadXml(xml);
			return doc;
		}
	}

	/// <summary>
	/// Подпись XML-документа сертификатом из хранилища
	/// </summary>
	public class CMSXmlSignerClass : CMSXmlErrorHolder
	{
		/// <summary>
		/// Подписывает документ вложенной подписью сертификатом из хранилища текущего пользователя
		/// </summary>
		/// <param name="xml">Текст документа</param>
		/// <param name="storeName">Имя хранилища</param>
		/// <param name="thumbprint">Отпечаток сертификата</param>
		/// <param name="password">Пароль к закрытому ключу (ключи хранилища его не требуют)</param>
		/// <returns>Текст подписанного документа или null при ошибке</returns>
		public string SignWithCertStorePass(string xml, string storeName, string thumbprint, string password)
		{
			SetError(0, null, null);
			try
			{
				X509Certificate2 cert;
				var store = new X509Store(storeName, StoreLocation.CurrentUser);
				store.Open(OpenFlags.ReadOnly);
				try
				{
					var found = store.Certificates.Find(X509FindType.FindByThumbprint, thumbprint, false);
					if (found.Count == 0 || !found[0].HasPrivateKey)
					{
						SetError(1, "Сертификат с закрытым ключом не найден в хранилище " + storeName, null);
						return null;
					}
					cert = found[0];
				}
				finally
				{
					store.Close();
				}

				XmlDocument doc = LoadXml(xml);
				var signedXml = new SignedXml(doc) { SigningKey = cert.PrivateKey };
				var reference = new Reference { Uri = "" };
				reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
				signedXml.AddReference(reference);
				signedXml.KeyInfo.AddClause(new KeyInfoX509Data(cert));
				signedXml.ComputeSignature();
				doc.DocumentElement.AppendChild(doc.ImportNode(signedXml.GetXml(), true));
				return doc.OuterXml;
			}
			catch (Exception ex)
			{
				SetError(2, ex.Message, ex.StackTrace);
				return null;
			}
		}
	}

	/// <summary>
	/// Проверка подписи XML-документа
	/// </summary>
	public class CMSXmlVerifierClass : CMSXmlErrorHolder
	{
		/// <summary>
		/// Проверяет вложенную подпись документа по открытому ключу сертификата из файла
		/// </summary>
		/// <param name="xml">Текст подписанного документа</param>
		/// <param name="certFile">Файл сертификата (DER)</param>
		/// <returns>true, если подпись верна</returns>
		public bool VerifyUsingCertFile(string xml, string certFile)
		{
			SetError(0, null, null);
			try
			{
				var cert = new X509Certificate2(File.ReadAllBytes(certFile));
				XmlDocument doc = LoadXml(xml);
				XmlNodeList signatures = doc.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl);
				if (signatures.Count == 0)
				{
					SetError(1, "Подпись в документе не найдена", null);
					return false;
				}

				var signedXml = new SignedXml(doc);
				signedXml.LoadXml((XmlElement)signatures[0]);
				if (!signedXml.CheckSignature(cert, true))
				{
					SetError(1, "Подпись документа неверна: документ изменён или подписан другим ключом", null);
					return false;
				}
				return true;
			}
			catch (Exception ex)
			{
				SetError(2, ex.Message, ex.StackTrace);
				return false;
			}
		}
	}
}
