using System;

namespace Draveno.Cyrovel.Velbevo.Reports.Validation
{
    /// <summary>
    /// Интерфейс валидации значения
    /// </summary>
    public interface IValueValidator
    {
        /// <summary>
        /// Проверяет соответствие переданного значения сформулированным в реализации класса правилам
        /// </summary>
        /// <param name="value">Проверяемое значение</param>
        /// <returns>Сообщение об ошибке или null в случае отсутствия ошибок</returns>
        String Validate(String value);
    }
}
