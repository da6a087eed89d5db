using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Actions.MasterDetail;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Actions.ApplicationActions
{
    /// <summary>
    /// Действие приложения, не зависящее от выбора (меню "Файл", загрузки)
    /// </summary>
    public abstract class MasterDetailApplicationActionBase : MasterDetailActionBase
    {
        protected MasterDetailApplicationActionBase()
        {
            CanDo = true;
        }

        /// <summary>
        /// Доступно всегда
        /// </summary>
        public override void CheckCanDo(MasterDetailActionContext context)
        {
            SetCanDo(true);
        }
    }
}
