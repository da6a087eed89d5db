/*
 * Base for filter rules that read a property of an item, possibly through a dotted path such as
 * "Organization.Okpo", and pass the value to a subclass check. The path is compiled once in the
 * constructor into a DynamicMethod bound to a typed delegate, so Validate only calls that delegate
 * and then ValidateValue. Subclasses raise Changed through OnChanged.
 */
using System;
using System.Reflection.Emit;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Model;
using OfflineApplication.Business.Misc;

namespace OfflineApplication.Business.Model
{
    public abstract class DynamicPropertyFilterRuleBase<TItem, TValue> : IFilterRule<TItem>
    {
        public string PropertyName { get; private set; }
        private delegate TValue GetPropertyMethodInvoker(TItem item);

        private readonly DynamicMethod _method;
        private readonly GetPropertyMethodInvoker _getter;


        #region IFilterRule<TItem> Members

        public bool Validate(TItem item)
        {
            return ValidateValue(_getter(item));
        }

        #endregion

        #region INotifyChanged Members

        public event EventHandler Changed;

        #endregion

        protected abstract bool ValidateValue(TValue value);

        protected void OnChanged()
        {
            // The handler is copied to a local so one removed on another thread cannot leave a
            // null delegate between the check and the call.
            EventHandler changed = Changed;
            if (changed != null)
            {
                changed(this, EventArgs.Empty);
            }
        }

        protected DynamicPropertyFilterRuleBase(string propertyPath)
        {
            PropertyName = propertyPath;
            _method = createDynamicGetterMethod(parseGetterString(propertyPath));
            _getter = (GetPropertyMethodInvoker)_method.CreateDelegate(typeof(GetPropertyMethodInvoker));
        }

        private static string[] parseGetterString(string propertyPath)
        {
            // An empty path is also rejected with ArgumentNullException.
            if (string.IsNullOrEmpty(propertyPath))
            {
                throw new ArgumentNullException("propertyPath");
            }
            return propertyPath.Split('.');
        }

        private DynamicMethod createDynamicGetterMethod(string[] properties)
        {
            string dynamicMethodName = string.Format("DynamicGetter{0}", Guid.NewGuid().ToString("N"));
            Type returnType = typeof(TValue);
            DynamicMethod method = new DynamicMethod(dynamicMethodName, returnType, new Type[] { typeof(TItem) }, GetType());
            ILGenerator il = method.GetILGenerator();
            Type callType = typeof(TItem);
            // Loads the item, calls each property getter in turn with every result as the target
            // of the next, then returns, so "A.B" reads item.A.B. A name with no public property
            // on the current type fails here, and a null link in the chain throws when Validate
            // runs.
            il.Emit(OpCodes.Ldarg_0);
            foreach (string propertyName in properties)
            {
                System.Reflection.PropertyInfo propInfo = callType.GetProperty(propertyName);
                il.EmitCall(OpCodes.Callvirt, propInfo.GetGetMethod(), null);
                callType = propInfo.PropertyType;
            }
            il.Emit(OpCodes.Ret);
            return method;
        }
    }
}
