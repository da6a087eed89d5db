/*
 * Base detail panel that fills a ListView from the selected report. Subclasses pass column
 * captions to the constructor and supply rows through GetRows. Setting Document clears the list
 * and, when the document is a ReportDocument, adds one list item per string array that GetRows
 * returns.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Business;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Model;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Model;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.UI.MasterDetail.Controls
{
    /// <summary>
    /// Панель деталей выделенного отчёта: таблица строк, заполняемая по отчёту
    /// </summary>
    public abstract class ReportDocumentDetailBase : UserControl, IDetailView
    {
        private IDocumentObject _document;

        protected readonly ListView _list = new ListView
        {
            Dock = DockStyle.Fill,
            View = View.Details,
            FullRowSelect = true,
            HideSelection = false
        };

        protected ReportDocumentDetailBase(params string[] columns)
        {
            foreach (string column in columns)
            {
                // Each caption becomes a 150-pixel column.
                _list.Columns.Add(column, 150);
            }
            Controls.Add(_list);
        }

        /// <summary>
        /// Строки панели для отчёта
        /// </summary>
        protected abstract IEnumerable<string[]> GetRows(ReportDocument report);

        #region IDetailView

        public Control DetailViewControl
        {
            get { return this; }
        }

        public abstract string DetailName { get; }

        public virtual IEnumerable<IApplicationAction> ToolbarActions
        {
            // Returns a new empty array on each read, so by default no toolbar buttons are built
            // for this panel.
            get { return new IApplicationAction[0]; }
        }

        public IDocumentObject Document
        {
            get { return _document; }
            set
            {
                _document = value;
                // BeginUpdate and EndUpdate hold repainting until all rows are in.
                _list.BeginUpdate();
                _list.Items.Clear();
                // Null and non-report documents leave the list empty.
                var report = value as ReportDocument;
                if (report != null)
                {
                    foreach (string[] row in GetRows(report))
                    {
                        _list.Items.Add(new ListViewItem(row));
                    }
                }
                _list.EndUpdate();
            }
        }

        public bool IsVisible
        {
            // Always true, so the grid control always builds a tab for this panel and always
            // passes it the selected document.
            get { return true; }
        }

        public event EventHandler<DocumentObjectChangedEventArgs> Changed;

        #endregion
    }
}
