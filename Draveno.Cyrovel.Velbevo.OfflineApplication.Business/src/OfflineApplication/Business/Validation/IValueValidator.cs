namespace OfflineApplication.Business.Validation
{
    /// <summary>
    /// Производит проверку значения на корректность
    /// </summary>
    public interface IValueValidator
    {
        /// <summary>
        /// Проверить значение, сообщить об ошибках проверки
        /// </summary>
        /// <param name="value">Значение для проверки</param>
        /// <returns>Сообщение в случае возникновения ошибки, иначе пустая строка</returns>
        string ValidateValue(object value);
    }
}
