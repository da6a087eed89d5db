using System;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Model;
using Draveno.Cyrovel.Velbevo.Reports.Templates;

namespace OfflineApplication.Business.Business
{
    /// <summary>
    /// Базовый класс для описания шаблона отчета
    /// </summary>
    public class TemplateBase : DocumentObjectBase
    {
        /// <summary>
        /// Код ОКУД в числовом виде
        /// </summary>
        protected int _okud;

        /// <summary>
        /// Конструктор
        /// </summary>
        protected TemplateBase() { }

        /// <summary>
        /// Конструктор
        /// </summary>
        public TemplateBase(string shifr, string version, string okud, int period, string name)
        {
            Shifr = shifr;
            Version = version;
            Okud = okud;
            // Zero or a negative period leaves PeriodType null rather than casting it to an enum
            // value.
            if (period > 0)
                PeriodType = (WsrtPeriodType)period;
            Name = name;
        }

        public string Shifr { get; protected set; }

        public string Version { get; protected set; }

        /// <summary>
        /// Код ОКУД, дополненный нулями до семи знаков
        /// </summary>
        public string Okud
        {
            // Always seven digits with leading zeros: a stored 301 reads back as "0000301".
            get { return _okud.ToString("0000000"); }
            protected set
            {
                int okud;
                // A value that does not parse keeps the previous code, which is 0 on a new object.
                if (!String.IsNullOrEmpty(value) && int.TryParse(value, out okud))
                    _okud = okud;
            }
        }

        public WsrtPeriodType? PeriodType { get; protected set; }

        public string Name { get; protected set; }

        public virtual string ActualVersion { get; set; }

        public Guid SsoIdentifier { get; set; }
    }
}
