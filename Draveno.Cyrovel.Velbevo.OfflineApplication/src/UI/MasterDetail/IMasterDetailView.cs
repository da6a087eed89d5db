using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Data;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Model;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Model;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.UI.MasterDetail
{
    /// <summary>
    /// Страница главного окна: список документов (master) с панелями деталей
    /// </summary>
    public interface IMasterDetailView
    {
        /// <summary>
        /// Элемент управления списка
        /// </summary>
        Control MasterControl { get; }

        /// <summary>
        /// Фильтр списка
        /// </summary>
        IFilter Filter { get; }

        /// <summary>
        /// Действия панели инструментов страницы
        /// </summary>
        IDictionary<string, IApplicationAction> ToolbarActions { get; }

        /// <summary>
        /// Выделенный документ
        /// </summary>
        DocumentObjectBase SelectedDocument { get; }

        /// <summary>
        /// Отмеченные документы
        /// </summary>
        IList<DocumentObjectBase> CheckedItems { get; }

        /// <summary>
        /// Контекст БД страницы
        /// </summary>
        OfflineDbSessionContext Context { get; }

        /// <summary>
        /// Перечитать список
        /// </summary>
        void RefreshCollectionView();

        /// <summary>
        /// Выделить документ в списке
        /// </summary>
        bool SetSelectedObject(IDocumentObject document);

        /// <summary>
        /// Можно ли скрыть страницу
        /// </summary>
        bool CheckCanBeHidden();

        /// <summary>
        /// Изменилось выделение
        /// </summary>
        event EventHandler<MasterDetailSelectionChangedEventArgs> SelectedRowChanged;

        /// <summary>
        /// Изменились отмеченные документы
        /// </summary>
        event EventHandler<MasterDetailSelectionChangedEventArgs> CheckedItemsChanged;
    }

    /// <summary>
    /// Фильтр страницы главного окна
    /// </summary>
    public interface IFilter
    {
        /// <summary>
        /// Текущие условия фильтра (имя условия - значение)
        /// </summary>
        Dictionary<string, object> GetFilterRestrictions();

        /// <summary>
        /// Задать условия фильтра (переход на страницу с условиями)
        /// </summary>
        void SetFilterRestrictions(IDictionary<string, object> restrictions);

        /// <summary>
        /// Добавить условия фильтра в запрос
        /// </summary>
        NHibernate.ICriteria FillCriteriaWithFilters(NHibernate.ICriteria criteria);

        /// <summary>
        /// Текущая страница (с 1)
        /// </summary>
        int CurrentPage { get; }

        /// <summary>
        /// Строк на странице
        /// </summary>
        int MaxRows { get; }
    }

    /// <summary>
    /// Параметры событий выделения и отметки документов страницы
    /// </summary>
    public class MasterDetailSelectionChangedEventArgs : EventArgs
    {
        public MasterDetailSelectionChangedEventArgs(Type documentType, bool hasCheckedElements)
        {
            DocumentType = documentType;
            HasCheckedElements = hasCheckedElements;
        }

        /// <summary>
        /// Тип документов страницы
        /// </summary>
        public Type DocumentType { get; private set; }

        /// <summary>
        /// На странице есть отмеченные документы
        /// </summary>
        public bool HasCheckedElements { get; private set; }
    }
}
