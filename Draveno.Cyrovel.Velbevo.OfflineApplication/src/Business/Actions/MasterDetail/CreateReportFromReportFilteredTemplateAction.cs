/*
 * Enables the "Create report" action when the current filter names a single report template, and
 * opens that template in the report editor. CheckCanDo reads the form name, code and version from
 * the filter rules and queries Template records with NHibernate. If exactly one record matches,
 * CheckCanDo stores it in SelectedObject. Do then reads SelectedObject and shows a
 * ReportEditorPart for it in wizard mode. setCanDo raises the availability event only when the
 * value actually changes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Business;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Model;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Actions.MasterDetail
{
    #region Общие действия

    /// <summary>
    /// Действие подготовки форм
    /// </summary>
    [ActionAttribute("CreateReportFromReportFilteredTemplateAction", "Создать отчёт", "Создать отчёт", typeof(Template),
        "Draveno.Cyrovel.Velbevo.OfflineApplication.Resources.Images.Toolbar.FormCreate.png")]
    public class CreateReportFromReportFilteredTemplateAction : MasterDetailActionBase
    {
        /// <summary>
        /// Выполняет подготовку отчётов
        /// </summary>
        public override void Do()
        {
            // Получаем форму
            Template template = (Template)SelectedObject;

            Draveno.Cyrovel.Velbevo.OfflineApplication.UI.MasterDetail.WindowControls.ReportEditorPart control = new Draveno.Cyrovel.Velbevo.OfflineApplication.UI.MasterDetail.WindowControls.ReportEditorPart(template);

            // Отображаем окно редактора
            Program.MainWindow.WindowsManager.ShowManagedForm(control, Draveno.Cyrovel.Velbevo.OfflineApplication.UI.Windows.ManagedFormMode.Wizard);
        }

        /// <summary>
        /// Определить возможность выполнения действия
        /// </summary>
        /// <param name="context">Контекст</param>
        public override void CheckCanDo(MasterDetailActionContext context)
        {
            // A missing key yields null, which the check below treats the same as an empty value.
            string formName = context.CurrentFilterRules.ContainsKey("FormName")
                ? context.CurrentFilterRules["FormName"].ToString()
                : null;

            string formOkud = context.CurrentFilterRules.ContainsKey("FormOkud")
                ? context.CurrentFilterRules["FormOkud"].ToString()
                : null;

            string formVersion = context.CurrentFilterRules.ContainsKey("FormVersion")
                ? context.CurrentFilterRules["FormVersion"].ToString()
                : null;

            // All three filter values are required; if any is absent, the action is disabled
            // without querying the database.
            if (String.IsNullOrEmpty(formName) || String.IsNullOrEmpty(formOkud) || String.IsNullOrEmpty(formVersion))
            {
                setCanDo(false);
                return;
            }

            // Получаем форму
            NHibernate.ICriteria templateCriteria = 
                Data.Database.Instance.Session.CreateCriteria(typeof(Template));

            if (!String.IsNullOrEmpty(formName))
            {
                // MatchMode.Anywhere makes this a case-insensitive substring match, so a filter
                // name that is part of a longer template name still matches.
                templateCriteria = templateCriteria.Add(NHibernate.Criterion.Restrictions.InsensitiveLike("Name", formName, NHibernate.Criterion.MatchMode.Anywhere));
            }

            if (!String.IsNullOrEmpty(formOkud))
            {
                // _okud is cast to a string inside the query so the same case-insensitive
                // substring match can apply to it.
                templateCriteria = templateCriteria.Add(NHibernate.Criterion.Restrictions.InsensitiveLike(
                        NHibernate.Criterion.Projections.Cast(NHibernate.NHibernateUtil.String, NHibernate.Criterion.Projections.Property("_okud")), formOkud, NHibernate.Criterion.MatchMode.Anywhere));
            }

            // Version is computed from the stored VersionDt, so the filter's version is matched as that date.
            DateTime versionDt;
            // If the version text does not parse exactly in TemplateBase.VersionDtFormat, no
            // version restriction is added, and templates are matched on name and code alone.
            if (DateTime.TryParseExact(formVersion, TemplateBase.VersionDtFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out versionDt))
            {
                templateCriteria = templateCriteria.Add(NHibernate.Criterion.Restrictions.Eq("VersionDt", versionDt));
            }

            System.Collections.IList templates = templateCriteria.List();

            // With zero or several matches the action stays disabled; only a unique match replaces
            // SelectedObject for Do.
            if (templates.Count == 1)
            {
                SelectedObject = (Template)templates[0];
                setCanDo(true);
            }
            else
            {
                setCanDo(false);
            }

        }


        /// <summary>
        /// Устанавливает значение доступности действия и генерирует событие 
        /// при его изменении
        /// </summary>
        /// <param name="cando">Новое значение признака выполнения действия</param>
        private void setCanDo(bool cando)
        {
            // The flag is compared before assignment, so repeated calls with the same value do not
            // fire onCanDoChanged.
            bool isChanged = CanDo != cando;

            CanDo = cando;

            if (isChanged)
            {
                onCanDoChanged();
            }
        }
    }
        #endregion
}
