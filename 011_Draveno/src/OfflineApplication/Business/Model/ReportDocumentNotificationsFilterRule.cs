using System;
using Draveno.Cyrovel.Velbevo.Reports;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Model;

namespace OfflineApplication.Business.Model
{
	/// <summary>
	/// Правило для фильтра документа формы
	/// </summary>
	public class ReportDocumentNotificationsFilterRule : IFilterRule<ReportDocument>
	{
		/// <summary>
		/// Sets whether the rule compares from the Value date. Validate does not read this flag.
		/// </summary>
		readonly bool _isFromComparison;

		/// <summary>
        /// Конструктор.
        /// </summary>
		public ReportDocumentNotificationsFilterRule(bool isFromComparison)
        {
			_isFromComparison = isFromComparison;
        }

		/// <summary>
		/// Значение для проверки
		/// </summary>
		DateTime _value;
		public DateTime Value
		{
			get
			{
				return _value;
			}
			set
			{
				if (_value != value)
				{
					_value = value;
					OnChanged();
				}
			}
		}

		/// <summary>
		/// Every document passes this rule whatever Value holds.
		/// </summary>
		public bool Validate(ReportDocument item)
		{
            return true;
		}

		public event EventHandler Changed;

		/// <summary>
		/// Метод-оповещение об изменениях в правиле
		/// </summary>
		protected void OnChanged()
		{
			if (Changed != null)
				Changed(this, new EventArgs());
		}
	}
}
