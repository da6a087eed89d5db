using System;
using System.Collections;
using System.Collections.Generic;

namespace Draveno.Cyrovel.Velbevo.Reports.Templates
{
	public class WsrtTitleItemList : IEnumerable<WsrtTitleItem>
	{
		/// <summary>
		/// Возвращает или задает текущий ссылку на шаблон (<see cref="WsrtTemplate"/>).
		/// </summary>
		public WsrtTemplate OwnerTemplate { get; set; }

		private readonly List<WsrtTitleItem> _items = new List<WsrtTitleItem>();

		/// <summary>
		/// Получает отдельно взятое титульное поле бланка по его индексу.
		/// </summary>
		/// <param name="index">Индекс необходимого титульного поля</param>
		/// <returns>Титульное поле, соответствующее запрошенному индексу</returns>
		public WsrtTitleItem this[int index]
		{
			get { return _items[index]; }
		}

		/// <summary>
		/// Получает отдельно взятое титульное поле бланка по его коду.
		/// </summary>
		/// <param name="fieldId">Код (FieldId) титульного поля бланка</param>
		/// <returns>Титульное поле, соответствующее запрошенному коду, или <c>null</c></returns>
		public WsrtTitleItem this[string fieldId]
		{
			get
			{
				// A null or blank code returns null without searching.
				if (!string.IsNullOrEmpty((fieldId ?? string.Empty).Trim()))
				{
					foreach (WsrtTitleItem item in _items)
					{
						// Matching ignores case, and the first match in insertion order wins when
						// codes repeat.
						if (string.Compare(item.FieldId, fieldId, StringComparison.OrdinalIgnoreCase) == 0)
							return item;
					}
				}
				return null;
			}
		}

		/// <summary>
		/// Вохвращает количество значений титульных полей бланка в текущей коллекции <see cref="WsrtTitleItemList"/>.
		/// </summary>
		public int Count
		{
			get { return _items.Count; }
		}

		#region Implementation of IEnumerable
		/// <summary>
		/// Обеспечивает прохождение коллекции
		/// </summary>
		/// <returns>
		/// Перечислитель, который можно использовать для прохождения по коллекции.
		/// </returns>
		/// <filterpriority>1</filterpriority>
		public IEnumerator<WsrtTitleItem> GetEnumerator()
		{
			return _items.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return _items.GetEnumerator();
		}

		#endregion
		/// <summary>
		/// Takes object so that XmlSerializer can fill the collection; anything that is not a
		/// WsrtTitleItem, null included, is silently ignored.
		/// </summary>
		public void Add(object obj)
		{
			var item = obj as WsrtTitleItem;
			if (item != null)
			{
				_items.Add(item);
			}
		}

		/// <summary>
		/// Устанавливает внешние ссылки под текущим объектом.
		/// </summary>
		internal void UpdateInternalLinks(WsrtTemplate wsrtTemplate)
		{
			OwnerTemplate = wsrtTemplate;
			// Passes the owner down so that each item can resolve its dictionary.
			foreach (WsrtTitleItem item in _items)
			{
				item.UpdateInternalLinks(wsrtTemplate);
			}
		}
	}
}
