/*
 * Builds and upgrades a SQL Server database from SQL scripts embedded as assembly resources, and
 * configures NHibernate through the DataBaseInitializer base. A new database first gets every
 * CreateDatabase script in name order; then DBVERSION is stored, then every ToVersion script runs,
 * then every AlwaysRun script. An existing database is upgraded by UpdateDbFromVersion, which runs
 * the ToVersion scripts above the current version and ends with the AlwaysRun scripts. Each script
 * is sent as a single command, and each pass uses one connection.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Data.SqlClient;
using NHibernate.Cfg;
using System.Data;

namespace OfflineApplication.Business.Data
{
    /// <summary>
    /// Надстройка над DataBaseInitializer для работы с MsSql
    /// </summary>
    public class MsSqlInitializer : DataBaseInitializer
    {
        /// <summary> Строка подключения </summary>
        private readonly string _connectionString;
        /// <summary> Проверять версию БД при конфигурировании на соответствие DBVERSION </summary>
        private readonly bool _checkDbVersion;
        /// <summary>
        /// When set, Configure passes this path to the base instead of calling the default
        /// overload.
        /// </summary>
        private readonly string _pathToConfig;
        /// <summary>
        /// Resource names under this prefix end in a version number and an extension, such as
        /// ToVersion7.sql; the number decides whether a script runs and in what order.
        /// </summary>
        public const string TO_VERSION_SQL_FILE_PREFIX = "Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Resources.Sql.MsSQL.UpdateDatabase.ToVersion";
        public const string CREATE_DB_SQL_FILE_PREFIX = "Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Resources.Sql.MsSQL.CreateDatabase.";
        public const string CONFIGURATION_MSSQL = "Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Resources.DbConfigurations.MsSQL.xml";
        public const string ALWAYS_RUN_DB_SQL_FILE_PREFIX = "Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Resources.Sql.MsSQL.AlwaysRun.";
        /// <summary>
        /// This version is written after creation and, when _checkDbVersion is true, checked by
        /// Configure.
        /// </summary>
        public const int DBVERSION = 8;
        public const int DBVERSION_SCRIPTS_MUST_BE_REENTERABLE = 1;

        /// <summary> Конструктор. </summary>
        /// <param name="connectionString">Строка подключения.</param>
        /// <param name="checkDbVersion">Признак того, что метод Configure должен проверить версию базы на актуальность.</param>
        public MsSqlInitializer(string connectionString, bool checkDbVersion = true, string pathToConfig = null)
        {
            // An empty string is refused as well as null, and both throw ArgumentNullException.
            if (string.IsNullOrEmpty(connectionString))
            {
                throw new ArgumentNullException("connectionString");
            }
            _connectionString = connectionString;
            _checkDbVersion = checkDbVersion;
            _pathToConfig = pathToConfig;
            // Points the base class at the embedded MsSQL configuration resource, so it is set
            // before any Configure call.
            CONFIGURATION_FILE_NAME = CONFIGURATION_MSSQL;
        }

        /// <summary> Строка подключения. </summary>
        /// <returns>Строка подключения.</returns>
        public override string ConnectionString
        {
            get { return _connectionString; }
        }

        /// <summary> Сконфигурировать NHibernate для работы с БД. </summary>
        /// <returns>Конфигурация NHibernate.</returns>
        public override Configuration Configure(string pathToConfig = null)
        {
            Configuration configuration;
            // The path given to the constructor chooses the base overload; this method's
            // pathToConfig argument is not read.
            if (_pathToConfig != null) configuration = base.Configure(_pathToConfig);
            else configuration = base.Configure();

            if (_checkDbVersion)
            {
                CheckDatabaseVersion(configuration, DBVERSION);
            }
            return configuration;
        }

        /// <summary> Выполнить SQL из ресурса. </summary>
        /// <param name="connection">Соединение.</param>
        /// <param name="resourceStreamName">Имя ресурса с SQL.</param>
        protected static void ExecuteResourceSqlInMsSql(IDbConnection connection, string resourceStreamName)
        {
            // Resources are looked up in the assembly that holds this class. A missing name gives
            // a null stream and is reported as ArgumentOutOfRangeException.
            Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceStreamName);
            if (stream == null)
            {
                throw new ArgumentOutOfRangeException("resourceStreamName", string.Format("Файл ресурса не найден: {0}", resourceStreamName));
            }
            // Script text is decoded as code page 1251, so any non-ASCII text in the scripts must
            // be saved in that encoding.
            using (var sr = new StreamReader(stream, Encoding.GetEncoding(1251)))
            {
                try
                {
                    // The whole file goes out as one SqlCommand, so it must be a single batch,
                    // because SqlCommand does not understand GO separators. The connection must be
                    // a SqlConnection, or the cast throws.
                    var command = new SqlCommand(sr.ReadToEnd(), (SqlConnection)connection);
                    // The command takes the connection's timeout in seconds; a value of 0 lets the
                    // command wait without limit.
                    command.CommandTimeout = connection.ConnectionTimeout;
                    command.ExecuteNonQuery();
                }
                catch (Exception exception)
                {
                    // Any failure, SQL errors included, is thrown again with the resource name in
                    // the message and the first exception as inner.
                    throw new InvalidOperationException(string.Format("Ошибка в файле {0}", resourceStreamName), exception);
                }
            }
        }

        /// <summary> Создать все объекты БД. </summary>
        /// <param name="configuration">Конфигурация NHibernate.</param>
        /// <param name="connectionString">Строка подключения.</param>
        public static void ExecuteAllCreateDbScripts(Configuration configuration, string connectionString)
        {
            // Имена файлов
            string[] resourceNames = Assembly.GetAssembly(typeof (MsSqlInitializer)).GetManifestResourceNames();
            // Sorting by full name fixes the run order, but the comparison is on text, so
            // CreateDatabase.10 would run before CreateDatabase.2.
            Array.Sort(resourceNames);
            using (var connection = new SqlConnection(connectionString))
            {
                connection.Open();
                foreach (string resourceName in resourceNames.Where(e => e.StartsWith(CREATE_DB_SQL_FILE_PREFIX)))
                {
                    ExecuteResourceSqlInMsSql(connection, resourceName);
                }
                connection.Close();
            }
            // Запись номера версии
            SaveVersionToDatabase(configuration, DBVERSION);
            // Заполнение определённых полей начальными данными
            UpdateDbFromVersion(0, connectionString);
        }

        public static void ExecuteAlwaysRunDbScripts(string connectionString)
        {
            // These names are not sorted, so AlwaysRun scripts run in the order
            // GetManifestResourceNames returns them. They run at the end of every creation and
            // upgrade.
            string[] resourceNames = Assembly.GetExecutingAssembly().GetManifestResourceNames();
            using (var connection = new SqlConnection(connectionString))
            {
                connection.Open();

                var alwaysRunFileNames = resourceNames
                    .Where(x => x.StartsWith(ALWAYS_RUN_DB_SQL_FILE_PREFIX));
                foreach (string fileName in alwaysRunFileNames)
                {
                    ExecuteResourceSqlInMsSql(connection, fileName);
                }

                connection.Close();
            }
        }

        /// <summary> Обновить БД с заданной версии на максимально доступную. </summary>
        /// <param name="startNotIncludedVersion">Текущая версия.</param>
        /// <param name="connectionString">Строка подключения.</param>
        public static void UpdateDbFromVersion(int startNotIncludedVersion, string connectionString)
        {
            // All ToVersion scripts share one connection and no transaction, so a failing script
            // stops the loop with the earlier scripts already applied.
            using (var connection = new SqlConnection(connectionString))
            {
                connection.Open();
                string[] resourceNames = Assembly.GetExecutingAssembly().GetManifestResourceNames();
                Array.Sort(resourceNames);
                // With startNotIncludedVersion 5 and scripts ToVersion1..8, only ToVersion6, 7 and
                // 8 run, in numeric version order.
                foreach (var resourceName in resourceNames.Where(e => e.StartsWith(TO_VERSION_SQL_FILE_PREFIX)).OrderBy(name => GetScriptVersion(name, TO_VERSION_SQL_FILE_PREFIX)))
                {
                    int toVersion;
                    // The prefix is removed and the extension dropped, so ToVersion7.sql gives 7;
                    // names whose remainder does not parse as an integer are skipped.
                    if (int.TryParse(Path.GetFileNameWithoutExtension(resourceName.Replace(TO_VERSION_SQL_FILE_PREFIX, "")), out toVersion) &&
                        toVersion > startNotIncludedVersion)
                    {
                        ExecuteResourceSqlInMsSql(connection, resourceName);
                    }
                }
                connection.Close();
            }
            // AlwaysRun scripts run even when no ToVersion script is newer than
            // startNotIncludedVersion.
            ExecuteAlwaysRunDbScripts(connectionString);
        }
    }
}
