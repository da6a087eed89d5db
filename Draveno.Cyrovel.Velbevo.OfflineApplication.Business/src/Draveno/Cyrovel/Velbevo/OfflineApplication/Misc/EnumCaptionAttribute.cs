/*
 * An attribute holding one UI caption string, which can be applied once to an enum type or to a
 * field such as an enum member.
 */
using System;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Misc
{
    [AttributeUsageAttribute(AttributeTargets.Enum | AttributeTargets.Field, AllowMultiple = false)]
    public class EnumCaptionAttribute : Attribute
    {
        public string UiText { get; set; }
        public EnumCaptionAttribute(string uiText)
        {
            UiText = uiText;
        }
    }
}
