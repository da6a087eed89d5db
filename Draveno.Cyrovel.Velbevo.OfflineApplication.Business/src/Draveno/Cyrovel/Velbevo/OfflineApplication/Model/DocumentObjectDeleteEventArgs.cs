using System;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Model
{
    /// <summary> Аргументы для события DocumentObject.Delete. </summary>
    public class DocumentObjectDeleteEventArgs : EventArgs
    {
    }
}
