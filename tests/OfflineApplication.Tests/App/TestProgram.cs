using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Draveno.Cyrovel.Velbevo.OfflineApplication;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Business;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Data;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Model;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Misc;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Model;
using Draveno.Cyrovel.Velbevo.OfflineApplication.UI.MasterDetail;
using Draveno.Cyrovel.Velbevo.OfflineApplication.UI.Windows;
using Draveno.Cyrovel.Velbevo.Reports;
using Draveno.Cyrovel.Velbevo.Reports.Templates;
using Control = System.Windows.Forms.Control;
using Form = System.Windows.Forms.Form;

namespace OfflineApplication.Tests.App
{
    /// <summary>
    /// The started program for the program's tests: its main window on the business layer's test database (the collection
    /// "Database" sets its folder first), a reports page of given reports, and the stop that puts back what
    /// the start changed.
    /// </summary>
    internal static class TestProgram
    {
        private const string TemplateXml =
@"<?xml version=""1.0"" encoding=""utf-8""?>
<metaForm code=""{0}"" idp=""4"" idf=""{1}"" shifr=""{1}-Т"" name=""Проба"" obj=""okpo"" OKUD=""{0}"" version=""01-01-2024"" format-version=""1.3"">
  <settings><sign>false</sign><validation>always</validation><notEmpty>false</notEmpty></settings>
  <title><item field=""okpo"" name=""ОКПО"" /></title>
  <sections>
    <section code=""1"" name=""Отгрузка"">
      <columns>
        <column code=""1"" type=""B"" name=""Код строки"" />
        <column code=""2"" type=""Z"" name=""Всего""><default-cell column=""2"" format=""N(10,2)"" inputType=""1"" /></column>
      </columns>
      <rows><row code=""1"" type=""F"" name=""Всего"" /></rows>
    </section>
  </sections>
</metaForm>";

        /// <summary>The program's own reports page, while a test's page stands in for it.</summary>
        private static Func<IMasterDetailView> _reportsFactory;

        /// <summary>Starts the program's main window; with a page given, it stands for the reports page and is shown.</summary>
        public static MainForm Start(TestPage page = null)
        {
            var form = (MainForm)Program.Start();
            if (page != null)
            {
                MasterDetailControl.PageFactories.TryGetValue(MasterDetailsPage.Reports, out _reportsFactory);
                MasterDetailControl.PageFactories[MasterDetailsPage.Reports] = () => page;
                form.MasterDetail.ShowPage(MasterDetailsPage.Reports, null);
            }
            return form;
        }

        /// <summary>
        /// Closes the main window and puts back the program's reports page. The window menu of the closed window is
        /// taken off the open documents (the program has one main window for its life; the tests start many).
        /// </summary>
        public static void Stop(Form form, TestPage page = null)
        {
            if (page != null)
            {
                MasterDetailControl.PageFactories.Remove(MasterDetailsPage.Reports);
                if (_reportsFactory != null)
                {
                    MasterDetailControl.PageFactories[MasterDetailsPage.Reports] = _reportsFactory;
                }
                page.Dispose();
            }
            form.Close();
            form.Dispose();
            foreach (var name in new[] { "ItemAdded", "ItemChanged", "ItemRemoved" })
            {
                typeof(WritableDocumentCollectionBase<IDocumentObject>).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(Program.OpenDocuments, null);
            }
        }

        /// <summary>The one-section test template of this form code, its form number the code's last two digits (its total is cell [1][1][2]).</summary>
        public static WsrtTemplate Template(long code)
        {
            return WsrtTemplate.LoadFromBytes(Encoding.UTF8.GetBytes(string.Format(TemplateXml, code, code % 100)));
        }

        /// <summary>
        /// Starts the program with a reports page on its own context and stores reports of a new organization made by
        /// the code, one per quarter of 2024, each with its own total (101.5, 102.5 ...), as drafts or saved reports;
        /// returns them as the page's context loads them.
        /// </summary>
        public static List<ReportDocument> StartWithReports(long code, int count, bool draft, out MainForm form, out TestPage page)
        {
            page = new TestPage(typeof(ReportDocument));
            form = Start(page);
            var ids = new List<int>();
            using (var context = Database.Instance.CreateContext())
            {
                var wsrt = Template(code);
                var template = context.GetByTemplateCodeAndVersion(wsrt.Code, wsrt.Version);
                if (template == null)
                {
                    template = Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Business.Template.CreateTemplate(wsrt, context);
                    template.SetActualAndSave(context.Session);
                }
                var organization = new Organization { Okpo = new Random().Next(10000000, 99999999).ToString(), ShortName = "ООО Ромашка" };
                organization.Save(context.Session);
                for (int i = 1; i <= count; i++)
                {
                    var report = new ReportDocument(template, 2024) { Organization = organization, PeriodNumber = i };
                    ((WsrValueContainer)report.WsrBody.FindReportObject("[1][1][2]")).Value = (100 + i) + ".5";
                    if (draft)
                    {
                        report.SaveDraft(context.Session);
                    }
                    else
                    {
                        report.SaveReport(context.Session);
                    }
                    context.SaveChanges();
                    ids.Add(report.Id);
                }
            }
            var session = page.Context.Session;
            return ids.Select(id => session.Get<ReportDocument>(id)).ToList();
        }

        /// <summary>The report as stored, read in a fresh context.</summary>
        public static ReportDocument Stored(ReportDocument report)
        {
            using (var context = Database.Instance.CreateContext())
            {
                return context.Session.Get<ReportDocument>(report.Id);
            }
        }

        /// <summary>Calls a non-public instance method, throwing what it throws.</summary>
        public static object Call(object target, Type type, string method, params object[] args)
        {
            try
            {
                return type.GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, args);
            }
            catch (TargetInvocationException ex)
            {
                throw ex.InnerException;
            }
        }
    }

    /// <summary>
    /// A page of the main window showing given documents of one type, selected or checked as a user does; its database
    /// context is opened on first use and closed by Dispose.
    /// </summary>
    internal class TestPage : IMasterDetailView, IDisposable
    {
        private readonly Type _documentType;
        private OfflineDbSessionContext _context;

        public TestPage(Type documentType)
        {
            _documentType = documentType;
        }

        public Control MasterControl { get; } = new Panel();
        public IFilter Filter { get { return null; } }
        public IDictionary<string, IApplicationAction> ToolbarActions { get; } = new Dictionary<string, IApplicationAction>();
        public DocumentObjectBase SelectedDocument { get; set; }
        public IList<DocumentObjectBase> CheckedItems { get; } = new List<DocumentObjectBase>();
        public OfflineDbSessionContext Context { get { return _context ?? (_context = Database.Instance.CreateContext()); } }
        public int Refreshed { get; private set; }
        public void RefreshCollectionView() { Refreshed++; }
        public bool SetSelectedObject(IDocumentObject document) { return false; }
        public bool CheckCanBeHidden() { return true; }
        public event EventHandler<MasterDetailSelectionChangedEventArgs> SelectedRowChanged;
        public event EventHandler<MasterDetailSelectionChangedEventArgs> CheckedItemsChanged;

        /// <summary>Selects the row of the document (null: none); a template on the reports page is selected as a template.</summary>
        public void Select(DocumentObjectBase document)
        {
            SelectedDocument = document;
            SelectedRowChanged(this, new MasterDetailSelectionChangedEventArgs(document != null ? document.GetType() : _documentType, CheckedItems.Count > 0));
        }

        public void Check(params DocumentObjectBase[] documents)
        {
            CheckedItems.Clear();
            foreach (var d in documents) CheckedItems.Add(d);
            CheckedItemsChanged(this, new MasterDetailSelectionChangedEventArgs(_documentType, documents.Length > 0));
        }

        public void Dispose()
        {
            if (_context != null)
            {
                _context.Dispose();
            }
        }
    }
}
