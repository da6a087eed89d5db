using Draveno.Cyrovel.Velbevo.OfflineApplication.Model;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Business
{
    /// <summary>
    /// Unlike other persisted objects here, these properties are not virtual.
    /// </summary>
    public class Version : DocumentObjectBase
    {
        /// <summary>
        /// Уникальный в пределах версии ПО порядковый номер обновления.
        /// </summary>
        public int Id { get; set; }
        /// <summary>
        /// Мажорная версия программного обеспечения.
        /// </summary>
        public int Major { get; set; }
        /// <summary>
        /// Минорная версия программного обеспечения.
        /// </summary>
        public int Minor { get; set; }
        /// <summary>
        /// Номер обновления версии ПО.
        /// </summary>
        public int Update { get; set; }
        /// <summary>
        /// Версия обновления БД.
        /// </summary>
        public int DbVersion { get; set; }
        /// <summary>
        /// Дата и время выпуска обновления ПО.
        /// </summary>
        public System.DateTime UpdateDateTime { get; set; }

        /// <summary>
        /// Plain stored flag; nothing here keeps it true for only one version.
        /// </summary>
        public bool IsLatest { get; set; }
    }
}
