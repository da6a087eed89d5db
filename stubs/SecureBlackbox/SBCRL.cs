// Стоит вместо: SecureBlackbox, пространство SBCRL (список отзыва сертификатов), разбор CRL передан BouncyCastle.
namespace SBCRL
{
	using System;
	using System.Collections.Generic;
	using Org.BouncyCastle.Asn1;
	using Org.BouncyCastle.Asn1.X509;
	using Org.BouncyCastle.X509;

	/// <summary>
	/// Список отозванных сертификатов (CRL)
	/// </summary>
	public class TElCertificateRevocationList
	{
		/// <summary>
		/// Код ошибки: данные не являются CRL
		/// </summary>
		public const int ERROR_INVALID_CRL = 1;

		private readonly List<TElRevocationItem> _items = new List<TElRevocationItem>();

		/// <summary>
		/// Загружает CRL (DER или PEM) из массива байтов
		/// </summary>
		/// <param name="buffer">Тело CRL</param>
		/// <returns>0 при успехе, иначе код ошибки</returns>
		public int LoadFromBuffer(byte[] buffer)
		{
			_items.Clear();
			X509Crl crl;
			try
			{
				crl = new X509CrlParser().ReadCrl(buffer);
			}
			catch (Exception)
			{
				return ERROR_INVALID_CRL;
			}
			if (crl == null)
			{
				return ERROR_INVALID_CRL;
			}

			var entries = crl.GetRevokedCertificates();
			if (entries != null)
			{
				foreach (X509CrlEntry entry in entries)
				{
					var reason = entry.GetExtensionParsedValue(X509Extensions.ReasonCode) as DerEnumerated;
					_items.Add(new TElRevocationItem(entry.SerialNumber.ToByteArray(),
						reason != null && reason.IntValueExact == CrlReason.RemoveFromCrl));
				}
			}
			return 0;
		}

		/// <summary>
		/// Число записей об отзыве
		/// </summary>
		public int Count
		{
			get { return _items.Count; }
		}

		/// <summary>
		/// Запись об отзыве по индексу
		/// </summary>
		public TElRevocationItem get_Items(int index)
		{
			return _items[index];
		}
	}

	/// <summary>
	/// Запись об отзыве сертификата
	/// </summary>
	public class TElRevocationItem
	{
		internal TElRevocationItem(byte[] serialNumber, bool removeFromCrl)
		{
			SerialNumber = serialNumber;
			Extensions = new TElRevocationItemExtensions(new TElReasonCodeExtension(removeFromCrl));
		}

		/// <summary>
		/// Серийный номер сертификата (байты DER-кодировки целого)
		/// </summary>
		public byte[] SerialNumber { get; private set; }

		/// <summary>
		/// Расширения записи
		/// </summary>
		public TElRevocationItemExtensions Extensions { get; private set; }
	}

	/// <summary>
	/// Расширения записи об отзыве
	/// </summary>
	public class TElRevocationItemExtensions
	{
		internal TElRevocationItemExtensions(TElReasonCodeExtension reasonCode)
		{
			ReasonCode = reasonCode;
		}

		/// <summary>
		/// Причина отзыва
		/// </summary>
		public TElReasonCodeExtension ReasonCode { get; private set; }
	}

	/// <summary>
	/// Расширение "причина отзыва"
	/// </summary>
	public class TElReasonCodeExtension
	{
		internal TElReasonCodeExtension(bool removeFromCrl)
		{
			RemoveFromCRL = removeFromCrl;
		}

		/// <summary>
		/// Причина removeFromCRL (сертификат снят со списка отзыва)
		/// </summary>
		public bool RemoveFromCRL { get; private set; }
	}
}
