/*
 * Gives domain objects an integer Id that only subclasses may set.
 */
using System;

using JetBrains.Annotations;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Model
{
	[PublicAPI]
	public abstract class DomainObject
	{
		public Int32 Id
		{
			get; 
			protected set;
		}
	}
}
