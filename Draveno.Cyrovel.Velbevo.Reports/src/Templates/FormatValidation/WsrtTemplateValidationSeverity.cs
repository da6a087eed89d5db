namespace Draveno.Cyrovel.Velbevo.Reports.Templates.FormatValidation
{
    /// <summary>
    /// The severity of a template format check. It decides whether a template with this problem can
    /// be loaded at all.
    /// </summary>
    public enum WsrtTemplateValidationSeverity 
    {
        /// <summary>
        /// Ошибка, из-за которой загрузка шаблона будет запрещена
        /// </summary>
        Critical,

        /// <summary>
        /// Предупреждение – загрузка будет разрешена с предупреждением
        /// </summary>
        Warning,

        // Имя, под которым ошибка известна вызывающему коду.
        Error = Critical
    }
}
