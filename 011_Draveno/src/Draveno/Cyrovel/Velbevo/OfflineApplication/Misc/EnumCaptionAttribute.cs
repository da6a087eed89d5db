/*
 * Attaches a display text, UiText, to an enum type or an enum member, at most one per target.
 */
using System;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Misc
{
    [AttributeUsage(AttributeTargets.Enum | AttributeTargets.Field, AllowMultiple = false)]
    public class EnumCaptionAttribute : Attribute
    {
        public string UiText { get; set; }

        public EnumCaptionAttribute(string uiText)
        {
            UiText=uiText;
        }
    }
}
