/*
 * Exports the selected organizations as respondents into a folder the user picks. Do runs a fixed
 * chain of checks: whether the action may run now, a non-empty TOGS number from the application
 * settings, a Yes/No confirmation, respondent validation and the folder dialog. Any failed check
 * returns without exporting. Only after all of them pass are the organizations, converted to view
 * models, handed to UnloadRespondents.UnloadRespondentsToFile with the folder path and the TOGS
 * number, and a success message follows.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Actions.MasterDetail;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Business;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Configuration;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Misc;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Model;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Model.ViewModel;
using Draveno.Cyrovel.Velbevo.OfflineApplication.UI.Helpers;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Actions.OrganizationActions
{
    /// <summary>
    /// Действие "Выгрузка информации о респондентах"
    /// </summary>
    /// 
    [Action("DownloadRespondentsInfo",
        "Выгрузка информации о респондентах",
        "Выгрузка информации о респондентах",
        typeof(Organization),
        "Draveno.Cyrovel.Velbevo.OfflineApplication.Resources.Images.Toolbar.OrganizationDownloadRespInfo.png")]
    internal class DownloadRespondentsInfo : MultiDocumentsActionBase<Organization>
    {
        /// <summary>
        /// Текстовый заголовок окна вывода сообщений
        /// </summary>
        private const string UserNotificationWindowCaption = "Выгрузка информации о респондентах";

        /// <summary>
        /// Выбранные организации для выгрузки респондентов
        /// </summary>
        protected virtual IList<Organization> SelectedOrganizations
        {
            // Returns the base class's selected documents unchanged; since the property is
            // virtual, a subclass can supply a different set.
            get { return SelectedDocuments; }
        }

        public override void Do()
        {
            // проверка на соответстие действия текущему состоянию приложения
            if (!EnsureActionCanBeExecuted())
            {
                return;
            }
            // The number is read once here and passed down to the export call, so the value that
            // was checked is the same one used for the export.
            string togsNumber = OfflineConfiguration.Default.TogsNumber;
            if (string.IsNullOrEmpty(togsNumber))
            {
                 UserNotifications.ShowErrorMessage(
                     "Для выполнения операции необходимо заполнить поле \"Номер ТОГС (код НСИ)\" в общих настройках приложения.",
                     UserNotificationWindowCaption);
                return;
            }
            // The prompt shows the selection count; for example, three selected organizations give
            // "в количестве 3". Answering No returns before any conversion or validation.
            if (MessageBox.Show(
                string.Format("Будут выгружены выбранные респонденты в количестве {0}. Продолжить?", SelectedOrganizations.Count),
                UserNotificationWindowCaption, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No)
            {
                return;
            }

            // Выгрузка респондентов
            List<OrganizationViewModel> selectedOrganizationViewModels = SelectedOrganizations.Select(c => OrganizationViewModel.CovertToOrganizationViewModel(c)).ToList<OrganizationViewModel>();

            // Validation runs on the converted view models before the folder dialog, so an invalid
            // selection never prompts for a folder. On false the method returns without any
            // message of its own here.
            if (!UnloadRespondents.ValidateRespondents(selectedOrganizationViewModels))
            {
                return;
            }

            // выбор директории для выгрузки информации о респондентах
            FolderBrowserDialog folderDialog = CreateSelectFolderDialog();
            // Cancelling the folder dialog ends the action with nothing written.
            if (folderDialog.ShowDialog() != DialogResult.OK)
            {
                return;
            }
            string path = folderDialog.SelectedPath;
            UnloadRespondents.UnloadRespondentsToFile(Master.Context, selectedOrganizationViewModels, path, togsNumber);

            // Reached only when UnloadRespondentsToFile returns without throwing.
            UserNotifications.ShowInformationMessage("Выгрузка респондентов успешно завершена", "Информация");
        }

        /// <summary>
        /// Создать диалог для выбора директоории
        /// </summary>
        private FolderBrowserDialog CreateSelectFolderDialog()
        {
            // With ShowNewFolderButton off, the user can pick only an existing folder.
            return new FolderBrowserDialog
            {
                ShowNewFolderButton = false,
                Description = "Выберите директорию"
            };
        }
    }
}
