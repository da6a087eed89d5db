using Draveno.Cyrovel.Velbevo.Reports.Templates;
using Draveno.Cyrovel.Velbevo.Reports;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Business
{
    /// <summary>
    /// Класс для работы с шаблонами форм
    /// информация о шаблонах берётся из таблицы Template
    /// </summary>
    public class TemplateManager : WsrtTemplateManager
    {
        /// <summary>
        /// Метод, возвращающий шаблон по его id
        /// </summary>
        protected override WsrtTemplate LoadTemplate(WsrtTemplateId templateId)
        {
            // A missing template yields null, not an exception.
            var template = Template.GetByTemplateId(templateId);
            if (template == null) return null;
            return template.WsrBody;
        }

        protected override void  SaveTemplate(WsrtTemplate template)
        {
            // A nonzero Id marks a template already stored; constructing Template stores a new
            // one, its result unused here.
            if (template.Id != 0) return;//уже сохранили ранее
            new Template(template);
        }
    }
}
