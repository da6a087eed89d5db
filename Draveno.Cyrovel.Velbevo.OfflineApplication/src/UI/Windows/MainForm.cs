/*
 * The main window of the program. It builds the menu from the registered actions and the list of
 * pages. It rebuilds the toolbar from the current master-detail view's actions each time the view
 * changes. It passes active-document changes from its WindowsManager on to its own subscribers.
 * The menu and the first page are built in OnLoad rather than in the constructor, so the form
 * already exists as the main window when the actions and pages are read.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Business;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Model;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Misc;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Model;
using Draveno.Cyrovel.Velbevo.OfflineApplication.UI.MasterDetail;
using Draveno.Cyrovel.Velbevo.OfflineApplication.UI.Menu;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.UI.Windows
{
    /// <summary>
    /// Главное окно: меню действий, панель инструментов текущей страницы, страницы документов
    /// </summary>
    public class MainForm : System.Windows.Forms.Form, IWndMain
    {
        /// <summary>
        /// Разделы меню "Действия" по типу объектов действий
        /// </summary>
        private static readonly Dictionary<Type, string> _ACTION_GROUPS = new Dictionary<Type, string>
        {
            { typeof(Template), "Шаблоны" },
            { typeof(ReportDocument), "Отчёты" },
            { typeof(Organization), "Организации" }
        };

        private readonly MenuStrip _mainMenu = new MenuStrip();
        private readonly ToolStrip _toolbar = new ToolStrip();
        private readonly MasterDetailControl _masterDetail = new MasterDetailControl();
        private readonly WindowsManager _windowsManager;

        public MainForm()
        {
            Text = "Модуль оффлайн-заполнения отчётов";
            Size = new Size(1100, 750);
            StartPosition = FormStartPosition.CenterScreen;
            _windowsManager = new WindowsManager(this);
            // The manager's event is raised again here, so subscribers of the main window see the
            // main form as the sender and not the manager.
            _windowsManager.ActiveDocumentChanged += (sender, e) => OnActiveDocumentChanged(e);

            _masterDetail.Dock = DockStyle.Fill;
            // The toolbar always shows the actions of whichever view is current, so it is cleared
            // and refilled on every view change.
            _masterDetail.CurrentViewChanged += (sender, e) => FillToolbar();
            // The Fill control is added first and the two top-docked strips after it. WinForms
            // docks the control added last first, so the menu sits at the very top, the toolbar
            // sits below it, and the page area takes the space that is left.
            Controls.Add(_masterDetail);
            Controls.Add(_toolbar);
            Controls.Add(_mainMenu);
            MainMenuStrip = _mainMenu;
        }

        /// <summary>
        /// Отчёт, выбранный на странице отчётов
        /// </summary>
        public ReportDocument SelectedReport { get; set; }

        #region Меню и панель инструментов

        /// <summary>
        /// Puts each action either into "Файл" or into a group submenu of "Действия". Group
        /// submenus are created when they are first needed, in the order their first action
        /// appears. For example, an action whose ObjectType is Template goes into a single
        /// "Шаблоны" submenu, however many such actions there are.
        /// </summary>
        private void FillMainMenu()
        {
            var fileMenu = new ToolStripMenuItem("Файл");
            var actionsMenu = new ToolStripMenuItem("Действия");
            var groups = new Dictionary<string, ToolStripMenuItem>();
            foreach (IApplicationAction action in ActionsManager.Instance.GetAllActions())
            {
                string group;
                // The lookup uses the exact Type as the key. An action with no object type, or
                // with a type that is not in _ACTION_GROUPS, lands in "Файл".
                if (action.ActionAttribute.ObjectType == null || !_ACTION_GROUPS.TryGetValue(action.ActionAttribute.ObjectType, out group))
                {
                    fileMenu.DropDownItems.Add(new BaseMenuItem(action));
                    continue;
                }
                ToolStripMenuItem groupMenu;
                if (!groups.TryGetValue(group, out groupMenu))
                {
                    groupMenu = new ToolStripMenuItem(group);
                    groups.Add(group, groupMenu);
                    actionsMenu.DropDownItems.Add(groupMenu);
                }
                groupMenu.DropDownItems.Add(new BaseMenuItem(action));
            }
            // Settings and Exit always come after all the file-level actions, behind a separator.
            fileMenu.DropDownItems.Add(new ToolStripSeparator());
            fileMenu.DropDownItems.Add("Настройки...", null, (sender, e) => ShowSettings());
            fileMenu.DropDownItems.Add("Выход", null, (sender, e) => Close());

            var viewMenu = new ToolStripMenuItem("Вид");
            foreach (MasterDetailsPage page in MasterDetailControl.PageFactories.Keys)
            {
                // Each handler captures its own copy of the page, so each "Вид" item opens the
                // page it was built for.
                var target = page;
                viewMenu.DropDownItems.Add(EnumHelper.GetUiText(page), null, (sender, e) => NavigateTo(target, null));
            }

            var windowMenu = new MdiMenuItem { Caption = "Окно" };
            _mainMenu.Items.AddRange(new ToolStripItem[] { fileMenu, actionsMenu, viewMenu, windowMenu });
        }

        /// <summary>
        /// Панель инструментов - действия текущей страницы
        /// </summary>
        private void FillToolbar()
        {
            _toolbar.Items.Clear();
            // This relies on a current view existing. The handler runs only after a page has been
            // shown.
            foreach (IApplicationAction action in MasterDetail.CurrentView.ToolbarActions.Values)
            {
                var button = new ToolStripButton { DisplayStyle = ToolStripItemDisplayStyle.ImageAndText };
                // Bind links the button to the action the same way a BaseMenuItem links a menu
                // item to it.
                BaseMenuItem.Bind(button, action);
                _toolbar.Items.Add(button);
            }
        }

        /// <summary>
        /// Окно настроек; перезапуск - после закрытия окна, из основного цикла сообщений
        /// </summary>
        private void ShowSettings()
        {
            using (var settings = new SettingsForm())
            {
                // The program restarts only when the dialog was confirmed and at least one
                // settings page reported that a restart is needed.
                if (settings.ShowDialog(this) == DialogResult.OK && settings.RestartNeeded)
                {
                    Application.Restart();
                }
            }
        }

        #endregion

        #region IWndMain

        public MasterDetailControl MasterDetail
        {
            get { return _masterDetail; }
        }

        public WindowsManager WindowsManager
        {
            get { return _windowsManager; }
        }

        public void NavigateTo(MasterDetailsPage page, Dictionary<string, object> parameters)
        {
            _masterDetail.ShowPage(page, parameters);
        }

        public void ShowDocument(IDocumentObject document)
        {
            // Only a window that is already open gets activated. If no managed window holds the
            // document, nothing happens.
            System.Windows.Forms.Form form = _windowsManager.FindFormContainingObject(document);
            if (form != null)
            {
                form.Activate();
            }
        }

        public event EventHandler<ActiveDocumentChangedEventArgs> ActiveDocumentChanged;

        private void OnActiveDocumentChanged(ActiveDocumentChangedEventArgs e)
        {
            // The handler is copied to a local variable so the null check and the call see the
            // same delegate.
            var handler = ActiveDocumentChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        #endregion

        /// <summary>
        /// Строит меню (окно уже стало главным окном программы) и открывает первую из страниц
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            // The loop with an immediate break opens just the first page in the enumeration order
            // of PageFactories. If there are no pages, nothing opens and the toolbar stays empty.
            base.OnLoad(e);
            FillMainMenu();
            foreach (MasterDetailsPage page in MasterDetailControl.PageFactories.Keys)
            {
                NavigateTo(page, null);
                break;
            }
        }
    }
}
