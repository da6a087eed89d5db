/*
 * Builds zip packets from every report selected in the master list through ReportArchiveCreator. A
 * success message appears only when the creator returns a non-null result. The master list is
 * refreshed afterwards, and errors are reported with the exception attached.
 */
using System;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Business;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Configuration;
using Draveno.Cyrovel.Velbevo.OfflineApplication.MessageBoxEx;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Model;
using Draveno.Cyrovel.Velbevo.OfflineApplication.UI.Helpers;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Actions.ReportActions
{
	/// <summary>
	/// Действие "Создать пакет отчетов и сохранить на диск"
	/// </summary>
	[ActionAttribute("CreateReportsArchive", "Создать пакет отчётов и сохранить на диск", "Создать пакет отчётов и сохранить на диск",
		typeof(ReportDocument), true, "Draveno.Cyrovel.Velbevo.OfflineApplication.Resources.Images.Toolbar.ReportCreateZip.png", false)]
	public class CreateReportsArchive: ReportDocumentsMultiActionBase
	{
		public override void Do()
		{
			try
			{
				// The second argument is passed as null. A null result shows no success message
				// but still reaches the refresh below.
				if(ReportArchiveCreator.CreateZipPackets(SelectedReports, null, Master.Context)!=null)
				{					
					UserNotifications.ShowInformationMessage("Пакеты сформированы. Пакеты отчётов могут быть переданы в органы статистики с помощью любого доступного вам канала связи.",
						"Пакеты сформированы");
				}

				// The refresh runs whether or not packets were made and is skipped only when an
				// exception is thrown.
				Master.RefreshCollectionView();
			}
			catch (Exception ex)
			{
				UserNotifications.ShowErrorMessage(
					string.Format("Ошибка при выполнении операции {0}", ex.Message), "Ошибка формирования пакета", ex);
			}
		}
	}
}
