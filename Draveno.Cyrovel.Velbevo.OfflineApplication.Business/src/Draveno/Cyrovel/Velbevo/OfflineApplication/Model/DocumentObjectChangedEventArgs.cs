using System;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Model
{
    /// <summary> Аргументы для события DocumentObject.Changed. </summary>
    public class DocumentObjectChangedEventArgs : EventArgs
    {
    }
}
