namespace Draveno.Stat.Signature
{
	using System;
	using System.Runtime.InteropServices;
	using System.Security;
	using System.Security.Cryptography;
	using System.Security.Cryptography.Pkcs;
	using System.Security.Cryptography.X509Certificates;
	using CryptoPro.Sharpei;

	/// <summary>
	/// Содержит методы для работы с сертификатами по алгоритму Cryptopro
	/// </summary>
	public static class CryptEncHelper
	{
		/// <summary>
		/// Максимально допустимый размер сертификата, который поддерживает криптопровайдер
		/// </summary>
		private const int MAX_CRYPT_SIZE = 512000;

		/// <summary>
		/// Системное хранилище локального компьютера
		/// </summary>
		private const int CERT_SYSTEM_STORE_LOCAL_MACHINE = 0x20000;

		/// <summary>
		/// Не показывать пользовательский интерфейс
		/// </summary>
		private const int CRYPT_SILENT = 0x40;

		/// <summary>
		/// Контейнер ключей компьютера
		/// </summary>
		private const int CRYPT_MACHINE_KEYSET = 0x20;

		/// <summary>
		/// Имя криптопровайдера ГОСТ
		/// </summary>
		private const string GOST_PROVIDER_NAME = "Crypto-Pro GOST R 34.10-2001 Cryptographic Service Provider";

#region Чужая реализация SignMessage без отображения интерфейса КриптоПРО
		/// <summary>
		/// Проверяет пароль к сертификату без отображения интерфейса КриптоПРО, подписывая тестовое сообщение
		/// </summary>
		/// <param name="thumbprint">Отпечаток сертификата в машинном хранилище</param>
		/// <param name="password">Пароль к закрытому ключу</param>
		/// <param name="error">Сообщение об ошибке</param>
		/// <returns>true, если тестовое сообщение удалось подписать</returns>
		public static bool CheckCertificateSilent(string thumbprint, string password, out string error)
		{
			IntPtr handleStore = IntPtr.Zero;		// дескриптор контекста/хранилища
			IntPtr hSignerCert = IntPtr.Zero;
			string hashOid = "1.2.643.2.2.9";
			IntPtr ptrParams = IntPtr.Zero;
			IntPtr hProvider = IntPtr.Zero;
			GCHandle gcHandle = new GCHandle();
			GCHandle gcHandleCert = new GCHandle();
			try
			{
				// Only the local machine store "MY" is searched here, whereas GetCertFromStores
				// tries the current user store first.
				handleStore = Crypto.CertOpenStore(Crypto.CERT_STORE_PROV_SYSTEM, Crypto.X509_ASN_ENCODING | Crypto.PKCS_7_ASN_ENCODING, IntPtr.Zero, CERT_SYSTEM_STORE_LOCAL_MACHINE, "MY");

				// Получаем отпечаток сертификата, переводим в байты
				var byteLength = thumbprint.Length / 2;
				// Two hex digits make one byte: "A1B2" gives {0xA1, 0xB2}. A trailing odd
				// character is ignored, and a non-hex pair throws FormatException, which is
				// reported through the catch below.
				var byteArr = new byte[byteLength];
				int start = 0;
				for (var j = 0; j < byteLength; j++)
				{
					var s = thumbprint.Substring(start, 2);
					byteArr[j] = (byte)Convert.ToInt32(s, 16);
					start = start + 2;
				}

				// Создаем структуру
				var bl = new Crypto.CRYPTOAPI_BLOB
				{
					cbData = byteArr.Length
				};
				// The blob holds the array's raw address, so the array stays pinned until the
				// finally block frees the handle.
				gcHandle = GCHandle.Alloc(byteArr, GCHandleType.Pinned);
				bl.pbData = gcHandle.AddrOfPinnedObject();

				// Преобразовываем к неуправляемому типу
				gcHandleCert = GCHandle.Alloc(bl, GCHandleType.Pinned);
				hSignerCert = Crypto.CertFindCertificateInStore(handleStore, Crypto.X509_ASN_ENCODING | Crypto.PKCS_7_ASN_ENCODING, 0, Crypto.CERT_FIND_SHA1_HASH, gcHandleCert.AddrOfPinnedObject(), IntPtr.Zero);
				if (hSignerCert == IntPtr.Zero)
				{
					error = "Сертификат не найден в машинном хранилище";
					return false;
				}

				// Получаем контейнер по сертификату
				uint pcbData = 0;
				// The first call, with a null buffer, only returns the required size in pcbData.
				// The second call fills the buffer. A certificate without key provider info fails
				// here.
				if (!Crypto.CertGetCertificateContextProperty(hSignerCert, Crypto.CERT_KEY_PROV_INFO_PROP_ID, IntPtr.Zero, ref pcbData))
				{
					error = new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error()).Message;
					return false;
				}

				IntPtr pData = Marshal.AllocHGlobal((int)pcbData);
				if (!Crypto.CertGetCertificateContextProperty(hSignerCert, Crypto.CERT_KEY_PROV_INFO_PROP_ID, pData, ref pcbData))
				{
					error = "Не удалось получить наименование контейнера: " + new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error()).Message;
					return false;
				}

				var bob = (Crypto.CRYPT_KEY_PROV_INFO)Marshal.PtrToStructure(pData, typeof(Crypto.CRYPT_KEY_PROV_INFO));

				// These flags make the provider work without any dialog and open the container in
				// the machine key set.
				bool mResult = Crypto.CryptAcquireContext(ref hProvider, bob.pwszContainerName, GOST_PROVIDER_NAME, 0x0000004B, CRYPT_SILENT | CRYPT_MACHINE_KEYSET);
				// Only the container name was needed from the buffer, and it has already been
				// copied into a managed string.
				Marshal.FreeHGlobal(pData);
				if (!mResult)
				{
					error = "Не удалось получить контейнер: " + new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error()).Message;
					return false;
				}

				// Преобразуем пароль в байты
				var bytes = new byte[password.Length + 1];
				// Each character is cast to one byte, so only its low 8 bits reach the provider.
				int m = 0;
				foreach (var c in password)
				{
					bytes[m] = (byte)c;
					++m;
				}

				// Устанавливаем пароль
				if (!Crypto.CryptSetProvParam(hProvider, Crypto.PP_KEYEXCHANGE_PIN, bytes, 0))
				{
					error = "Не удалось установить пароль: " + new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error()).Message;
					return false;
				}

				// Создаем подписываемое сообщение
				var testBytes = new byte[10];
				// Ten zero bytes are signed. Their content is irrelevant; what matters is whether
				// the key can sign with the PIN just set.
				ptrParams = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(byte)) * testBytes.Length);
				Marshal.Copy(testBytes, 0, ptrParams, testBytes.Length);

				IntPtr[] rgpbToBeSigned = { ptrParams };

				int[] rgcbToBeSigned = { testBytes.Length };

				// подготавливаем параметры к подписыванию
				var SignPara = new Crypto.CRYPT_SIGN_MESSAGE_PARA();
				SignPara.cbSize = Marshal.SizeOf(SignPara);
				// Because of the detached flag, the output holds only the signature, not the ten
				// test bytes.
				SignPara.dwFlags |= Crypto.CRYPT_DETACHED_FLAG;
				SignPara.dwMsgEncodingType = Crypto.X509_ASN_ENCODING | Crypto.PKCS_7_ASN_ENCODING;
				SignPara.pSigningCert = hSignerCert;
				SignPara.cMsgCert = 0;
				SignPara.cMsgCrl = 0;
				SignPara.cUnauthAttr = 0;

				var algObj = new Crypto.CRYPT_ALGORITHM_IDENTIFIER();
				algObj.Parameters = new Crypto.CRYPTOAPI_BLOB();
				algObj.pszObjId = hashOid;
				SignPara.HashAlgorithm = algObj;

				var cbSignedMessage = new byte[1000];
				int pcbSignedMessage = 1000;
				bool result = Crypto.CryptSignMessage(ref SignPara, false, 1, rgpbToBeSigned, rgcbToBeSigned, cbSignedMessage, ref pcbSignedMessage);
				// error is filled from the last Win32 error even when signing succeeds, so callers
				// must go by the return value.
				error = new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error()).Message;
				return result;
			}
			catch (Exception exc)
			{
				error = exc.Message;
				return false;
			}
			finally
			{
				// The store, the certificate context and the provider are released on every exit
				// path, including early returns.
				Crypto.CertCloseStore(handleStore, 0);
				Crypto.CertFreeCertificateContext(hSignerCert);
				Crypto.CryptReleaseContext(hProvider, 0);
				if (gcHandle.IsAllocated)
				{
					gcHandle.Free();
				}

				if (gcHandleCert.IsAllocated)
				{
					gcHandleCert.Free();
				}
			}
		}
		#endregion

		/// <summary>
		/// Проверка сертификата с паролем
		/// </summary>
		/// <param name="thumbprint">Отпечаток сертификата по которому проверяем</param>
		/// <param name="password">Пароль к сертификату</param>
		/// <param name="error">Сообщение об ошибке</param>
		/// <returns>true, если сертификат соответствует</returns>
		public static bool CheckCertificatePassword(string thumbprint, string password, out string error)
		{

			try
			{
				// The current user store is searched first, then the local machine store. The
				// first match is used.
				var certificates = GetCertFromStores(thumbprint);
				if (certificates.Count == 0)
				{
					error = "Не найден сертификат: " + thumbprint;
					return false;
				}

				var cert = certificates[0];
				if (!cert.HasPrivateKey || !(cert.PrivateKey is Gost3410CryptoServiceProvider))
				{
					error = string.Format("Сертификат \"{0}\" ({1}) не содержит приватный ключ алгоритма ГОСТ", cert.FriendlyName, thumbprint);
					return false;
				}

				// With an empty password no signing is tried, so any certificate with a GOST
				// private key passes.
				if (!string.IsNullOrEmpty(password))
				{
					var ss = new SecureString();
					foreach (var c in password)
					{
						ss.AppendChar(c);
					}

					// Подписываем пустое сообщение,
					// чтобы проверить, подходит ли передаваемый пароль
					var privateKey = (Gost3410CryptoServiceProvider)cert.PrivateKey;
					privateKey.SetContainerPassword(ss);

					var ci = privateKey.CspKeyContainerInfo;
					// A fresh provider is opened on the same container with the password and
					// NoPrompt, so a wrong password throws instead of showing a dialog.
					var csp = new CspParameters(ci.ProviderType, ci.ProviderName, ci.KeyContainerName, null, ss);
					csp.Flags |= CspProviderFlags.NoPrompt;

					using (var rsa = new Gost3410CryptoServiceProvider(csp))
					{
						// A zero hash of 32 bytes, the GOST R 34.11 digest length, is signed only
						// to force use of the private key.
						var hash = new byte[32];
						rsa.SignHash(hash);
					}
				}

				error = string.Empty;
				return true;
			}
			catch (Exception exc)
			{
				// The full exception text, stack included, goes into error.
				error = string.Format("Ошибка при проверке сертификата: {0}", exc);
				return false;
			}
		}

		/// <summary>
		/// Шифрует переданный документ с помощью сертификата и возвращает зашифрованные данные
		/// </summary>
		/// <param name="document">Данные для шифрования</param>
		/// <param name="cert">Сертификат, с помощью которого шифруют данные</param>
		/// <returns>Зашифрованный документ</returns>
		private static byte[] EncryptData(byte[] document, X509Certificate2 cert)
		{
			var signedData = new EnvelopedCms(new ContentInfo(document));
			// The recipient is identified by issuer and serial number. Only its public key is
			// used, so encryption needs no private key.
			var recipient = new CmsRecipient(SubjectIdentifierType.IssuerAndSerialNumber, cert);
			signedData.Encrypt(recipient);
			return signedData.Encode();
		}

		/// <summary>
		/// Расшифровывает переданные данные с помощью переданного сертификата
		/// </summary>
		/// <param name="document">Данные для расшифровки</param>
		/// <param name="cert">Сертификат, с помощью которого расшифровывается документ</param>
		/// <returns>Расшифрованные данные</returns>
		private static byte[] DecryptData(byte[] document, X509Certificate2 cert)
		{
			var signedCms = new EnvelopedCms();
			signedCms.Decode(document);
			// Only the first recipient entry is tried. The certificate collection supplies the
			// private key for it.
			signedCms.Decrypt(signedCms.RecipientInfos[0], new X509Certificate2Collection(cert));
			return signedCms.ContentInfo.Content;
		}

		/// <summary>
		/// Шифрует асимметричным алгоритмом документ
		/// </summary>
		/// <param name="thumbprint">Отпечаток сертификата</param>
		/// <param name="document">Шифруемый документ</param>
		/// <param name="encryptedDocument">Зашифрованный документ</param>
		/// <param name="errMessage">Сообщение об ошибке</param>
		/// <param name="errStack">Стек ошибки</param>
		/// <returns>true, если шифрование прошло успешно</returns>
		public static bool EncryptDocument(string thumbprint, byte[] document, out byte[] encryptedDocument, out string errMessage, out string errStack)
		{
			// These argument checks throw rather than return false, and they run before the out
			// parameters are set. A document of exactly MAX_CRYPT_SIZE bytes is allowed; one byte
			// more is rejected.
			if (document.Length == 0)
			{
				throw new Exception("В компонент шифрования передан пустой документ.");
			}
			else if (document.Length > MAX_CRYPT_SIZE)
			{
				throw new Exception("Размер данных для шифрования превышает допустимый размер в " + MAX_CRYPT_SIZE.ToString() + " байт.");
			}

			if (string.IsNullOrEmpty(thumbprint))
			{
				throw new Exception("Не задано значение отпечатка сертификата.");
			}

			errStack = string.Empty;
			errMessage = string.Empty;
			encryptedDocument = null;

			X509Certificate2 cert = null;
			try
			{
				var certificates = GetCertFromStores(thumbprint);

				if (certificates.Count == 0)
				{
					errMessage = "Не найден сертификат: " + thumbprint;
					return false;
				}

				cert = certificates[0];

				// NotBefore and NotAfter are in local time, so they are compared with
				// DateTime.Now.
				if (cert.NotBefore > DateTime.Now)
				{
					errMessage = string.Format("Дата действия сертификата \"{0}\" ({1}) не наступила: {2}", cert.FriendlyName, thumbprint, cert.GetEffectiveDateString());
					return false;
				}
				else if (cert.NotAfter < DateTime.Now)
				{
					errMessage = string.Format("Дата действия сертификата \"{0}\" ({1}) истекла: {2}", cert.FriendlyName, thumbprint, cert.GetExpirationDateString());
					return false;
				}

				encryptedDocument = EncryptData(document, cert);
				return true;
			}
			catch (Exception exc)
			{
				// If the failure came before a certificate was picked, only the thumbprint is
				// named.
				string certMsg = cert != null ? string.Format("\"{0}\" ({1})", cert.FriendlyName, thumbprint) : thumbprint;
				errMessage = string.Format("Ошибка при шифровании документа сертификатом {0}: {1}", certMsg, exc.Message);
				errStack = exc.StackTrace;
				return false;
			}
		}

		/// <summary>
		/// Расшифровывает асимметричным алгоритмом документ
		/// </summary>
		/// <param name="thumbprint">Отпечаток сертификата</param>
		/// <param name="password">Пароль к сертификату</param>
		/// <param name="document">Расшифровываемый документ</param>
		/// <param name="encryptedDocument">Расшифрованный документ</param>
		/// <param name="errMessage">Сообщение об ошибке</param>
		/// <param name="errStack">Стек ошибки</param>
		/// <returns>true, если шифрование прошло успешно</returns>
		public static bool DecryptDocument(string thumbprint, string password, byte[] document, out byte[] encryptedDocument, out string errMessage, out string errStack)
		{
			errMessage = string.Empty;
			errStack = string.Empty;
			encryptedDocument = null;

			X509Certificate2 cert = null;
			try
			{
				var certificates = GetCertFromStores(thumbprint);

				if (certificates.Count == 0)
				{
					errMessage = "Не найден сертификат: " + thumbprint;
					return false;
				}

				cert = certificates[0];
				// Unlike encryption, no size or validity-date checks apply here, but the private
				// key must be a GOST key.
				if (!cert.HasPrivateKey || !(cert.PrivateKey is Gost3410CryptoServiceProvider))
				{
					errMessage = string.Format("Сертификат \"{0}\" ({1}) не содержит приватный ключ алгоритма ГОСТ", cert.FriendlyName, thumbprint);
					return false;
				}

				// The password is set on the key container before DecryptData. An empty password
				// leaves the container as it is.
				if (!string.IsNullOrEmpty(password))
				{
					var ss = new SecureString();
					foreach (var c in password)
					{
						ss.AppendChar(c);
					}

					((Gost3410CryptoServiceProvider)cert.PrivateKey).SetContainerPassword(ss);
				}

				// On success, encryptedDocument holds the decrypted content.
				encryptedDocument = DecryptData(document, cert);
				return true;
			}
			catch (Exception exc)
			{
				string certMsg = cert != null ? string.Format("\"{0}\" ({1})", cert.FriendlyName, thumbprint) : thumbprint;
				errMessage = string.Format("Ошибка при расшифровывании документа сертификатом {0}: {1}", certMsg, exc.Message);
				errStack = exc.StackTrace;
				return false;
			}
		}

		/// <summary>
		/// Нативная реализации проверки отсоединённой подписи
		/// </summary>
		/// <param name="messageData">Проверяемые данные</param>
		/// <param name="signatureData">Подпись</param>
		/// <param name="x509Certificate">Сертификат пользователя</param>
		public static void VerifyDetachedMessageSignature(byte[] messageData, byte[] signatureData, out byte[] x509Certificate)
		{
			x509Certificate = null;
			// Because the signature is detached, messageData is the signed content and is not
			// expected inside signatureData.
			SignedCms signedCms = new SignedCms(new ContentInfo(messageData), true);
			signedCms.Decode(signatureData);

			if (signedCms.SignerInfos.Count == 0)
			{
				throw new CryptographicException("Некорректная подпись: не найдено информации о подписавшем документ");
			}

			// Only the first signer is examined.
			SignerInfo signerInfo = signedCms.SignerInfos[0];

			if (signerInfo.Certificate == null)
			{
				throw new ApplicationException("Не обнаружен сертификат, которым был подписан файл");
			}

			// The certificate is copied out before CheckSignature, so the out value is already set
			// if the check throws.
			x509Certificate = signerInfo.Certificate.GetRawCertData();

			// Passing true checks the signature alone; no certificate chain or usage validation is
			// done.
			signedCms.CheckSignature(true);
		}

		#region Вспомогательные методы работы с сертификатами
		/// <summary>
		/// Определяет сертификат по отпечатку
		/// </summary>
		/// <param name="thumbprint">Отпечаток сертификата</param>
		/// <returns>Коллекция сертификатов, соответствующая переданному отпечатку</returns>
		public static X509Certificate2Collection GetCertFromStores(string thumbprint)
		{
			var store = new X509Store("My", StoreLocation.CurrentUser);
			store.Open(OpenFlags.ReadOnly);

			// validOnly is false, so expired or untrusted certificates are found as well.
			var certificateCollection = store.Certificates.Find(X509FindType.FindByThumbprint, thumbprint, false);

			if (certificateCollection.Count == 0)
			{
				store.Close();

				// Попробуем найти сертификат в машинном хранилище
				store = new X509Store("My", StoreLocation.LocalMachine);
				store.Open(OpenFlags.ReadOnly);
				certificateCollection = store.Certificates.Find(X509FindType.FindByThumbprint, thumbprint, false);
				store.Close();
			}

			return certificateCollection;
		}
		#endregion
	}
}
