using System;
using System.Text;
using Iesi.Collections.Generic;
using System.Collections.Generic;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Data;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Model;
using NHibernate.Criterion;
using Draveno.Cyrovel.Velbevo.Reports.Templates;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Business
{
    /// <summary>
    /// Класс для взаимодействия с информацией о формах(шаблонах), использующихся для формирования отчета.
    /// </summary>
    public class Form : DocumentObjectBase
    {
        #region constructor
        public Form() { }
        #endregion

        #region property
        /// <summary>
        /// Идентификатор формы в базе.
        /// </summary>
        public int FormId { get; protected set; }

        /// <summary>
        /// Текущий шаблон формы.
        /// </summary>
        public Template ActualTemplate { get; set; }
        #endregion

        #region public methods
        /// <summary>
        /// Load, not a query, so a missing id may fail on first access rather than give null.
        /// </summary>
        public static Form GetById(int id)
        {
            return Database.Instance.Load<Form>(id);
        }

        /// <summary>
        /// Returns the Form whose actual template has the code; with several matches the first in
        /// query order wins, with none null.
        /// </summary>
        public static Form GetActualTemplate(long templateCode)
        {
            IList<Form> forms = Database.Instance.Session
                .CreateCriteria(typeof(Form))
                .CreateAlias("ActualTemplate", "tmpl")
                .Add(Restrictions.Eq("tmpl.Code", templateCode))
                .List<Form>();
            if (forms.Count == 0)
            {
                return null;
            }
            return forms[0];
        }


        /// <summary>
        /// Код формы в ОКУД
        /// </summary>
        public long Code
        {
            // Throws when no actual template is set.
            get { return ActualTemplate.Code; }
        }

        /// <summary>
        /// ИДФ отчёта
        /// </summary>
        public int Idf
        {
            get { return ActualTemplate.Idf; }
        }

        /// <summary>
        /// Шифр формы по ОКУД
        /// </summary>
        public string Shifr
        {
            get { return ActualTemplate.Shifr; }
        }

        /// <summary>
        /// Все доступные шаблоны для данной формы
        /// </summary>
        public virtual Iesi.Collections.Generic.ISet<Template> Templates { get; set; }

        public override string ToString()
        {
            // Code comes first, e.g. code 123 and name "X" give "123: X"; the code text is
            // empty only when no actual template is set.
            StringBuilder sb = new StringBuilder(this.ActualTemplate != null ? Code.ToString() : string.Empty);
            if (this.ActualTemplate != null && !string.IsNullOrEmpty(ActualTemplate.Name))
            {
                if (sb.Length > 0)
                    sb.Append(": ");
                sb.Append(ActualTemplate.Name);
            }
            return sb.ToString();
        }

        public bool SetActualTemplate(Template template)
        {
            if (template == null)
            {
                throw new ArgumentNullException("template");
            }

            // A template is accepted if it refers to this Form object or carries the same FormId.
            if (!ReferenceEquals(template.Form, this) && template.FormId != FormId)
            {
                throw new ArgumentException("Шаблон не от данной формы");
            }

            if (ActualTemplate != null)
            {
                // An older template than the current one is refused with false, not an exception;
                // equal versions replace it.
                if (WsrtTemplate.CheckIfCurrentVersionGreater(template.Version, ActualTemplate.Version) < 0)
                {
                    return false;
                }
            }
            ActualTemplate = template;
            return true;
        }
        #endregion

    }
}
