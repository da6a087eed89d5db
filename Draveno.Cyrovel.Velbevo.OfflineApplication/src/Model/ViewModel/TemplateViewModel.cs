using System;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Model;
using Draveno.Cyrovel.Velbevo.Reports.Templates;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Model.ViewModel
{
    /// <summary>
    /// Строка списка шаблонов: поля шаблона без тела
    /// </summary>
    public class TemplateViewModel : DomainObject
    {
        public string Name { get; set; }

        public string Okud { get; set; }

        public WsrtPeriodType? PeriodType { get; set; }

        public string Shifr { get; set; }

        public long Code { get; set; }

        public DateTime? CreationDateTime { get; set; }

        public DateTime VersionDt { get; set; }

        public bool IsArchive { get; set; }
    }
}
