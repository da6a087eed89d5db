using Draveno.Cyrovel.Velbevo.Reports;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Misc;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Model;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Business
{
	/// <summary>
	/// Список свойств для формы 
	/// </summary>
	public class ReportTitle : IDocumentObject
	{
		#region Properties

		/// <summary>
		/// Документ формы
		/// </summary>
		public ReportDocument Owner { get; set; }

		/// <summary>
		/// Коллекция значений свойств титульной части 
		/// </summary>
		public WsrTitleItemList Items { get; set; }
		#endregion

		#region IDocumentObject members

		#region Events

		/// <summary>
		/// Событие "объект был изменен"
		/// </summary>
		public event DocumentObjectChangedEventHandler Changed;

		/// <summary>
		/// Метод вызова события Changed
		/// </summary>
		protected void OnChanged()
		{
			if (Changed != null)
				Changed(this, new DocumentObjectChangedEventArgs());
		}

		/// <summary>
		/// Событие "объект был удален"
		/// </summary>
		public event DocumentObjectDeleteEventHandler Delete;

		/// <summary>
		/// Метод вызова события Delete
		/// </summary>
		protected void OnDelete()
		{
			if (Delete != null)
				Delete(this, new DocumentObjectDeleteEventArgs());
		}

		#endregion

		#endregion

		#region Methods

		/// <summary>
		/// Обновляет данные из формой
		/// </summary>
		internal void Save(WsrTitleItemList reportItemList)
		{
			// Only names that exist in both lists are copied; items with no match in
			// reportItemList are left as they are.
			foreach (WsrTitleItem newReportItem in Items)
			{
				WsrTitleItem reportItem = reportItemList.GetByName(newReportItem.Name);
				if (reportItem != null)
					reportItem.Value = newReportItem.Value;
			}
		}

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="owner">Заявка</param>
        internal ReportTitle(ReportDocument owner)
        {
            Owner = owner;
        }

		#endregion
	}
}
