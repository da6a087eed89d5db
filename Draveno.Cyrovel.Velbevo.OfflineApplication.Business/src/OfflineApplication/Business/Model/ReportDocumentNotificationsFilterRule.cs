/*
 * Implements IFilterRule for ReportDocument around a DateTime Value. Callers set Value, and any
 * Changed subscribers are notified through OnChanged.
 */
using System;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Business;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Model;

namespace OfflineApplication.Business.Model
{
    /// <summary>
    /// This rule accepts every document whatever Value holds. It only raises Changed when Value
    /// changes.
    /// </summary>
    public class ReportDocumentNotificationsFilterRule : IFilterRule<ReportDocument>
    {
        public System.DateTime Value {
            get{ return _value; }
            set
            {
                // The inequality check keeps repeated assignments quiet: setting the same date
                // twice raises Changed once, on the first change.
                if (_value != value)
                {
                    _value = value;
                    OnChanged();
                }
            }
        }

        public bool Validate(ReportDocument item)
        {
            return true;
        }

        public event EventHandler Changed;

        protected void OnChanged()
        {
            // Copying the delegate to a local means that if the last subscriber detaches between
            // the null check and the call, the invocation still uses a non-null handler.
            var handler = Changed;
            if (handler != null)
            {
                handler(this, new EventArgs());
            }
        }

        private DateTime _value;
        private readonly bool _isFromComparison;

        public ReportDocumentNotificationsFilterRule(bool isFromComparison)
        {
            _isFromComparison = isFromComparison;
        }
    }
}
