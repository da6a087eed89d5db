namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Model
{
	/// <summary>
	/// Аргументы события документа с возможностью отмены удаления
	/// </summary>
	public class DocumentObjectCancelEventArgs : DocumentObjectEventArgs
	{
		/// <summary>
		/// Отменить или нет удаление документа
		/// </summary>
		bool _cancel;
		/// <summary>
		/// A handler sets this to true to cancel the deletion.
		/// </summary>
		public bool Cancel
		{
			get { return _cancel; }
			set { _cancel = value; }
		}

		/// <summary>
		/// Конструктор
		/// </summary>
		/// <param name="obj">Объект</param>
		public DocumentObjectCancelEventArgs(IDocumentObject obj, bool cancel)
			: base(obj)
		{
			_cancel = cancel;
		}
	}
}
