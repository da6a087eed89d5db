using System;
using System.IO;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Business;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Data;
using OfflineApplication.Business.Data;
using Xunit;

namespace OfflineApplication.Tests.Part004
{
    [Collection("Part004 database")]
    public class DatabaseTests
    {
        [Fact]
        public void InitializerCreatesDatabaseWithVersionAndOpensItAgainWithoutRecreating()
        {
            TestDatabase.Open();
            Assert.True(File.Exists(TestDatabase.FilePath));
            Assert.Equal(1, Convert.ToInt32(TestDatabase.Sql("SELECT COUNT(*) FROM VERSIONS WHERE ISLATEST = 1")));
            Assert.Equal(FbBaseInitializer.DBVERSION, Convert.ToInt32(TestDatabase.Sql("SELECT DBVERSION FROM VERSIONS WHERE ISLATEST = 1")));
            Assert.Contains(Organization.GetAdditionalInfoFieldsCache(), f => f.Code == Organization.AdditionalFieldCodeOkato);

            TestDatabase.Sql("INSERT INTO FORMS (FORMID) VALUES (NEXT VALUE FOR HIBERNATE_SEQUENCE) RETURNING FORMID");
            var forms = Convert.ToInt32(TestDatabase.Sql("SELECT COUNT(*) FROM FORMS"));
            Database.ReInitDb();
            TestDatabase.Open();
            Assert.Equal(forms, Convert.ToInt32(TestDatabase.Sql("SELECT COUNT(*) FROM FORMS")));
            Assert.Equal(1, Convert.ToInt32(TestDatabase.Sql("SELECT COUNT(*) FROM VERSIONS")));
        }
    }
}
