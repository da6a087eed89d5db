namespace Draveno.Cyrovel.Velbevo.Reports
{
    /// <summary>
    /// Обработчик событий, вызываемый по обработке строки секции.
    /// </summary>
    public delegate void WsrSectionRowEventHandler(object sender, WsrSectionRowEventArgs e);
}
