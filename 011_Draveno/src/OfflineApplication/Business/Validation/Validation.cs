using System;

namespace OfflineApplication.Business.Validation
{
    /// <summary>
    /// Интерфейс объекта, имеющего набор проверок
    /// </summary>
    public interface IValidatable
    {
        /// <summary>
        /// Выполнить валидацию объекта
        /// </summary>
        /// <returns>Результат</returns>
        ValidationResult Validate(NHibernate.ISession session);

        /// <summary>
        /// Получить валидатор значения для поля объекта
        /// </summary>
        /// <param name="fieldName">Имя поля</param>
        /// <param name="extendedKey">Расширенный ключ</param>
        /// <returns>Валидатор, определенный для объекта либо его фабрикой. Null, если нет подходящего валидатора.</returns>
        IValueValidator GetFieldValidator(string fieldName, object extendedKey);
    }

    /// <summary>
    /// Интерфейс проверяльщика корректности значения
    /// </summary>
    public interface IValueValidator
    {
        /// <summary>
        /// Проверить корректность заданного значения
        /// </summary>
        /// <param name="value">Проверяемое значение</param>
        /// <returns>Текст сообщения об ошибке, если проверяемое значение некорректно; null, если проверяемое значение корректно</returns>
        string ValidateValue(object value);
    }

    /// <summary>
    /// Статус результата проверки
    /// </summary>
    [Serializable]
    public enum ValidationStatus
    {
        /// <summary>
        /// Нет данных
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// Данные не прошли проверку
        /// </summary>
        Error = 1,

        /// <summary>
        /// Данные не прошли проверку, но обработка не заблокирована
        /// </summary>
        Warning = 2,

        /// <summary>
        /// Информационное сообщение, не является ошибкой
        /// </summary>
        Information = 4,

        /// <summary>
        /// Данные прошли проверку
        /// </summary>
        Valid = 5
    }
}
