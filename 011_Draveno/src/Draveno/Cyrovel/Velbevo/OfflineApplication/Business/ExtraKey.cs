namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Business
{
	/// <summary>
	/// Дополнительный ключ шаблона
	/// </summary>
	public class ExtraKey : Model.DocumentObjectBase
	{
		#region Properties

		/// <summary>
		/// ID доп. ключа
		/// </summary>
		public virtual int ExtraKeyID { get; protected set; }

		/// <summary>
		/// Очередь
		/// </summary>
		public virtual int? OrderIndex { get; set; }

		/// <summary>
		/// Поле дополнительного ключа к form3
		/// </summary>
		public virtual string TitledFieldKey { get; set; }

		/// <summary>
		/// Значение дополнительного ключа (подпись значения выпадающего списка)
		/// </summary>
		public virtual string TitledFieldCaption { get; set; }

		/// <summary>
		/// Шаблон
		/// </summary>
		public Template Template { get; set; }

		#endregion

		#region Methods

		/// <summary>
		/// Получение по идентификатору.
		/// </summary>
		public static ExtraKey GetById(int id)
		{
			return Data.Database.Instance.Load<ExtraKey>(id);
		}

		#endregion

		public int TemplateId
		{
			get
			{
				if (Template != null)
					return Template.TemplateId;
				else
					return 0;
			}
		}

		public override string ToString()
		{
			return string.Format("<{0}>", TitledFieldCaption);
		}

		/// <summary>
		/// Two keys are equal when their TitledFieldKey matches; the ID and the template are not
		/// compared.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (obj == null || !(obj is ExtraKey))
			{
				return false;
			}
			return TitledFieldKey == ((ExtraKey)obj).TitledFieldKey;
		}

		public override int GetHashCode()
		{
			// A null TitledFieldKey hashes to zero, consistent with Equals.
			return TitledFieldKey == null ? 0 : TitledFieldKey.GetHashCode();
		}
	}
}
