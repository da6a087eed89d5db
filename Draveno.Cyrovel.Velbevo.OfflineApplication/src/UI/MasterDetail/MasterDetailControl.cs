/*
 * Hosts the main window's pages, showing one at a time. Each page is created lazily from
 * PageFactories on first request and cached in _pages. ShowPage switches pages only if the current
 * page agrees to be hidden, then applies any filter conditions and reloads the list. Every cached
 * page has its selection and check events subscribed, but only events from the visible page
 * publish the selection to Program and recheck the matching set of actions.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Actions.MasterDetail;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Model;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Misc;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Model;
using Draveno.Cyrovel.Velbevo.OfflineApplication.UI.MasterDetail.Controls;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.UI.MasterDetail
{
    /// <summary>
    /// Страницы главного окна: показывает текущую страницу и по её выделению пересчитывает доступность действий
    /// </summary>
    public class MasterDetailControl : UserControl
    {
        /// <summary>
        /// Создатели страниц главного окна
        /// </summary>
        public static readonly Dictionary<MasterDetailsPage, Func<IMasterDetailView>> PageFactories =
            new Dictionary<MasterDetailsPage, Func<IMasterDetailView>>
            {
                { MasterDetailsPage.Reports, () => new ReportDocumentMasterDetail() },
                {
                    MasterDetailsPage.Templates, () =>
                    {
                        // The templates page is configured after construction with its toolbar
                        // menu name, context menu name and detail panel. Each factory call builds
                        // a new page.
                        var page = new SelectTemplateMasterDetail();
                        page.SetupPage("TemplateToolbarMenu", "TemplateContextMenu", new TemplateControlsDetail());
                        return page;
                    }
                },
                { MasterDetailsPage.Organizations, () => new OrganizationMasterDetail() }
            };

        /// <summary>
        /// Pages stay cached and subscribed after being hidden, so their list and filter state
        /// survive page switches.
        /// </summary>
        private readonly Dictionary<MasterDetailsPage, IMasterDetailView> _pages = new Dictionary<MasterDetailsPage, IMasterDetailView>();

        /// <summary>
        /// Текущая страница (null - страница не выбрана)
        /// </summary>
        public IMasterDetailView CurrentView { get; private set; }

        /// <summary>
        /// Сменилась текущая страница
        /// </summary>
        public event EventHandler CurrentViewChanged;

        /// <summary>
        /// Показать страницу с заданными условиями фильтра
        /// </summary>
        public void ShowPage(MasterDetailsPage page, IDictionary<string, object> filterRestrictions)
        {
            IMasterDetailView view;
            // The first request builds and subscribes the page. Later requests reuse it, so
            // handlers are attached once per page. A page with no factory entry makes the indexer
            // throw KeyNotFoundException.
            if (!_pages.TryGetValue(page, out view))
            {
                view = PageFactories[page]();
                view.MasterControl.Dock = DockStyle.Fill;
                view.SelectedRowChanged += View_SelectedRowChanged;
                view.CheckedItemsChanged += View_CheckedItemsChanged;
                _pages.Add(page, view);
            }

            if (CurrentView != view)
            {
                // If the visible page refuses to be hidden, the method returns before filters or
                // refresh, leaving the current page in place.
                if (CurrentView != null && !CurrentView.CheckCanBeHidden())
                {
                    return;
                }
                // Controls.Clear removes the previous page's control without disposing it, so the
                // cached page can be shown again later.
                Controls.Clear();
                Controls.Add(view.MasterControl);
                CurrentView = view;
                if (CurrentViewChanged != null)
                {
                    CurrentViewChanged(this, EventArgs.Empty);
                }
            }

            // Null restrictions keep the page's existing filter. Restrictions are ignored for a
            // page without a filter.
            if (filterRestrictions != null && view.Filter != null)
            {
                view.Filter.SetFilterRestrictions(filterRestrictions);
            }
            // The list is reloaded on every call, even when the page was already visible and no
            // filter was passed.
            view.RefreshCollectionView();
        }

        private void View_SelectedRowChanged(object sender, MasterDetailSelectionChangedEventArgs e)
        {
            // Events from hidden pages are ignored, so they cannot change action availability for
            // the visible page.
            if (sender == CurrentView)
            {
                // A change of the highlighted row rechecks the single-selection actions.
                CheckActions(ActionsManager.Instance.GetMasterDetailActions(), e.DocumentType);
            }
        }

        private void View_CheckedItemsChanged(object sender, MasterDetailSelectionChangedEventArgs e)
        {
            if (sender == CurrentView)
            {
                // A change of the checked rows rechecks the multi-item actions instead.
                CheckActions(ActionsManager.Instance.GetMasterDetailMultiItemsActions(), e.DocumentType);
            }
        }

        /// <summary>
        /// Передаёт выбор страницы программе и пересчитывает доступность действий
        /// </summary>
        private void CheckActions(IEnumerable<MasterDetailActionBase> actions, Type documentType)
        {
            // Captures the visible page's state for the actions: document type, selected document,
            // checked documents, and the filter conditions when the page has a filter.
            var context = new MasterDetailActionContext
            {
                DocumentType = documentType,
                SelectedDocument = CurrentView.SelectedDocument
            };
            foreach (var item in CurrentView.CheckedItems)
            {
                context.CheckedItems.Add(item);
            }
            if (CurrentView.Filter != null)
            {
                context.CurrentFilterRules = CurrentView.Filter.GetFilterRestrictions();
            }

            // The published selection is the checked documents plus the selected one if it is not
            // already among them. For example, with A and B checked, selecting B gives [A, B] and
            // selecting C gives [A, B, C].
            var selection = new List<IDocumentObject>(context.CheckedItems);
            if (context.SelectedDocument != null && !selection.Contains(context.SelectedDocument))
            {
                selection.Add(context.SelectedDocument);
            }
            Program.SetSelectedObjects(SelectedObjectLayer.MasterDetail, selection.ToArray());

            // Every action in the set rechecks its availability against the same context.
            foreach (var action in actions)
            {
                action.CheckCanDo(context);
            }
        }
    }
}
