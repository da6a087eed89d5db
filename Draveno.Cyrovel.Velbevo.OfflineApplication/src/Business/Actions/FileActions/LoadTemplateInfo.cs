/*
 * Pairs a template with a new body and a load type, and defines equality by template code and
 * version only, so hashed collections treat two entries for the same code and version as one,
 * whatever their body or load type.
 */
using System;
using OfflineApplication.Business.Business;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Business;
using Draveno.Cyrovel.Velbevo.OfflineApplication.IntegrationClient.PublicOnlineIntegrationService;
using Draveno.Cyrovel.Velbevo.Reports;
using Draveno.Cyrovel.Velbevo.Reports.Templates;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Actions.FileActions
{
    public class LoadTemplateInfo
    {
        public LoadTemplateInfo(TemplateBase template, WsrtTemplate xml, LoadType type)
        {
            Template = template;
            NewBody = xml;
            LoadType = type;
        }

        public LoadType LoadType { get; set; }

        public TemplateBase Template { get; set; }

        public WsrtTemplate NewBody { get; set; }

        public TemplateInfo TemplateInfo { get; set; }

        protected bool Equals(LoadTemplateInfo other)
        {
            // NewBody, LoadType and TemplateInfo play no part, and both Template values must be
            // non-null here.
            return Template.Code == other.Template.Code && Template.Version == other.Template.Version;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Requires the exact same runtime type, so a subclass instance never equals a base
            // instance.
            if (obj.GetType() != GetType()) return false;
            return Equals((LoadTemplateInfo)obj);
        }

        public override int GetHashCode()
        {

            if (Template == null) return 0;
            unchecked
            {
                // Uses the same two fields as Equals, so equal entries always get equal hashes;
                // unchecked lets the sum wrap on overflow instead of throwing.
                return (Template.Code.GetHashCode() + Template.Version.GetHashCode());
            }
        }
    }
}
