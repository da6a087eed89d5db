/*
 * Base for persistable document objects that raise events. Save stores the object through the
 * given NHibernate session and then raises Changed. OnDelete, callable only inside this assembly,
 * raises Delete.
 */
using JetBrains.Annotations;

using Draveno.Cyrovel.Velbevo.OfflineApplication.Model;

using NHibernate;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Model
{
	[PublicAPI]
	public abstract class DocumentObjectBase : DomainObject, IDocumentObject
	{
		public virtual void Save(ISession session)
		{
            session.Save(this);
			this.InvokeChanged(new DocumentObjectChangedEventArgs());
		}

		#region Событие Changed

		public event DocumentObjectChangedEventHandler Changed;

		protected void InvokeChanged(DocumentObjectChangedEventArgs e)
		{
			// The delegate is copied to a local, so an unsubscribe between the null check and the
			// call cannot leave it null.
			DocumentObjectChangedEventHandler handler = this.Changed;

			if (null != handler)
			{
				handler(this, e);
			}
		}

		#endregion // Событие Changed

		#region Событие Delete

		public event DocumentObjectDeleteEventHandler Delete;

		internal void OnDelete()
		{
			DocumentObjectDeleteEventHandler handler = this.Delete;

			if (null != handler)
			{
				handler(this, new DocumentObjectDeleteEventArgs());
			}
		}

		#endregion // Событие Delete
	}
}
