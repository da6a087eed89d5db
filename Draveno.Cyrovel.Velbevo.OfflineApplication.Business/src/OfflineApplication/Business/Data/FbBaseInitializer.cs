/*
 * Runs SQL scripts embedded as manifest resources against a Firebird database and picks them by
 * name prefix: create-database scripts, numbered ToVersion upgrade scripts and always-run scripts.
 * ExecuteResourceSqlInFirebird reads one resource as code page 1251, splits it into statements
 * with FbScript and executes them in order on the connection it is given. A new database gets its
 * create scripts, the DBVERSION row, and then the upgrade scripts from
 * DBVERSION_SCRIPTS_MUST_BE_REENTERABLE upward. An existing one gets the upgrade scripts above its
 * stored version. Both paths end with the always-run scripts, and each method opens its own
 * connection.
 */
using System;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Reflection;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Business;
using FirebirdSql.Data.FirebirdClient;
using FirebirdSql.Data.Isql;
using NHibernate;
using NHibernate.Cfg;
using NHibernate.Engine;
using NHibernate.Context;
using NHibernate.Tool.hbm2ddl;

namespace OfflineApplication.Business.Data
{
    public abstract class FbBaseInitializer : DataBaseInitializer
    {
        public const string TO_VERSION_SQL_FILE_PREFIX = "Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Resources.Sql.Firebird.UpdateVersion.ToVersion";
        public const string CREATE_DB_SQL_FILE_PREFIX = "Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Resources.Sql.Firebird.CreateDatabase.";
        public const string ALWAYS_RUN_DB_SQL_FILE_PREFIX = "Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Resources.Sql.Firebird.AlwaysRun.";

        /// <summary>
        /// The schema version this code expects: a client database stored below it is upgraded on
        /// start, and one above it is rejected.
        /// </summary>
        public const int DBVERSION = 39;

        /// <summary>
        /// A fresh database replays upgrade scripts numbered above 15 - 1 = 14, so ToVersion15 and
        /// every later script run both when a database is created and when an old one is upgraded,
        /// and must succeed in both cases.
        /// </summary>
        public const int DBVERSION_SCRIPTS_MUST_BE_REENTERABLE = 15;


        /// <summary>
        /// A missing resource throws ArgumentOutOfRangeException; otherwise statements run one by
        /// one, and the first failing one is rethrown as InvalidOperationException naming the
        /// resource, so the statements after it do not run.
        /// </summary>
        protected static void ExecuteResourceSqlInFirebird(System.Data.IDbConnection connection, string resourceStreamName)
        {
            var stream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceStreamName);
            if (stream == null)
            {
                throw new ArgumentOutOfRangeException("resourceStreamName", string.Format("Файл ресурса не найден: {0}", resourceStreamName));
            }

            FirebirdSql.Data.Isql.FbScript script;
            using (var sr = new StreamReader(stream, System.Text.Encoding.GetEncoding(1251)))
            {               
                script = new FirebirdSql.Data.Isql.FbScript(sr.ReadToEnd());
                script.Parse();                
            }

            foreach (var commandText in script.Results)
            {
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = commandText.Text;
                    
                    try
                    {
                        command.ExecuteNonQuery();
                    }
                    catch(Exception ex)
                    {
                        throw new InvalidOperationException(string.Format("Ошибка в файле {0}", resourceStreamName), ex);
                    }
                }
            }
        }

        /// <summary>
        ///   выполняет все скрипты из ресурса начинающихся со строки CREATE_DB_SQL_FILE_PREFIX
        /// </summary>
        public static void ExecuteAllCreateDbScripts(Configuration configuration, string connectionString)
        {
            var resources = Assembly.GetAssembly(typeof(DataBaseInitializer)).GetManifestResourceNames();
            // Default string sort, so create scripts run in name order; a name with "10" sorts
            // before one with "2" at the same position.
            Array.Sort(resources);

            using (var conn = new FbConnection(connectionString))
            {
                conn.Open();
                foreach (var resourceStreamName in resources.Where(e => e.StartsWith(CREATE_DB_SQL_FILE_PREFIX)))
                {
                    ExecuteResourceSqlInFirebird(conn, resourceStreamName);
                }
                conn.Close();
            }

            SaveVersionToDatabase(configuration, DBVERSION);
            UpdateDbFromVersion(DBVERSION_SCRIPTS_MUST_BE_REENTERABLE - 1, connectionString);
        }

        /// <summary>
        ///   выполняет все скрипты из ресурса начинающиеся со строки ALWAYS_RUN_DB_SQL_FILE_PREFIX
        /// </summary>
        public static void ExecuteAlwaysRunDbScripts(string connectionString)
        {
            // These names are not sorted, so always-run scripts execute in the order
            // GetManifestResourceNames returns them.
            var resources = Assembly.GetExecutingAssembly().GetManifestResourceNames();
            using (var conn = new FbConnection(connectionString))
            {
                conn.Open();
                foreach (var resourceStreamName in resources.Where(e => e.StartsWith(ALWAYS_RUN_DB_SQL_FILE_PREFIX)))
                {
                    ExecuteResourceSqlInFirebird(conn, resourceStreamName);
                }
                conn.Close();
            }
        }

        /// <summary>
        ///   выполняет все скрипты из ресурса предназначенные для версий старше startNotIncludedVersion и применяет их строго по версиям
        /// </summary>
        public static void UpdateDbFromVersion(int startNotIncludedVersion, string connectionString)
        {
            // Example: with startNotIncludedVersion 37 and resources ToVersion9, ToVersion38 and
            // ToVersion39, only 38 and then 39 run.
            using (var conn = new FbConnection(connectionString))
            {
                conn.Open();

                var resources = Assembly.GetExecutingAssembly().GetManifestResourceNames();
                // The numeric OrderBy below reorders this text sort, putting ToVersion9 before
                // ToVersion10; being stable, it keeps equal numbers in text order.
                Array.Sort(resources);
                // Scripts run in numeric version order. A name whose suffix is not an integer is
                // skipped.
                foreach (var resourceStreamName in resources.Where(e => e.StartsWith(TO_VERSION_SQL_FILE_PREFIX)).OrderBy(name => GetScriptVersion(name, TO_VERSION_SQL_FILE_PREFIX)))
                {
                    int changeVersion;
                    if (int.TryParse(Path.GetFileNameWithoutExtension(resourceStreamName.Replace(TO_VERSION_SQL_FILE_PREFIX, "")), out changeVersion))
                    {
                        // Strictly greater: the script numbered startNotIncludedVersion itself
                        // counts as already applied.
                        if (changeVersion > startNotIncludedVersion)
                        {
                            ExecuteResourceSqlInFirebird(conn, resourceStreamName);
                        }
                    }
                }
            }
            // Runs after the upgrade connection is closed, on a connection of its own, and runs
            // even when no upgrade script matched.
            ExecuteAlwaysRunDbScripts(connectionString);
        }
    }
}
