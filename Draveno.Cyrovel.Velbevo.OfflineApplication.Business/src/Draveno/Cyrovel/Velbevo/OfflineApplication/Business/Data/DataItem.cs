/*
 * Pairs a data object with the text values of its fields, which the data sources search when
 * filtering and show as a row.
 */
using System.Collections.Generic;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Data
{
    public class DataItem<TObject>
    {
        public TObject DataObject;

        public List<string> FieldValues { get; set; }

        public DataItem()
        {
            FieldValues = new List<string>();
        }

        public DataItem(TObject dataObject)
        {
            DataObject = dataObject;
            FieldValues = new List<string>();
        }
    }
}
