/*
 * Checks the program start path and action lookup: Start must create the database file named in
 * the connection string and set the main window, whose menus, walked recursively by Collect, must
 * carry every registered action as an item Tag. Action lookup by id is checked for trimming, case,
 * unknown ids and null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Draveno.Cyrovel.Velbevo.OfflineApplication;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Actions.TemplateActions;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Model;
using Draveno.Cyrovel.Velbevo.OfflineApplication.UI.Windows;
using OfflineApplication.Business.Data;
using Xunit;

namespace OfflineApplication.Tests.App
{
    /// <summary>
    /// The program's start path on the embedded database in a temp folder (see TestProgram); shares the database
    /// collection with the database tests.
    /// </summary>
    [Collection("Database")]
    public class ProgramStartTests
    {
        [Fact]
        public void Start_CreatesDatabaseAndMainWindowWithEveryActionInItsMenu()
        {
            var form = TestProgram.Start();
            try
            {
                string connection = new FbClientInitializer().ConnectionString;
                // The file path is the first double-quoted part of the connection string, hence
                // index 1 after splitting on quotes.
                string file = connection.Split('"')[1];
                Assert.True(File.Exists(file), file);
                Assert.Same(form, Program.MainWindow);

                form.Show();
                // Pumps pending messages after Show, so the window has handled them before its
                // menu is read.
                Application.DoEvents();

                var menuActions = new List<object>();
                Collect(form.MainMenuStrip.Items, menuActions);
                var registered = ActionsManager.Instance.GetAllActions().ToList();
                Assert.NotEmpty(registered);
                // Only containment is checked, so the menu may also carry tags that are not
                // registered actions.
                foreach (var action in registered)
                {
                    Assert.Contains(action, menuActions);
                }
                var top = form.MainMenuStrip.Items.Cast<ToolStripItem>().Select(i => i.Text).ToList();
                Assert.Equal(new[] { "Файл", "Действия", "Вид", "Окно" }, top);
            }
            finally
            {
                TestProgram.Stop(form);
            }
        }

        /// <summary>
        /// Depth-first walk adding every non-null Tag; only ToolStripMenuItem has drop-downs, so
        /// other item kinds are not descended.
        /// </summary>
        private static void Collect(ToolStripItemCollection items, List<object> tags)
        {
            foreach (ToolStripItem item in items)
            {
                if (item.Tag != null)
                {
                    tags.Add(item.Tag);
                }
                var menu = item as ToolStripMenuItem;
                if (menu != null)
                {
                    Collect(menu.DropDownItems, tags);
                }
            }
        }

        [Fact]
        public void ActionsManager_FindsByIdIgnoringCaseAndSpaces_NullForUnknown()
        {
            // Lookup trims and ignores case, so the padded mixed-case id finds the same action as
            // "DeleteTemplate".
            Assert.IsType<DeleteTemplate>(ActionsManager.Instance["  deleteTEMPLATE "]);
            Assert.Same(ActionsManager.Instance["DeleteTemplate"], ActionsManager.Instance["deletetemplate"]);
            Assert.Null(ActionsManager.Instance["NoSuchAction"]);
            // A null id throws rather than returning null like an unknown id.
            Assert.Throws<NullReferenceException>(() => ActionsManager.Instance[null]);
        }
    }
}
