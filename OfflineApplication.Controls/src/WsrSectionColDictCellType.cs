/*
 * Dictionary cell type for a report section column, whose lookup popup is a terms form filtered by
 * that column.
 */
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Data;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Controls.ReportEditor.DictionaryLookup;
using Draveno.Cyrovel.Velbevo.Reports;
using Draveno.Cyrovel.Velbevo.Reports.Templates;
using FarPoint.Win.Spread.CellType;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Controls.ReportEditor
{
    public class WsrSectionColDictCellType : DictionaryCellType<WsrtDictionaryTerm>
    {
        private readonly WsrSectionCol _sectionCol;

        public WsrSectionColDictCellType(WsrSectionCol col) 
        {
            _sectionCol = col;
        }

        protected override SelectFromDictionaryForm<WsrtDictionaryTerm> CreateSubEditor()
        {
            // Each popup is built with the column stored by the constructor.
            return new FilteredTermsDictionaryForm(_sectionCol);
        }
    }
}
