using System;

namespace Draveno.Cyrovel.Velbevo.Reports
{
	/// <summary>
	/// Исключительная ситуация, возникающая при попытке проверки корректности заполнения отчёта-ЭВФ в случае выявления некорректно заполненной ячейки этого отчёта
	/// </summary>
	public class WsrReportValidationError : ApplicationException
	{
		/// <summary>
		/// Ссылка на отчёт, вызывающий данную ошибку
		/// </summary>
		private WsrReport _report;

		/// <summary>
		/// Ссылка на объект, в котором была обнаружена ошибка (обычно WsrCell или WsrCellRow, иногда - WsrSection, WsrReport или WsrTemplate)
		/// </summary>
		private object _errorObject;
		
		/// <summary>
		/// Инициализация новой исключительной ситуации, возникающей при попытке проверки корректности заполнения отчёта-ЭВФ в случае выявления некорректно заполненной ячейки этого отчёта
		/// </summary>
		/// <param name="report">Ссылка на отчёт-ЭВФ, вызывающий данную ошибку</param>
		/// <param name="errorObject">Ссылка на объект, в котором была обнаружена ошибка (обычно WsrCell или WsrCellRow, иногда - WsrSection, WsrReport или WsrTemplate)</param>
		/// <param name="message">Текст сообщения об ошибке</param>
		internal WsrReportValidationError(WsrReport report, object errorObject, string message)
			: base(message)
		{
			// The report and failing object are stored for the handler; neither is checked for
			// null.
			_report = report;
			_errorObject = errorObject;
		}

		/// <summary>
		/// Инициализация новой исключительной ситуации, возникающей при попытке проверки корректности заполнения отчёта-ЭВФ в случае выявления некорректно заполненной ячейки этого отчёта
		/// </summary>
		/// <param name="report">Ссылка на отчёт-ЭВФ, вызывающий данную ошибку</param>
		/// <param name="errorObject">Ссылка на объект, в котором была обнаружена ошибка (обычно WsrCell или WsrCellRow, иногда - WsrSection, WsrReport или WsrTemplate)</param>
		/// <param name="message">Текст сообщения об ошибке</param>
		/// <param name="innerException">Исключительная ситуация, вызвавшая данную ошибку</param>
		internal WsrReportValidationError(WsrReport report, object errorObject, string message, Exception innerException)
			: base(message, innerException)
		{
			_report = report;
			_errorObject = errorObject;
		}

	}
}
