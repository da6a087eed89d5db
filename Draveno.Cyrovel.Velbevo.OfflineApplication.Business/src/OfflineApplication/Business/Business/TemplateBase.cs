/*
 * Holds a template's identifying data: Shifr, Version, Okud, period type and Name. Outside code
 * can change Shifr, Okud and Name only through the public Update methods. Okud is stored as a
 * number and read back as at least seven digits.
 */
using System;
using NHibernate;

namespace OfflineApplication.Business.Business
{
    public class TemplateBase : Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Model.DocumentObjectBase
    {
        /// <summary>
        /// Numeric backing for Okud, which stays 0 until a parseable value is set.
        /// </summary>
        protected int _okud;

        protected TemplateBase()
        {
        }

        public TemplateBase(string shifr, string version, string okud, int period, string name)
        {
            Shifr = shifr;
            Version = version;
            Okud = okud;
            // A period of zero or below leaves PeriodType null, and any positive value is cast
            // straight to the enum.
            if (period > 0)
            {
                PeriodType = (Draveno.Cyrovel.Velbevo.Reports.Templates.WsrtPeriodType?)period;
            }
            Name = name;
        }

        public void UpdateName(string value)
        {
            Name = value;
        }

        public void UpdateOkud(string value)
        {
            Okud = value;
        }

        public void UpdateShift(string value)
        {
            Shifr = value;
        }

        public string Shifr { get; protected set; }
        public string Version { get; protected set; }
        public string Okud
        {
            get
            {
                // Pads with leading zeros to seven digits, so a stored 1234 reads as "0001234" and
                // 0 reads as "0000000".
                return _okud.ToString("0000000");
            }
            protected set
            {
                int tempValue = 0;
                // Null, empty or non-numeric input is ignored and keeps the previous number, so
                // setting "abc" after "0501" leaves 501.
                if (!string.IsNullOrEmpty(value) && int.TryParse(value, out tempValue))
                {
                    this._okud = tempValue;
                }
            }
        }
        public Draveno.Cyrovel.Velbevo.Reports.Templates.WsrtPeriodType? PeriodType { get; protected set; }
        public string Name { get; protected set; }

        public virtual string ActualVersion { get; set; }

        public Guid SsoIdentifier { get; set; }
    }
}
