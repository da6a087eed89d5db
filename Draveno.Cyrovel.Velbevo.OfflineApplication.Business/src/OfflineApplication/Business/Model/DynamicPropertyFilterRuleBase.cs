using System;
using System.Reflection.Emit;
using System.Text;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Model;

namespace OfflineApplication.Business.Model
{
	
	/// <summary>
	/// Reads the value at a dotted property path from each item through IL emitted once per rule,
	/// then passes it to ValidateValue.
	/// </summary>
	public abstract class DynamicPropertyFilterRuleBase<TItem, TValue> : IFilterRule<TItem>
	{
        public string PropertyName { get; private set; }

		// delegaet to represent 'method accessor'
		private delegate TValue GetPropertyMethodInvoker(TItem item);
		// reference to 'method accessor'
		private readonly DynamicMethod _method;
		private readonly GetPropertyMethodInvoker _getter;

		// protected constructor to restrict initializing this class without inheritance
		protected DynamicPropertyFilterRuleBase(string propertyPath)
		{
            // Kept as given, including the dots, for example "Owner.Name".
            PropertyName = propertyPath;
			// See documentation on the DynamicMethod constructor overload
			// http://msdn2.microsoft.com/en-us/library/system.reflection.emit.dynamicmethod.aspx
			_method = createDynamicGetterMethod(parseGetterString(propertyPath));
			// The getter is built in the constructor, so an invalid path fails when the rule is
			// created, not when it is applied.
			_getter = (GetPropertyMethodInvoker)_method.CreateDelegate(typeof(GetPropertyMethodInvoker));
		}

		/// <summary>
		/// Method splits this _path to components delimiterd by dot ('.')
		/// If _path is null or empty method throws ArgumentNullException.
		/// </summary>
		/// <returns>Array of parsed components delimited by dot ('.')</returns>
		private static String[] parseGetterString(String propertyPath)
		{
			// A null or empty path is rejected before any IL is emitted.
			if (string.IsNullOrEmpty(propertyPath))
			{
				throw new ArgumentNullException("propertyPath");
			}
			return propertyPath.Split('.');
		}

		/// <summary>
		/// Create body and il-code for 'method accessor'
		/// using method chain like:
		/// Property1.Property2.Property3
		/// </summary>
		/// <param name="properties">array components of access method</param>
		/// <returns>
		/// New 'method accessor' 
		/// with body corresponding to given methods chain
		/// </returns>
		private DynamicMethod createDynamicGetterMethod(string[] properties)
		{
			var methodName = new StringBuilder()
				.AppendFormat("DynamicGetter{0}", Guid.NewGuid().ToString("N"))
				.ToString();
			// The method is tied to the rule's runtime type. It takes a TItem and returns a
			// TValue.
			var dm = new DynamicMethod(methodName, typeof(TValue), new[] { typeof(TItem) }, GetType());
			var il = dm.GetILGenerator();

			System.Reflection.PropertyInfo pi;
			var type = typeof(TItem);

			// The item argument starts the chain, and each getter call replaces the stack top with
			// the next property value.
			il.Emit(OpCodes.Ldarg_0);
			foreach (var property in properties)
			{
				// GetProperty returns null for an unknown name, so pi.GetGetMethod() then throws
				// NullReferenceException. The last property's type must be TValue, because no
				// conversion is emitted.
				pi = type.GetProperty(property);
				il.EmitCall(OpCodes.Callvirt, pi.GetGetMethod(), null);
				type = pi.PropertyType;
			}
			il.Emit(OpCodes.Ret);

			return dm;
		}

        /// <summary>
        /// A null object at any step of the path causes a NullReferenceException here.
        /// </summary>
        public bool Validate(TItem item)
        {
        	return ValidateValue(_getter(item));
        }

		protected abstract bool ValidateValue(TValue value);
        
        public event EventHandler Changed;

        protected void OnChanged()
        {
            var handler = Changed;
            if(handler != null)
            {
                handler(this, System.EventArgs.Empty);
            }
        }
	}
}
