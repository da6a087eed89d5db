/*
 * Validates the selected report. It builds a ReportDocumentValidation, shows one of two message
 * boxes depending on whether any mandatory control failed, then puts the validation object into
 * the Message selection layer in place of an earlier one.
 */
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Business;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Model;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Model;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Actions.ReportActions
{
	/// <summary>
	/// Действие "проверить ввод"
	/// </summary>
	[ActionAttribute(
		"ReportValidate",
		"Проверить отчёт",
        "Проверить отчёт-ЭВФ для отправки в ТОГС(РОГС)",
		typeof(ReportDocument),
		"Draveno.Cyrovel.Velbevo.OfflineApplication.Resources.Images.Toolbar.Validation.bmp"
		)]
	public class ReportValidate : ApplicationActionBase
	{
		/// <summary>
		/// Выполнить
		/// </summary>
		public override void Do()
		{
            // Relies on CheckCanDo having accepted the selection, which leaves at least one
            // ReportDocument here; only the first one is validated.
            ReportDocument reportDoc = SelectedObjects[0] as ReportDocument;
            ReportDocumentValidation validationDoc = new ReportDocumentValidation( reportDoc );

            bool isSuccess = true;

            // A missing validation XML or root element leaves isSuccess true, so the success
            // message is shown.
            if( validationDoc.ValidationXml != null )
            {
                if( validationDoc.ValidationXml.DocumentElement != null )
                {
                    XmlNodeList nodes = validationDoc.ValidationXml.DocumentElement.SelectNodes( "control" );
                    foreach( XmlElement controlNode in nodes )
                    {
                        // One mandatory control (marked "+" by the validation result) is enough to report failure,
                        // so the loop stops there; non-mandatory controls never affect the result.
                        if( controlNode.GetAttribute( "isMandatory" ) == "+" )
                        {
                            isSuccess = false;
                            break;
                        }
                    }
                }
            }

            if( isSuccess )
            {
                MessageBox.Show( "Контроли прошли успешно" );
            }
            else
            {
                MessageBox.Show( "При прохождении контролей обнаружены ошибки" );
            }

            List<IDocumentObject> selection = new List<IDocumentObject>(Program.GetSelectedObjects());
            // Only the first earlier validation object is removed. The break is required because
            // changing the list inside foreach would make the next iteration throw
            // InvalidOperationException.
            foreach( IDocumentObject item in selection )
            {
                if( item is ReportDocumentValidation ) 
                {
                    selection.Remove( item );
                    break;
                }
            }
            selection.Add( validationDoc );
            // The new validation object goes last in the replaced Message layer.
            Program.SetSelectedObjects( SelectedObjectLayer.Message, selection.ToArray() );			
		}
	}
}
