using System;

namespace Draveno.Cyrovel.Velbevo.Reports.Templates
{
    /// <summary>
    /// Исключение, возникающее в процессе проверки шаблона отчета
    /// </summary>
    public class WsrtValidationError : ApplicationException
    {

    }
}
