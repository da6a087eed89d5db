/*
 * Keeps a local embedded Firebird database file in the user's application-data folder in step with
 * this code. Configure builds the base NHibernate configuration and then takes one of these paths:
 * creates the file, schema and version row when the file is missing; rejects a newer stored
 * version; upgrades an older one and records DBVERSION; or only runs the always-run scripts when
 * the versions match.
 */
using System;
using System.Data;
using System.IO;
using System.Reflection;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Business;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Data;
using FirebirdSql.Data.FirebirdClient;
using FirebirdSql.Data.Isql;
using NHibernate;
using NHibernate.Cfg;
using NHibernate.Context;
using NHibernate.Criterion;
using NHibernate.Engine;
using NHibernate.SqlCommand;
using NHibernate.Tool.hbm2ddl;
using Version = Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Business.Version;

namespace OfflineApplication.Business.Data
{
    public class FbClientInitializer : FbBaseInitializer
    {
        static readonly string s_DatabasePath = Path.Combine(Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), "ESSO"), "OfflineApplication.fdb");
        /// <summary>
        /// ServerType=1 selects the Firebird embedded server, so no separate server process is
        /// used. ClientLibrary names the client library that loads the embedded engine (Debian's
        /// libfbclient.so.2). Pooling is off: a pooled connection detached by the pool's timer while
        /// the process exits leaves the embedded engine spinning and the process never ends.
        /// </summary>
        static readonly string s_ConnectionString = string.Format("Database=\"{0}\";ServerType=1;username=sysdba;password=masterkey;Charset=WIN1251;ClientLibrary=libfbclient.so.2;Pooling=false;", s_DatabasePath);

        public override string ConnectionString
        {
            get { return s_ConnectionString; }
        }

        /// <summary>
        /// The pathToConfig argument is not used; the configuration always comes from the embedded
        /// resource.
        /// </summary>
        public override NHibernate.Cfg.Configuration Configure(string pathToConfig = null)
        {
            var configuration = base.Configure(null);

            // Only the file's existence picks creation over upgrade; a file that
            // CheckDatabaseVersion reads as version 0 gets every ToVersion script.
            if (!File.Exists(s_DatabasePath))
            {
                try
                {
                    CreateDatabase(configuration);
                }
                catch (Exception ex)
                {
                    throw new ApplicationException("Не удалось создать БД.", ex);
                }
            }
            else
            {
                // Example with DBVERSION 39: a stored 37 runs ToVersion38 and 39 plus the
                // always-run scripts and then saves 39; a stored 39 runs only the always-run
                // scripts; a stored 40 throws.
                var currentDatabaseVersion = CheckDatabaseVersion();
                if (currentDatabaseVersion > DBVERSION)
                {
                    throw new ApplicationException("Версия БД выше версии приложения. Обновите приложение, затем запускайте снова.");
                }
                if (currentDatabaseVersion < DBVERSION)
                {
                    // The version row is written only after every script succeeds, so a failed
                    // upgrade leaves the old number and the next start repeats the upgrade.
                    UpdateDbFromVersion(currentDatabaseVersion, ConnectionString);
                    SaveVersionToDatabase(configuration, DBVERSION);
                }

                // Compares the value read before any upgrade, so after an upgrade the always-run
                // scripts do not run a second time.
                if (currentDatabaseVersion == DBVERSION)
                {
                    ExecuteAlwaysRunDbScripts(ConnectionString);
                }
            }
            return configuration;
        }


        /// <summary>
        /// Order matters: the directory and empty file must exist before SchemaExport creates the
        /// mapped tables in it (also printing the DDL to standard output), and the Version table
        /// must exist before ExecuteAllCreateDbScripts saves the version row.
        /// </summary>
        private void CreateDatabase(NHibernate.Cfg.Configuration configuration)
        {
            var databaseDir = Path.GetDirectoryName(s_DatabasePath);
            if (!Directory.Exists(databaseDir))
            {
                Directory.CreateDirectory(databaseDir);
            }
            FbConnection.CreateDatabase(ConnectionString);

            new SchemaExport(configuration).Create(true, true);

            ExecuteAllCreateDbScripts(configuration, ConnectionString);
        }

        /// <summary>
        /// Returns 0 when the first statement of the embedded check script yields no value;
        /// otherwise the version is column 3 of the second statement's first row, and a missing row
        /// or a null there throws ApplicationException.
        /// </summary>
        private static int CheckDatabaseVersion()
        {
            var result = 0;
            using (var con = new FbConnection(s_ConnectionString))
            {
                con.Open();

                using (var reader = new StreamReader(Assembly.GetExecutingAssembly().GetManifestResourceStream("Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Resources.Sql.Firebird.UpdateVersion.CheckVersionTable.sql")))
                {
                    var script = new FbScript(reader.ReadToEnd());
                    script.Parse();

                    var com = con.CreateCommand();
                    com.CommandText = script.Results[0].Text;
                    if (com.ExecuteScalar() != null)
                    {
                        com.CommandText = script.Results[1].Text;
                        using (var dr = com.ExecuteReader())
                        {
                            if (!dr.Read() || dr.GetValue(3) == DBNull.Value)
                            {
                                throw new ApplicationException(string.Format("Некорректный файл БД {0}: нет версии в БД.", s_DatabasePath));
                            }
                            result = dr.GetInt32(3);
                        }
                    }
                }
            }
            return result;
        }

    }
}
