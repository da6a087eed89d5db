using System;
using System.Collections.Generic;
using System.Xml;

using Draveno.Cyrovel.Velbevo.Reports.Templates;

namespace Draveno.Cyrovel.Velbevo.Reports
{
	#region Класс "Раздел отчёта-ЭВФ" (WsrSection)
	/// <summary>
	/// Класс раздела отчёта-ЭВФ
	/// </summary>
	public class WsrSection
	{
		#region XmlData
		/// <summary>
		/// Имя XML-тэга, открывающего описание раздела отчёта-ЭВФ
		/// </summary>		
		internal const string _XML_ELEMENT_NAME = "section";

		/// <summary>
		/// Имя XML-аттрибута, содержащего код раздела
		/// </summary>
		internal const string _XML_CODE_ATTRIBUTE_NAME = "code";
		#endregion

		#region Локальные данные
		/// <summary>
		/// Код раздела отчёта-ЭВФ
		/// </summary>
		private readonly int _code;

		/// <summary>
		/// Ссылка на родительский отчёт-ЭВФ
		/// </summary>
		private readonly WsrReport _ownerReport;

		/// <summary>
		/// Ссылка на описание раздела отчёта-ЭВФ, заданное в шаблоне
		/// </summary>
		private readonly WsrtSection _templateSection;

		/// <summary>
		/// Строки раздела отчёта-ЭВФ
		/// </summary>
		private readonly WsrSectionRowList _rows;
		#endregion

		#region Свойства
		/// <summary>
		/// Ссылка на родительский отчёт-ЭВФ
		/// </summary>
		public WsrReport OwnerReport
		{
			get { return _ownerReport; }
		}

		/// <summary>
		/// Ссылка на описание раздела отчёта-ЭВФ, заданное в шаблоне
		/// </summary>
		public WsrtSection TemplateSection
		{
			get { return _templateSection; }
		}

		/// <summary>
		/// Код раздела отчёта-ЭВФ
		/// </summary>
		public int Code
		{
			get { return _code; }
		}

		/// <summary>
		/// Строки раздела отчёта-ЭВФ
		/// </summary>
		public WsrSectionRowList Rows
		{
			get { return _rows; }
		}

		/// <summary>
		/// Возникает при изменении значения в любой из ячеек отчёта-ЭВФ, находящихся в данном разделе
		/// </summary>
		public event ValueChangedEventHandler ValueChanged;
		
		/// <summary>
		/// Оповещает о возможном изменении значения в одной из ячеек отчёта-ЭВФ, находящихся в данном разделе
		/// </summary>
		/// <param name="sender">Объект, изменивший значение своего свойства Value (в основном - WsrCell)</param>
		/// <param name="ea">Объект, содержащий признак реального изменения значения свойства Value объекта sender</param>
		internal void NotifyValueChanged(object sender, ValueChangedEventArgs ea)
		{
			// The delegate is copied first so a handler removed on another thread cannot make the
			// null check pass and the call fail.
			ValueChangedEventHandler temp = ValueChanged;
			if (temp != null)
			{
				temp(sender, ea);
			}
			// Notification always bubbles up to the report after the section's own handlers, even
			// when no section handler exists.
			_ownerReport.NotifyValueChanged(sender, ea);
            // Any change notification, including a row removal, marks the report's sections as not
            // empty.
            _ownerReport.Sections.IsEmpty = false;
		}
		#endregion

		#region Методы
		/// <summary>
		/// Добавляет дополнительную строку в многострочный раздел отчёта-ЭВФ зная его описание в шаблоне
		/// </summary>
		/// <param name="templateRow">Описание многострочного раздела отчёта-ЭВФ в шаблоне</param>
		/// <returns>Созданная строка ячеек отчёта-ЭВФ</returns>
		/// <exception cref="ArgumentException">templateRow не совпадает с шаблоном этого раздела данного отчёта-ЭВФт</exception>
		/// <remarks>Данный метод является открытым интерфейсом для inproject методов</remarks>
		public WsrSectionRow AddRow(WsrtSectionRow templateRow)
		{
			// Rows can only be added from this section's own template and only for a
			// multiple-input row template.
			if (templateRow == null) throw new ArgumentNullException("templateRow", "Не передан обязательный шаблон строки");
			if (_templateSection == null) throw new InvalidOperationException("Нельзя модифицировать раздел без шаблона");
			if (templateRow.OwnerSection != _templateSection) throw new ArgumentException("Шаблон строки задан в шаблоне раздела, отличном от установленного для данного раздела", "templateRow");
			if (templateRow.RowType != WsrtSectionRowType.MultipleInput) throw new ArgumentException("Шаблон строки не допускает создание дополнительных строк");

			//ревалидация не требуется - только добавляются новые ячейки
			//присоединяем новую строку и заполняем её ячейки из шаблона
			WsrSectionRow row = new WsrSectionRow(this, templateRow);
			// The row must be in the list before UpdateMasterCell runs, because master cells are
			// looked up through the owning row.
			_rows.Add(row);
			//нужно обновить связи для справочников со связями, если в них появились ячейки
			foreach (var col in row.Cols)
			{
				// Linked dictionaries are rebuilt because the new row brings cells that may act as
				// masters for each other.
				col.UpdateMasterCell();
			}
			return row;
		}

		/// <summary>
		/// Удаляет дополнительную строку из многострочного раздела отчёта-ЭВФ
		/// </summary>
		/// <param name="row">Удаляемая строка отчёта-ЭВФ</param>
		public void RemoveRow(WsrSectionRow row)
		{
			// RemoveRow does not check that the row belongs to this section; the list's Remove
			// decides that.
			if (_templateSection == null) throw new InvalidOperationException("Нельзя модифицировать раздел без шаблона");
			_rows.Remove(row);
			// The section itself is passed as sender so listeners refresh anything that depended
			// on the removed row.
			NotifyValueChanged(this, new ValueChangedEventArgs());
		}

		/// <summary>
		/// Очищает данные раздела отчёта-ЭВФ
		/// </summary>
		public void Clear()
		{
			// Clear raises no change notification, unlike RemoveRow.
			_rows.Clear();
		}
		#endregion

		#region Методы работы с XML
		/// <summary>
		/// Сохраняет данные раздела отчёта-ЭВФ в поток, форматированный под XML
		/// </summary>
		/// <param name="writer">Поток, форматированный под XML, для выдачи данных</param>
		/// <remarks>Закрывает writer.WriteEndElement и не закрывает writer
		/// Данные добавляются через writer.WriteStartElement (тег открывается и не закрывается)
		/// Если колонок или строк нет, тег всё равно записывается</remarks>
		internal void SaveToXml(XmlWriter writer, bool addEmptyMultilines)
		{
			writer.WriteStartElement(_XML_ELEMENT_NAME);
			writer.WriteAttributeString(_XML_CODE_ATTRIBUTE_NAME, "" + _code);
            // Non-short-circuit & is used, but both operands are plain booleans, so the result
            // matches &&.
            if (_templateSection != null & addEmptyMultilines)
            {
                foreach (var trow in _templateSection.Rows)
                {
                    // Template rows without a code are skipped when filling empty rows, so they
                    // are never written in this mode.
                    if (trow.Code != null)
                    {
                        var wrows = _rows.GetByCode(trow.Code.Value);
                        if (wrows.Length == 0)
                        {
                            // A template row with no data is written as a fresh empty row; it is
                            // not added to the section.
                            var wrow = new WsrSectionRow(this, trow);
                            wrow.SaveToXml(writer, false);
                        }
                        else
                        {
                            foreach (var row in wrows)
                            {
                                row.SaveToXml(writer, false);
                            }
                        }
                    }
                }
            }
            else
            {
                // Without a template, or when empty rows are not wanted, only the rows that exist
                // are written, grouped by code.
                foreach (List<WsrSectionRow> codeRows in _rows)
                {
                    foreach (WsrSectionRow row in codeRows)
                    {
                        row.SaveToXml(writer, false);
                    }
                }
            }
			writer.WriteEndElement();
		}

        #endregion

        #region Конструкторы и деструктор
		/// <summary>
		/// Инициализация нового пустого раздела отчёта-ЭВФ по заданному описанию в шаблоне
		/// </summary>
		/// <param name="ownerReport">Родительский отчёт-ЭВФ</param>
		/// <param name="templateSection">Описание раздела в шаблоне</param>
		/// <remarks>Копирует из templateSection код и значения специфик для вывода строки</remarks>
		internal WsrSection(WsrReport ownerReport, WsrtSection templateSection)
		{
			//контроль, корректность кодов проверяются выше
			if (ownerReport == null) throw new ArgumentNullException("ownerReport", "Не передан родительский отчёт");
			if (templateSection == null) throw new ArgumentNullException("templateSection", "Не передан шаблон раздела");
			// A section template from another report template is rejected so that codes and
			// columns cannot mismatch.
			if (ownerReport.Template != templateSection.OwnerTemplate) throw new ArgumentException("Шаблон раздела задан в шаблоне отчёта, отличном от шаблона родительского отчёта");

			_ownerReport = ownerReport;
			_templateSection = templateSection;
			_code = templateSection.Code;
			
            // The row list is created last, because it reads the section's template and code.
            _rows = new WsrSectionRowList(this);
        }

		/// <summary>
		/// Инициализация нового заполненного раздела отчёта-ЭВФ, полученного из переданного XML-потока данных с учётом найденного в заданном шаблоне описания структуры раздела
		/// </summary>
		/// <param name="ownerReport">Родительский раздел отчёта-ЭВФ</param>
		/// <param name="reader">XmlReader, предоставляющий данные для загрузки и позиционированный в загружаемом теге раздела ("Section")</param>
        /// <param name="ignoreStructureErrors">Если true, не вылетает Exception при несоответствии кода раздела и структуры шаблона</param>
		/// <remarks>
		/// Учитывает возможную ошибку шаблона, когда он получен для другого отчёта-ЭВФ - в этом случае раздел подслеживается исходя из переданного кода, но будет полностью отброшена вся информация, не учтённая шаблоном из загружаемого документа
		/// Данные XmlAttributes, полученные на момент вызова конструктора и неиспользованные в нём, будут утеряны
		/// Общий вид загружаемых данных: 
		///		<section code="#">
		///			RowList
		///		</section>
		/// </remarks>
		internal WsrSection(WsrReport ownerReport, XmlReader reader, bool ignoreStructureErrors = false)
		{
			if (ownerReport == null) throw new ArgumentNullException("ownerReport", "Не передан родительский отчёт");
			if (reader == null) throw new ArgumentNullException("reader", "Не переданы данные для загрузки");
			_ownerReport = ownerReport;

			//код загружаемого раздела
			string strNo = (reader.GetAttribute(_XML_CODE_ATTRIBUTE_NAME) ?? String.Empty).Trim();
			// A code attribute that is missing or only whitespace is reported separately from one
			// that is not a number.
			if (strNo == String.Empty) throw new ArgumentException("Данные для загрузки раздела не содержат кода раздела");
			if (!int.TryParse(strNo, out _code)) throw new ArgumentException("У данных, переданных для загрузки, значение атрибута @code не является числом: " + strNo);

			//свойства и связи раздела по его заданному шаблону
			if (_ownerReport.Template != null)
			{
				// With a report template, an unknown section code is an error unless structure
				// errors are ignored; then the section loads with no template.
				_templateSection = _ownerReport.Template.Sections.GetByCode(_code);
                if (_templateSection == null && !ignoreStructureErrors)
                {
                    throw new Exception("Раздел отчёта с кодом " + _code + " не описан в шаблоне");
                }
			}

			//строки раздела (с учётом его заданного шаблона)
			_rows = new WsrSectionRowList(this, reader, ignoreStructureErrors);
		}

        #endregion
	}

    #endregion
}
