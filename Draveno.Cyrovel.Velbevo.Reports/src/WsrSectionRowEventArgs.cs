using System;

namespace Draveno.Cyrovel.Velbevo.Reports
{
	/// <summary>
	/// Параметры события, вызываемого при модификации строки отчёта-ЭВФ
	/// </summary>
	public class WsrSectionRowEventArgs : EventArgs
	{
		/// <summary>
		/// Изменённая строка отчёта-ЭВФ
		/// </summary>
		private WsrSectionRow _row;
		
		/// <summary>
		/// Изменённая строка отчёта-ЭВФ
		/// </summary>
		public WsrSectionRow Row
		{
			get { return _row; }
		}

		/// <summary>
		/// Инициализация параметров события, вызываемого при модификации строки отчёта-ЭВФ
		/// </summary>
		/// <param name="row">Изменённая строка отчёта-ЭВФ</param>
		public WsrSectionRowEventArgs(WsrSectionRow row)
		{
			// The row reference is kept as given; a null row is not rejected.
			_row = row;
		}
	}
}
