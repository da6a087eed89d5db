using System;

namespace Draveno.Cyrovel.Velbevo.Reports.Reports
{   
    /// <summary>
    /// Задаёт условия выполнения проверки номера отчёта.
    /// </summary>
    [Flags]
    public enum WsrReportIdCheckConditions
    {
        /// <summary>
        /// Не задано ни одно из условий для успешного выполнения проверки.
        /// </summary>
        None = 0x0000,

        /// <summary>
        /// Идентификатор шаблона не содержит номер периода, поэтому его нужно игнорировать при проверке.
        /// </summary>
        AllowEmptyPeriod = 0x0001,
    }
}
