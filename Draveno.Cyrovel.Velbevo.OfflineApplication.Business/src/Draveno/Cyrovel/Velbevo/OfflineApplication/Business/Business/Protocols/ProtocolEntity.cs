/*
 * Turns a Protocol into a flat entity that can be stored and back again. A constructor given a
 * Protocol copies its title fields, status and message into properties and serializes the whole
 * protocol into Body. ProtocolObj goes the other way: it parses Body with Protocol.Load on first
 * access and keeps that object, so assigning Body afterwards does not reparse it.
 */
using System.IO;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Model;
using Draveno.Cyrovel.Velbevo.Reports.Protocol;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Business.Protocols
{
    public class ProtocolEntity : DocumentObjectBase
    {
        private Protocol _protocolObj;

        public const string PropertyNameLoadDate = "LoadDate";
        public const string PropertyNameStatus = "Status";
        public const string PropertyNameMessage = "Message";

        public string Okpo { get; set; }

        public long? TemplateCode { get; set; }

        public string Period { get; set; }

        public string ReportFileName { get; set; }

        public System.DateTime LoadDate { get; set; }

        public ProtocolStatus Status { get; set; }

        public string Message { get; set; }

        public byte[] Body { get; set; }

        public ReportDocument Report { get; set; }

        public Protocol ProtocolObj
        {
            get
            {
                if (_protocolObj == null)
                {
                    // Parses only once: later reads return the same cached object even if Body has
                    // changed.
                    _protocolObj = Protocol.Load(Body);
                }

                return _protocolObj;
            }
        }

        private void Init(Protocol protocol)
        {
            Title title = protocol.Title;
            Okpo = title.Okpo;
            TemplateCode = title.TemplateCode;
            // If title.Period is numeric it is zero-padded to at least four digits, so 7 becomes
            // "0007".
            Period = string.Format("{0:0000}", title.Period);
            ReportFileName = title.File;
            LoadDate = title.LoadDate;
            Status = protocol.Status;
            Message = protocol.Message;
            using (MemoryStream stream = new MemoryStream())
            {
                protocol.WriteToStream(stream, false);
                Body = stream.ToArray();
            }
        }

        public ProtocolEntity()
        { }

        /// <summary>
        /// An entity built this way gets Id 0.
        /// </summary>
        public ProtocolEntity(Protocol protocol)
            : this(0, protocol)
        { }

        public ProtocolEntity(int id, Protocol protocol)
        {
            Init(protocol);
            Id = id;
        }
    }
}
