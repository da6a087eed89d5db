using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using Draveno.Cyrovel.Velbevo.Reports.Templates;

namespace Draveno.Cyrovel.Velbevo.Reports
{
	#region Класс "Ячейка отчёта-ЭВФ" (WsrSectionCol)
	/// <summary>
	/// Класс ячейки строки отчёта-ЭВФ
	/// </summary>
	public class WsrSectionCol : WsrValueContainer
	{
		#region Статические методы
		/// <summary>
		/// Вычисляет индекс специфики ячейки (np) по шаблону строки и коду столбца для данной ячейки
		/// </summary>
		/// <param name="templateRow">Шаблон строки отчёта-ЭВФ</param>
		/// <param name="columnCode">Код столбца ячейки</param>
		/// <returns>Вычисленный индекс специфики ячейки (np) (либо 0 если это не специфика, а обычная ячейка)</returns>
		private static int GetSpecificIndex(WsrtSectionRow templateRow, string columnCode)
		{
			if (templateRow == null) throw new ArgumentNullException("templateRow", "Не передан шаблон строки отчёта-ЭВФ");
			if (String.IsNullOrEmpty(columnCode)) throw new ArgumentNullException("columnCode", "Не передан код столбца ячейки");
			// The column must exist in the row's section; a code that is not there is an argument
			// error rather than a zero result.
			if (!templateRow.OwnerSection.Columns.ContainsCode(columnCode)) throw new ArgumentException(String.Format("Раздел {0} шаблона отчёта-ЭВФ, в котором определена переданная строка с кодом {1}, не содержит столбца с кодом {2}", templateRow.OwnerSection.Code, templateRow.Code.ToString(), columnCode));

			//обработка сложной ячейки со спецификами, если переданный шаблон строки ячеек содержит её
			if (templateRow.Specifics != null)
			{
				foreach (KeyValuePair<int, string> s in templateRow.Specifics)
				{
					// Specific columns are matched ignoring case, so "S1" and "s1" give the same
					// index.
					if (String.Compare(s.Value, columnCode, StringComparison.OrdinalIgnoreCase) == 0)
					{
						return s.Key;
					}
				}

				//переданный столбец не найден в шаблонах специфик данной строки ячеек
			}

			// Zero means an ordinary cell: either the row has no specifics or this column is not
			// one of them.
			return 0;
		}
		#endregion

		#region XmlData
		/// <summary>
		/// Имя XML-аттрибута, содержащего код столбца ячейки
		/// </summary>
		internal const string _XML_CODE_ATTRIBUTE_NAME = "code";

		/// <summary>
		/// Имя XML-тэга, открывающего описание ячейки
		/// </summary>		
		internal const string _XML_ELEMENT_NAME = "col";

		/// <summary>
		/// Префикс XML-аттрибута, содержащего значения специфик строки ячеек
		/// </summary>
		internal const string _XML_SPECIFIC_PREFIX = "s";
		#endregion

		#region Локальные данные
		/// <summary>
		/// Индекс специфики данной ячейки
		/// </summary>
		private readonly int _specificIndex;

		/// <summary>
		/// Код столбца ячейки
		/// </summary>
		private readonly string _columnCode;

		/// <summary>
		/// Описание столбца данной ячейки в шаблоне
		/// </summary>
		private readonly WsrtSectionColumn _templateColumn;

		/// <summary>
		/// Описание данной ячейки в шаблоне
		/// </summary>
		private readonly WsrtSectionColumnDefaultCell _templateCell;

		/// <summary>
		/// Ссылка на родительскую строку ячеек
		/// </summary>
		private readonly WsrSectionRow _ownerRow;

		/// <summary>
		/// Ячейки-мастера, при изменении которых обновляется выбор, связанный с данной ячейкой
		/// </summary>
        protected List<WsrSectionCol> _masterCells = null;

        /// <summary>
        /// Guards the lazily built filtered term list, which may be read and reset from different
        /// callers.
        /// </summary>
        private readonly object _filteredTermsLock = new object();

        private WsrtDictionaryTermList _filteredTerms;
		#endregion

		#region Свойства
		/// <summary>
		/// Индекс специфики данной ячейки
		/// </summary>
		/// <value>Если 0, данная ячейка не является дополнительной, т.е. существует в каждой строке.
		/// Если больше 0, данная ячейка является дополнительной и удалена может быть из строки ячеек только вместе с ней</value>
		public int SpecificIndex
		{
			get { return _specificIndex; }
		}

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
		/// Ссылка на родительскую строку отчёта-ЭВФ
		/// </summary>
		public WsrSectionRow OwnerRow
		{
			get { return _ownerRow; }
		}

		/// <summary>
		/// Ссылка на описание столбца данной ячейки в шаблоне
		/// </summary>
		public WsrtSectionColumn TemplateColumn
		{
			get { return _templateColumn; }
		}

		/// <summary>
		/// Ссылка на описание данной ячейки в шаблоне
		/// </summary>
		public WsrtSectionColumnDefaultCell TemplateCell
		{
			get { return _templateCell; }
		}

		/// <summary>
		/// Адрес данной ячейки
		/// </summary>
		/// <remarks>[раздел][строка][столбец] или [раздел][строка][столбец][строка-специфика][номер строки-специфики]</remarks>
		public override string Address
		{
			get
			{
				StringBuilder addrStr = new StringBuilder();
				addrStr.AppendFormat("[{0}][{1}][{2}]", _ownerRow.OwnerSection.Code, _ownerRow.Code, _columnCode);
				if (_ownerRow.IsMultiline)
				{
					// Multiline rows add an empty fourth part and the zero-based sequence number,
					// e.g. [1][10][3][][0] for the first extra row.
					addrStr.AppendFormat("[][{0}]", _ownerRow.MultilineSeqNo);
				}
				return addrStr.ToString();
			}
		}

		/// <summary>
		/// Индекс, код или текст записи ячейки, когда текст по записи функцией WsrReport.GetText() не находится
		/// </summary>
		public override string FriendlyName
		{
			// Always null for cells; callers must fall back to Address.
			get { return null; }
		}

		public string FriendlyAddress
		{
			get
			{
				StringBuilder addrStr = new StringBuilder();
                addrStr.AppendFormat(" Раздел: {0}, Строка: {1}, Графа: {2}",
					_ownerRow.OwnerSection.Code,
					_ownerRow.Code,
					_columnCode);
				if (_ownerRow.IsMultiline)
				{
					// The number shown is one-based, so the first extra row reads "Индекс строки:
					// 1" while Address uses 0.
					addrStr.AppendFormat(", Индекс строки: {0}", _ownerRow.MultilineSeqNo + 1);
				}
				return addrStr.ToString();
			}
		}

		/// <summary>
		/// Код столбца ячейки
		/// </summary>
		public string Code
		{
			get { return _columnCode; }
		}
		
		/// <summary>
		/// Справочник-мастер для обновления выбора, связанного с данной ячейкой и примасетрённого к ячейке-мастеру, или null если такого справочника нет
		/// </summary>
		public List<WsrSectionCol> MasterCells
		{
			get 
            {
                // The master list is built on first use; a cell created before its row had all
                // cells may have cached a partial list until UpdateMasterCell runs again.
                if (_masterCells == null)
                {
                    UpdateMasterCell();
                }
                return _masterCells;
            }
		}

		/// <summary>
		/// Текущий выбранный термин данной ячейки
		/// </summary>
        /// <remarks>Такой термин может отсутствовать, например, если текущее значение ячейки пустое</remarks>
		private WsrtDictionaryTerm DictionaryTerm
		{
			get
			{
				//проверяем ссылку на справочник постоянно - он может быть получен ячейкой автоматически
                if (TemplateCell.Dictionary != null)
                {
                    // The dictionary is read on every call because the cell can pick it up
                    // automatically after it is created.
                    return TemplateCell.Dictionary.Terms[this.Value];
                }
				return null;
			}
		}

		public bool IsReady
		{
			get
			{
				// A cell with no masters is always ready; otherwise every master needs a selected
				// term.
				if (MasterCells == null || MasterCells.Count == 0)
				{
					//нет мастеров
					return true;
				}
				foreach (var master in MasterCells)
				{
					if (master.DictionaryTerm == null)
					{
						//нет выбора в мастере
						return false;
					}
				}
				return true;
			}
		}

        public WsrtDictionaryTermList GetFilteredTerms(bool silent)
        {
            if (TemplateCell == null
                 || TemplateCell.Dictionary == null)
            {
                return null;
            }

            lock (_filteredTermsLock)
            {
                // The list is cached until a master changes; masterCell_ValueChanged clears it to
                // force a rebuild.
                if (_filteredTerms == null)
                {
                    WsrtDictionaryTermList terms;
                    if (MasterCells == null
                        || MasterCells.Count == 0)
                    {
                        terms = TemplateCell.Dictionary.Terms;
                    }
                    else
                    {
                        List<WsrtDictionaryTerm> masterTerms = new List<WsrtDictionaryTerm>();
                        foreach (var master in MasterCells)
                        {
                            // Masters with no selection are left out, so the filter uses only the
                            // masters that have a term.
                            if (master.DictionaryTerm != null)
                            {
                                masterTerms.Add(master.DictionaryTerm);
                            }
                        }
                        terms = TemplateCell.Dictionary.Filter(masterTerms);
                    }

                    AssertInitialized();
                    if (IsValidatedByDictionary)
                    {
                        _filteredTerms = new WsrtDictionaryTermList
                        {
                            OwnerDictionary = terms.OwnerDictionary
                        };
                        // If filtering by masters leaves nothing, the full dictionary is validated
                        // instead, so the cell still gets choices.
                        if (terms.Count == 0)
                        {
                            terms = TemplateCell.Dictionary.Terms;
                        }
                        foreach (var term in terms)
                        {
                            if (FilterValidator == null || FilterValidator.ValidateTerm(term))
                            {
                                // A term is kept only if the cell's own validation accepts its id
                                // with no message.
                                if (string.IsNullOrEmpty(Validate(term.Id.ToString(), true)))
                                {
                                    _filteredTerms.Add(term);
                                }
                            }
                        }
                    }
                    else
                    {
                        _filteredTerms = terms;
                    }

                    // The event fires only when the list was rebuilt, and is suppressed in silent
                    // mode.
                    EventHandler temp = FilteredTermsChanged;
                    if (temp != null && !silent)
                    {
                        temp(this, new EventArgs());
                    }
                }

                return _filteredTerms;
            }
        }

		/// <summary>
		/// Справочник значений ячейки с учётом выбора в ячейках-мастерах
        /// Если null, то отфильтрованных значений в спавочнике нет
		/// </summary>
		public WsrtDictionaryTermList FilteredTerms
		{
			get
			{
                return GetFilteredTerms(false);
			}
		}

        /// <summary>
        /// Возвращает значение спецификации ячейки в выбной форме
        /// Используется в случае, когда спецификация является справочной, для получения термина соответствующей записи справочника
        /// </summary>
        /// <returns>Значение ячейки с учётом словаря</returns>
        public string SpecificValue
        {
            get
            {
                if (this.TemplateCell != null
                     && this.TemplateCell.Dictionary != null
                     && this.TemplateCell.Dictionary.Terms.ContainsId(this.Value))
                {
                    // For filter validation the text comes from the filtered list; otherwise from
                    // the validation dictionary when it has the id, and last from the cell
                    // dictionary.
                    if (this.TemplateCell.ValidationType == WsrtValidationType.VldFilter && this.FilteredTerms.ContainsId(this.Value))
                        return this.FilteredTerms[this.Value].Value ?? string.Empty;
                    else
                        if (this.TemplateCell.ValidationDictionary.Terms.ContainsId(this.Value))
                            return this.TemplateCell.ValidationDictionary.Terms[this.Value].Value ?? string.Empty;
                    return this.TemplateCell.Dictionary.Terms[this.Value].Value ?? string.Empty;
                }
                // Values not in the dictionary are shown as they are, and null becomes an empty
                // string.
                return this.Value ?? string.Empty;
            }
        }
        #endregion

        #region События

        /// <summary>
        /// Возникает при изменении справочника значений ячейки после изменения значения ячейки-мастера
        /// </summary>
        /// <remarks>Если после обновления справочник сокращается и доступным становится лишь одна запись, она автоматически становится значением данной ячейки и генерируется OnValueChanged().
        /// Это же событие генерируется, если обновление справочника вызвано удалением доп. строки из блока отчёта-ЭВФ.</remarks>
        public event EventHandler FilteredTermsChanged;
        #endregion

        #region Переопределение методов
        protected override ValueChangedEventArgs OnValueChanged(string oldValue)
        {
            ValueChangedEventArgs eventArgs = base.OnValueChanged(oldValue);
            //попытка обработки случая генерации до полной инициализации ячейки
            if (_ownerRow != null &&
                _templateCell != null &&
                _templateCell.InputType != WsrtInputType.ReadOnly)
            {
                // Technical cells do not pass changes up to the row and report.
                _ownerRow.NotifyValueChanged(this, eventArgs);
            }
            return eventArgs;
        }
        #endregion

        #region Методы
        /// <summary>
        /// Инициализирует MasterCell поля класса
        /// </summary>
        internal void UpdateMasterCell()
        {
            // отключаем у себя обработчик
            if (_masterCells != null)
            {
                // Old subscriptions are removed first, so rebuilding the masters never leaves a
                // cell handling a master's change twice.
                foreach (var cell in _masterCells)
                {
                    cell.ValueChanged -= masterCell_ValueChanged;
                }
            }
            // заполняем список мастер-ячеек
            _masterCells = new List<WsrSectionCol>();
            // если есть фильтр - получаем мастера из него
            AssertInitialized();
            if (FilterValidator != null)
            {
                // A filter validator decides the single master; template master columns are then
                // ignored.
                _masterCells.Add(FilterValidator.RelatedCell);
            }
            else
            {
                // если фильтра нет - пробуем взять мастер-колонки из всех
                if (OwnerRow.TemplateRow == null)
                    return;
                List<WsrtSectionColumn> cols = OwnerRow.TemplateRow.GetMasterColumns(Code);
                // добавляем все найденные колонки в _masterCells
                if (cols != null && cols.Count > 0)
                {
                    foreach (var col in cols)
                    {
                        // Masters are looked up in the same row only; columns missing from it are
                        // skipped.
                        var masterCol = OwnerRow.Cols.GetByCode(col.Code);
                        if (masterCol != null)
                        {
                            _masterCells.Add(masterCol);
                        }
                    }
                }
            }
            // разрешаем обработку
            foreach (var cell in _masterCells)
            {
                // The validator's related cell can be null, so null entries are skipped here but
                // remain in the list.
                if (cell != null)
                {
                    cell.ValueChanged += masterCell_ValueChanged;
                }
            }
        }

        /// <summary>
        /// Обработчик события изменения ячейки-мастера
        /// </summary>
        /// <param name="sender">Ячейка, вызвавшая событие (не используется)</param>
        /// <param name="e">Параметры вызванного события 
        /// (не используется, т.к. информация о достоверности изменения и обновлении связанных с данной ячейкой ячеек содержится в реальном объекте события - изменённой ячейки)</param>
        public void masterCell_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            // The cache is cleared before reading FilteredTerms so the list is rebuilt from the
            // new master values.
            _filteredTerms = null;
            if (FilteredTerms == null)
            {
                return;
            }
            if (FilteredTerms.ContainsId(Value))
            {
                return;
            }
            // A value no longer allowed is replaced by the only remaining term, or cleared when
            // there are none or several; either way this raises the cell's own change event.
            Value = FilteredTerms.Count == 1 ? FilteredTerms[0].Id.ToString() : null;
        }

        /// <summary>
        /// Сохраняет данные ячейки отчёта-ЭВФ в поток, форматированный под XML
        /// </summary>
        /// <param name="writer">Поток, форматированный под XML, для выдачи данных</param>
        /// <remarks>Закрывает writer.WriteEndElement и не закрывает writer
        /// Данные добавляются через writer.WriteStartElement (тег открывается и не закрывается)
        /// Если не выгружаются или пустые, тег не записывается</remarks>
        internal void SaveToXml(XmlWriter writer)
        {
            // Specific cells are written as row attributes elsewhere, so only ordinary cells with
            // a value become col tags here.
            if (HasValue && _specificIndex == 0)
            {
                WsrtSectionColumn col = _templateCell != null ? _templateCell.Column : null;
                if (col == null || col.ColumnType != WsrtSectionColumnType.View)
                {
                    writer.WriteStartElement(_XML_ELEMENT_NAME);
                    writer.WriteAttributeString(_XML_CODE_ATTRIBUTE_NAME, _columnCode);
                    writer.WriteValue(Value);
                    writer.WriteEndElement();
                }
            }
        }
        #endregion

        /// <summary>
        /// Определяет, есть ли значение ячейки
        /// </summary>
        /// <returns>Значение пусто</returns>
        /// <remarks>Универсальный способ вычисления незаполненности ячейки</remarks>
        public bool HasValue
        {
            get
            {
                if (this.TemplateColumn != null)
                {
                    // Code and View columns never count as having a value, so they are not saved.
                    if (this.TemplateColumn.ColumnType == WsrtSectionColumnType.Code || this.TemplateColumn.ColumnType == WsrtSectionColumnType.View)
                    {
                        return false;
                    }
                }
                if (this.TemplateCell != null)
                {
                    if (this.TemplateCell.InputType == WsrtInputType.ReadOnly)
                    {
                        // для 0-вых колонок - не выгружаются
                        return false;
                    }
                }
                // отсекаем незаполненные ячейки
                return !String.IsNullOrEmpty(this.Value);
            }
        }

        #region Конструкторы и деструктор
        /// <summary>
		/// Инициализация новой пустой ячейки
		/// </summary>
		/// <param name="ownerRow">Строка отчёта-ЭВФ, в которой расположена данная ячейка</param>
		/// <param name="templateColumn">Шаблон ячейки отчёта-ЭВФ</param>
		/// <remarks>Копирует из templateColumn код и значения специфик для вывода строки</remarks>
		internal WsrSectionCol(WsrSectionRow ownerRow, WsrtSectionColumn templateColumn)
			: base(default(string))
		{
			//контроль, корректность кодов раздела и строки проверяются выше
			if (ownerRow == null) throw new ArgumentNullException("ownerRow", "Не передана родительская строка отчёта-ЭВФ");
			if (templateColumn == null) throw new ArgumentNullException("templateColumn", "Не передан шаблон столбца ячейки");
			// The column must be in the same template section as the row; this also assumes the
			// row has a template.
			if (templateColumn.OwnerSection != ownerRow.TemplateRow.OwnerSection) throw new ArgumentException("Шаблон строки и шаблон столбца определены в разных разделах");

			_ownerRow = ownerRow;
			_templateColumn = templateColumn;
			_columnCode = templateColumn.Code;
			_templateCell = _ownerRow.TemplateRow.Cells.GetByCode(_columnCode) ?? _templateColumn.DefaultCell;
			if (_templateCell != null)
			{
				// A new cell starts with the template cell's default value.
				_value = _templateCell.DefaultValue;
			}

			int specVal = GetSpecificIndex(ownerRow.TemplateRow, _templateColumn.Code);
			if (specVal > 0)
			{
				_specificIndex = specVal;
			}
		}

		/// <summary>
		/// Инициализация ячейки по её коду и значениям специфик строки и отключения специфик строки ячейки
		/// </summary>
		/// <param name="ownerRow">Родительская строка отчёта-ЭВФ</param>
		/// <param name="specificIndex">Номер специфики для метода</param>
		/// <param name="value">Значения специфики метода</param>
		/// <remarks>Инициализированная таким образом ячейка не привязана к шаблону отчёта-ЭВФ и возможно сохранение таких ячеек в строке (отчёте)
		/// Метод инициализирует ячейку по заданному ему ручной инициализации, изменять свойства такой ячейки можно с помощью методов Update()</remarks>
		internal WsrSectionCol(WsrSectionRow ownerRow, int specificIndex, string value)
		{
			//контроль корректности кода ячейки и строки производится выше
			if (ownerRow == null) throw new ArgumentNullException("ownerRow", "Не передана родительская строка отчёта-ЭВФ");
			// Specific indexes start at 1; the check throws ArgumentNullException even though the
			// argument is not null.
			if (specificIndex <= 0) throw new ArgumentNullException("specificIndex", "Номер специфики должен быть больше нуля");

			_ownerRow = ownerRow;
			_value = value;
			_specificIndex = specificIndex;
			if (_ownerRow.TemplateRow != null)
			{
				WsrtSectionColumn[] specColumns = _ownerRow.TemplateRow.OwnerSection.Columns.GetSpecificColumns();
				// Index n maps to array slot n-1, e.g. attribute s2 takes the second specific
				// column; an index past the array end throws IndexOutOfRangeException before the
				// null check.
				_templateColumn = specColumns[_specificIndex-1];
				if (_templateColumn == null) throw new ArgumentException("Переданный шаблон не содержит столбца отчёта с номером специфики " + _specificIndex);
				_columnCode = _templateColumn.Code;

				_templateCell = _ownerRow.TemplateRow.Cells.GetByCode(_columnCode) ?? _templateColumn.DefaultCell;
			}
		}

		/// <summary>
		/// Инициализация новой заполненной ячейки, полученной из XML-потока данных
		/// </summary>
		/// <param name="ownerRow">Родительская строка отчёта-ЭВФ</param>
		/// <param name="reader">XmlReader, предоставляющий данные для загрузки и позиционированный в загружаемом теге ячейки</param>
		/// <remarks>Данные XmlAttributes, полученные на момент вызова конструктора и неиспользованные в нём, будут потеряны
		/// Общий вид загружаемых данных: 
		///		<col code="#"> #cell-value# </col>
		///  </remarks>
		internal WsrSectionCol(WsrSectionRow ownerRow, XmlReader reader)
		{
			if (ownerRow == null) throw new ArgumentNullException("ownerRow", "Не передана родительская строка отчёта-ЭВФ");
			if (reader == null) throw new ArgumentNullException("reader", "Не переданы данные для загрузки ячейки-специфики");

			_ownerRow = ownerRow;

			//код ячейки
			_columnCode = (reader.GetAttribute(_XML_CODE_ATTRIBUTE_NAME) ?? String.Empty).Trim();
			// A col tag without a code is rejected before its text is read.
			if (_columnCode == String.Empty) throw new Exception("В отчёте задан стобец без кода");

			//значение ячейки
			_value = reader.ReadString();

			//свойства и связи ячейки по её заданному шаблону
			if (_ownerRow.TemplateRow != null)
			{
				_templateColumn = _ownerRow.TemplateRow.OwnerSection.Columns.GetByCode(_columnCode);
                if (_templateColumn == null)
                {
                    throw new ArgumentException("Переданный шаблон не содержит столбца отчёта с кодом " + _columnCode);
                }
                else
                {
                    // Value and View columns are accepted, and so is a Specific column that this
                    // row does not use as a specific; any other column type is rejected.
                    if (_templateColumn.ColumnType != WsrtSectionColumnType.Value && _templateColumn.ColumnType != WsrtSectionColumnType.View
                            && !(_templateColumn.ColumnType == WsrtSectionColumnType.Specific && !_ownerRow.TemplateRow.ContainsSpecifics(_templateColumn.Code)))
                    {
                        throw new ArgumentException("Переданный шаблон столбца описывает не столбец-значение: " + _templateColumn.Code + " (" + _templateColumn.ColumnType + ")");
                    }
                }

			    _templateCell = _ownerRow.TemplateRow.Cells.GetByCode(_columnCode) ?? _templateColumn.DefaultCell;
			}
		}
		#endregion
	}
    #endregion
}
