/*
 * Shows a report's processing protocols newest first and links the list's selection to the
 * ViewProtocol action. GetRows refills _protocols in display order, and the selection handler maps
 * the selected row index back into that list, so the two orders must match. Selecting a row gives
 * the action its protocol and rechecks availability. Double-clicking runs the action, which is
 * also offered on the panel toolbar.
 */
using System.Collections.Generic;
using System.Linq;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Actions.MasterDetail;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Actions.ProtocolActions;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Business;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Business.Protocols;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Misc;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Model;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Model.ViewModel;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.UI.MasterDetail.Controls
{
    /// <summary>
    /// Протоколы обработки отчёта; выбранный протокол открывает действие "Просмотр информации о протоколе"
    /// </summary>
    public class ReportDocumentProtocolsDetail : ReportDocumentDetailBase
    {
        /// <summary>
        /// Taken from the ActionsManager registry by key and cast. The cast throws if the action
        /// registered under that key is not a ViewProtocol.
        /// </summary>
        private readonly ViewProtocol _viewProtocol = (ViewProtocol)ActionsManager.Instance["ViewProtocol"];
        /// <summary>
        /// Protocols in the order shown: row i of _list corresponds to _protocols[i].
        /// </summary>
        private readonly List<ProtocolEntity> _protocols = new List<ProtocolEntity>();

        public ReportDocumentProtocolsDetail()
            : base("Дата загрузки", "Статус", "Файл отчёта", "Сообщение")
        {
            _list.SelectedIndexChanged += (sender, e) =>
            {
                // With no selection the action loses its protocol. Otherwise only the first
                // selected row is used, even when several rows are selected.
                _viewProtocol.Protocol = _list.SelectedIndices.Count == 0
                    ? null
                    : new ProtocolViewModel(_protocols[_list.SelectedIndices[0]]);
                // Rechecks availability with a new context that has no properties set. The
                // resulting CanDo gates the double-click handler below.
                _viewProtocol.CheckCanDo(new MasterDetailActionContext());
            };
            _list.DoubleClick += (sender, e) =>
            {
                // A double-click runs the action only if the most recent check allowed it.
                if (_viewProtocol.CanDo)
                {
                    _viewProtocol.Do();
                }
            };
        }

        public override string DetailName
        {
            get { return "Протоколы"; }
        }

        public override IEnumerable<IApplicationAction> ToolbarActions
        {
            get { return new IApplicationAction[] { _viewProtocol }; }
        }

        protected override IEnumerable<string[]> GetRows(ReportDocument report)
        {
            // Cleared before refilling so that protocols from a previously shown report never line
            // up with the new rows.
            _protocols.Clear();
            if (report.Protocols != null)
            {
                _protocols.AddRange(report.Protocols.OrderByDescending(p => p.LoadDate));
            }
            // Rows are projected from _protocols itself, so row order and the index lookup in the
            // selection handler stay in step.
            return _protocols.Select(p => new[]
            {
                p.LoadDate.ToString("dd.MM.yyyy HH:mm"), p.Status.GetUiText(), p.ReportFileName, p.Message
            });
        }
    }
}
