using Draveno.Cyrovel.Velbevo.OfflineApplication.Model;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Data;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Business
{
    /// <summary>
    /// Представляет значение доп.комбинации в отчетном документе
    /// </summary>
    public class ExtraKeyValue : DocumentObjectBase
    {
        /// <summary>
        /// Уникальный порядковый номер записи
        /// </summary>
        public virtual int ExtraKeyValueId { get; protected set; }
        /// <summary>
        /// Строковое значение
        /// </summary>
        public virtual string Value { get; set; }
        /// <summary>
        /// Ссылка на доп.комбинацию ОКЦ
        /// </summary>
        public virtual ExtraKey ExtraKey { get; set; }
        /// <summary>
        /// Ссылка на отчетный документ
        /// </summary>
        public virtual ReportDocument Report { get; set; }
    }
}
