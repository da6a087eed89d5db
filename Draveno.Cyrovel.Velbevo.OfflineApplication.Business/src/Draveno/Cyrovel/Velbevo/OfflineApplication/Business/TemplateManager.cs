/*
 * Backs the template manager's load and save hooks with the Template model. Loading looks up a
 * stored Template by id and returns its body, and saving wraps only templates whose Id is zero.
 */
using NHibernate;
using NHibernate.Criterion;
using Draveno.Cyrovel.Velbevo.Reports.Templates;
using Draveno.Cyrovel.Velbevo.Reports.Resources.Properties;
using Draveno.Cyrovel.Velbevo.Utils;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Business;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Business
{
    public class TemplateManager : WsrtTemplateManager
    {
        #region Overrides of WsrTemplateManager
        protected override WsrtTemplate LoadTemplate(WsrtTemplateId templateId)
        {
            Template tmp = Template.GetByTemplateId(templateId);
            // An id with no stored Template gives null instead of a body.
            if (tmp == null)
                return null;
            return tmp.WsrBody;
        }
        protected override void SaveTemplate(WsrtTemplate template)
        {
            // Templates with a non-zero Id return here, so only a template whose Id is 0 reaches
            // the Template constructor.
            if (template.Id != 0)
                return;
            Template tmp = new Template(template);
        }
        #endregion
    }
}
