/*
 * Opens the application's local Firebird database through NHibernate as one lazily created,
 * process-wide instance. On first use it builds the NHibernate configuration with a fixed
 * connection string. It then either creates the database file, schema and seed scripts, or reads
 * the stored schema version and runs embedded upgrade scripts over a raw Firebird connection. Only
 * after that is the session factory built and one long-lived session opened, and every query,
 * save, load and delete method shares that session. A new or upgraded database gets a fresh
 * "latest" version row, and ReadVersion later expects exactly one such row.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Draveno.Cyrovel.Velbevo.Reports;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Misc;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Model;
using FirebirdSql.Data.FirebirdClient;
using FirebirdSql.Data.Isql;
using NHibernate;
using NHibernate.Cfg;
using NHibernate.Criterion;
using NHibernate.Tool.hbm2ddl;
using Iesi.Collections;
using System.Data;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Data
{
	public class Database : IDisposable
	{
		#region Constants

		/// <summary>
		/// Key in the NHibernate properties that initDatabase overwrites, so any connection string
		/// in the config file is replaced by s_ConnectionString.
		/// </summary>
		private const string NHIBERNATE_CONNECTION_PROP = "connection.connection_string";
		/// <summary>
		/// Schema version this build expects: a stored version above it stops startup, and a stored
		/// version below it triggers the upgrade scripts.
		/// </summary>
		private const int DBVERSION = 10;
		/// <summary>
		/// Prefix of embedded upgrade scripts; what follows it, without the extension, is the
		/// target version, e.g. a name ending "ToVersion7.sql" yields 7.
		/// </summary>
		private const string TO_VERSION_SQL_FILE_PREFIX =
				"OfflineApplication.Business.Resources.Sql.UpdateVersion.ToVersion";

		#endregion

		#region Fields

		/// <summary>
		/// Database file under the current user's application-data folder; whether it exists
		/// decides between creating and upgrading.
		/// </summary>
		private static readonly string s_DatabasePath = Path.Combine(Path.Combine(
				Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ESSO"),
				"OfflineApplication.fdb");

		/// <summary>
		/// One connection string shared by NHibernate, the raw Firebird connections used for the
		/// version check and migrations, and database creation.
		/// </summary>
		private static readonly string s_ConnectionString = string.Format(
				"Database=\"{0}\";ServerType=1;username=sysdba;password=masterkey;Charset=WIN1251;", s_DatabasePath);

		private static readonly object s_instanceSync = new object();
		/// <summary>
		/// Used with s_instanceSync for double-checked creation in Instance; volatile keeps other
		/// threads from reading the reference before construction has finished.
		/// </summary>
		private static volatile Database s_instance = null;

		#endregion

		#region Properties

		/// <summary>
		/// Настройки NHibernate.
		/// </summary>
		public Configuration Configuration { get; private set; }

		/// <summary>
		/// Фабрика сессий NHibernate.
		/// </summary>
		public ISessionFactory Factory { get; private set; }

		/// <summary>
		/// Сессия NHibernate.
		/// </summary>
		public ISession Session { get; private set; }

		#endregion

		#region C-tor

		/// <summary>
		/// Конструктор приватный, т.к. класс является синглтоном
		/// </summary>
		private Database()
		{
			// All setup runs here, so the first Instance access does file creation, migration and
			// session opening; if it throws, s_instance stays null and the next access tries
			// again.
			initDatabase();
		}

		private void initDatabase()
		{
			// Читаем конфиг NHibernate и добавляем строку подключения.
			Configuration = new Configuration().Configure();
			// Must come before createDatabase and BuildSessionFactory, since SchemaExport and the
			// factory both take their connection from Configuration.
			Configuration.Properties[NHIBERNATE_CONNECTION_PROP] = s_ConnectionString;

			// Проверка версии и обновление, если это нужно.
			if (!File.Exists(s_DatabasePath))
			{
				try
				{
					// создание БД
					createDatabase();
				}
				catch (Exception e)
				{
					throw new ApplicationException("Не удалось создать БД.", e);
				}

				// Открываем Session
				initFactoryAndSession();

				// Записываем в БД версии приложения и БД
				saveVersionToDatabase(DBVERSION);
			}
			else
			{
				// Read over a raw connection because no NHibernate session exists yet; a file
				// without the version table counts as version 0.
				int databaseVersion = checkDatabaseVersion();

				// An upgrade runs the scripts first, then opens the session, because
				// saveVersionToDatabase needs Session to record the version reached.
				if (databaseVersion > DBVERSION)
				{
					throw new ApplicationException(
							"Версия БД выше версии приложения. Обновите приложение, затем запускайте снова.");
				}
				else if (databaseVersion < DBVERSION)
				{
					// Обновляем БД
					databaseVersion = updateDbFromVersion(databaseVersion);

					// Открываем Session
					initFactoryAndSession();

					// Записываем в БД версии приложения и БД
					saveVersionToDatabase(databaseVersion);
				}
				else
				{
					// Открываем Session
					initFactoryAndSession();
				}
			}
		}

		/// <summary>
		/// Needs an open Session. Clears IsLatest on every stored row, then inserts one row marked
		/// latest, so ReadVersion finds exactly one.
		/// </summary>
		private void saveVersionToDatabase(int current)
		{
			// Все старые версии помечаем не актуальными
			var allVersions = GetAll<Business.Version>();

			foreach (var version in allVersions)
			{
				version.IsLatest = false;
				Session.SaveOrUpdate(version);
			}

			// Записываем в БД версию приложения
			var assemblyVersion = Assembly.GetExecutingAssembly().GetName().Version;

			// The assembly's Build number is stored as Update, so assembly version 2.1.5 is
			// recorded as Major 2, Minor 1, Update 5.
			Business.Version ver = new Business.Version
			{
				DbVersion = current,
				IsLatest = true,
				Major = assemblyVersion.Major,
				Minor = assemblyVersion.Minor,
				Update = assemblyVersion.Build,
				UpdateDateTime = DateTime.Now
			};

			Session.Save(ver);
			Session.Flush();
			// Empties the session cache after the write, so later reads load entities afresh.
			Session.Clear();
		}

		/// <summary>
		/// The factory is built once here; the session stays open for the instance's life and is
		/// replaced only by ReInitSession.
		/// </summary>
		private void initFactoryAndSession()
		{
			// Создаем фабрику
			Factory = Configuration.BuildSessionFactory();

			// открываем сессию
			Session = Factory.OpenSession();
		}

		private static int checkDatabaseVersion()
		{
			int version = 0;

			// Открываем connection
			using (FbConnection connection = new FbConnection(s_ConnectionString))
			{
				connection.Open();

				// Проверяем, есть ли в БД табл. Version
				using (StreamReader sr = new StreamReader(Assembly.GetExecutingAssembly()
						.GetManifestResourceStream(
						"OfflineApplication.Business.Resources.Sql.UpdateVersion.CheckVersionTable.sql")))
				{
					// The resource is split into statements: the first probes for the version
					// table, the second reads the version row.
					FbScript script = new FbScript(sr.ReadToEnd());
					script.Parse();

					var command = connection.CreateCommand();
					command.CommandText = script.Results[0];
                    
					// Если табл. Version нет, то версия БД = 0
					if (command.ExecuteScalar() != null)
					{
						command.CommandText = script.Results[1];

						// A version table with no row, or a null in the column read, stops startup
						// instead of being treated as version 0.
						using (var dataReader = command.ExecuteReader())
						{
							// Если табл есть, но версии нет, то что-то пошло не так
							if (!dataReader.Read() || dataReader.GetValue(3) == DBNull.Value)
							{
								throw new ApplicationException(string.Format(
										"Некорректный файл БД {0}: нет версии в БД.", s_DatabasePath));
							}
							else
							{
								version = dataReader.GetInt32(3);
							}
						}
					}
				}
			}

			return version;
		}

		/// <summary>
		/// Returns the highest version whose script ran, or curVersion unchanged when none is
		/// newer.
		/// </summary>
		private static int updateDbFromVersion(int curVersion)
		{
			int returnVersion;
			// Открываем connection
			using (FbConnection connection = new FbConnection(s_ConnectionString))
			{
				connection.Open();

				// Проигрываем скрипты миграции
				string[] names =
						Assembly.GetExecutingAssembly().GetManifestResourceNames();

				int latestVersion = curVersion;

				// Resource names arrive in no guaranteed order, so they are sorted by version number
				// and scripts run from lowest to highest; the result is the largest version run.
				// Resource names whose suffix is not a number are skipped.
				foreach (var name in names.OrderBy(n => getToVersionNumber(n)))
				{
					if (name.StartsWith(TO_VERSION_SQL_FILE_PREFIX))
					{
						string fileVersionStr = Path.GetFileNameWithoutExtension(
								name.Replace(TO_VERSION_SQL_FILE_PREFIX, string.Empty));
						int fileVersion;

						if (int.TryParse(fileVersionStr, out fileVersion))
						{
							// Example: curVersion 8 with scripts for 7, 9 and 10 runs 9, then 10,
							// and returns 10.
							if (fileVersion > curVersion)
							{
								// A failing script throws out of the constructor, so no new
								// version row is saved.
								executeResourceSqlInFirebird(connection, name);

								latestVersion = fileVersion;
							}
						}
					}
				}
				returnVersion = latestVersion;
			}
			return returnVersion;
		}

		/// <summary>
		/// Sort key for upgrade resources; names without the prefix or a numeric suffix map to 0
		/// and so sort first.
		/// </summary>
		private static int getToVersionNumber(string name)
		{
			int fileVersion;
			if (name.StartsWith(TO_VERSION_SQL_FILE_PREFIX) && int.TryParse(Path.GetFileNameWithoutExtension(
					name.Replace(TO_VERSION_SQL_FILE_PREFIX, string.Empty)), out fileVersion))
			{
				return fileVersion;
			}
			return 0;
		}

		/// <summary>
		/// Reads the resource as code page 1251 and runs each parsed statement as its own command.
		/// </summary>
		private static void executeResourceSqlInFirebird(IDbConnection connection, string resourceStreamName)
		{
			var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceStreamName);
			if (stream == null)
			{
				// A name with no embedded resource gives a null stream, reported as an argument
				// error.
				throw new ArgumentOutOfRangeException("resourceStreamName",
						string.Format("Файл ресурса не найден: {0}", resourceStreamName));
			}

			FbScript script;
			using (StreamReader sr = new StreamReader(stream, Encoding.GetEncoding(1251)))
			{
				script = new FbScript(sr.ReadToEnd());
				script.Parse();
			}
			// Начали выполнять скрипты из команд
            
			foreach (string sqlCommand in script.Results)
			{
				var dbCommand = connection.CreateCommand();

				try
				{
					dbCommand.CommandText = sqlCommand;

					try
					{
						dbCommand.ExecuteNonQuery();
					}
					catch (Exception e)
					{
						// Wraps the database error with the resource name so the failing script
						// can be identified; the original error is kept as the inner exception.
						throw new InvalidOperationException(string.Format("Ошибка в файле {0}", resourceStreamName), e);
					}
				}
				finally
				{
					if (dbCommand != null)
					{
						dbCommand.Dispose();
					}
				}
			}
		}

		/// <summary>
		/// After this the session and factory are closed, yet Instance keeps returning this same
		/// object.
		/// </summary>
		public void Close()
		{
			Session.Flush();
			Session.Close();
			Factory.Close();
		}

		/// <summary>
		/// Writes pending changes, then opens a new session on the same factory; entities loaded
		/// earlier stay attached to the closed session.
		/// </summary>
		public void ReInitSession()
		{
			Session.Flush();
			Session.Close();
			Session = Factory.OpenSession();
		}

		public void RecreateDatabase()
		{
			// Drops and recreates every mapped table, losing their data; the CreateDatabase
			// scripts are not rerun and no version row is written here.
			new SchemaExport(Configuration).Drop(true, true);
			new SchemaExport(Configuration).Create(true, true);
		}

		public IList<T> GetAll<T>() where T : class
		{
			return Session.CreateCriteria<T>().List<T>();
		}

		/// <summary>
		/// Flushes at once, so the change reaches the database before the method returns.
		/// </summary>
		public void Save<T>(T val) where T : class
		{
			Session.SaveOrUpdate(val);
			Session.Flush();
		}

		public T Load<T>(Guid id) where T : class
		{
			// NHibernate Load may return a proxy without querying; a missing row shows up as an
			// error when the proxy is first used.
			return Session.Load<T>(id);
		}

		public T Load<T>(int id) where T : class
		{
			return Session.Load<T>(id);
		}

		public void Delete<T>(T val) where T : DocumentObjectBase
		{
			Session.Delete(val);
			Session.Flush();
			// Raised only after the flush, so handlers run once the row is gone.
			val.OnDelete();
		}

		#endregion

		#region Singleton

		public static Database Instance
		{
			get
			{
				if (s_instance == null)
				{
					lock (s_instanceSync)
					{
						if (s_instance == null)
						{
							s_instance = new Database();
						}
					}
				}
				return s_instance;
			}
		}

		#endregion

		/// <summary>
		/// Создание запроса к БД
		/// </summary>
		/// <param name="commandText">Текст запроса</param>
		/// <returns>Объект запроса</returns>
		private ISQLQuery getCommand(string commandText)
		{
			return Session.CreateSQLQuery(commandText);
		}

		/// <summary>
		/// Получение версии ПО из данных БД
		/// </summary>
		public string ReadVersion()
		{
			// Exactly one latest row is expected: more than one throws, none returns null, and one
			// gives e.g. "2.1.5".
			var versions = Session.CreateCriteria(typeof(Business.Version))
					.Add(Restrictions.Eq("IsLatest", true)).List<Business.Version>();

			if (versions.Count > 1)
			{
				throw new ApplicationException("Более одной записи с флагом последняя в таблице версий.");
			}
			else if (versions.Count == 0)
			{
				return null;
			}
			else
			{
				var version = versions[0];

				return string.Format("{0}.{1}.{2}", version.Major, version.Minor, version.Update);
			}
		}

		internal void SaveSetting(string code, string xmlData)
		{
			ISQLQuery check = getCommand("select CODE from SETTINGS where CODE = :CODE");
			check.SetString("CODE", code);
			IList chk = check.List();

			// Upsert: an existing CODE row is updated, otherwise a new row is inserted.
			ISQLQuery query = getCommand(chk.Count > 0 ?
					"update SETTINGS set XMLDATA = :XMLDATA where CODE = :CODE" :
					"insert into SETTINGS (CODE, XMLDATA) values (:CODE, :XMLDATA)");

			query.SetString("CODE", code);
			// The XML text is stored as UTF-8 bytes.
			query.SetBinary("XMLDATA", Encoding.UTF8.GetBytes(xmlData));
			query.ExecuteUpdate();
		}

		#region Создание БД

		/// <summary>
		/// Создание файла БД Firebird.
		/// </summary>
		private void createDatabase()
		{
			string dbDir = Path.GetDirectoryName(s_DatabasePath);
			if (!Directory.Exists(dbDir))
			{
				Directory.CreateDirectory(dbDir);
			}

			FbConnection.CreateDatabase(s_ConnectionString);

			// Tables are created from the NHibernate mappings first, so the creation scripts below
			// can rely on them.
			new SchemaExport(Configuration).Create(true, true);

			var names = Assembly.GetExecutingAssembly().GetManifestResourceNames();
			// Sorted so the CreateDatabase scripts run in name order.
			Array.Sort(names);
			using (FbConnection connection = new FbConnection(s_ConnectionString))
			{
				connection.Open();

				foreach (string name in names)
				{
					if (name.StartsWith("OfflineApplication.Business.Resources.Sql.CreateDatabase."))
					{
						executeResourceSqlInFirebird(connection, name);
					}
				}
			}
		}

		#endregion

		#region IDisposable Members

		public void Dispose()
		{
			// Disposing does the same flush and close as Close.
			Close();
		}

		#endregion
	}
}
