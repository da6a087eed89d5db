/*
 * A menu item whose drop-down lists the open documents and switches to the one the user clicks.
 * The constructor subscribes to the add, change and remove events of Program.OpenDocuments, and
 * each of these events rebuilds the list through Update. It also subscribes to the main window's
 * active-document event, which ticks the entry for the active document. Program.MainWindow must
 * already be set when the item is constructed.
 */
using System;
using System.Windows.Forms;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Model;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Model;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.UI
{
    /// <summary>
    /// Команда меню приложения
    /// </summary>
    public class MdiMenuItem : ToolStripMenuItem
    {
        /// <summary>
        /// Содержимое команды
        /// </summary>
        private string _caption;

        /// <summary>
        /// Содержимое команды
        /// </summary>
        public string Caption
        {
            get { return _caption; }
            set
            {
                _caption = value;
                // Setting Caption also changes the displayed Text, but setting Text directly
                // leaves _caption unchanged.
                this.Text = _caption;
            }
        }

        /// <summary>
        /// Отмечает активный документ в списке открытых документов
        /// </summary>
        void MainWindow_ActiveDocumentChanged(object sender, ActiveDocumentChangedEventArgs e)
        {
            // Tag is typed as object, so == compares references: only the entry holding that exact
            // document is checked, and every other entry is unchecked.
            foreach (ToolStripMenuItem item in DropDownItems)
                item.Checked = (item.Tag == e.Document);
        }

        void OpenDocuments_ItemRemoved(object sender, CollectionChangeEventArgs<IDocumentObject> e)
        {
            // Once the owning strip has a handle, the rebuild is marshalled to its UI thread with
            // Invoke, which waits for it to finish; before that, Update runs on the calling
            // thread.
            if (Owner.IsHandleCreated)
            {
                Owner.Invoke(new UpdateControlsDelegate(Update));
            }
            else
            {
                Update();
            }
        }

        void OpenDocuments_ItemChanged(object sender, CollectionChangeEventArgs<IDocumentObject> e)
        {
            // Same marshalling as the removal handler.
            if (Owner.IsHandleCreated)
            {
                Owner.Invoke(new UpdateControlsDelegate(Update));
            }
            else
            {
                Update();
            }
        }

        void OpenDocuments_ItemAdded(object sender, CollectionChangeEventArgs<IDocumentObject> e)
        {
            if (Owner.IsHandleCreated)
            {
                Owner.Invoke(new UpdateControlsDelegate(Update));
            }
            else
            {
                Update();
            }
        }

        /// <summary>
        /// Делегат для обновления элементов окна
        /// </summary>
        delegate void UpdateControlsDelegate();

        /// <summary>
        /// Обновляет список выбора
        /// </summary>
        internal void Update()
        {
            // Handlers are detached before Clear so that discarded entries no longer call back
            // into this item. Each open document then gets a fresh entry labelled with its
            // ToString and tagged with the document.
            foreach (ToolStripMenuItem item in DropDownItems)
            {
                item.Click -= new EventHandler(item_Click);
            }

            DropDownItems.Clear();

            foreach (IDocumentObject doc in Program.OpenDocuments)
            {
                ToolStripMenuItem item = new ToolStripMenuItem(doc.ToString());
                item.Tag = doc;
                item.Click += new EventHandler(item_Click);
                DropDownItems.Add(item);
            }
        }

        void item_Click(object sender, EventArgs e)
        {
            // Clicks from senders that are not menu items, or whose Tag is not a document, are
            // ignored.
            if (sender is ToolStripMenuItem)
            {
                if (((ToolStripMenuItem)sender).Tag is IDocumentObject )
                {
                    Program.MainWindow.ShowDocument((IDocumentObject)((ToolStripMenuItem)sender).Tag);
                }
            }
        }

        public MdiMenuItem()
        {
            // The constructor does not call Update, so the drop-down stays empty until a
            // collection event fires or Update is called from elsewhere.
            Program.OpenDocuments.ItemAdded += new CollectionChangeEventHandler<IDocumentObject>(OpenDocuments_ItemAdded);
            Program.OpenDocuments.ItemChanged += new CollectionChangeEventHandler<IDocumentObject>(OpenDocuments_ItemChanged);
            Program.OpenDocuments.ItemRemoved += new CollectionChangeEventHandler<IDocumentObject>(OpenDocuments_ItemRemoved);
            Program.MainWindow.ActiveDocumentChanged += MainWindow_ActiveDocumentChanged;
        }
    }
}
