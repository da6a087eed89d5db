/*
 * Maps each of the six listed ReportState values to its display name, for example Saved to
 * "Черновик"; any other value throws ArgumentOutOfRangeException.
 */
using System;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business;

namespace OfflineApplication.Business.Misc
{
	public static class ReportStateFormatter
	{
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
				case ReportState.Ok:
					return "Принят";
				case ReportState.Error:
					return "На доработке";
				case ReportState.Obsolete:
					return "Архивный";
				default:
					throw new ArgumentOutOfRangeException("state");
			}
		}
	}
}
