/*
 * Builds an Excel workbook that lists a template's controls, then either saves or prints it.
 * FormatDocument writes an XML description: a root element carrying the OKUD and name, plus one
 * element per control. It opens an embedded Excel template workbook and lets ExcelProvider
 * transform that template with the XML into the filled workbook. The export action shows its save
 * dialog first, so the workbook is built only after a file name is confirmed. The print action
 * builds the workbook first, then asks for a printer, renders the workbook and sends it there.
 */
using System.Drawing.Printing;
using System.Windows.Forms;
using Aspose.Cells;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Business;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Actions.MasterDetail;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Misc;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Model;
using ObleDor.Data.Squeezer.Provider.Excel;
using System.Reflection;
using System;
using System.Xml;
using System.Xml.Serialization;
using Aspose.Cells.Rendering;
using Draveno.Cyrovel.Velbevo.Reports.Templates;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Actions.TemplateActions
{
	/// <summary>
	/// Базовый класс для работы с формой в Excel
	/// </summary>
	public abstract class TemplateControlsExcelActionBase : MasterDetailSingleItemActionBase
	{
		/// <summary>
		/// This turns null control texts into empty strings, so every attribute is always written.
		/// </summary>
		private static string getText(string param)
		{
			return (param ?? string.Empty);
		}
		protected Workbook FormatDocument()
        {
            // The selected object must be a Template, and its parsed body supplies the OKUD, name
            // and controls.
            WsrtTemplate template = ((Template)this.SelectedObject).WsrBody;
			XmlDocument rootMetaDescriptionDoc = new XmlDocument();
			rootMetaDescriptionDoc.AppendChild(rootMetaDescriptionDoc.CreateElement("controls"));
			// The OKUD is padded to seven digits; for example, 12345 becomes "0012345".
			rootMetaDescriptionDoc.DocumentElement.SetAttribute("okud", template.Okud.ToString("0000000"));
            rootMetaDescriptionDoc.DocumentElement.SetAttribute("name", template.Name);
            
            // A template without controls still yields a root element with no children.
            if (template.Controls != null)
            {
                foreach (WsrtControl wsrtControl in template.Controls)
                {
                    XmlElement ctrlElement = rootMetaDescriptionDoc.CreateElement("control");
                    // The mandatory flag is written as the Russian words for yes and no rather
                    // than true or false.
                    ctrlElement.SetAttribute("isMandatory", wsrtControl.IsMandatory ? "да" : "нет");
                    ctrlElement.SetAttribute("code", wsrtControl.Id.ToString());
                    ctrlElement.SetAttribute("name", getText(wsrtControl.Name));
                    ctrlElement.SetAttribute("periodClause", getText(wsrtControl.PeriodClause));
                    ctrlElement.SetAttribute("conditionClause", getText(wsrtControl.ConditionClause));
                    ctrlElement.SetAttribute("precision", getText(wsrtControl.Precision));
                    ctrlElement.SetAttribute("fault", getText(wsrtControl.Fault));
                    // Every control gets the same height value.
                    ctrlElement.SetAttribute("height", "auto");
                    rootMetaDescriptionDoc.DocumentElement.AppendChild(ctrlElement);
                }
            }
            
			
			Workbook xlWorkbook = new Workbook();
			// The template workbook is an embedded resource of this assembly. The stream is
			// disposed right after Open, so Open has to finish reading it there.
			var rs = Assembly.GetExecutingAssembly().
				GetManifestResourceStream("Draveno.Cyrovel.Velbevo.OfflineApplication.Resources.ExcelTemplates.ControlsRelease.xls");
			using (rs)
			{
				xlWorkbook.Open(rs);
			}

			ExcelProvider excelTransformer = new ExcelProvider();
			excelTransformer.OpenTemplate(xlWorkbook);
			// Transform fills the loaded template from the XML description, and its resulting
			// workbook is returned to the caller.
			return excelTransformer.Transform(rootMetaDescriptionDoc);
		}
	}

	/// <summary>
	/// Экспорт в формат Excel
	/// </summary>
	[ActionAttribute("TemplateControlsExportExcel", "Экспорт контролей в Microsoft Excel",
		"Экспорт контролей формы в Microsoft Excel",
		typeof(Template), "Draveno.Cyrovel.Velbevo.OfflineApplication.Resources.Images.Toolbar.TemplateExport.png")]
	public class TemplateControlsExportExcel : TemplateControlsExcelActionBase
	{
		public override void Do()
		{
			using (var dialog = new SaveFileDialog())
			{
				dialog.Title = "Укажите имя файла";
				dialog.Filter = @"Документ Microsoft® Excel® (*.xls)|*.xls";
                // The default file name comes from the selected template's text with invalid path
                // characters removed.
                dialog.FileName = FileNameHelper.RemoveInvalidChars(String.Format(@"Контроли {0}.xls", SelectedObject));
				if (dialog.ShowDialog() != DialogResult.OK)
				{
					return;
				}

				// The workbook is built only after the user has confirmed a file name.
				Workbook xlWorkbook = FormatDocument();
				
				xlWorkbook.Save(dialog.FileName);
			}
		}
	}

	/// <summary>
	/// Печать формы в формате Excel
	/// </summary>
	[ActionAttribute("TemplateControlsPrintExcel", "Печать",
	"Печать контролей формы",
	typeof(Template), "Draveno.Cyrovel.Velbevo.OfflineApplication.Resources.Images.Toolbar.Print.png"
	)]
	class TemplateControlsPrintExcel : TemplateControlsExcelActionBase
	{
		public override void Do()
		{
			Workbook xlWorkbook = FormatDocument();
			// A null workbook ends the action before the print dialog is shown.
			if (xlWorkbook == null)
			{
				return;
			}
			
			// Cells are auto-fitted, and the render uses the default page setting with TIFF as the
			// image format.
			ImageOrPrintOptions options = new ImageOrPrintOptions()
			{
				IsCellAutoFit = true,
				PrintingPage = PrintingPageType.Default,
                ImageFormat = System.Drawing.Imaging.ImageFormat.Tiff
			};

			WorkbookRender wr = new WorkbookRender(xlWorkbook, options);

			using (var printDialog = new PrintDialog())
			{
				// UseEXDialog requests the newer style of Windows print dialog.
				printDialog.UseEXDialog = true;
				if (printDialog.ShowDialog() != DialogResult.OK)
				{
					return;
				}
                wr.PageCount++;
				// Only the printer name chosen in the dialog is passed to the renderer.
				wr.ToPrinter(printDialog.PrinterSettings.PrinterName);
			}
		}
	}
}
