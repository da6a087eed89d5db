using System.Xml.Linq;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.UI.Menu
{
    /// <summary>
    /// Пункт меню из XML-описания (элемент item с атрибутами action и separatorAfter)
    /// </summary>
    public class MenuXmlItem : MenuItemDescription
    {
        public MenuXmlItem(XElement element)
        {
            Action = (string)element.Attribute("action");
            SeparatorAfter = (bool?)element.Attribute("separatorAfter") ?? false;
        }
    }
}
