/*
 * Reads a menu description from an XML file embedded in this assembly and keeps only items whose
 * action is known to ActionsManager. ReadMenuStructure builds the resource name from the menu
 * name. It then turns each "item" element of the root into a MenuXmlItem in document order and
 * exposes the kept items through Items.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml.Linq;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Model;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.UI.Menu
{
    /// <summary>
    /// Меню, описанное в XML-ресурсе программы (Resources/Menu/имя.xml)
    /// </summary>
    public class MenuXml
    {
        /// <summary>
        /// Example: menu name "TemplateToolbarMenu" gives the resource name ending in
        /// ".Resources.Menu.TemplateToolbarMenu.xml". Manifest resource names are matched
        /// case-sensitively.
        /// </summary>
        private const string RESOURCE_FORMAT = "Draveno.Cyrovel.Velbevo.OfflineApplication.Resources.Menu.{0}.xml";

        private readonly List<MenuXmlItem> _items = new List<MenuXmlItem>();

        /// <summary>
        /// Пункты меню, действия которых есть в программе
        /// </summary>
        public IList<MenuXmlItem> Items
        {
            get { return _items; }
        }

        /// <summary>
        /// Прочитать меню из ресурса; пункт с незарегистрированным действием пропускается
        /// </summary>
        public static MenuXml ReadMenuStructure(string menuName)
        {
            var menu = new MenuXml();
            string resourceName = string.Format(RESOURCE_FORMAT, menuName);
            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName))
            {
                if (stream == null)
                {
                    // An unknown menu name fails with the resource name attached rather than
                    // producing an empty menu.
                    throw new FileNotFoundException("Не найдено описание меню", resourceName);
                }
                foreach (XElement element in XDocument.Load(stream).Root.Elements("item"))
                {
                    var item = new MenuXmlItem(element);
                    // Items for which the registry returns null are left out without an error, so
                    // the XML can list more actions than are registered.
                    if (ActionsManager.Instance[item.Action] != null)
                    {
                        menu._items.Add(item);
                    }
                }
            }
            return menu;
        }
    }
}
