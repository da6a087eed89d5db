using System;

namespace OfflineApplication.Business.Validation
{
    /// <summary>
    /// Статус проверки
    /// </summary>
    [Serializable]
    public enum ValidationStatus
    {
        Unknown = 0,
        Error = 1,
        Warning = 2,
        // Документ изменён проверкой (так его состояние понимает загрузка шаблонов)
        Modified = 3,
        Information = 4,
        Valid = 5
    }
}
