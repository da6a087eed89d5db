/*
 * Cancelable event data that carries the string value about to be added, alongside the inherited
 * Cancel flag.
 */
using System.ComponentModel;
using System;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.UI.MasterDetail.Controls
{
    public class CancelAdditionEventArgs : CancelEventArgs
    {
        public CancelAdditionEventArgs(String valueToAdd)
        {
            Value = valueToAdd;
        }

        public String Value { get; set; }
    }
}
