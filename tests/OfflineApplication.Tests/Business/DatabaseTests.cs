/*
 * Checks the program's database initializer against a real embedded Firebird file: the first
 * context creates the file, writes the current version and seeds the additional-info fields, and a
 * later open after Database.ReInitDb keeps the data. The version test rewrites the latest VERSIONS
 * row through plain SQL to a number it takes as newer, then older, than
 * FbBaseInitializer.DBVERSION. Its finally block puts a single current row back so later tests in
 * the collection can still open the file.
 */
using System;
using System.IO;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Business;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Data;
using OfflineApplication.Business.Data;
using Xunit;

namespace OfflineApplication.Tests.Business
{
    /// <summary>
    /// The "Database" collection runs these tests one at a time with the other tests on the same
    /// file, after its fixture has pointed the data folder at a temp one.
    /// </summary>
    [Collection("Database")]
    public class DatabaseTests
    {
        [Fact]
        public void InitializerCreatesDatabaseWithVersionAndOpensItAgainWithoutRecreating()
        {
            // Opening and disposing a context is enough to make the initializer run.
            using (TestDatabase.Context()) { }
            Assert.True(File.Exists(TestDatabase.FilePath));
            Assert.Equal(FbBaseInitializer.DBVERSION, Convert.ToInt32(TestDatabase.Sql("SELECT DBVERSION FROM VERSIONS WHERE ISLATEST = 1")));
            Assert.Contains(Organization.GetAdditionalInfoFieldsCache(), f => f.Code == Organization.AdditionalFieldCodeOkato);

            // This row is added behind NHibernate, so a recreated database would not have it and
            // the count below would drop.
            TestDatabase.Sql("INSERT INTO FORMS (FORMID) VALUES (NEXT VALUE FOR HIBERNATE_SEQUENCE)");
            var forms = Convert.ToInt32(TestDatabase.Sql("SELECT COUNT(*) FROM FORMS"));
            Database.ReInitDb();
            using (TestDatabase.Context()) { }
            Assert.Equal(forms, Convert.ToInt32(TestDatabase.Sql("SELECT COUNT(*) FROM FORMS")));
            // Still one version row, so reopening wrote no new version.
            Assert.Equal(1, Convert.ToInt32(TestDatabase.Sql("SELECT COUNT(*) FROM VERSIONS")));
        }

        [Fact]
        public void DatabaseOfOtherVersionIsRefusedWhenNewerAndUpdatedWhenOlder()
        {
            using (TestDatabase.Context()) { }
            try
            {
                // The value 40 is bound as @value by TestDatabase.Sql.
                TestDatabase.Sql("UPDATE VERSIONS SET DBVERSION = @value WHERE ISLATEST = 1", 40);
                Database.ReInitDb();
                var error = Assert.Throws<ApplicationException>(() => Database.Instance);
                Assert.Equal("Версия БД выше версии приложения. Обновите приложение, затем запускайте снова.", error.Message);
                // The network initializer checks the version on its own in Configure and has its
                // own message, so it is tested separately.
                var network = new FbNetworkInitializer(new FbClientInitializer().ConnectionString);
                error = Assert.Throws<ApplicationException>(() => network.Configure());
                Assert.Equal("Версия БД выше версии приложения. Обновите приложение, затем запустите снова.", error.Message);

                TestDatabase.Sql("UPDATE VERSIONS SET DBVERSION = @value WHERE ISLATEST = 1", 38);
                Database.ReInitDb();
                using (TestDatabase.Context()) { }
                Assert.Equal(FbBaseInitializer.DBVERSION, Convert.ToInt32(TestDatabase.Sql("SELECT DBVERSION FROM VERSIONS WHERE ISLATEST = 1")));
                // After the upgrade, the old row stays with ISLATEST = 0 and its old number, 38.
                Assert.Equal(38, Convert.ToInt32(TestDatabase.Sql("SELECT DBVERSION FROM VERSIONS WHERE ISLATEST = 0")));
            }
            finally
            {
                // Runs even when an assertion fails, and leaves the database at one row with the
                // current version.
                TestDatabase.Sql("DELETE FROM VERSIONS WHERE ISLATEST = 0");
                TestDatabase.Sql("UPDATE VERSIONS SET DBVERSION = @value", FbBaseInitializer.DBVERSION);
                Database.ReInitDb();
            }
        }
    }
}
