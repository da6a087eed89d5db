using System;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Business
{
    /// <summary>
    /// Дополнительное значение, привязанное к организации.
    /// </summary>
    public class AdditionalInfoFieldValue : Model.DocumentObjectBase
    {
        public const string BoolStrReprFalse = "0";
        public const string BoolStrReprTrue = "1";

        /// <summary>
        /// Only "0" and "1" are boolean representations; "true" or "" are not.
        /// </summary>
        public static bool IsBooleanValue(string value)
        {
            return value == BoolStrReprFalse || value == BoolStrReprTrue;
        }

        public static string ConvertBoolToStrRepr(bool value)
        {
            return value ? BoolStrReprTrue : BoolStrReprFalse;
        }

        /// <summary>
        /// Организация, к которой привязано значение.
        /// </summary>
        public Organization Organization { get; set; }
        /// <summary>
        /// Поле, определяющее значение.
        /// </summary>
        public AdditionalInfoField Field { get; set; }
        /// <summary>
        /// Само значение.
        /// </summary>
        public string Value { get; set; }
        /// <summary>
        /// May be null; no order is implied then.
        /// </summary>
        public int? OrderIndex { get; set; }

        public const string PropertyNameOrganization = "Organization";
        public const string PropertyNameValue = "Value";

        public override string ToString()
        {
            return String.Format("{0} = {1}", Field, Value ?? "<NULL>");
        }
    }
    /// <summary>
    /// Описание основных полей организации.
    /// Это такие поля, как ОКПО, адрес, телефон, а также и некоторые дополнительные, например, ФИО учредителя.
    /// </summary>
    public class AdditionalInfoField : Model.DocumentObjectBase
    {
        /// <summary>
        /// Код строки.
        /// </summary>
        public virtual String Code { get; set; }
        /// <summary>
        /// Наименование строки.
        /// </summary>
        public virtual String Name { get; set; }
        /// <summary>
        /// По умолчанию у организации единственная запись по данному полю.
        /// Если разрешена множественность записей, то здесь должен стоять флажок установленным.
        /// </summary>
        public virtual bool Multiple { get; set; }
        private bool _multiLineLabel;

        public virtual bool MultiLineLabel
        {
            get { return _multiLineLabel; }
            set { _multiLineLabel = value; }
        }
        /// <summary>
        /// Порядок в вывода дополнительных данных по респондентам.
        /// </summary>
        public virtual int Ordering { get; set; }
        /// <summary>
        /// Определяет источник данных.
        /// </summary>
        /// /// <remarks>
        /// Каждый источник данных прописывается в справочник PointModule.DataSources в каталоге installer
        /// </remarks>  
        public virtual string RespondentAttributeCode { get; set; }
        /// <summary>
        /// Код NSI-справочника, используемого для выбора одного из значений в форме 1.
        /// </summary>
        public virtual string NsiCatalogCode { get; set; }


        public override string ToString()
        {
            return string.Format("[{0}] {1}", Code ?? "<КОД НЕ ЗАДАН>", Name ?? "<ИМЯ НЕ ЗАДАНО>");
        }
    }
}
