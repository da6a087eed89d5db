using System;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Actions.MasterDetail
{
    /// <summary>
    /// Кнопка фильтра страницы
    /// </summary>
    public enum FilterAction
    {
        RefreshFilter,
        ClearFilter,
        GoToFirstPage,
        GoToLastPage,
        GoToNextPage,
        GoToPreviousPage
    }

    /// <summary>
    /// Параметры нажатия кнопки фильтра
    /// </summary>
    public class BaseFilterEventArgs : EventArgs
    {
        /// <summary>
        /// Нажатая кнопка
        /// </summary>
        public FilterAction Action { get; set; }
    }
}
