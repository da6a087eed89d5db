/*
 * Lists protocol status codes; XmlEnum gives each one the lower-camel-case name used in serialized
 * XML.
 */
using System;
using System.Xml.Serialization;

namespace Draveno.Cyrovel.Velbevo.Reports.Protocol
{
    [Serializable]
    public enum ProtocolStatus
    {
        [XmlEnum("ok")]
        Ok,
        [XmlEnum("notLoad")]
        NotLoad,
        [XmlEnum("errors")]
        Errors,
        [XmlEnum("warnings")]
        Warnings,
        [XmlEnum("timedOut")]
        TimedOut,
    }
}
