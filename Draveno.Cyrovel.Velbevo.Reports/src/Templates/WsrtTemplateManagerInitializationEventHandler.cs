namespace Draveno.Cyrovel.Velbevo.Reports.Templates
{
    /// <summary>
    /// Сообщает делегату, что он должен описать шаблоны, 
    /// которые будут загружены при инициализации менеджера шаблонов.
    /// </summary>
    /// <param name="e">Контейнер для передачи состояния в обработчик.</param>
    public delegate void WsrtTemplateManagerInitializationEventHandler(WsrtTemplateManagerInitializationEventArg e);
}
