/*
 * Maps a package description onto XmlSerializer classes: a package with XML type "пакет" carries
 * sender and receiver subjects, optional extension descriptors and document entries, and each
 * document entry has a content file name and signature entries. Create reads a stream into this
 * graph. SetSender, SetReceiver, SetTransactionType, the AddDocument family and
 * DocumentEntry.AddSignature fill one in for writing. The lookup methods match Documents by
 * document type, ignoring case, and return String.Empty when nothing matches. Each add copies into
 * a new array one longer, so a reference to an older Documents or Signatures array does not see
 * later additions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace Draveno.Cyrovel.Velbevo.Reports.Packages
{
	#region DEV.2015 Package

	/// <summary>
	/// XmlInclude makes SpecPackageExtension known to the serializer, which it needs because
	/// Extensions is declared as object[] rather than as that type.
	/// </summary>
	[Serializable]
	[XmlType("пакет")]
	[XmlInclude(typeof(SpecPackageExtension))]
	public class PackageDescription
	{
		#region Атрибуты и элементы

		[XmlAttribute("версияФормата")]
		public string FormatVersion;

		[XmlAttribute("типДокументооборота")]
		public string DocflowType;

		[XmlAttribute("типТранзакции")]
		public string TransactionType;

		[XmlAttribute("идентификаторДокументооборота")]
		public string DocflowId;

		[XmlAttribute("отпечатокСертификатаЭцп")]
		public string EdsThumprint;

		[XmlAttribute("отпечатокСертификатаШифрования")]
		public string EncryptionThumprint;

		[XmlElement("отправитель")]
		public SubjectEntry Sender;

		[XmlElement("системаОтправителя")]
		public SubjectEntry SenderSystem;

		[XmlElement("получатель")]
		public SubjectEntry Receiver;

		[XmlElement("системаПолучателя")]
		public SubjectEntry ReceiverSystem;

		/// <summary>
		/// SpecPackageExtension items are written and read as "описательПакета" elements, but the
		/// field stays typed object[], so callers must cast each item back.
		/// </summary>
		[XmlArray("расширения")]
		[XmlArrayItem("описательПакета", typeof(SpecPackageExtension))]
		public object[] Extensions;

		[XmlElement("документ")]
		public DocumentEntry[] Documents;

		#endregion

		#region Константы

		/// <summary>
		/// Const members are static, so XmlSerializer never writes them, with or without XmlIgnore.
		/// </summary>
		[XmlIgnore]
		public const string PackageVersion = "1.0";
		[XmlIgnore]
		public const string DocFlowType = "сдача отчетности ЕССО";
		[XmlIgnore]
		public const string TogsType = "ТОГС";
		[XmlIgnore]
		public const string RespondentType = "Респондент";
		[XmlIgnore]
		public const string StatSubjectType = "органФСГС";
		[XmlIgnore]
		public const string AcceptedTransaction = "квитанция ЕССО";
		[XmlIgnore]
		public const string MailTransaction = "письмо ЕССО";
		[XmlIgnore]
		public const string DeclinedTransaction = "уведомление ЕССО";
		[XmlIgnore]
		public const string ReportTransaction = "отчет ЕССО";
		[XmlIgnore]
		public const string ProtocolDocument = "протокол";
		[XmlIgnore]
		public const string TogsRepresentativeRole = "Представитель ТОГС";
		[XmlIgnore]
		public const string ReportDocument = "отчет";
		[XmlIgnore]
		public const string AttachmentDocument = "вложение";
		[XmlIgnore]
		public const string RespondentRepresentativeRole = "Представитель респондента";
		[XmlIgnore]
		public const string CerfiticateDocument = "сертификат";
		[XmlIgnore]
		public const string AcceptDocument = "квитанция";
		[XmlIgnore]
		public const string DeclineDocument = "уведомление";
		[XmlIgnore]
		public const string DescriptionFileName = "packageDescription.xml";
		[XmlIgnore]
		public const string OperatorSubjectType = "оператор";
		[XmlIgnore]
		public const string OperatorRole = "оператор";
		[XmlIgnore]
		public const string RespondentRole = "респондент";
		#endregion
		#region Десериализация

		/// <summary>
		/// Создает описание пакета на основе предоставленного потока.
		/// </summary>
		public static PackageDescription Create(Stream content)
		{
			// Any failure, whether from creating the reader or from bad or unexpected XML, is
			// rethrown as a plain Exception with the cause in InnerException, so callers must look
			// there for the real error.
			try
			{
				// The reader is disposed after deserializing, but with default settings it does
				// not close the stream, so closing the stream stays with the caller.
				using (var reader = XmlReader.Create(content))
				{
					var ser = new XmlSerializer(typeof(PackageDescription));
					return (PackageDescription)ser.Deserialize(reader);
				}
			}
			catch (Exception ex)
			{
				throw new Exception("Ошибка загрузки описания пакета", ex);
			}
		}

		#endregion
		#region Конструкторы

		public PackageDescription()
		{
		}

		/// <summary>
		/// Only these three fields are set; subjects, transaction type and documents stay null
		/// until the setters and the AddDocument methods fill them.
		/// </summary>
		public PackageDescription(string formatVersion, string docflowType, string docflowId)
		{
			FormatVersion = formatVersion;
			DocflowType = docflowType;
			DocflowId = docflowId;
		}
		#endregion

		#region Методы

		/// <summary>
		/// Возвращает имя файла указанного типа.
		/// </summary>
		public string FindDocument(string documentType)
		{
			// Documents must be set before this is called. An entry of the right type that has no
			// content is skipped, so a later entry of the same type can still supply the file
			// name.
			foreach (var item in Documents)
			{
				if (String.Compare(item.DocumentType, documentType, StringComparison.InvariantCultureIgnoreCase) == 0)
				{
					if (item.Content != null)
					{
						return item.Content.FileName;
					}
				}
			}

			// Callers get String.Empty, never null, when no entry matches. An entry's FileName
			// that is itself null is still returned as is.
			return String.Empty;
		}

		/// <summary>
		/// Возвращает оригинальное имя документа с заданным типом.
		/// </summary>
		public string FindOriginalDocumentName(string documentType)
		{
			// This returns OriginalFileName from the first entry whose type matches, even when
			// that name is null; no later entry is tried. So the result can be null as well as
			// String.Empty.
			foreach (var item in Documents)
			{
				if (String.Compare(item.DocumentType, documentType, StringComparison.InvariantCultureIgnoreCase) == 0)
				{
					return item.OriginalFileName;
				}
			}
			return String.Empty;
		}

		/// <summary>
		/// Looks through every document of the given type, compared without regard to case. It
		/// returns the file of the first signature whose Role equals role under String.Compare's
		/// default current-culture, case-sensitive comparison.
		/// </summary>
		public string FindDocumentSignature(string documentType, string role)
		{
			foreach (var item in Documents)
			{
				if (String.Compare(item.DocumentType, documentType, StringComparison.InvariantCultureIgnoreCase) == 0)
				{
					// A document without content is skipped even if it has signatures.
					if (item.Content != null && item.Signatures != null && item.Signatures.Length > 0)
					{
						foreach (var sign in item.Signatures)
						{
							if (String.Compare(sign.Role, role) == 0)
							{
								return sign.FileName;
							}
						}
					}
				}
			}

			return String.Empty;
		}

		public void SetSender(string type, string id)
		{
			// A new SubjectEntry replaces any earlier Sender object instead of changing it.
			Sender = new SubjectEntry
			{
				SubjectType = type,
				SubjectId = id
			};
		}

		public void SetReceiver(string type, string id)
		{
			Receiver = new SubjectEntry
			{
				SubjectType = type,
				SubjectId = id
			};
		}

		public void SetTransactionType(string type)
		{
			TransactionType = type;
		}

		public DocumentEntry AddDocument(
				string fileId,
				string fileName,
				string contentType,
				string type,
				bool compressed,
				bool encrypted,
				string originalFileName = null)
		{
			// Example: with Documents null, newSize is 1 and the entry goes to index 0. With two
			// entries, newSize is 3, indexes 0 and 1 are copied and the new entry goes to index 2.
			var newSize = Documents == null ? 1 : Documents.Length + 1;
			var newArray = new DocumentEntry[newSize];

			if (Documents != null && Documents.Length > 0)
			{
				Documents.CopyTo(newArray, 0);
			}

			newArray[newSize - 1] = new DocumentEntry
			{
				ContentType = contentType,
				DocumentType = type,
				Compressed = compressed,
				Encrypted = encrypted,
				DocumentId = fileId,
				OriginalFileName = originalFileName,
				Content = new DocumentContentEntry
				{
					FileName = fileName
				}
			};

			// Swapping in the whole array is what makes the addition visible through Documents.
			Documents = newArray;

			// The new entry is returned so the caller can attach signatures to it with
			// AddSignature.
			return newArray[newSize - 1];
		}

		public DocumentEntry AddXmlDocument(string fileId, string fileName, string type, bool compressed, bool encrypted, string originalFileName = null)
		{
			return AddDocument(fileId, fileName, DocumentEntry.ContentType_xml, type, compressed, encrypted, originalFileName);
		}

		public DocumentEntry AddBinaryDocument(string fileId, string fileName, string type, bool compressed, bool encrypted)
		{
			// The content type here is the literal "binary", which is not one of the DocumentEntry
			// content type constants, and no original file name is passed.
			return AddDocument(fileId, fileName, "binary", type, compressed, encrypted);
		}
		#endregion
	}

	[Serializable]
	public class SubjectEntry
	{
		[XmlAttribute("типСубъекта")]
		public string SubjectType;

		[XmlAttribute("идентификаторСубъекта")]
		public string SubjectId;

		public SubjectEntry()
		{
		}
	}

	[Serializable]
	[XmlType("документ")]
	public class DocumentEntry
	{
		#region Константы

		[XmlIgnore]
		public const string ContentType_plain866 = "plain866";
		[XmlIgnore]
		public const string ContentType_plain1251 = "plain1251";
		[XmlIgnore]
		public const string ContentType_xml = "xml";
		[XmlIgnore]
		public const string ContentType_html = "html";
		[XmlIgnore]
		public const string ContentType_pdf = "pdf";
		[XmlIgnore]
		public const string ContentType_rtf = "rtf";
		[XmlIgnore]
		public const string ContentType_tiff = "tiff";
		[XmlIgnore]
		public const string ContentType_jpeg = "jpeg";
		[XmlIgnore]
		public const string ContentType_ms_word = "ms-word";
		[XmlIgnore]
		public const string ContentType_ms_excel = "ms-excel";
		[XmlIgnore]
		public const string ContentType_odf_text = "odf-text";
		[XmlIgnore]
		public const string ContentType_odf_spreadsheet = "odf-spreadsheet";
		[XmlIgnore]
		public const string ContentType_oxml_word = "oxml-word";
		[XmlIgnore]
		public const string ContentType_oxml_spreadsheet = "oxml-spreadsheet";
		[XmlIgnore]
		public const string ContentType_unknown = "unknown";
		
		#endregion
		
		#region Атрибуты и расширения
		
		[XmlAttribute("типДокумента")]
		public string DocumentType;
		
		[XmlAttribute("типСодержимого")]
		public string ContentType;
		
		/// <summary>
		/// Having no matching Specified member, Compressed and Encrypted are always written, as
		/// "true" or "false".
		/// </summary>
		[XmlAttribute("сжат")]
		public bool Compressed;
		
		[XmlAttribute("зашифрован")]
		public bool Encrypted;
		
		[XmlAttribute("идентификаторДокумента")]
		public string DocumentId;

		/// <summary>
		/// Исходное имя файла - до шифрования и сжатия
		/// </summary>
		[XmlAttribute("исходноеИмяФайла")]
		public string OriginalFileName;

		[XmlElement("содержимое")]
		public DocumentContentEntry Content;
		
		[XmlElement("подпись")]
		public DocumentSignatureEntry[] Signatures;
		
		#endregion
		
		#region Методы

		public void AddSignature(string fileName, string role)
		{
			// Grows by one the same way AddDocument does. Example: with Signatures null the count
			// is 1; with one signature it is 2 and the new entry goes to index 1.
			var signsCount = Signatures == null ? 1 : Signatures.Length + 1;
			var newArray = new DocumentSignatureEntry[signsCount];

			if (Signatures != null && Signatures.Length > 0)
			{
				Signatures.CopyTo(newArray, 0);
			}

			newArray[signsCount - 1] = new DocumentSignatureEntry
			{
				FileName = fileName,
				Role = role
			};
			// Only the new array holds the added signature, so an earlier reference to Signatures
			// does not see it.
			Signatures = newArray;
		}
		#endregion
	}

	[Serializable]
	[XmlType("содержимое")]
	public class DocumentContentEntry
	{
		[XmlAttribute("имяФайла")]
		public string FileName;
	}

	[Serializable]
	[XmlType("подпись")]
	public class DocumentSignatureEntry
	{
		[XmlAttribute("имяФайла")]
		public string FileName;

		[XmlAttribute("роль")]
		public string Role;
	}

    /// <summary>
    /// Описательная часть пакета.
    /// </summary>
	[Serializable]
	[XmlRoot("описательПакета")]
    public class SpecPackageExtension
    {
        /// <summary>
        /// Created is always written, in XmlSerializer's xs:dateTime form, even when it was never
        /// set and holds DateTime's default value.
        /// </summary>
        [XmlElement("сформирован")]
        public DateTime Created;

        [XmlElement("количествоОтчетов")]
        public int ReportsCount;
    }

	#endregion
}
