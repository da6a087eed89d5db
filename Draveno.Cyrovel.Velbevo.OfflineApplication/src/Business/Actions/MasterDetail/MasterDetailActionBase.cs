using System;
using System.Collections.Generic;
using System.ComponentModel;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Model;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Model;
using Draveno.Cyrovel.Velbevo.OfflineApplication.UI.MasterDetail;
using Draveno.Cyrovel.Velbevo.OfflineApplication.UI.Windows;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Actions.MasterDetail
{
    /// <summary>
    /// Контекст проверки доступности действия: состояние текущей страницы главного окна
    /// </summary>
    public class MasterDetailActionContext
    {
        /// <summary>
        /// Тип документов текущей страницы
        /// </summary>
        public Type DocumentType { get; set; }

        /// <summary>
        /// Выделенный документ (null - нет выделения)
        /// </summary>
        public IDocumentObject SelectedDocument { get; set; }

        /// <summary>
        /// Отмеченные документы
        /// </summary>
        public IList<IDocumentObject> CheckedItems { get; set; }

        /// <summary>
        /// Текущие условия фильтра страницы
        /// </summary>
        public IDictionary<string, object> CurrentFilterRules { get; set; }

        public MasterDetailActionContext()
        {
            CheckedItems = new List<IDocumentObject>();
            CurrentFilterRules = new Dictionary<string, object>();
        }
    }

    /// <summary>
    /// Действие над документами страницы главного окна
    /// </summary>
    public abstract class MasterDetailActionBase : IApplicationAction
    {
        private readonly ActionAttribute _actionAttribute;
        private bool _canDo;

        protected MasterDetailActionBase()
        {
            _actionAttribute = (ActionAttribute)GetType().GetCustomAttributes(typeof(ActionAttribute), false)[0];
        }

        /// <summary>
        /// Может ли быть выполнено действие; при изменении вызывается CanDoChanged
        /// </summary>
        public bool CanDo
        {
            get { return _canDo; }
            protected set
            {
                if (_canDo == value)
                {
                    return;
                }
                _canDo = value;
                onCanDoChanged();
            }
        }

        /// <summary>
        /// Атрибут действия
        /// </summary>
        public ActionAttribute ActionAttribute
        {
            get { return _actionAttribute; }
        }

        /// <summary>
        /// Событие изменения свойства CanDo
        /// </summary>
        public event EventHandler CanDoChanged;

        /// <summary>
        /// Выделенный документ, над которым выполняется действие
        /// </summary>
        public IDocumentObject SelectedObject { get; protected set; }

        /// <summary>
        /// Главное окно
        /// </summary>
        protected IWndMain MainWindow
        {
            get { return Program.MainWindow; }
        }

        /// <summary>
        /// Текущая страница главного окна
        /// </summary>
        protected IMasterDetailView Master
        {
            get { return MainWindow.MasterDetail.CurrentView; }
        }

        /// <summary>
        /// Выполнить действие
        /// </summary>
        public abstract void Do();

        /// <summary>
        /// Определить возможность выполнения действия
        /// </summary>
        /// <param name="context">Контекст</param>
        public abstract void CheckCanDo(MasterDetailActionContext context);

        /// <summary>
        /// Подходит ли документ действию
        /// </summary>
        protected virtual bool checkSelectedDocument(IDocumentObject documentObject)
        {
            return true;
        }

        /// <summary>
        /// Перед выполнением действия; обработчик может отменить действие
        /// </summary>
        public event CancelEventHandler BeforeDo;

        /// <summary>
        /// Проверка на соответствие действия текущему состоянию приложения (и что BeforeDo не отменил действие)
        /// </summary>
        protected bool EnsureActionCanBeExecuted()
        {
            if (!CanDo)
            {
                return false;
            }
            var args = new CancelEventArgs();
            var handler = BeforeDo;
            if (handler != null)
            {
                handler(this, args);
            }
            return !args.Cancel;
        }

        /// <summary>
        /// Устанавливает доступность действия; событие - только при изменении
        /// </summary>
        protected void SetCanDo(bool canDo)
        {
            CanDo = canDo;
        }

        /// <summary>
        /// Вызывает событие CanDoChanged
        /// </summary>
        protected void onCanDoChanged()
        {
            var handler = CanDoChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }

    /// <summary>
    /// Действие над одним выделенным документом
    /// </summary>
    public abstract class MasterDetailSingleItemActionBase : MasterDetailActionBase
    {
        /// <summary>
        /// Действие без типа объектов доступно всегда, с типом - при выделенном документе этого типа
        /// </summary>
        public override void CheckCanDo(MasterDetailActionContext context)
        {
            SelectedObject = context.SelectedDocument;
            if (ActionAttribute.ObjectType == null)
            {
                SetCanDo(true);
                return;
            }
            SetCanDo(SelectedObject != null
                     && ActionAttribute.ObjectType.IsInstanceOfType(SelectedObject)
                     && checkSelectedDocument(SelectedObject));
        }
    }

    /// <summary>
    /// Действие над несколькими документами: отмеченными, а без отметок - выделенным
    /// </summary>
    public abstract class MultiDocumentsActionBase<TDocument> : MasterDetailActionBase
        where TDocument : class, IDocumentObject
    {
        /// <summary>
        /// Документы, над которыми выполняется действие
        /// </summary>
        protected IList<TDocument> SelectedDocuments { get; private set; }

        protected MultiDocumentsActionBase()
        {
            SelectedDocuments = new List<TDocument>();
        }

        /// <summary>
        /// Доступно, если хотя бы один из документов подходит действию
        /// </summary>
        public override void CheckCanDo(MasterDetailActionContext context)
        {
            var documents = new List<TDocument>();
            foreach (var item in context.CheckedItems)
            {
                var document = item as TDocument;
                if (document != null)
                {
                    documents.Add(document);
                }
            }
            var selected = context.SelectedDocument as TDocument;
            if (documents.Count == 0 && selected != null)
            {
                documents.Add(selected);
            }

            SelectedObject = context.SelectedDocument;
            SelectedDocuments = documents;
            SetCanDo(documents.Exists(checkSelectedDocument));
        }
    }
}
