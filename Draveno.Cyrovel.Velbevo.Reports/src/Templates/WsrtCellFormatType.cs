namespace Draveno.Cyrovel.Velbevo.Reports.Templates
{
    /// <summary>
    /// Тип ячейки указанный в шаблоне.
    /// </summary>
    public enum WsrtCellFormatType
    {
        /// <summary>Тип неизвестен.</summary>
        Unknown,
        /// <summary>Текстовая ячейка.</summary>
        Text,
        /// <summary>Числовая ячейка.</summary>
        Number,
    }
}
