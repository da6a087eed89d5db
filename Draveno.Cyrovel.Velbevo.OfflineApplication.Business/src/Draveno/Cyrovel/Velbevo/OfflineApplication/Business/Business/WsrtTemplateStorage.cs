/*
 * Keeps a process-wide cache of parsed form templates, keyed by template id and stamped with the
 * template's update time. GetTemplate returns the cached parse while the stamps match; otherwise
 * it unpacks and parses the stored body again and replaces the entry. UpdateTemplateCache puts an
 * already parsed template in directly. Both methods share one dictionary under a single lock, and
 * id 0 is never cached.
 */
using System;
using System.Collections.Generic;
using OfflineApplication.Business.Misc;
using Draveno.Cyrovel.Velbevo.Reports.Templates;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Business
{
    /// <summary>
    /// Кэш разобранных шаблонов форм.
    /// </summary>
    public static class WsrtTemplateStorage
    {
        private static readonly Dictionary<int, WsrtTemplateCache> s_wsrtTemplates = new Dictionary<int, WsrtTemplateCache>();

        private static readonly DictionaryLoader DictionaryLoader = new DictionaryLoader();

        /// <summary>
        /// Guards every read and write of s_wsrtTemplates, which all callers share.
        /// </summary>
        private static readonly object s_lock = new object();

        public static void UpdateTemplateCache(int templateId, DateTime updateDateTime, WsrtTemplate template)
        {
            if (template == null)
                throw new ArgumentNullException("template");
            if (templateId == 0)
                return; //не кэшируется
            lock (s_lock)
            {
                // Overwrites both fields of an existing entry, so its time stamp always matches
                // the template stored with it.
                if (s_wsrtTemplates.ContainsKey(templateId))
                {
                    s_wsrtTemplates[templateId].Template = template;
                    s_wsrtTemplates[templateId].UpdateTime = updateDateTime;
                }
                else
                {
                    s_wsrtTemplates.Add(templateId, new WsrtTemplateCache { Template = template, UpdateTime = updateDateTime });
                }
            }
        }
        /// <summary>
        /// Возвращает шаблон по описанию
        /// </summary>
        /// <param name="template">Шаблон</param>
        public static WsrtTemplate GetTemplate(Template template)
        {
            if (template == null)
                throw new ArgumentNullException("template");
            // A template with id 0 is parsed on every call and never stored.
            if (template.Id == 0)
                return WsrtTemplate.LoadFromBytes(DictionaryLoader.UnpackZip(template.TemplateBody.Body));
            // A missing update time becomes DateTime.MinValue, so an entry stored without a time
            // still matches later.
            DateTime currUpdateTime = template.UpdateDateTime ?? DateTime.MinValue;
            lock (s_lock)
            {
                if (s_wsrtTemplates.ContainsKey(template.Id))
                {
                    WsrtTemplateCache cached = s_wsrtTemplates[template.Id];
                    if (cached.UpdateTime == currUpdateTime)
                        return cached.Template;
                    // The stamps differ, for example cached at T1 while the template now says T2,
                    // so the stale entry is dropped before the body is parsed again.
                    s_wsrtTemplates.Remove(template.Id);
                }
                WsrtTemplate result = WsrtTemplate.LoadFromBytes(DictionaryLoader.UnpackZip(template.TemplateBody.Body));
                // A failed parse stores nothing, and the next call retries.
                if (result == null)
                    return null;
                s_wsrtTemplates.Add(template.Id, new WsrtTemplateCache { Template = result, UpdateTime = currUpdateTime });
                return result;
            }
        }

        private class WsrtTemplateCache
        {
            public DateTime UpdateTime { get; set; }
            public WsrtTemplate Template { get; set; }
        }
    }
}
