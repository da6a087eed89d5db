namespace OfflineApplication.Business.Validation.Validators
{
    /// <summary>
    /// Проверка строки на то, что она не пустая
    /// </summary>
    public class StringNotEmptyValidator : IValueValidator
    {
        /// <summary>
        /// Сообщение об ошибке
        /// </summary>
        private readonly string _errorMessage;

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="errorMessage">Сообщение об ошибке</param>
        public StringNotEmptyValidator(string errorMessage)
        {
            _errorMessage = errorMessage;
        }

        #region IValueValidator Members

        /// <summary>
        /// Проверка значения
        /// </summary>
        /// <param name="value">Проверяемое значение</param>
        /// <returns>Сообщение об ошибке или null, если значение корректно</returns>
        public string ValidateValue(object value)
        {
            // Null, empty and whitespace-only values all fail; any other object is judged by its
            // ToString text, so a number like 0 passes.
            return value != null && !string.IsNullOrEmpty(value.ToString().Trim())
                       ? null
                       : _errorMessage;
        }

        #endregion
    }
}
