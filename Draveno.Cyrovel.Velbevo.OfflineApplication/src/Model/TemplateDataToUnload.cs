/*
 * Holds one template's identifying data for unloading, with Okud kept internally as an integer.
 */
using System;
using Draveno.Cyrovel.Velbevo.Reports.Templates;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Model
{
    public class TemplateDataToUnload
    {
        private int _okud;


        public int Id { get; set; }

        public long Code { get; set; }

        public string Okud
        {
            get
            {
                // Padded to seven digits, so a stored 123 reads back as "0000123".
                return _okud.ToString("0000000");
            }
            set
            {
                // int.Parse throws on null or non-numeric text, and leading zeros are dropped on
                // store.
                _okud = int.Parse(value);
            }
        }

        public string Version { get; set; }

        public string Year { get; set; }

        public string PeriodNumber { get; set; }

        public WsrtPeriodType PeriodType { get; set; }

    }
}
