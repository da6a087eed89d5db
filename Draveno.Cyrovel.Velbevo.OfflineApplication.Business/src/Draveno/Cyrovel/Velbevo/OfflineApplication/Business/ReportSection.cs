/*
 * Wraps one WsrSection of a ReportDocument as a document object that raises Changed and Delete
 * notifications to its subscribers. The template column and row lists are not stored here; they
 * are read through Section on every access.
 */
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Business;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Misc;
using Draveno.Cyrovel.Velbevo.Reports;
using ICSharpCode.SharpZipLib.Zip;
using Draveno.Cyrovel.Velbevo.Reports.Templates;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Business
{
    public class ReportSection : Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Model.IDocumentObject
    {
        public ReportDocument Owner { get; set; }
        public WsrSection Section { get; set; }
        /// <summary>
        /// Both template lists go through Section.TemplateSection each time, so Section must be
        /// assigned before either is read.
        /// </summary>
        public WsrtSectionColumnList TemplateColumns { get { return Section.TemplateSection.Columns; } }
        public WsrtSectionRowList TemplateRows { get { return Section.TemplateSection.Rows; } }        

        public event Draveno.Cyrovel.Velbevo.OfflineApplication.Model.DocumentObjectChangedEventHandler Changed;

        protected void OnChanged()
        {
            // Copying the delegate to a local before the null check means a subscriber that leaves
            // between the check and the call cannot cause a null invocation.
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
        /// Only code in the same assembly can create a section, and Section stays null until it is
        /// set through its property.
        /// </summary>
        internal ReportSection(ReportDocument owner)
        {
            Owner = owner;
        }
    }
}
