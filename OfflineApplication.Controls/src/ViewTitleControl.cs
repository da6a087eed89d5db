/*
 * Shows a report's title items read-only in a one-column grid, with each item's template name in
 * the row header and its normalized value in the cell. SetDocument rebuilds the grid from the
 * document and fits the rows to their content; SetWidth applies the fixed header width again and
 * gives the rest to the value column.
 */
using System;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Business;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Helpers.String;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Controls.ReportEditor
{
    public class ViewTitleControl : ReportEditorBaseControl
    {
        public ViewTitleControl()
        {
            ColumnHeaderRowCount = 1;
            ColumnHeaderAutoText = HeaderAutoText.Blank;
            ColumnHeader.Cells[0, 0].Text = @"Значение";
            ColumnHeader.DefaultStyleName = "Header";

            FullSectionName = SheetName = "Общая информация";
            DefaultStyleName = "Standard";

            NamedStyles.Find("Standard").HorizontalAlignment = CellHorizontalAlignment.Left;
        }

        public override void SetDocument(ReportDocument doc)
        {
            try
            {
                // A null document, a missing title list or any exception while reading them leaves
                // the grid as it was.
                if (doc == null || doc.WsrBody.TitleItems == null)
                {
                    return;
                }
            }
            catch (Exception)
            {
                return;
            }

            var title = doc.WsrBody.TitleItems;

            RowHeader.Columns[0].Width = 250;
            // The row header gets a fixed 250, and the value column gets the spread width minus
            // that and 5 more.
            Columns[0].Width = FpSpread.Width - 255;

            ColumnHeader.Cells[0, 0].Text = @"Значение";

            RowCount = doc.Title.Items.Count;
            ColumnCount = 1;

            // The column's TextCellType makes every value cell read-only.
            Columns[0].CellType = new TextCellType() {ReadOnly = true};
            
            // заполнение
            for (int i = 0; i < title.Count; i++)
            {
                var itm = title[i];

                RowHeader.Cells[i, 0].Text = itm.TemplateTitleItem == null ? "неизвестное поле" : itm.TemplateTitleItem.Name;
                RowHeader.Cells[i, 0].BackColor = _headerCellColor;
                RowHeader.Cells[i, 0].HorizontalAlignment = CellHorizontalAlignment.Left;

                // Values pass through NormalizeString before they are shown.
                Cells[i, 0].Value = itm.Value.NormalizeString();
                Cells[i, 0].HorizontalAlignment = CellHorizontalAlignment.Left;
            }

            foreach (Row row in Rows)
            {
                row.Height = row.GetPreferredHeight();
            }
        }

        public void SetWidth()
        {
            RowHeader.Columns[0].Width=250;
            // Unlike SetDocument, this keeps the value column at least 10 wide, so a narrow spread
            // can't make it negative.
            Columns[0].Width = Math.Max(10, FpSpread.Width - 255);
        }
    }
}
