using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Model;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Misc;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Model;
using Draveno.Cyrovel.Velbevo.OfflineApplication.UI.MasterDetail;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.UI.Windows
{
    /// <summary>
    /// Главное окно приложения
    /// </summary>
    public interface IWndMain : IWin32Window
    {
        /// <summary>
        /// Страницы главного окна (null - окно без страниц)
        /// </summary>
        MasterDetailControl MasterDetail { get; }

        /// <summary>
        /// Управление окнами документов
        /// </summary>
        WindowsManager WindowsManager { get; }

        /// <summary>
        /// Перейти на страницу с заданными условиями фильтра
        /// </summary>
        void NavigateTo(MasterDetailsPage page, Dictionary<string, object> parameters);

        /// <summary>
        /// Показать окно открытого документа
        /// </summary>
        void ShowDocument(IDocumentObject document);

        /// <summary>
        /// Сменился активный документ
        /// </summary>
        event EventHandler<ActiveDocumentChangedEventArgs> ActiveDocumentChanged;

        /// <summary>
        /// Закрыть главное окно (и приложение)
        /// </summary>
        void Close();
    }

    /// <summary>
    /// Режим окна документа
    /// </summary>
    public enum ManagedFormMode
    {
        Undefined,
        Normal,
        Wizard,
        Editor,
        Viewer,
        ViewOnly,
        ReadOnly
    }

    /// <summary>
    /// Содержимое управляемого окна
    /// </summary>
    public interface IManagedForm
    {
        /// <summary>
        /// Элемент управления, помещаемый в окно
        /// </summary>
        Control ContentControl { get; }

        /// <summary>
        /// Заголовок окна
        /// </summary>
        string Caption { get; }

        /// <summary>
        /// Есть несохранённые изменения
        /// </summary>
        bool IsModified { get; }

        /// <summary>
        /// Вопрос о сохранении при закрытии окна
        /// </summary>
        string GetCloseConfirmationMessage();

        /// <summary>
        /// Сохранить (true) или отменить (false) изменения; false - окно остаётся открытым
        /// </summary>
        bool SaveChanges(bool isChangeAccepted);

        /// <summary>
        /// Установить режим окна
        /// </summary>
        void SetPartMode(ManagedFormMode mode);

        /// <summary>
        /// Изменился заголовок
        /// </summary>
        event EventHandler CaptionChanged;
    }

    /// <summary>
    /// Содержимое окна одного документа
    /// </summary>
    public interface IManagedFormContent : IManagedForm
    {
        /// <summary>
        /// Документ окна
        /// </summary>
        IDocumentObject Document { get; set; }
    }

    /// <summary>
    /// Содержимое окна нескольких документов
    /// </summary>
    public interface IManagedFormMultyContent : IManagedForm
    {
        /// <summary>
        /// Документы окна
        /// </summary>
        IList<IDocumentObject> Documents { get; set; }
    }
}
