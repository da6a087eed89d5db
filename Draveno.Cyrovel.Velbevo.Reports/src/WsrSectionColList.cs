using System;
using System.Collections.Generic;
using System.Collections;
using System.Text.RegularExpressions;
using System.Xml;

using Draveno.Cyrovel.Velbevo.Reports.Templates;

namespace Draveno.Cyrovel.Velbevo.Reports
{
	#region Класс "Коллекция ячеек отчёта-ЭВФ" (WsrSectionColList)
	/// <summary>
	/// Класс коллекции ячеек строки отчёта-ЭВФ
	/// </summary>
	public class WsrSectionColList : IEnumerable<WsrSectionCol>
	{
		#region XmlData
		/// <summary>
		/// Шаблон регулярного выражения для поиска XML-специфик при загрузки отчёта-ЭВФ из XML потока
		/// </summary>
		internal const string _XML_SPECIFIC_ATTRIBUTE_REGEX = "^" + WsrSectionCol._XML_SPECIFIC_PREFIX + @"(?<number>[1-3])$";

		/// <summary>
		/// Регулярное выражение для поиска XML-специфик при загрузки отчёта-ЭВФ из XML потока
		/// </summary>
		internal static readonly Regex XmlSpecificAttributeRegex = new Regex(_XML_SPECIFIC_ATTRIBUTE_REGEX, RegexOptions.Compiled);
		#endregion

		#region Локальные данные
		/// <summary>
		/// Ссылка на строку ячеек отчёта-ЭВФ
		/// </summary>
		private readonly WsrSectionRow _ownerRow;

		/// <summary>
		/// Данные коллекции ячеек строки отчёта-ЭВФ
		/// </summary>
		/// <remarks>Сами ячейки содержат в себе всю информацию, необходимую для реализации инкапсуляции, в том числе осведомлены о своём порядковом номере в строке ячеек, с помощью чего и выполняют отправку событий об изменении</remarks>
		private readonly List<WsrSectionCol> _cols = new List<WsrSectionCol>();
		#endregion

		#region Свойства
		/// <summary>
		/// Ссылка на родительский отчёт-ЭВФ
		/// </summary>
		public WsrReport OwnerReport
		{
			get { return _ownerRow.OwnerReport; }
		}

		/// <summary>
		/// Ссылка на родительский раздел отчёта-ЭВФ
		/// </summary>
		public WsrSection OwnerSection
		{
			get { return _ownerRow.OwnerSection; }
		}

		/// <summary>
		/// Ссылка на родительсую строку ячеек отчёта-ЭВФ
		/// </summary>
		public WsrSectionRow OwnerSectionRow
		{
			get { return _ownerRow; }
		}

		/// <summary>
		/// Количество ячеек в данном блоке ячеек
		/// </summary>
		public int Count
		{
			get { return _cols.Count; }
		}

		/// <summary>
		/// Получает ячейку по её номеру в блоке ячеек
		/// </summary>
		/// <param name="index">Порядковый номер ячейки в блоке ячеек</param>
		/// <returns>Ячейка</returns>
		public WsrSectionCol this[int index]
		{
			get { return _cols[index]; }
		}
		#endregion

		#region Методы IEnumerable
		/// <summary>
		/// Перечислитель ячеек Строки ячеек
		/// </summary>
		/// <returns>Перечислитель ячеек</returns>
		public IEnumerator<WsrSectionCol> GetEnumerator()
		{
			return _cols.GetEnumerator();
		}

		/// <summary>
		/// Перечислитель ячеек Строки ячеек
		/// </summary>
		/// <returns>Перечислитель</returns>
		IEnumerator IEnumerable.GetEnumerator()
		{
			return _cols.GetEnumerator();
		}
		#endregion

		#region Методы
		/// <summary>
		/// Проверяет наличие ячейки с заданным кодом в строке ячеек
		/// </summary>
		/// <param name="code">Код искомой ячейки</param>
		/// <returns>true, если найдена хотя бы одна ячейка с заданным кодом</returns>
		public bool ContainsCode(string code)
		{
			return GetByCode(code) != null;
		}

		/// <summary>
		/// Находит ячейку по её коду
		/// </summary>
		/// <param name="code">Код ячейки</param>
		/// <returns>Найденная ячейка или null, если такой ячейки нет</returns>
		public WsrSectionCol GetByCode(string code)
		{
			foreach (WsrSectionCol col in _cols)
			{
				// The match is ordinal and case-sensitive, unlike the specifics lookup in
				// WsrSectionCol; the first match wins.
				if (col.Code == code)
				{
					return col;
				}
			}
			return null;
		}
		#endregion

		#region Конструкторы и деструктор
		/// <summary>
		/// Инициализация новой пустой коллекции ячеек в строке отчёта-ЭВФ, заполненной в соответствии с шаблоном (с добавлением ячеек)
		/// </summary>
		/// <param name="ownerRow">Строка ячеек отчёта-ЭВФ</param>
		internal WsrSectionColList(WsrSectionRow ownerRow)
		{
			if (ownerRow == null) throw new ArgumentNullException("ownerRow", "Не передана родительская строка");
			if (ownerRow.TemplateRow == null) throw new ArgumentException(String.Format("У родительской строки {0} отсутствует шаблон", ownerRow.Code), "ownerRow");

			_ownerRow = ownerRow;
			// Specific cells come first in template order, then value and view columns in column
			// order, so cell positions follow the template.
			if (ownerRow.TemplateRow.Specifics != null)
			{
				foreach (KeyValuePair<int, string> spec in ownerRow.TemplateRow.Specifics)
				{
					WsrtSectionColumn specCol = ownerRow.TemplateRow.OwnerSection.Columns.GetByCode(spec.Value);
					if (specCol == null)
					{
						throw new FormatException(String.Format("Указанный в шаблоне строки {0} в качестве специфики столбец {1} отсутствует в разделе {2} шаблона", ownerRow.Code, spec.Value, this.OwnerSection.Code));
					}
					_cols.Add(new WsrSectionCol(ownerRow, specCol));
				}
			}
			foreach (WsrtSectionColumn col in ownerRow.TemplateRow.OwnerSection.Columns)
			{
                if (col.ColumnType == WsrtSectionColumnType.Value || col.ColumnType == WsrtSectionColumnType.View)
                {
                    _cols.Add(new WsrSectionCol(ownerRow, col));
                }
			}
		}

		/// <summary>
		/// Инициализация новой коллекции ячеек в строке отчёта-ЭВФ на основе переданных данных и описаний ячеек из шаблона
		/// </summary>
		/// <param name="ownerRow">Строка ячеек отчёта-ЭВФ</param>
		/// <param name="reader">Поток данных XML, позиционированный в теге строки</param>
		/// <remarks>Неиспользованные данные XmlAttributes потеряются.
		/// Учитывает возможную ошибку шаблона, когда он получен для другого отчёта-ЭВФ - в этом случае из ячеек подслеживается только полученные исходя из кодов колонки и специфики, а вся информация, не учтённая шаблоном из загружаемого документа, отбрасывается</remarks>
		internal WsrSectionColList(WsrSectionRow ownerRow, XmlReader reader)
		{
			if (ownerRow == null) throw new ArgumentNullException("ownerRow", "Не передана родительская строка");
			if (reader == null) throw new ArgumentNullException("reader", "Не переданы данные для загрузки ячеек строки");
			_ownerRow = ownerRow;
            // Only a row element is loaded; for any other element the list stays empty.
            if (reader.Name == "row")
            {
                Dictionary<int, WsrSectionCol> specCols = new Dictionary<int, WsrSectionCol>();
                Dictionary<string, WsrSectionCol> staticCols = new Dictionary<string, WsrSectionCol>();
                if (reader.HasAttributes)
                {
                    //цикл по аттрибутам в поиске необходимых (первый, так как атрибуты могут не идти подряд и сдвигать указатель!)
                    while (reader.MoveToNextAttribute())
                    {
                        Match m = XmlSpecificAttributeRegex.Match(reader.Name);
                        if (m.Success)
                        {
                            int specificNumber = int.Parse(m.Groups["number"].Value);
                            // A repeated specific number is an error, not an overwrite.
                            if (specCols.ContainsKey(specificNumber))
                            {
                                throw new ArgumentException(string.Format("В строке {0} раздела {1} дублируется колонка специфика {2}", _ownerRow.Code, this._ownerRow.OwnerSection.Code, specificNumber));
                            }
                            else
                            {
                                WsrSectionCol wsrCol = new WsrSectionCol(ownerRow, specificNumber, reader.Value);
                                specCols.Add(wsrCol.SpecificIndex, wsrCol);
                            }
                        }
                    }
                    // The reader goes back to the element so ReadToDescendant searches its
                    // children.
                    reader.MoveToElement();
                }
                //цикл по тегам
                if (reader.ReadToDescendant(WsrSectionCol._XML_ELEMENT_NAME))
                {
                    do
                    {
                        WsrSectionCol col = new WsrSectionCol(ownerRow, reader);
                        // A repeated column code in one row is an error.
                        if (staticCols.ContainsKey(col.Code))
                        {
                            throw new ArgumentException(string.Format("В строке {0} раздела {1} дублируется колонка {2}", _ownerRow.Code, this._ownerRow.OwnerSection.Code, col.Code));
                        }
                        else
                        {
                            staticCols.Add(col.Code, col);
                        }
                    } while (reader.ReadToNextSibling(WsrSectionCol._XML_ELEMENT_NAME));
                }
                // сортируем
                if (ownerRow.TemplateRow != null)
                {
                    //таблица ячеек по шаблону есть - сортируем по порядку, добавляем пропущенные
                    if (ownerRow.TemplateRow.Specifics != null)
                    {
                        foreach (KeyValuePair<int, string> spec in ownerRow.TemplateRow.Specifics)
                        {
                            WsrtSectionColumn specCol = ownerRow.TemplateRow.OwnerSection.Columns.GetByCode(spec.Value);
                            if (specCol == null)
                            {
                                throw new FormatException(String.Format("Указанный в шаблоне строки {0} в качестве специфики столбец {1} отсутствует в разделе {2} шаблона", ownerRow.Code, spec.Value, this.OwnerSection.Code));
                            }
                            // Cells missing from the XML are created from the template, and cells
                            // the template does not list are dropped.
                            _cols.Add(specCols.ContainsKey(spec.Key)
                                ? specCols[spec.Key]
                                : new WsrSectionCol(ownerRow, specCol));
                        }
                    }
                    foreach (WsrtSectionColumn col in ownerRow.TemplateRow.OwnerSection.Columns)
                    {
                        if (col.ColumnType == WsrtSectionColumnType.Value || col.ColumnType == WsrtSectionColumnType.View)
                        {
                            _cols.Add(staticCols.ContainsKey(col.Code)
                                ? staticCols[col.Code]
                                : new WsrSectionCol(ownerRow, col));
                        }
                    }
                }
                else
                {
                    //таблицы ячеек по шаблону нет - кладём как есть
                    // добавляем в начало колонки-специфики по номерам
                    _cols.AddRange(specCols.Values);
                    // докладываем то, что от нас хотят получить, с аналогичным упорядочиванием (см выше)
                    _cols.AddRange(staticCols.Values);
                }
            }
		}
		#endregion
	}
    #endregion
}
