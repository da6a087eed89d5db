/*
 * Maps report states to fixed Russian display labels through one stateless static switch, so it
 * can be called from anywhere without setup.
 */
using System;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Business;

namespace OfflineApplication.Business.Misc
{
    public static class ReportStateFormatter
    {
        /// <summary>
        /// Gives the Russian display name of a report state. Any state not listed throws
        /// ArgumentOutOfRangeException, so new states need a case here.
        /// </summary>
        public static string GetReportStateName(ReportState state)
        {
            switch (state)
            {
                case ReportState.Saved:
                    return "Черновик";
                case ReportState.Signed:
                    return "Подписан";
                case ReportState.Sent:
                    return "Отправлен";
                // Ok and Warning both read as accepted; the Warning label adds that warnings came
                // with the acceptance.
                case ReportState.Ok:
                    return "Принят";
                case ReportState.Error:
                    return "На доработке";
                case ReportState.Obsolete:
                    return "Архивный";
                case ReportState.UnloadToXML:
                    return "Выгружен в xml";
                case ReportState.Rejected:
                    return "Отклонен";
                case ReportState.Warning:
                    return "Принят с предупреждениями";
                case ReportState.CompletedDifferentMethod:
                    return "Сдан другим способом";
                // Any integer cast to ReportState that matches no case lands here too, so the
                // caller gets an exception rather than an empty label.
                default:
                    throw new ArgumentOutOfRangeException("state");
            }
        }
    }
}
