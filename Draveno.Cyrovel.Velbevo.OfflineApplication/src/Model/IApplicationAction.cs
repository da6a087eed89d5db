using System;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Model;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Model
{
    /// <summary>
    /// Действие приложения
    /// </summary>
    public interface IApplicationAction
    {
        /// <summary>
        /// Может ли быть выполнено действие
        /// </summary>
        bool CanDo { get; }

        /// <summary>
        /// Атрибут действия
        /// </summary>
        ActionAttribute ActionAttribute { get; }

        /// <summary>
        /// Событие изменения свойства CanDo
        /// </summary>
        event EventHandler CanDoChanged;

        /// <summary>
        /// Выполнить действие
        /// </summary>
        void Do();
    }

    /// <summary>
    /// Обработчик события шага (ошибки) действия с отображением прогресса
    /// </summary>
    public delegate void ActionProgressStepEventHandler(object sender, ActionProgressStepEventArgs e);

    /// <summary>
    /// Обработчик события окончания действия с отображением прогресса
    /// </summary>
    public delegate void ActionProgressDoneEventHandler(object sender, ActionProgressDoneEventArgs e);

    /// <summary>
    /// Действие с отображением прогресса
    /// </summary>
    public interface IProgressAction
    {
        /// <summary>
        /// Шаг выполнения
        /// </summary>
        event ActionProgressStepEventHandler Step;

        /// <summary>
        /// Ошибка при выполнении
        /// </summary>
        event ActionProgressStepEventHandler Error;

        /// <summary>
        /// Окончание выполнения
        /// </summary>
        event ActionProgressDoneEventHandler Done;
    }

    /// <summary>
    /// Слой выбранных объектов
    /// </summary>
    public enum SelectedObjectLayer
    {
        /// <summary>
        /// Выбор в списке (master-detail)
        /// </summary>
        MasterDetail,
        /// <summary>
        /// Объекты сообщений (результаты проверки)
        /// </summary>
        Message
    }

    /// <summary>
    /// Обработчик изменения выбранных объектов
    /// </summary>
    public delegate void SelectedObjectsChangedHandler();

    /// <summary>
    /// Аргументы события смены активного документа главного окна
    /// </summary>
    public class ActiveDocumentChangedEventArgs : EventArgs
    {
        public ActiveDocumentChangedEventArgs(IDocumentObject document)
        {
            Document = document;
        }

        /// <summary>
        /// Активный документ (null - нет активного документа)
        /// </summary>
        public IDocumentObject Document { get; private set; }
    }
}
