using Draveno.Cyrovel.Velbevo.Reports;
using Draveno.Cyrovel.Velbevo.Reports.Templates;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Model;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Business
{
	/// <summary>
	/// Класс, реализующий секции отчета
	/// </summary>
	public class ReportSection : IDocumentObject
	{
		/// <summary>
		/// Документ, которому принадлежит секция
		/// </summary>
		public ReportDocument Owner { get; set; }

		/// <summary>
		/// Секция автоформы отчета
		/// </summary>
		public WsrSection Section { get; set; }

        /// <summary>
        /// Возвращает список столбцов секции
        /// </summary>
        public WsrtSectionColumnList TemplateColumns
        {
            // Reads through Section and its TemplateSection, so both must be non-null or this
            // throws NullReferenceException.
            get { return Section.TemplateSection.Columns; }
        }

		/// <summary>
		/// Возвращает список строк секции
		/// </summary>
		public WsrtSectionRowList TemplateRows
		{
			get { return Section.TemplateSection.Rows; }
		}

        #region События
        public event DocumentObjectChangedEventHandler Changed;
        protected void OnChanged()
        {
            // With no subscribers the event is null, so raising it does nothing.
            if (Changed != null)
                Changed(this, new DocumentObjectChangedEventArgs());
        }

        public event DocumentObjectDeleteEventHandler Delete;
        protected void OnDelete()
        {
            // Fires with fresh empty arguments; nothing happens without subscribers.
            if (Delete != null)
                Delete(this, new DocumentObjectDeleteEventArgs());
        }
        #endregion

        /// <summary>
        /// Internal, so sections are created only within this assembly; Section is not set here and
        /// must be assigned before TemplateColumns or TemplateRows are read.
        /// </summary>
        internal ReportSection(ReportDocument owner)
        {
            Owner = owner;
        }
	}
}
