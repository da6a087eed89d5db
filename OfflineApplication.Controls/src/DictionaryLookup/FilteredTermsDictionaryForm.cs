/*
 * A selection form for the terms of one WsrSectionCol that shows each term's Id and Value and
 * returns the chosen term's Id. It starts from GetFilteredTerms(true) and replaces its data with
 * the column's FilteredTerms on each FilteredTermsChanged event.
 */
using System;
using System.Collections.Generic;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Data;
using Draveno.Cyrovel.Velbevo.Reports;
using Draveno.Cyrovel.Velbevo.Reports.Templates;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Controls.ReportEditor.DictionaryLookup
{
    public class FilteredTermsDictionaryForm:SelectFromDictionaryForm<WsrtDictionaryTerm>
    {
        private readonly WsrSectionCol _wsrCol;

        /// <summary>
        /// Maps term property names to the column captions shown in the form.
        /// </summary>
        private static readonly Dictionary<string, string> s_props = new Dictionary<string, string>
                                                                         {
                                                                             {"Id", "Код"}, {"Value", "Значение"}
                                                                         };

        public FilteredTermsDictionaryForm(WsrSectionCol col)
        {
            this._wsrCol = col;
            this.PropNames = s_props;
            SelectedDataMemder = "Id";
            this.DataSource = new InMemoryDataSource<WsrtDictionaryTerm>(_wsrCol.GetFilteredTerms(true), s_props);
            col.FilteredTermsChanged += new EventHandler(FilteredTermsChanged);
        }

        void FilteredTermsChanged(object sender, EventArgs e)
        {
            this.DataSource = new InMemoryDataSource<WsrtDictionaryTerm>(_wsrCol.FilteredTerms, s_props);
        }
    }

}
