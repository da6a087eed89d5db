/*
 * Checks that what a test page reports as selected or checked reaches the program's selection and
 * the CanDo of the registered template actions. For ShowPage, the test swaps its own page into the
 * Templates page factory, then puts the real factory back. It then steps through four states: a
 * current template selected, an archived one selected, both checked, and everything cleared.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Draveno.Cyrovel.Velbevo.OfflineApplication;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Actions.MasterDetail;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Actions.TemplateActions;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Business;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Data;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Model;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Misc;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Model;
using Draveno.Cyrovel.Velbevo.OfflineApplication.UI.MasterDetail;
using Xunit;

namespace OfflineApplication.Tests.App
{
    /// <summary>
    /// Selection on a page of the main window reaches the program's selection and each action's CanDo
    /// (with the other tests that drive the shared actions and pages, one at a time).
    /// </summary>
    [Collection("Database")]
    public class ActionSelectionTests
    {
        /// <summary>
        /// Looks an action up in the shared ActionsManager by its registered id; one id is in
        /// Russian ("Обновить") and is used as it stands.
        /// </summary>
        private static IApplicationAction Action(string id)
        {
            return ActionsManager.Instance[id];
        }

        [Fact]
        public void CanDo_FollowsSelectedAndCheckedTemplates()
        {
            var page = new TestPage(typeof(Template));
            var templatesPage = MasterDetailControl.PageFactories[MasterDetailsPage.Templates];
            MasterDetailControl.PageFactories[MasterDetailsPage.Templates] = () => page;
            var control = new MasterDetailControl();
            control.ShowPage(MasterDetailsPage.Templates, null);
            // The factory table is shared by every test in the collection, so the real factory is
            // put back right after ShowPage has built the test page.
            MasterDetailControl.PageFactories[MasterDetailsPage.Templates] = templatesPage;
            Assert.Same(page, control.CurrentView);

            var actual = new Template { IsArchive = false };
            var archived = new Template { IsArchive = true };

            page.Select(actual);
            Assert.True(Action("MarkTemplateAsArchive").CanDo);
            Assert.False(Action("MakeTemplateActual").CanDo);
            Assert.True(Action("DeleteTemplate").CanDo);
            // With one row selected and nothing checked, the MasterDetail layer's selection is
            // exactly that row.
            Assert.Equal(new IDocumentObject[] { actual }, Program.GetSelectedObjects(SelectedObjectLayer.MasterDetail));

            page.Select(archived);
            Assert.False(Action("MarkTemplateAsArchive").CanDo);
            Assert.True(Action("MakeTemplateActual").CanDo);

            // Checked templates are what a multi-document action works on; the selected row alone is not.
            page.Check(actual, archived);
            Assert.True(Action("DeleteTemplate").CanDo);
            // Assert.Equal on arrays compares in order, so both checked templates are expected in
            // the order they were checked.
            Assert.Equal(new IDocumentObject[] { actual, archived }, Program.GetSelectedObjects(typeof(Template)));

            // Check with no arguments unticks all rows. Select(null) then clears the selection, so
            // the template actions go false while the refresh action stays available.
            page.Check();
            page.Select(null);
            Assert.False(Action("DeleteTemplate").CanDo);
            Assert.False(Action("MakeTemplateActual").CanDo);
            Assert.False(Action("MoveToReportsOfThisFormAction").CanDo);
            Assert.True(Action("Обновить").CanDo);
            Assert.Empty(Program.GetSelectedObjects());
        }
    }
}
