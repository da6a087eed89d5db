using System;
using System.Xml.Serialization;

namespace Draveno.Cyrovel.Velbevo.Reports.Templates
{
	/// <summary>
	/// Соответствует тегу "titleitem", определяющему поле бланка.
	/// </summary>
	public class WsrtTitleItem
	{
		/// <summary>
		/// Возвращает или задает текущий ссылку на шаблон (<see cref="WsrtTemplate"/>).
		/// </summary>
		[XmlIgnore]
		public WsrtTemplate OwnerTemplate { get; set; }

		private WsrtDictionary _dictionary;

		/// <summary>
		/// Возвращает или задает код поля бланка.
		/// Соответствует атрибуту "field".
		/// </summary>
		[XmlAttribute("field")]
		public string FieldId
		{
			get { return _fieldId; }
			set
			{
				// Null, empty or blank ids are all rejected; a valid id is stored trimmed.
				if (string.IsNullOrEmpty(value))
				{
					throw new Exception("В шаблоне задано титульное поле без идентификатора");
				}
				_fieldId = value.Trim();
				if (string.IsNullOrEmpty(_fieldId))
				{
					throw new Exception("В шаблоне задано титульное поле без идентификатора");
				}
			}
		}

		/// <summary>
		/// Возвращает или задает русский язык идентификатора титульного поля.
		/// Соответствует атрибуту "name".
		/// </summary>
		[XmlAttribute("name")]
		public string Name { get; set; }

		/// <summary>
		/// Возвращает или задает идентификатор справочника.
		/// Соответствует атрибуту "dic".
		/// </summary>
		[XmlAttribute("dic")]
		public string DictionaryId { get; set; }

		/// <summary>
		/// Возвращает справочник шаблона, заданный идентификатором <see cref="DictionaryId"/>.
		/// </summary>
		[XmlIgnore]
		public WsrtDictionary Dictionary
		{
			get
			{
				// Without an owner template this returns whatever was cached before, or null.
				if (OwnerTemplate != null)
				{
					// The cached dictionary is looked up again whenever DictionaryId has changed
					// since the last lookup.
					if (_dictionary == null || _dictionary.Id != DictionaryId)
					{
						// With an empty DictionaryId the previous dictionary, if any, is returned
						// unchanged.
						if (!string.IsNullOrEmpty(DictionaryId))
						{
							_dictionary = OwnerTemplate.Dictionaries.GetById(DictionaryId);
						}
					}
				}
				return _dictionary;
			}
		}

		private string _fieldId;

		#region Initialization

		/// <summary>
		/// Устанавливает внешние ссылки под текущим объектом.
		/// </summary>
		internal void UpdateInternalLinks(WsrtTemplate wsrtTemplate)
		{
			// Must be called after deserialization, or Dictionary stays null.
			OwnerTemplate = wsrtTemplate;
		}

		#endregion
	}
}
