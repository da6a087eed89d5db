using NHibernate;

namespace OfflineApplication.Business.Validation
{
    /// <summary>
    /// Может участвовать в проверки корректности по правилам метаданных
    /// </summary>
    public interface IValidatable
    {
        /// <summary>
        /// Осуществить проверку корректности на основе правил из метаданных
        /// </summary>
        ///  <param name="session">NHibernate сессия, может быть необходима нетипизированным ValueValidator</param>
        /// <returns>Результат проверки</returns>
        ValidationResult Validate(ISession session);

        /// <summary>
        /// Получить проверщик значения поля для конкретного расширенного ключа
        /// </summary>
        /// <param name="fieldName">Имя значения поля, валидатор которого необходимо вернуть</param>
        /// <param name="extendedKey">Расширенный ключ (идентификатор записи), необходим для множественных полей</param>
        /// <returns>Проверщик значения</returns>
        IValueValidator GetFieldValidator(string fieldName, object extendedKey);
    }
}
