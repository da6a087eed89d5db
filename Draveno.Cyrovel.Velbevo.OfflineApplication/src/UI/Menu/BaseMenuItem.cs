/*
 * Binds a menu or toolbar item to an application action. Bind copies text, tooltip and image from
 * the action's attribute, stores the action in Tag, mirrors CanDo into Enabled and runs the action
 * on click. The image comes from a resource embedded in this assembly.
 */
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Model;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.UI.Menu
{
    /// <summary>
    /// Пункт меню действия: заголовок, подсказка и картинка из атрибута действия, доступность - по CanDo
    /// </summary>
    public class BaseMenuItem : ToolStripMenuItem
    {
        public BaseMenuItem(IApplicationAction action)
        {
            Bind(this, action);
        }

        /// <summary>
        /// Связать элемент меню или панели инструментов с действием
        /// </summary>
        public static void Bind(ToolStripItem item, IApplicationAction action)
        {
            item.Text = action.ActionAttribute.Text;
            item.ToolTipText = action.ActionAttribute.ToolTip;
            item.Image = LoadImage(action.ActionAttribute.ImagePath);
            item.Tag = action;
            item.Enabled = action.CanDo;
            // CanDoChanged can fire on a non-UI thread. When the owning strip has a handle and
            // needs invoking, the update is queued to its thread. Without an owner or handle,
            // Enabled is set directly.
            action.CanDoChanged += (sender, e) =>
            {
                var owner = item.Owner;
                if (owner != null && owner.IsHandleCreated && owner.InvokeRequired)
                {
                    owner.BeginInvoke(new MethodInvoker(() => item.Enabled = action.CanDo));
                }
                else
                {
                    item.Enabled = action.CanDo;
                }
            };
            // The click handler does not check CanDo itself. A disabled ToolStripItem raises no
            // Click, and that is what gates the action.
            item.Click += (sender, e) => action.Do();
        }

        /// <summary>
        /// Картинка из ресурсов программы (null - картинки нет)
        /// </summary>
        private static Image LoadImage(string resourceName)
        {
            if (string.IsNullOrEmpty(resourceName))
            {
                return null;
            }
            Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName);
            // A missing resource gives null, meaning an item with no picture, instead of an
            // exception.
            return stream == null ? null : Image.FromStream(stream);
        }
    }
}
