using System;
using System.IO;
using System.Text;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Business;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Data;
using Draveno.Cyrovel.Velbevo.Reports;
using Draveno.Cyrovel.Velbevo.Reports.Templates;
using FirebirdSql.Data.FirebirdClient;
using OfflineApplication.Business.Data;
using OfflineApplication.Tests.Reports;
using Xunit;

namespace OfflineApplication.Tests.Business
{
    /// <summary>
    /// The program's own embedded Firebird database, made by its initializer in a temp folder: on Mono the
    /// application-data folder is XDG_CONFIG_HOME, set here before the initializer reads it.
    /// </summary>
    internal static class TestDatabase
    {
        public static readonly string Folder = Path.Combine(Path.GetTempPath(), "oa004-" + Guid.NewGuid().ToString("N"));

        static TestDatabase()
        {
            Directory.CreateDirectory(Folder);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Folder);
        }

        public static string FilePath { get { return Path.Combine(Folder, "ESSO", "OfflineApplication.fdb"); } }

        public static OfflineDbSessionContext Context()
        {
            return Database.Instance.CreateContext();
        }

        /// <summary>Runs plain SQL on the database file, next to NHibernate; a value given is the parameter @value.</summary>
        public static object Sql(string sql, object value = null)
        {
            using (var connection = new FbConnection(new FbClientInitializer().ConnectionString))
            {
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = sql;
                    if (value != null)
                    {
                        command.Parameters.Add(new FbParameter("@value", value));
                    }
                    return command.ExecuteScalar();
                }
            }
        }

        /// <summary>The Reports tests' quarterly sample template under another form code, stored as its form's actual template.</summary>
        public static Template StoreTemplate(OfflineDbSessionContext context, long code, params string[] extraKeys)
        {
            var xml = Samples.TemplateXml.Replace("<metaForm code=\"600001\"", "<metaForm code=\"" + code + "\"");
            var template = Template.CreateTemplate(WsrtTemplate.LoadFromBytes(Encoding.UTF8.GetBytes(xml)), context);
            for (int i = 0; i < extraKeys.Length; i++)
            {
                template.AddExtraField(extraKeys[i], extraKeys[i].ToUpper(), i);
            }
            template.SetActualAndSave(context.Session);
            context.SaveChanges();
            return template;
        }

        public static Organization StoreOrganization(OfflineDbSessionContext context, string okpo, string name)
        {
            var organization = new Organization { Okpo = okpo, ShortName = name };
            organization.Save(context.Session);
            context.SaveChanges();
            return organization;
        }

        /// <summary>A report of the sample template filled with a total (cell [1][1][3]) and the title's okved (the extra key).</summary>
        public static ReportDocument NewReport(Template template, Organization organization, int year, int quarter, string total, string okved = "10.1")
        {
            var report = new ReportDocument(template, year) { Organization = organization, PeriodNumber = quarter };
            report.WsrBody.SetTitleValue("name", organization.ShortName);
            report.WsrBody.SetTitleValue("okved", okved);
            ((WsrValueContainer)report.WsrBody.FindReportObject("[1][1][3]")).Value = total;
            return report;
        }

        public static string Total(ReportDocument report)
        {
            return ((WsrValueContainer)report.WsrBody.FindReportObject("[1][1][3]", false)).Value;
        }
    }

    /// <summary>The tests on the database; before the first of them the database folder is set (the program keeps the first one it sees).</summary>
    [CollectionDefinition("Database", DisableParallelization = true)]
    public class DatabaseCollection : ICollectionFixture<DatabaseCollection.FolderSet>
    {
        public class FolderSet
        {
            public FolderSet()
            {
                System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(TestDatabase).TypeHandle);
                // The embedded engine's lock files go to a folder of this run, not the machine-wide /tmp/firebird.
                if (Environment.GetEnvironmentVariable("FIREBIRD_LOCK") == null)
                {
                    Environment.SetEnvironmentVariable("FIREBIRD_LOCK", Directory.CreateDirectory(Path.Combine(TestDatabase.Folder, "lock")).FullName);
                }
            }
        }
    }
}
