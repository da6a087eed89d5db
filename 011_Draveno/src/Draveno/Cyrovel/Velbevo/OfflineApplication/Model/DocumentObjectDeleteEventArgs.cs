/*
 * Empty event data type with no members, derived from EventArgs.
 */
using System;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Model
{
    public class DocumentObjectDeleteEventArgs : EventArgs
    {
    }
}
