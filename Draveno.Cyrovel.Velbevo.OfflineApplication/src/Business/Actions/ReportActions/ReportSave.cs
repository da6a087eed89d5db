/*
 * Saves an open report. The filter passes on only modified reports. Do writes the first selected
 * report through the session of the current master-detail view's context, then has that context
 * save its changes.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Business;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Data;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Actions.ReportActions
{
    /// <summary>
    /// Действие "Сохранить" для открытого отчёта
    /// </summary>
    [OfflineApplication.Model.ActionAttribute("ReportSave", "Сохранить", "Сохранить промежуточные данные", typeof(ReportDocument), true,
        "Draveno.Cyrovel.Velbevo.OfflineApplication.Resources.Images.Toolbar.Save.bmp", false)]
    class ReportSave : ApplicationActionBase
    {

        /// <summary>
        /// The foreach casts every source item to ReportDocument. Because this is an iterator,
        /// items are checked lazily and yielded only while the caller enumerates the result.
        /// </summary>
        protected override IEnumerable<Model.IDocumentObject> FilterDocumentObjects(IEnumerable<Model.IDocumentObject> source)
        {
            foreach (ReportDocument item in source)
            {
                if (item.IsModified)
                {
                    yield return item;
                }
            }
        }
        #region IApplicationAction Members

        public override void Do()
        {
            try
            {
                // Any exception from CheckCanDo or from saving is caught below and shown in a
                // message box instead of propagating.
                CheckCanDo();
                ReportDocument doc = SelectedObjects[0] as ReportDocument;
                if (doc != null)
                {
                    // Отчёт страницы сохраняется в её контексте
                    OfflineDbSessionContext context = Program.MainWindow.MasterDetail.CurrentView.Context;
                    // The report is written into the current view's session first, and the same
                    // context then saves its changes.
                    doc.SaveReport(context.Session);
                    context.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(string.Format("Не удалось сохранить отчёт. {0}", ex.Message));
            }
        }

        #endregion
    }
}
