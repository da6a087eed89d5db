/*
 * Checks that the title sheet of the report editor writes what is typed into the report document.
 * A document is built from the shared template and shown in a form against the test database.
 * Typing a dictionary code into row 1 stores that code unchanged under "okved". Typing a
 * seven-digit OKPO into row 0 stores the full-length form from Organization.GetFullLengthOkpo on
 * both the control and the document. No organization gets attached to the document.
 */
using System.Windows.Forms;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Business;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Controls.ReportEditor;
using Draveno.Cyrovel.Velbevo.Reports.Templates;
using OfflineApplication.Tests.Business;
using Xunit;
using Form = System.Windows.Forms.Form;
using static OfflineApplication.Tests.Controls.ReportEditorTests;

namespace OfflineApplication.Tests.Controls
{
    /// <summary>
    /// The title sheet over the program's embedded database (built with the database tests, which own the database).
    /// </summary>
    [Collection("Editor forms")]
    public class TitleControlTests
    {
        [Fact]
        public void TitleTakesTypedDictionaryCodeAndFullLengthOkpo()
        {
            // The document wraps the template from LoadTemplate, brought in by the static import
            // of ReportEditorTests, for report year 2024.
            var document = new ReportDocument(new Template(LoadTemplate(), new Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Business.Form()), 2024);
            using (var context = TestDatabase.Context())
            using (var form = new Form())
            {
                var title = new TitleControl(context);
                var grid = Show(form, title);
                title.SetDocument(document, true, true);
                // Lets the shown form handle its pending messages so that the grid has its rows
                // before they are counted.
                Application.DoEvents();
                Assert.Equal(2, grid.RowCount);
                Assert.IsType<DictionaryCellType<WsrtDictionaryTerm>>(title.Cells[1, 0].CellType);

                Assert.True(Type(grid, 1, 0, "10.2"));
                Assert.True(Type(grid, 0, 0, "1234567"));

                Assert.Equal("10.2", document.WsrBody.GetTitleValue("okved"));
                Assert.Equal(Organization.GetFullLengthOkpo("1234567"), title.Okpo);
                // Proves that the stored value is the expanded OKPO and not the seven typed
                // characters.
                Assert.NotEqual("1234567", title.Okpo);
                Assert.Equal(title.Okpo, document.WsrBody.GetTitleValue("okpo"));
                Assert.Null(document.Organization);
            }
        }
    }
}
