using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Actions;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Model;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.UI.MasterDetail
{
	/// <summary>
	/// Параметры события SelectedItemsChanged главного компонента.
	/// </summary>
	public class MasterSelectedItemsChangedEventArgs : EventArgs
	{
		/// <summary>
		/// Выбранные элементы
		/// </summary>
		public IEnumerable<IDocumentObject> SelectedItems { get; private set; }

		/// <summary>
		/// Конструктор
		/// </summary>
		/// <param name="selectedObjects">Выбранные элементы</param>
		public MasterSelectedItemsChangedEventArgs( IEnumerable<IDocumentObject> selectedObjects )
		{
			// The sequence is kept as passed, not copied, so handlers see any later changes made
			// to it.
			SelectedItems = selectedObjects;
		}
	}
}
