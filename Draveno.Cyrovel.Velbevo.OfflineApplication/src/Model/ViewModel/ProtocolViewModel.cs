using System;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Business.Protocols;
using Draveno.Cyrovel.Velbevo.Reports.Protocol;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Model.ViewModel
{
    /// <summary>
    /// Протокол обработки отчёта, загруженный в программу
    /// </summary>
    public class ProtocolViewModel
    {
        public ProtocolViewModel(ProtocolEntity protocol)
        {
            Id = protocol.Id;
            Okpo = protocol.Okpo;
            TemplateCode = protocol.TemplateCode;
            Period = protocol.Period;
            ReportFileName = protocol.ReportFileName;
            LoadDate = protocol.LoadDate;
            Status = protocol.Status;
            Message = protocol.Message;
        }

        public int Id { get; private set; }

        public string Okpo { get; private set; }

        public long? TemplateCode { get; private set; }

        public string Period { get; private set; }

        public string ReportFileName { get; private set; }

        public DateTime LoadDate { get; private set; }

        public ProtocolStatus Status { get; private set; }

        public string Message { get; private set; }
    }
}
