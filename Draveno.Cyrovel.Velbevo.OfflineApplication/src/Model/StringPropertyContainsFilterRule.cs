/*
 * Filter rule that matches items whose named string property contains Value, ignoring letter case.
 */
using System;
using OfflineApplication.Business.Model;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Model
{
    public class StringPropertyContainsFilterRule<TItem> : DynamicPropertyFilterRuleBase<TItem, string>
    {
        private string _value;
        public string Value
        {
            get { return _value; }
            set
            {
                // The comparison is against the stored lower-case text, so assigning the same text
                // in different letter case still raises OnChanged.
                if (_value != value)
                {
                    _value = value == null ? null : value.ToLower();
                    OnChanged();
                }
                _value = value == null ? null : value.ToLower();
            }
        }        

        protected override bool ValidateValue(string value)
        {
            // Value is stored in lower case, so only the property value needs lowering: "ABC-12"
            // contains "c-1". A null Value matches only null properties.
            return Value == null ? value == null : value != null && value.ToLower().Contains(Value);
        }

        public StringPropertyContainsFilterRule(string propertyName, string value)
            : base(propertyName)
        {
            Value = value == null ? null : value.ToLower();
        }
    }
}
