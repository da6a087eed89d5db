/*
 * Creates document windows owned by the main form and keeps track of the ones that are still open.
 * A window whose content holds a single document is added to Program.OpenDocuments under the
 * window's Id. That window raises ActiveDocumentChanged when it is activated, and again with null
 * when it closes. Wizard windows and ShowManagedFormDialog windows are shown modally and disposed
 * when they close. Other windows are shown modelessly.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Model;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.UI.Windows
{
    /// <summary>
    /// Управляет окнами документов главного окна: показ, поиск по документу, список открытых документов
    /// </summary>
    public class WindowsManager
    {
        private readonly Form _owner;
        /// <summary>
        /// Every window created here stays in this list until its FormClosed handler removes it.
        /// </summary>
        private readonly List<ManagedForm> _forms = new List<ManagedForm>();

        public WindowsManager(Form owner)
        {
            _owner = owner;
        }

        /// <summary>
        /// Показать окно; в режиме мастера окно модальное
        /// </summary>
        /// <param name="content">Содержимое окна</param>
        /// <param name="mode">Режим окна</param>
        /// <param name="maximized">Открыть развёрнутым</param>
        public void ShowManagedForm(IManagedForm content, ManagedFormMode mode, bool maximized = false)
        {
            var form = CreateForm(content, mode, maximized);
            if (mode == ManagedFormMode.Wizard)
            {
                // A wizard window is modal and disposed when it closes, so the method returns only
                // after the wizard ends.
                using (form)
                {
                    form.ShowDialog(_owner);
                }
                return;
            }
            // A modeless window is shown with the main form as its owner, and control returns at
            // once.
            form.Show(_owner);
        }

        /// <summary>
        /// Показать окно модально
        /// </summary>
        public DialogResult ShowManagedFormDialog(IManagedForm content, ManagedFormMode mode)
        {
            // Modal windows are registered the same way as other windows, so the document is in
            // OpenDocuments while the dialog is open.
            using (var form = CreateForm(content, mode, false))
            {
                return form.ShowDialog(_owner);
            }
        }

        /// <summary>
        /// Окно, в котором открыт документ (null - документ не открыт)
        /// </summary>
        public Form FindFormContainingObject(IDocumentObject document)
        {
            // The first open window that contains the document is returned, in the order the
            // windows were created.
            foreach (var form in _forms)
            {
                if (form.Contains(document))
                {
                    return form;
                }
            }
            return null;
        }

        private ManagedForm CreateForm(IManagedForm content, ManagedFormMode mode, bool maximized)
        {
            var form = new ManagedForm(content, mode);
            if (maximized)
            {
                form.WindowState = FormWindowState.Maximized;
            }
            // The window is registered before it is shown, and FormClosed removes it again in
            // every mode.
            _forms.Add(form);
            var document = GetDocument(content);
            if (document != null)
            {
                // Only single-document content is added to OpenDocuments. Multi-document windows
                // are found only through Contains.
                Program.OpenDocuments.Add(form.Id, document);
                // Activating the window reports its document as the active one.
                form.Activated += (sender, e) => OnActiveDocumentChanged(document);
            }
            form.FormClosed += (sender, e) =>
            {
                _forms.Remove(form);
                if (document != null)
                {
                    Program.OpenDocuments.Remove(form.Id);
                    // Closing a document window reports that no document is active, even when
                    // other document windows stay open.
                    OnActiveDocumentChanged(null);
                }
            };
            return form;
        }

        private static IDocumentObject GetDocument(IManagedForm content)
        {
            // GetDocument returns null for content that is not IManagedFormContent, and such
            // content gets no document events.
            var single = content as IManagedFormContent;
            return single != null ? single.Document : null;
        }

        /// <summary>
        /// Сменился активный документ
        /// </summary>
        public event EventHandler<Model.ActiveDocumentChangedEventArgs> ActiveDocumentChanged;

        private void OnActiveDocumentChanged(IDocumentObject document)
        {
            var handler = ActiveDocumentChanged;
            if (handler != null)
            {
                handler(this, new Model.ActiveDocumentChangedEventArgs(document));
            }
        }
    }

    /// <summary>
    /// Окно документа: содержимое, заголовок, вопрос о сохранении при закрытии
    /// </summary>
    public class ManagedForm : Form
    {
        /// <summary>
        /// A counter shared by all windows. Ids start at 1 and increase with each window created
        /// while the program runs.
        /// </summary>
        private static int _lastId;
        private readonly IManagedForm _content;

        public ManagedForm(IManagedForm content, ManagedFormMode mode)
        {
            Id = ++_lastId;
            _content = content;
            Size = new Size(900, 650);
            var minimum = content.ContentControl.MinimumSize;
            // The client area grows only where it is smaller than the content's minimum size. For
            // example, a client width below a minimum width of 1000 becomes 1000, while a height
            // already above the minimum height stays as it is.
            ClientSize = new Size(Math.Max(ClientSize.Width, minimum.Width), Math.Max(ClientSize.Height, minimum.Height));
            StartPosition = FormStartPosition.CenterParent;
            ShowInTaskbar = false;
            content.ContentControl.Dock = DockStyle.Fill;
            Controls.Add(content.ContentControl);
            Text = content.Caption;
            // The window title follows the content's caption whenever the caption changes.
            content.CaptionChanged += (sender, e) => Text = _content.Caption;
            content.SetPartMode(mode);
        }

        /// <summary>
        /// Номер окна (ключ в списке открытых документов)
        /// </summary>
        public int Id { get; private set; }

        /// <summary>
        /// Содержимое окна
        /// </summary>
        public IManagedForm Content
        {
            get { return _content; }
        }

        /// <summary>
        /// Открыт ли документ в этом окне
        /// </summary>
        public bool Contains(IDocumentObject document)
        {
            var single = _content as IManagedFormContent;
            if (single != null)
            {
                // Single-document content matches only the exact same object reference.
                return ReferenceEquals(single.Document, document);
            }
            var multy = _content as IManagedFormMultyContent;
            // Multi-document content matches when its Documents collection is non-null and
            // contains the document.
            return multy != null && multy.Documents != null && multy.Documents.Contains(document);
        }

        /// <summary>
        /// Несохранённые изменения: сохранить, отбросить или остаться в окне
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // The question is asked only for modified content and only when the window is not
            // being closed with OK.
            if (_content.IsModified && DialogResult != DialogResult.OK)
            {
                var answer = MessageBox.Show(this, _content.GetCloseConfirmationMessage(), Text,
                                             MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
                // Cancel keeps the window open. Yes calls SaveChanges(true) and No calls
                // SaveChanges(false), and if either returns false the window also stays open.
                if (answer == DialogResult.Cancel || !_content.SaveChanges(answer == DialogResult.Yes))
                {
                    e.Cancel = true;
                }
            }
            base.OnFormClosing(e);
        }
    }
}
