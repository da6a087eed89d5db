using Draveno.Cyrovel.Velbevo.OfflineApplication.Model;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Business
{
    /// <summary>
    /// Значение дополнительного поля для организации
    /// </summary>
    public class AdditionalInfoFieldValue : DocumentObjectBase
    {
        /// <summary>
        /// Идентификатор значения дополнительного поля в БД
        /// </summary>
        public int Id { get; protected set; }

        /// <summary>
        /// Организация - владелец дополнительного поля
        /// </summary>
        public Organization Organization { get; set; }

        /// <summary>
        /// Дополнительное поля из БД
        /// </summary>
        public AdditionalInfoField Field { get; set; }

        /// <summary>
        /// Значение поля
        /// </summary>
        public string Value { get; set; }

        /// <summary>
        /// Определяет порядок следования полей для множественных полей
        /// </summary>
        public int? OrderIndex { get; set; }
    }
}
