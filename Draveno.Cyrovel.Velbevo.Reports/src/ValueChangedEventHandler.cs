namespace Draveno.Cyrovel.Velbevo.Reports
{
    /// <summary>
    /// Обратный вызов для события изменения значения.
    /// </summary>
    public delegate void ValueChangedEventHandler(object sender, ValueChangedEventArgs e);
}
