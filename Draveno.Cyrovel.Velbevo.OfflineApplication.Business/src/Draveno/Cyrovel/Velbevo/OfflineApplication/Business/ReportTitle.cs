/*
 * Holds the title items of a ReportDocument as a document object with Changed and Delete
 * notifications, and Save copies their values into another title item list.
 */
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Business;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Misc;
using Draveno.Cyrovel.Velbevo.Reports;
using ICSharpCode.SharpZipLib.Zip;
using Draveno.Cyrovel.Velbevo.Reports.Templates;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Business
{
    public class ReportTitle : Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Model.IDocumentObject
    {
        public ReportDocument Owner { get; set; }
        public WsrTitleItemList Items { get; set; }
        
        public event Draveno.Cyrovel.Velbevo.OfflineApplication.Model.DocumentObjectChangedEventHandler Changed;
        
        protected void OnChanged()
        {
            // Copying the delegate to a local first keeps a subscriber that leaves between the
            // check and the call from causing a null invocation.
            var handler = Changed;
            if (handler != null)
                handler(this, new Draveno.Cyrovel.Velbevo.OfflineApplication.Model.DocumentObjectChangedEventArgs());
        }
        
        public event Draveno.Cyrovel.Velbevo.OfflineApplication.Model.DocumentObjectDeleteEventHandler Delete;
        
        protected void OnDelete()
        {
            var handler = Delete;
            if (handler != null)
                handler(this, new Draveno.Cyrovel.Velbevo.OfflineApplication.Model.DocumentObjectDeleteEventArgs());
        }

        /// <summary>
        /// Values are matched by Name. An entry of Items with no entry of the same name in
        /// reportItemList is skipped, and target entries missing from Items keep their values. Only
        /// Value is copied, so if Items has two entries with one name, the later one wins.
        /// </summary>
        internal void Save(WsrTitleItemList reportItemList)
        {
            foreach (WsrTitleItem item in Items)
            {
                WsrTitleItem ri2 = reportItemList.GetByName(item.Name);
                if (ri2 != null)
                    ri2.Value = item.Value;
            }
        }

        internal ReportTitle(ReportDocument owner)
        {
            Owner = owner;
        }
    }
}
