namespace Draveno.Cyrovel.Velbevo.Reports.Templates.Exchange
{
    /// <summary>
    /// Модель данных ячейки
    /// </summary>
    public class WsrtCellData
    {
        public WsrtCellData()
        {
            
        }
        /// <summary>
        /// Copies the template's default cell. ColumnCode is then used as the dictionary key in
        /// WsrtRowData.
        /// </summary>
        public WsrtCellData(WsrtSectionColumnDefaultCell cell)
        {
            this.ColumnCode = cell.ColumnCode;
            this.DictionaryId = cell.DictionaryId;
            this.Format = cell.Format;
            this.DefaultValue = cell.DefaultValue;
            this.InputType = cell.InputType;
            this.ValidationType = cell.ValidationType;
            this.ValidationClause = cell.ValidationClause;
        }

        /// <summary>
        /// Код (id) колонки к которой принадлежит ячейка
        /// </summary>
        public string ColumnCode { get; protected set; }
        /// <summary>
        /// ID словаря
        /// </summary>
        public string DictionaryId { get; set; }
        /// <summary>
        /// Фомат значения ячейки
        /// </summary>
        public string Format { get; set; }
        /// <summary>
        /// Значение ячейки по умолчанию
        /// </summary>
        public string DefaultValue { get; set; }
        /// <summary>
        /// Возможность ввода
        /// </summary>
        public WsrtInputType InputType { get; set; }
        /// <summary>
        /// Тип валидации
        /// </summary>
        public WsrtValidationType ValidationType { get; set; }
        /// <summary>
        /// Запись для валидации
        /// </summary>
        public string ValidationClause { get; set; }
    }
}
