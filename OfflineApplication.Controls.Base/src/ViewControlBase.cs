using System.Windows.Forms;
using OfflineApplication.Business.Model;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Model;

namespace OfflineApplication.Controls.Base
{
    /// <summary>
    /// Представляет базовый класс управляющего элемента интерфейса.
    /// </summary>
    public abstract class ViewControlBase : UserControl, IViewControlAny
    {
        /// <summary>
        /// Устанавливает документ в качестве текущего целевого документа.
        /// </summary>
        /// <param name="documentObject">Новый документ.</param>
        public abstract void SetDocumentObject(IDocumentObject documentObject);
    }
}
