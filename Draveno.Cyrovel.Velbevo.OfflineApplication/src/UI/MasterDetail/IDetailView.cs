using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Model;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Model;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.UI.MasterDetail
{
    /// <summary>
    /// Панель деталей страницы: показывает выделенный в списке документ
    /// </summary>
    public interface IDetailView
    {
        /// <summary>
        /// Элемент управления панели
        /// </summary>
        Control DetailViewControl { get; }

        /// <summary>
        /// Заголовок панели
        /// </summary>
        string DetailName { get; }

        /// <summary>
        /// Действия панели инструментов панели
        /// </summary>
        IEnumerable<IApplicationAction> ToolbarActions { get; }

        /// <summary>
        /// Показываемый документ (null - ничего не выделено)
        /// </summary>
        IDocumentObject Document { get; set; }

        /// <summary>
        /// Панель показывается
        /// </summary>
        bool IsVisible { get; }

        /// <summary>
        /// Документ изменён на панели
        /// </summary>
        event EventHandler<DocumentObjectChangedEventArgs> Changed;
    }
}
