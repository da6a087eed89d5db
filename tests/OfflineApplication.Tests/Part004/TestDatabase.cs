using System;
using System.IO;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Data;
using FirebirdSql.Data.FirebirdClient;
using OfflineApplication.Business.Data;
using Xunit;

namespace OfflineApplication.Tests.Part004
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

        public static Database Open()
        {
            return Database.Instance;
        }

        /// <summary>Runs plain SQL on the database file, next to NHibernate.</summary>
        public static object Sql(string sql)
        {
            using (var connection = new FbConnection(new FbClientInitializer().ConnectionString))
            {
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = sql;
                    return command.ExecuteScalar();
                }
            }
        }
    }

    /// <summary>
    /// Closes the database after the last test: pooled embedded connections left open keep the test host from exiting.
    /// </summary>
    public sealed class DatabaseFixture : IDisposable
    {
        public void Dispose()
        {
            Database.ReInitDb();
            FbConnection.ClearAllPools();
        }
    }

    [CollectionDefinition("Part004 database", DisableParallelization = true)]
    public class DatabaseCollection : ICollectionFixture<DatabaseFixture>
    {
    }
}
