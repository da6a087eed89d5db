using Draveno.Cyrovel.Velbevo.OfflineApplication.Model;


namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Business
{
    /// <summary>
    /// Multiple and Ordering are stored as given; nothing here checks them.
    /// </summary>
    public class AdditionalInfoField : DocumentObjectBase
    {
        /// <summary>
        /// Protected setter: the identifier is assigned by persistence, not by callers.
        /// </summary>
        public virtual int Id { get; protected set; }
        /// <summary>
        /// Код поля
        /// </summary>
        public virtual string Code { get; set; }
        /// <summary>
        /// Расшифровка поля
        /// </summary>
        public virtual string Name { get; set; }
        /// <summary>
        /// Показывает допускает ли поле множественное значение
        /// </summary>
        public virtual bool Multiple { get; set; }
        /// <summary>
        /// Порядок следования доп. параметров
        /// </summary>
        public virtual int Ordering { get; set; }
    }
}
