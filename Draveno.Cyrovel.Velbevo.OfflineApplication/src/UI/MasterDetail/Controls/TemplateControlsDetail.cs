/*
 * A TemplateControl exposed as a detail view: it returns itself as the view control and shows a
 * fixed caption. It also offers two toolbar actions taken from the shared action registry, and
 * Document reads and sets the base control's document object.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Actions.TemplateActions;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Model;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Model;
using Draveno.Cyrovel.Velbevo.OfflineApplication.UI.ViewControls;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.UI.MasterDetail.Controls
{
    /// <summary>
    /// Вью с контролями конкретной формы.
    /// </summary>
    public class TemplateControlsDetail : TemplateControl, IDetailView
    {      
        public TemplateControlsDetail()
            : base()
        {           
            // Actions are looked up by their registered name. An unknown name gives null, which
            // the cast passes into the list, while an action of another type throws
            // InvalidCastException. The toolbar holds the same shared instances that the registry
            // holds.
            TemplateControlsExportExcel templateControlsExportExcelAction = (TemplateControlsExportExcel)ActionsManager.Instance["TemplateControlsExportExcel"];
            TemplateControlsPrintExcel templateControlsPrintExcelAction = (TemplateControlsPrintExcel)ActionsManager.Instance["TemplateControlsPrintExcel"];
            _toolbarActions.Add(templateControlsExportExcelAction);
            _toolbarActions.Add(templateControlsPrintExcelAction);
        }

        #region IDetailView Members

        public Control DetailViewControl
        {
            get { return this; }
        }

        public string DetailName
        {
            get { return "Контроли"; }
        }

        /// <summary>
        /// Field initializers run before any constructor body, so this list already exists when the
        /// constructor adds the actions.
        /// </summary>
        private readonly List<IApplicationAction> _toolbarActions = new List<IApplicationAction>();
        public IEnumerable<IApplicationAction> ToolbarActions
        {
            get
            {
                return _toolbarActions; 
            }
        }

        public IDocumentObject Document
        {
            get { return DocumentObject; }
            set { SetDocumentObject(value); }
        }
        
        public bool IsVisible
        {
            get { return true; }
        }

        public event EventHandler<DocumentObjectChangedEventArgs> Changed;

        #endregion
    }
}
