#region Using Directives

using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

#endregion

namespace Draveno.Cyrovel.Velbevo.Reports.Templates
{
	[XmlRoot(ElementName = "templateId")]
	public class WsrtTemplateId : IComparable, IComparable<WsrtTemplateId>
	{
		#region Properties

		[XmlIgnore]
		public int Id { get { return _id; } }

		[XmlIgnore]
		public Guid Guid { get { return _guid; } }

		/// <summary>
		/// Код шаблона
		/// </summary>
		[XmlAttribute(AttributeName = "code")]
		public long Code
		{
			get { return _code; }
			set { _code = value; }
		}

		/// <summary>
		/// Версия шаблона
		/// </summary>
		[XmlAttribute(AttributeName = "version")]
		public string Version
		{
			get { return _version; }
			set { _version = value; }
		}

		/// <summary>
		/// Код документа по ОКУД с ведущими нулями до 7-и позиций
		/// </summary>		
		[XmlAttribute("OKUD")]
		public string Okud
		{
			get { return _okud; }
			set { _okud = value; }
		}

		/// <summary>
		/// Код периода
		/// </summary>
		/// <see cref="WsrtPeriodType"/>
		[XmlAttribute("idp")]
		public WsrtPeriodType PeriodType { get; set; }
		#endregion

		#region Implementation of IComparable

		/// <summary>
		/// Сравнивает текущий экземпляр с другим объектом того же типа и возвращает целое число, 
		/// указывающее, как располагается текущий экземпляр в порядке сортировки относительно другого объекта.
		/// 
		/// </summary>
		/// <returns>
		/// Знаковое целое, которое показывает относительное положение данного экземпляра и параметра obj в порядке сортировки:Значение 
		/// – Описание
		/// Меньше нуля – Данный объект предшествует параметру obj в порядке сортировки.
		/// Ноль – Данный объект занимает ту же позицию в порядке сортировки, что и параметр obj.
		/// Больше нуля – Данный экземпляр следует за параметром obj в порядке сортировки.
		/// </returns>
		/// <param name="obj">Объект, который сравнивается с текущим экземпляром. </param><exception cref="T:System.ArgumentException">Параметр <paramref name="obj"/> не относится к тому же типу, что и данный экземпляр. </exception><filterpriority>2</filterpriority>
		public int CompareTo(object obj)
		{
			// Any argument that is not a WsrtTemplateId, null included, sorts as -1, so this
			// instance always goes first.
			var x = obj as WsrtTemplateId;
			if (x != null)
			{
				return CompareTo(x);
			}
			return -1;
		}

		#region Implementation of IComparable<in T>

		/// <summary>
		/// Сравнивает текущий экземпляр с другим объектом того же типа и возвращает целое число, ука
		/// зывающее, как располагается текущий экземпляр в порядке сортировки 
		/// относительно другого объекта.
		/// </summary>
		/// <returns>
		/// Знаковое целое, которое показывает относительное положение данного экземпляра и параметра obj в порядке сортировки:Значение 
		/// – Описание
		/// Меньше нуля – Данный объект предшествует параметру obj в порядке сортировки.
		/// Ноль – Данный объект занимает ту же позицию в порядке сортировки, что и параметр obj.
		/// Больше нуля – Данный экземпляр следует за параметром obj в порядке сортировки.
		/// </returns>
		/// <param name="other">Объект, который сравнивается с текущим экземпляром.</param>
		public int CompareTo(WsrtTemplateId other)
		{
			// Guid takes precedence only when both sides have one; a Guid on one side alone falls
			// through to the id, code and version checks.
			if (_guid != Guid.Empty && other._guid != Guid.Empty)
				return _guid.CompareTo(other._guid);
			// Equal positive ids count as the same template, but unequal ids do not decide the
			// order; code and version do.
			if (_id > 0 && _id == other._id)
				return 0;
			int result;
			if ((result = _code.CompareTo(other._code)) != 0)
				return result;
			// Two null versions are equal here; a null against a non-null version is left to
			// string.Compare, which sorts null first.
			if (_version == null && other._version == null)
				return 0;
			// Versions compare ordinally and ignore case, so "1.0A" and "1.0a" are one key in the
			// manager's sorted list.
			return string.Compare(_version, other._version, StringComparison.OrdinalIgnoreCase);
		}

		#endregion

		#endregion

		#region Constructors

		/// <summary>
		/// Copies every key part from the template; Okud is padded with leading zeros to seven
		/// digits, so 1234 becomes "0001234".
		/// </summary>
		public WsrtTemplateId(WsrtTemplate template)
		{
			_id = template.Id;
			_guid = template.Guid;
			_code = template.Code;
			_version = template.Version;
			_okud = FormatOkud(template.Okud);
			PeriodType = template.PeriodType;
		}

		/// <summary>
		/// Okud and PeriodType stay unset when the report has no template attached; id, Guid, code
		/// and version come from the report itself.
		/// </summary>
		public WsrtTemplateId(WsrReport report)
		{
			_id = report.TemplateId;
			_guid = report.TemplateGuid;
			_code = report.Code;
			_version = report.Version;
			if (report.Template != null)
			{
				_okud = FormatOkud(report.Template.Okud);
				PeriodType = report.Template.PeriodType;
			}
		}

		public WsrtTemplateId(byte[] bytes)
		{
			LoadFromBytes(bytes);
		}

		public WsrtTemplateId(Stream stream)
		{
			LoadFromStream(stream);
		}

		public WsrtTemplateId(string fileName)
		{
			using (XmlReader reader = XmlReader.Create(fileName))
			{
				LoadFromXmlReader(reader);
			}
		}

		private void LoadFromBytes(byte[] bytes)
		{
			// An empty array is rejected the same way as null, with ArgumentNullException, because
			// it cannot hold an XML root.
			if (bytes == null || bytes.Length == 0)
				throw new ArgumentNullException("bytes",
					"Файл не соответствует ожидаемому формату");

			using (Stream stream = new MemoryStream(bytes))
			{
				LoadFromStream(stream);
			}
		}

		private void LoadFromStream(Stream stream)
		{
			using (XmlReader reader = XmlReader.Create(stream))
			{
				LoadFromXmlReader(reader);
			}
		}

		private void LoadFromXmlReader(XmlReader reader)
		{
			// Skips the declaration and comments so that Name is the root element's name.
			reader.MoveToContent();
			string strValue;
			switch (reader.Name)
			{
				// Only these three root elements are accepted; any other root throws before any
				// attribute is read.
				case "metaform":
				case "report":
				case "draft":
					break;
				default:
					throw new FormatException(string.Format(
						"Неизвестный корневой XML-элемент '{0}'", reader.Name));
			}

			strValue = reader.GetAttribute("code");
			// A missing or empty code attribute leaves the code at 0; text that is present but not
			// a long throws.
			if (!string.IsNullOrEmpty(strValue))
			{
				if (!long.TryParse(strValue, out _code))
					throw new FormatException("Некорректное значение атрибута code: " + strValue);
			}

			// The version is taken as is and may be null when the attribute is absent.
			_version = reader.GetAttribute("version");

			strValue = reader.GetAttribute("OKUD");
			if (!string.IsNullOrEmpty(strValue))
			{
				int okud;
				if (!int.TryParse(strValue, out okud))
					throw new FormatException("Некорректное значение атрибута OKUD: " + strValue);
				_okud = FormatOkud(okud);
			}

			strValue = reader.GetAttribute("idp");
			if (!string.IsNullOrEmpty(strValue))
			{
				// Enum.Parse accepts a member name or a number and throws on anything else; with
				// no idp attribute PeriodType keeps its default.
				PeriodType = (WsrtPeriodType) Enum.Parse(typeof (WsrtPeriodType), strValue);
			}
		}

		public WsrtTemplateId()
		{
		}

		public WsrtTemplateId(int id)
		{
			_id = id;
		}

		public WsrtTemplateId(Guid guid)
		{
			_guid = guid;
		}

		public WsrtTemplateId(long code, string version)
		{
			_code = code;
			_version = version;
		}

		#endregion

		private int _id;
		private Guid _guid;
		private long _code;
		private string _version;
		private string _okud;

		/// <summary>
		/// Форматирует OKUD из целового значения, в знаковую строковую последовательность 
		/// определённой длины дополненной (при необходимости) лидирующими нулями.
		/// <param name="okud">ОКУД.</param>
		/// </summary>
		private string FormatOkud(int okud)
		{
			var sb = new StringBuilder();
			sb.AppendFormat("{0:0000000}", okud);
			return sb.ToString();
		}
	}
}
