/*
 * Checks organization handling against the shared embedded database: editor and group-edit parts
 * are filled through their named child controls, and the results are read back in a fresh context
 * through Snapshot. Each database test first disposes a TestDatabase context, seeds organizations
 * with Create, and wraps work that needs windows in TestProgram.Start and Stop inside try/finally.
 * Private members of the group editor and the upload class are reached by reflection with the
 * Private flags, so their dialogs are skipped. The UDEF tests export through Export into a new
 * folder, then read the written description and data files back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Draveno.Cyrovel.Velbevo.OfflineApplication;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Actions.OrganizationActions;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Business;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Data;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Model;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Configuration;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Misc;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Model;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Model.ViewModel;
using Draveno.Cyrovel.Velbevo.OfflineApplication.UI.Helpers;
using Draveno.Cyrovel.Velbevo.OfflineApplication.UI.MasterDetail.WindowControls;
using Draveno.Cyrovel.Velbevo.OfflineApplication.UI.Windows;
using OfflineApplication.Tests.Business;
using Xunit;
using Form = System.Windows.Forms.Form;

namespace OfflineApplication.Tests.App
{
    /// <summary>
    /// Organization jobs on the embedded database: the editor parts, the group edit, respondents out and in as UDEF.
    /// Dialogs are never shown: the group save and the upload are driven through the code around their dialogs.
    /// </summary>
    [Collection("Database")]
    public class OrganizationTests
    {
        /// <summary>
        /// Matches private instance methods only, which covers every reflected call below; a static
        /// or public member would not be found with these flags.
        /// </summary>
        private const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

        private static Control Find(Control root, string name)
        {
            // Searches all descendants, not only direct children; Single throws if the name is
            // missing or occurs twice, so a renamed or duplicated control fails the test here.
            return root.Controls.Find(name, true).Single();
        }

        private static Control Editor(Control part, string fieldCode)
        {
            // Additional-field editors are named by the field's Id, not its code, so the code is
            // first looked up in the field map; for example the "okved" editor is found as
            // AdditionalInfoField_ followed by that field's Id.
            return Find(part, "AdditionalInfoField_" + Organization.GetAdditionalFieldCodeToFieldMap()[fieldCode].Id);
        }

        /// <summary>
        /// Seeds and commits one organization in its own context; fill runs before Save, so field
        /// values set there are stored with it, and MailAddress comes from the OKPO, e.g. "адрес
        /// 12345401".
        /// </summary>
        private static void Create(string okpo, string name, Action<Organization> fill)
        {
            using (var context = Database.Instance.CreateContext())
            {
                var org = new Organization { Okpo = okpo, ShortName = name, MailAddress = "адрес " + okpo };
                fill(org);
                org.Save(context.Session);
                context.SaveChanges();
            }
        }

        /// <summary>
        /// Multiple-choice fields take a whole set of codes in one call, e.g. "1" and "3" for
        /// prizprinestmon.
        /// </summary>
        private static void SetMultiple(Organization org, string code, params string[] values)
        {
            org.SetMultipleFieldValues(Organization.GetAdditionalFieldCodeToFieldMap()[code], values);
        }

        /// <summary>
        /// Main fields and every additional field (multiple ones as sorted, comma-joined codes) of a stored organization;
        /// an empty value counts as none (a UDEF file does not tell them apart).
        /// </summary>
        private static Dictionary<string, string> Snapshot(string okpo)
        {
            using (var context = Database.Instance.CreateContext())
            {
                // An absent OKPO gives null instead of a dictionary, which the round-trip test
                // uses to confirm the delete.
                var org = context.GetByOkpo(okpo);
                if (org == null) return null;
                var result = new Dictionary<string, string>
                {
                    { "ShortName", org.ShortName }, { "MailAddress", org.MailAddress }, { "PackageNum", org.PackageNum }
                };
                // Every cached field gets a key, set or not, so two snapshots compare field by
                // field; multiple values are sorted first, so stored "3","1" reads as "1,3".
                foreach (var field in Organization.GetAdditionalInfoFieldsCache())
                {
                    result[field.Code] = field.Multiple
                        ? string.Join(",", org.GetMultipleFieldValues(field).OrderBy(v => v))
                        : org[field];
                }
                // Turning empty strings into null lets whole dictionaries from before and after a
                // UDEF round trip be compared with Assert.Equal.
                return result.ToDictionary(e => e.Key, e => string.IsNullOrEmpty(e.Value) ? null : e.Value);
            }
        }

        [Fact]
        public void EditorPart_CreatesThenEditsOrganizationWithFieldsAndMultiValueField()
        {
            // Creates through a wizard-mode part, then reopens the saved organization in editor
            // mode in a new context and changes some fields; an untouched field must survive the
            // second save.
            TestDatabase.Context().Dispose();
            var main = TestProgram.Start();
            try
            {
                // The main window is started and on the Organizations page while both editor parts
                // are built and saved.
                Program.MainWindow.NavigateTo(MasterDetailsPage.Organizations, null);

                // A new Organization in Wizard mode is the create path; the OKPO box is editable
                // here, unlike in the edit part below.
                var create = new OrganizationEditorPart { Document = new Organization() };
                create.SetPartMode(ManagedFormMode.Wizard);
                Find(create, "textBoxName").Text = "Завод";
                Find(create, "textBoxOkpo").Text = "12345001";
                Find(create, "_mailTextBox").Text = "г. Город";
                Editor(create, "okato").Text = "45000000";
                Editor(create, "okato_reg").Text = "45000001";
                Editor(create, "okved").Text = "01.11";
                ((TextBoxWithSeparateSelection)Editor(create, "prizprinestmon")).SelectedData = new[] { "1", "3" };
                // Typing into the editors must mark the part modified, and a successful
                // SaveChanges(true) must clear that flag.
                Assert.True(create.IsModified);
                Assert.True(create.SaveChanges(true));
                Assert.False(create.IsModified);

                // Read back through a new context, so the check sees committed data rather than
                // the part's own document.
                var saved = Snapshot("12345001");
                Assert.Equal("Завод", saved["ShortName"]);
                Assert.Equal("г. Город", saved["MailAddress"]);
                Assert.Equal("45000000", saved["okato"]);
                Assert.Equal("01.11", saved["okved"]);
                Assert.Equal("1,3", saved["prizprinestmon"]);

                using (var context = Database.Instance.CreateContext())
                {
                    // The edit part works on the organization loaded in this context, and its save
                    // finishes before the context is disposed.
                    var edit = new OrganizationEditorPart { Document = context.GetByOkpo("12345001") };
                    edit.SetPartMode(ManagedFormMode.Editor);
                    // an existing organization keeps its OKPO; the editors show its stored values
                    Assert.False(edit.IsOkpoEditingEnabled);
                    Assert.Equal("45000001", Editor(edit, "okato_reg").Text);
                    // SelectedData is read as string[] and sorted, because the stored order of the
                    // values is not part of the check.
                    Assert.Equal(new[] { "1", "3" }, ((string[])((TextBoxWithSeparateSelection)Editor(edit, "prizprinestmon")).SelectedData).OrderBy(v => v));
                    Assert.False(edit.IsModified);

                    Find(edit, "textBoxName").Text = "Завод №2";
                    Editor(edit, "okved").Text = "02.22";
                    ((TextBoxWithSeparateSelection)Editor(edit, "prizprinestmon")).SelectedData = new[] { "3" };
                    Assert.True(edit.SaveChanges(true));
                }

                var edited = Snapshot("12345001");
                Assert.Equal("Завод №2", edited["ShortName"]);
                Assert.Equal("02.22", edited["okved"]);
                Assert.Equal("3", edited["prizprinestmon"]);
                // okato was not touched in the edit, so it must keep the value given on creation.
                Assert.Equal("45000000", edited["okato"]);
            }
            finally
            {
                TestProgram.Stop(main);
            }
        }

        [Fact]
        public void OrganizationsPage_CellEditedInTheList_IsSavedAndTheListGoesOn()
        {
            TestDatabase.Context().Dispose();
            // Editing a list cell must commit to the database when the grid ends the edit and
            // leave the row showing the new value.
            Create("12345401", "Правка в списке", org => { });
            var main = TestProgram.Start();
            try
            {
                main.Show();
                // The Okpo filter leaves a single row, which the Single below relies on.
                main.MasterDetail.ShowPage(MasterDetailsPage.Organizations, new Dictionary<string, object> { { "Okpo", "12345401" } });
                var grid = (DataGridView)Find(main.MasterDetail.CurrentView.MasterControl, "dataGridView");

                // F2, typing and Enter in a cell: the page saves the value as the grid ends the edit
                grid.CurrentCell = grid.Rows[0].Cells["MailAddress"];
                // BeginEdit(true) returns false when the cell cannot enter edit mode, so a
                // read-only column fails the test here.
                Assert.True(grid.BeginEdit(true));
                grid.EditingControl.Text = "новый адрес";
                Assert.True(grid.EndEdit());
                // Checked both in the database and in the grid, which must still show its single
                // filtered row with the new value.
                Assert.Equal("новый адрес", Snapshot("12345401")["MailAddress"]);
                Assert.Equal("новый адрес", grid.Rows.Cast<DataGridViewRow>().Single().Cells["MailAddress"].Value);
            }
            finally
            {
                TestProgram.Stop(main);
            }
        }

        [Fact]
        public void OrganizationsPage_CellInEditLeftForAnotherPage_IsSavedAndTheListGoesOn()
        {
            TestDatabase.Context().Dispose();
            // A value left in edit must block leaving the page while invalid and be committed when
            // valid and the page is left.
            Create("12345402", "Правка и уход", org => { });
            var main = TestProgram.Start();
            try
            {
                main.Show();
                main.MasterDetail.ShowPage(MasterDetailsPage.Organizations, new Dictionary<string, object> { { "Okpo", "12345402" } });
                var page = main.MasterDetail.CurrentView;
                var grid = (DataGridView)Find(page.MasterControl, "dataGridView");

                // a wrong ОКТМО (8 digits) left in edit: Вид → Отчёты and «Создать организацию» are refused with a
                // message each, closed unanswered here; the window's activation as a message closes brings no other
                var messages = new List<string>();
                // Application.Idle fires when the message queue empties, which happens inside each
                // message box's modal loop; every visible form other than main is recorded by
                // title and closed, so no dialog waits for input.
                EventHandler idle = (sender, e) =>
                {
                    foreach (var window in Application.OpenForms.Cast<Form>().Where(w => w != main && w.Visible).ToList())
                    {
                        messages.Add(window.Text);
                        window.Close();
                    }
                };
                grid.CurrentCell = grid.Rows[0].Cells[Organization.AdditionalFieldCodeOktmo];
                Assert.True(grid.BeginEdit(true));
                grid.EditingControl.Text = "45000000";
                // The handler is attached only around the calls that raise messages and detached
                // in finally, so later idle events do not close windows.
                Application.Idle += idle;
                try
                {
                    main.MasterDetail.ShowPage(MasterDetailsPage.Reports, null);
                    // what the window's activation does as a message closes (with a window manager): it selects its
                    // active control again, and focus leaves the grid
                    main.ActiveControl = main.ActiveControl;
                    // Creating an organization must be refused as well while the invalid cell is
                    // in edit.
                    ActionsManager.Instance["CreateOrganizationAction"].Do();
                }
                finally
                {
                    Application.Idle -= idle;
                }
                // Exactly two titles: one for the page switch and one for the create action;
                // reselecting the active control must add no third.
                Assert.Equal(new[] { "Ошибка ввода данных", "Ошибка ввода данных" }, messages);
                // The page stayed and the cell is still in edit, so the eight-digit text was
                // neither committed nor dropped.
                Assert.Same(page, main.MasterDetail.CurrentView);
                Assert.True(grid.IsCurrentCellInEditMode);

                // the value put right, still without Enter, then Вид → Отчёты and back
                grid.EditingControl.Text = "45000000001";
                // With an eleven-digit value, leaving the page ends the edit and commits it
                // without Enter.
                main.MasterDetail.ShowPage(MasterDetailsPage.Reports, null);
                Assert.False(grid.IsCurrentCellInEditMode);
                Assert.Equal("45000000001", Snapshot("12345402")[Organization.AdditionalFieldCodeOktmo]);
                // Coming back shows the same page object, whose grid row holds the saved value.
                main.MasterDetail.ShowPage(MasterDetailsPage.Organizations, null);
                Assert.Same(page, main.MasterDetail.CurrentView);
                Assert.Equal("45000000001", grid.Rows.Cast<DataGridViewRow>().Single().Cells[Organization.AdditionalFieldCodeOktmo].Value);
            }
            finally
            {
                TestProgram.Stop(main);
            }
        }

        [Fact]
        public void Okato_NotFittingStatisticsOfficeNumber_IsRefusedWithTheCodesMessage()
        {
            // the office number's first two digits, or the fixed prefixes of offices 13, 72/74 and 100
            Assert.Equal(Organization.TOGSOKATO_OKATO_MESSAGE3, Organization.ValidateOkatoByTogsNumber(new[] { "46000000", null }, "45"));
            // With both values given the same first value passes, since the second one starts with
            // the office's 45.
            Assert.Null(Organization.ValidateOkatoByTogsNumber(new[] { "46000000", "45000000" }, "45"));
            Assert.Equal(Organization.TOGSOKATO_OKATO_MESSAGE2, Organization.ValidateOkatoByTogsNumber(new[] { "72000000", "72000000" }, "72"));
            Assert.Null(Organization.ValidateOkatoByTogsNumber(new[] { "71000000", "" }, "74"));
            Assert.Equal(Organization.TOGSOKATO_OKATO_MESSAGE4, Organization.ValidateOkatoByTogsNumber(new[] { "", "" }, "100"));
            // no office number set: nothing to check
            Assert.Null(Organization.ValidateOkatoByTogsNumber(new[] { "10000000" }, ""));
        }

        /// <summary>
        /// Group edit must write only ticked fields and only to the chosen organizations; a third
        /// organization is seeded as a control.
        /// </summary>
        [Fact]
        public void GroupEdit_ChangesTickedFieldsOfChosenOrganizationsOnly()
        {
            TestDatabase.Context().Dispose();
            foreach (var okpo in new[] { "12345101", "12345102", "12345103" })
            {
                // Each seeded organization holds okved 01.11 and a mail address, so both ticked
                // fields count as already filled below.
                Create(okpo, "Орг " + okpo, org => org.UpdateOrInsertNotMultipleFieldValue("okved", "01.11"));
            }
            // Taken before the edit so the unchosen organization can be compared whole afterwards.
            var other = Snapshot("12345103");

            using (var context = Database.Instance.CreateContext())
            {
                // GetByOkpo with two OKPOs returns both, cast to IDocumentObject for the part's
                // constructor.
                var chosen = context.GetByOkpo("12345101", "12345102").Cast<IDocumentObject>().ToList();
                var part = new OrganizationGroupEditorPart(chosen);
                ((CheckBox)Find(part, "checkBoxMail")).CheckState = CheckState.Checked;
                Find(part, "_mailTextBox").Text = "новый адрес";
                var okved = Organization.GetAdditionalFieldCodeToFieldMap()["okved"];
                ((CheckBox)Find(part, "cbAdditionalInfoField_" + okved.Id)).CheckState = CheckState.Checked;
                Editor(part, "okved").Text = "02.22";
                // typed but not ticked: not written
                Find(part, "textBoxName").Text = "не меняется";
                Assert.True(Find(part, "_saveBtn").Enabled);

                // what the overwrite prompt would list: ticked fields that already hold data
                var filled = (List<string>)typeof(OrganizationGroupEditorPart).GetMethod("IsExistDataInEditField", Private).Invoke(part, new object[] { chosen[0] });
                Assert.Equal(new[] { "Почтовый адрес", okved.Name }, filled);

                // SaveChanges saves each chosen organization so, then reports the count in a message box
                var save = typeof(OrganizationGroupEditorPart).GetMethod("SaveOrganization", Private);
                foreach (var org in chosen)
                {
                    Assert.True((bool)save.Invoke(part, new object[] { org }));
                }
                part._context.SaveChanges();
            }

            foreach (var okpo in new[] { "12345101", "12345102" })
            {
                var snapshot = Snapshot(okpo);
                Assert.Equal("новый адрес", snapshot["MailAddress"]);
                Assert.Equal("02.22", snapshot["okved"]);
                // ShortName was typed but its box not ticked, so the created name stays.
                Assert.Equal("Орг " + okpo, snapshot["ShortName"]);
            }
            // The unchosen organization must match its earlier snapshot in every field.
            Assert.Equal(other, Snapshot("12345103"));
        }

        private static string Export(string folder, params string[] okpos)
        {
            using (var context = Database.Instance.CreateContext())
            {
                // Organizations are converted to view models before unloading, which writes an
                // .xml description and a .csv data file with the same name.
                var organizations = context.GetByOkpo(okpos).Select(OrganizationViewModel.CovertToOrganizationViewModel).ToList();
                UnloadRespondents.UnloadRespondentsToFile(context, organizations, folder, OfflineConfiguration.Default.TogsNumber);
            }
            // Each caller passes a new folder, so Single finds exactly one description.
            return Directory.GetFiles(folder, "*.xml").Single();
        }

        [Fact]
        public void Respondents_ExportedToUdefAndImportedAgain_GiveTheSameOrganizationsAndFields()
        {
            TestDatabase.Context().Dispose();
            // Mode and office number are global configuration, saved here and restored in finally
            // so other tests see their old values.
            var mode = OfflineConfiguration.Default.Mode;
            var togs = OfflineConfiguration.Default.TogsNumber;
            OfflineConfiguration.Default.Mode = OfflineApplicationMode.TogsSpec;
            // The office number becomes the file name prefix, checked below as "45_resp_".
            OfflineConfiguration.Default.TogsNumber = "45";
            var folder = Path.Combine(TestDatabase.Folder, "udef-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                // The head organization gets main fields, several single fields and two multiple
                // fields; the branch points to it by OKPO.
                Create("12345201", "Головная", org =>
                {
                    org.PackageNum = "7";
                    org.UpdateOrInsertNotMultipleFieldValue("fio_ruk", "Иванов И. И.");
                    org.UpdateOrInsertNotMultipleFieldValue("okato", "45000000");
                    org.UpdateOrInsertNotMultipleFieldValue("inn", "7701234567");
                    org.UpdateOrInsertNotMultipleFieldValue("okfs", "16");
                    SetMultiple(org, "prizprinestmon", "1", "3");
                    SetMultiple(org, "service_attr_codes", "2");
                });
                Create("12345202", "Филиал", org =>
                {
                    org.UpdateOrInsertNotMultipleFieldValue("is_child_org", "1");
                    org.UpdateOrInsertNotMultipleFieldValue("head_org_okpo", "12345201");
                    org.UpdateOrInsertNotMultipleFieldValue("fio_otv", "Петров П. П.");
                });
                // Snapshots taken before export are the expected state after import.
                var head = Snapshot("12345201");
                var branch = Snapshot("12345202");

                var description = Export(folder, "12345201", "12345202");
                Assert.StartsWith("45_resp_", Path.GetFileName(description));
                Assert.True(File.Exists(Path.ChangeExtension(description, "csv")));

                using (var context = Database.Instance.CreateContext())
                {
                    var organizations = context.GetByOkpo("12345201", "12345202");
                    // Both must be deletable; deleting them makes the import recreate the
                    // organizations rather than match existing ones.
                    Assert.True(organizations.All(DeleteOrganizationAction.CanBeDeleted));
                    DeleteOrganizationAction.Delete(context, organizations);
                }
                Assert.Null(Snapshot("12345201"));

                var upload = new UploadRespondentsInfo();
                var errors = new List<string>();
                upload.Error += (sender, e) => errors.Add(e.Text);
                // The array holds the reflected call's arguments; slots 1 and 2 are filled by
                // TryCreateUdefObject and passed on to the merge.
                var read = new object[] { description, null, null };
                Assert.True((bool)typeof(UploadRespondentsInfo).GetMethod("TryCreateUdefObject", Private).Invoke(upload, read));
                var merged = typeof(UploadRespondentsInfo).GetMethod("TryMergeOrganizationsInfoWithDb", Private).Invoke(upload, new[] { read[1], read[2], null });
                // No Error event may have been raised, and the merge must report success.
                Assert.Empty(errors);
                Assert.True((bool)merged);

                // the head organization's own OKPO as head OKPO marks it as not a branch
                head["is_child_org"] = "0";
                Assert.Equal(head, Snapshot("12345201"));
                Assert.Equal(branch, Snapshot("12345202"));
            }
            finally
            {
                OfflineConfiguration.Default.Mode = mode;
                OfflineConfiguration.Default.TogsNumber = togs;
            }
        }

        [Fact]
        public void Upload_OfUdefWithUnknownColumnTypeOrShortDataRow_TakesTheErrorPaths()
        {
            TestDatabase.Context().Dispose();
            var folder = Path.Combine(TestDatabase.Folder, "udef-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            Create("12345301", "Для выгрузки", org => { });
            var description = Export(folder, "12345301");
            var data = Path.ChangeExtension(description, "csv");
            // Run returns the result text as a string, and problems are also raised through the
            // Error event.
            var run = typeof(UploadRespondentsInfo).GetMethod("Run", Private);

            var upload = new UploadRespondentsInfo();
            var errors = new List<string>();
            upload.Error += (sender, e) => errors.Add(e.Text);

            // a data line with fewer fields than the description's columns
            File.WriteAllText(data, "Для выгрузки\r\n");
            // One field in a data line against several description columns fails with one error
            // naming the mismatched structure.
            Assert.Equal("Загрузка не выполнена.", run.Invoke(upload, new object[] { description }));
            Assert.Contains("структура файла, содержащего данные, не соответствует формату выгрузки", Assert.Single(errors));

            // a column of a type the format does not know: the description cannot be read
            File.WriteAllText(description, File.ReadAllText(description).Replace("MANAGED_DEFAULT", "UNKNOWN_TYPE"));
            // Replacing MANAGED_DEFAULT with an unknown type makes the description unreadable, and
            // Run returns a different failure text.
            Assert.StartsWith("Произошла ошибка при загрузке", (string)run.Invoke(upload, new object[] { description }));
        }
    }
}
