namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Misc
{
    /// <summary>
    /// Переход по страницам списка
    /// </summary>
    public enum PagingDirection
    {
        /// <summary>
        /// Остаться на текущей странице
        /// </summary>
        None,
        ToFirstPage,
        ToPreviousPage,
        ToNextPage,
        ToLastPage
    }
}
