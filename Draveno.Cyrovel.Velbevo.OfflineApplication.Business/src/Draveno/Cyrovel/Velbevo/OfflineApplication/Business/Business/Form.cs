using System;
using System.Text;
using Draveno.Cyrovel.Velbevo.Reports.Templates;
using System.Collections.Generic;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Business
{
    /// <summary>
    /// Форма без учета периода и организации
    /// </summary>
    public class Form : Model.DocumentObjectBase
    {
        /// <summary>
        /// последний шаблон, он же - текущий 
        /// </summary>
        public Template ActualTemplate { get; set; }
        

        /// <summary>
        /// Код формы
        /// </summary>
        public long Code
        {
            // Code, Idf and Shifr throw when ActualTemplate is null.
            get { return ActualTemplate.Code; }
        }

        /// <summary>
        /// Идентификатор формы
        /// </summary>
        public int Idf
        {
            get { return ActualTemplate.Idf; }
        }

        /// <summary>
        /// Шифр формы
        /// </summary>
        public string Shifr
        {
            get { return ActualTemplate.Shifr; }
        }

        public virtual ISet<Template> Templates { get; set; }

        public override string ToString()
        {
            // Code is read only when ActualTemplate is set.
            var sb = new StringBuilder(ActualTemplate != null ? Code.ToString() : string.Empty);
            if (ActualTemplate != null && !string.IsNullOrEmpty(ActualTemplate.Name))
            {
                if (sb.Length > 0) sb.Append(": ");
                sb.Append(ActualTemplate.Name);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Returns true only when the actual template changed. Throws when the template belongs to
        /// another form.
        /// </summary>
        public bool SetActualTemplate(Template template)
        {
            if (template == null) throw new ArgumentNullException("template");
            if (template.Form != this && template.FormId != this.Id)
                throw new ArgumentException("Шаблон не от данной формы");
            // A template with a lower version than the current one never replaces it.
            if (ActualTemplate != null && WsrtTemplate.CheckIfCurrentVersionGreater(template.Version, ActualTemplate.Version) < 0)
                return false;
            // нельзя заменить актуальный шаблон неактуальным!
            if (ActualTemplate != null && template.IsArchive)
                return false;

            // на случай, когда формы еще не инициализированы ( произошел выбор не первого элемента в списке)
            if (ActualTemplate == null && template.IsArchive)
            {
                // An archive template given while nothing is actual is replaced by the actual
                // template found from it.
                ActualTemplate = Template.FindActualTemplate(template);
                return (ActualTemplate != null);
            }

            var old = ActualTemplate;
            this.ActualTemplate = template;
            // Setting the same template again returns false.
            return (old == null || old.Id != ActualTemplate.Id);
        }
    }

    public class MainInfoField
    {
        public virtual string RespondentAttributeCode { get; set; }
        public virtual string Description { get; set; }
    }
}
