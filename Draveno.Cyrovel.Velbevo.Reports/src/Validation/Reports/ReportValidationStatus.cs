namespace Draveno.Cyrovel.Velbevo.Reports.Validation.Reports
{
    /// <summary>
    /// Содержит список возможных исходов проверки
    /// </summary>
    public enum ReportValidationStatus
    {
        /// <summary>
        /// Отчет корректен
        /// </summary>
        Valid,

        /// <summary>
        /// Отчет корректен, но содержит предупреждения, которые не влияют на отправку отчета
        /// </summary>
        ValidWithWarnings,

        /// <summary>
        /// Отчет содержит ошибки. Отправка отчета невозможна
        /// </summary>
        NotValid,
    }
}
