/*
 * Provides toolbar actions for form templates: opening the reports of a template's form, deleting
 * templates, returning an archived template to work and marking templates archived. The actions
 * read the current selection through their base classes. The three editing actions write through
 * Master.Context, then call SaveChanges and RefreshCollectionView so the list shows the result.
 * Deletion first filters out templates that already have reports, asking the user at most once
 * about excluding them, then confirms and removes, also deleting a form left without templates.
 * Archiving and restoring reassign the form's ActualTemplate where needed.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Actions.MasterDetail;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Business;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Model;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Misc;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Model;
using Draveno.Cyrovel.Velbevo.OfflineApplication.UI.Helpers;
using Draveno.Cyrovel.Velbevo.Reports.Templates;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Actions
{
    namespace TemplateActions
    {
        [ActionAttribute("MoveToReportsOfThisFormAction", "Перейти к отчётам по выбранной форме", "Перейти к отчётам по выбранной форме", typeof(Template), 
            @"Draveno.Cyrovel.Velbevo.OfflineApplication.Resources.Images.Toolbar.GoToFormReports.png")]
        public class MoveToReportsOfThisFormAction : MasterDetailSingleItemActionBase
        {
            public override void Do()

            {
                // These three values are handed to the Reports page along with the navigation.
                var dic = new Dictionary<String, Object>();

                var template = (Template) SelectedObject;

                dic.Add("FormOkud", template.Okud);
                dic.Add("FormName", template.Name);
                dic.Add("FormVersion", template.Version);

                Program.MainWindow.NavigateTo(Draveno.Cyrovel.Velbevo.OfflineApplication.Misc.MasterDetailsPage.Reports, dic);
                // MoveToReportsOfThisFormAction переходит к отчётам по данной форме
            }
        }

        [ActionAttribute("DeleteTemplate", "Удалить", "Удалить", typeof(Template), @"Draveno.Cyrovel.Velbevo.OfflineApplication.Resources.Images.Toolbar.DeleteTemplate.png")]
        public class DeleteTemplate : TemplatesMultiActionBase
        {
            /// <summary>
            /// The multi-template question uses a custom numeral format, so it must be formatted
            /// through this ru-RU NumeralsFormatter rather than plain string.Format.
            /// </summary>
            private readonly global::NumeralsFormatter _formatter = new global::NumeralsFormatter { CultureInfo = new System.Globalization.CultureInfo("ru-RU") };

            private const string WARNING_QUESTION_SINGLE_TEMPLATE = "Шаблон формы {0} - {1} версии {2} будет удален. Продолжить?";
            private const string WARNING_QUESTION_MULTI_TEMPLATE = "Будет удалено {0:W|% шаблон(,а,ов)}. Продолжить?";

            private const string ERROR_HAS_REPORTS_SINGLE = "По данному шаблону создан отчет. Шаблон не может быть удален";
            private const string ERROR_HAS_REPORTS_MULTI = "Среди выбранных шаблонов присутствуют шаблоны, по которым созданы отчеты, их удаление невозможно. Исключить их из перечня удаляемых?";

            private const string MSG_CAPTION = "Удаление шаблона";

            /// <summary>
            /// Проверяет, возможно ли удалить выбранные шаблоны и спрашивает подтверждение пользователя
            /// </summary>
            private IList<Template> PrepareForDelete()
            {
                // Returns the deletable templates, or an empty list when the user cancels or
                // nothing is left to delete.
                var templatesForDelete = SelectedTemplates;
                var result = new List<Template>();
                var askToExclude = false;

                foreach (var template in templatesForDelete)
                {
                    // Templates with reports are never added to the result.
                    if (template.Reports.Count > 0)
                    {
                        if (!askToExclude)
                        {
                            // A single selected template with reports gets an error and no
                            // exclusion question.
                            if (templatesForDelete.Count == 1)
                            {
                                UserNotifications.ShowErrorMessage(ERROR_HAS_REPORTS_SINGLE, MSG_CAPTION, null);
                                return new List<Template>();
                            }
                            // The question appears at the first template with reports. Cancel
                            // aborts, and OK skips that template and all later ones with reports
                            // silently. For a selection of A (reports), B (none) and C (reports),
                            // OK yields [B].
                            var stopDelete = MessageBox.Show(ERROR_HAS_REPORTS_MULTI, "Невозможно удалить шаблон(ы)", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) == DialogResult.Cancel;
                            if (stopDelete)
                            {
                                return new List<Template>();
                            }
                            askToExclude = true; //спрашиваем о том, пропустит ли пользователь шаблоны с отчетами, если есть такие шаблоны. задаем один раз
                        }
                    }
                    else
                    {
                        result.Add(template);
                    }
                }
                // Both branches return the same list. The empty case only adds a warning.
                if (result.Count == 0)
                {
                    MessageBox.Show("В получившемя списке отсутствуют шаблоны на удаление", MSG_CAPTION, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return result;
                }
                return result; //если все в норме
            }

            public override void Do()
            {
                var templatesForDelete = PrepareForDelete();

                // An empty list means the user cancelled or nothing qualified, and any message has
                // already been shown.
                if (templatesForDelete.Count == 0)
                {
                    return;
                }

                // One template is named by code, name and version, while several are counted.
                var message = templatesForDelete.Count == 1 ?
                    string.Format(WARNING_QUESTION_SINGLE_TEMPLATE, templatesForDelete[0].Code, templatesForDelete[0].Name, templatesForDelete[0].Version) :
                    string.Format(_formatter, WARNING_QUESTION_MULTI_TEMPLATE, templatesForDelete.Count);
                    
                var delResult = MessageBox.Show(message, MSG_CAPTION, MessageBoxButtons.YesNo, MessageBoxIcon.Question);

                if (delResult != DialogResult.Yes)
                {
                    return;
                }

                //к тому моменту, как удаляем, стало очевидно, что шаблоны можно удалить
                foreach (var template in templatesForDelete)
                {
                    // The template is removed before its form's Templates count is checked below.
                    template.Remove();
                    Master.Context.Delete(template);
                    // Если удалили все шаблоны в форме, то надо удалить и саму форму
                    if (template.Form.Templates.Count == 0)
                    {
                        // The cached actual template for this code is flushed before the now-empty
                        // form is deleted.
                        Master.Context.FlushActualTemplateCache(template.Code);
                        Master.Context.Delete(template.Form);
                    }
                }

                // All deletions are committed in a single SaveChanges.
                Master.Context.SaveChanges();
                Master.RefreshCollectionView();
            }
        }
        
        [ActionAttribute("MakeTemplateActual", "Вернуть шаблон в работу", "Вернуть шаблон в работу", typeof(Template))]
        public class MakeTemplateActual: MasterDetailSingleItemActionBase
        {
            /// <summary>
            /// The action stays enabled only when the base allows it and the selected template is
            /// archived. onCanDoChanged is raised only when this check turns it off.
            /// </summary>
            public override void CheckCanDo(MasterDetailActionContext context)
            {
                base.CheckCanDo(context);

                if (!CanDo)
                {
                    return;
                }

                CanDo = (((Template)context.SelectedDocument).IsArchive);

                if (!CanDo)
                {
                    onCanDoChanged();
                }
            }

            public override void Do()
            {
                // The archive flag is cleared first. The template becomes the form's actual one if
                // the form has none, or if CheckIfCurrentVersionGreater returns 1 for its version
                // against the current actual version.
                var selected = (Template)SelectedObject;
                selected.IsArchive = false;
                // если шаблон актуален, то его надо сделать как актуальный (например, после возврата из архива)
                if (selected.Form.ActualTemplate == null || WsrtTemplate.CheckIfCurrentVersionGreater(selected.Version, selected.Form.ActualTemplate.Version) == 1) 
                {
                    // The cache for this code is flushed only when SetActualAndSave reports
                    // success.
                    if (selected.SetActualAndSave(Master.Context.Session))
                    {
                        Master.Context.FlushActualTemplateCache(selected.Code);
                    }
                }
                else
                {
                    // Otherwise it is saved as an ordinary non-archived template.
                    selected.Save(Master.Context.Session);
                }
                Master.Context.SaveChanges();
                Master.RefreshCollectionView();
            }
        }

        [ActionAttribute("MarkTemplateAsArchive", "Пометить шаблон Архивным", "Пометить шаблон Архивным", typeof(Template))]
        public class MarkTemplateAsArchive : MultiDocumentsActionBase<Template>
        {
            /// <summary>
            /// The action is disabled when the selected template is already archived. With no
            /// SelectedDocument, the base result stands.
            /// </summary>
            public override void CheckCanDo(MasterDetailActionContext context)
            {
                base.CheckCanDo(context);

                if (!CanDo)
                {
                    return;
                }

                if (context.SelectedDocument != null)
                {
                    CanDo = (!((Template)context.SelectedDocument).IsArchive);
                }
                if (!CanDo)
                {
                    onCanDoChanged();
                }
            }

            public override void Do()
            {
                // Each selected template is archived. The changes are committed together after the
                // loop.
                foreach(Template templ in SelectedDocuments)
                {
                    templ.IsArchive = true;
                    // IsArchive is set before FindActualTemplate runs, so the replacement lookup
                    // sees the updated flag. The form is saved only when this template was its
                    // actual one.
                    if (templ.Form.ActualTemplate!=null && templ.Form.ActualTemplate.Id == templ.Id)
                    {
                        templ.Form.ActualTemplate = Template.FindActualTemplate(templ);
                        templ.Form.Save(Master.Context.Session);
                    }

                    templ.Save(Master.Context.Session);
                }
                
                Master.Context.SaveChanges();
                Master.RefreshCollectionView();
            }
            
        }


        /// <summary>
        /// Exposes the multi-selection under a template-specific name for actions such as
        /// DeleteTemplate.
        /// </summary>
        public abstract class TemplatesMultiActionBase: MultiDocumentsActionBase<Template>
        {
            protected IList<Template> SelectedTemplates
            {
                get
                {
                    return SelectedDocuments;
                }
            }
        }
    }
}
