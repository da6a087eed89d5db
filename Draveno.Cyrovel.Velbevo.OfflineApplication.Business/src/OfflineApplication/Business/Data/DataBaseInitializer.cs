/*
 * Builds the NHibernate configuration and keeps the application's version row in the database.
 * Configure reads NHibernate settings from a given file or, by default, from the embedded resource
 * named by CONFIGURATION_FILE_NAME. It then replaces the connection string with the one a subclass
 * returns from ConnectionString. CheckDatabaseVersion and SaveVersionToDatabase each build and
 * dispose their own session factory from such a configuration. The first demands exactly one
 * Version row flagged IsLatest with the expected DbVersion, and the second clears that flag on
 * every row before inserting a new flagged row, so the rule stays true.
 */
using System;
using System.IO;
using System.Reflection;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Business;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Data;
using NHibernate;
using NHibernate.Cfg;
using NHibernate.Tool.hbm2ddl;
using Version = Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Business.Version;
using NHibernate.Criterion;

namespace OfflineApplication.Business.Data
{
    public abstract class DataBaseInitializer
    {
        public const string NHIBERNATE_CONNECTION_PROP = "connection.connection_string";
        
        /// <summary>
        /// Read at the end of Configure, so a subclass must be able to return its value before
        /// Configure runs, for instance by setting it in its constructor.
        /// </summary>
        public abstract string ConnectionString { get; }

        /// <summary>
        /// With a path, that file must exist or an IOException naming it is thrown; with null, the
        /// XML is read from the executing assembly's manifest resource named by
        /// CONFIGURATION_FILE_NAME.
        /// </summary>
        public virtual Configuration Configure(string pathToConfig = null)
        {
            Configuration result;
            if (pathToConfig != null)
            {
                if (!File.Exists(pathToConfig))
                {
                    throw new IOException("Не найден файл конфигураций по пути: " + pathToConfig);
                }
                result = new Configuration().Configure(pathToConfig);
            }
            else
            {
                try
                {
                    // The bare catch turns every exception from this call into the IOException
                    // below, whether the resource is absent or fails to load.
                    result = new Configuration().Configure(Assembly.GetExecutingAssembly(), CONFIGURATION_FILE_NAME);
                }
                catch
                {
                    throw new IOException("Не найден файл конфигураций в сборке: " + CONFIGURATION_FILE_NAME);
                }
            }
            // Whatever connection string the XML holds is overwritten here, so the value from
            // ConnectionString always wins.
            result.Properties[NHIBERNATE_CONNECTION_PROP] = ConnectionString;
            result.EntityNotFoundDelegate = new OfflineEntityNotFoundDelegate();
            return result;
        }

        /// <summary>
        /// Throws ApplicationException unless exactly one row has IsLatest set and its DbVersion
        /// equals dbVersion; for example, a stored 38 against an expected 39 gives the
        /// lower-version message and a stored 40 the higher-version one.
        /// </summary>
        public virtual void CheckDatabaseVersion(Configuration configuration, int dbVersion)
        {
            using (var sessionFactory = configuration.BuildSessionFactory())
            using (var session = sessionFactory.OpenSession())
            {
                var versions = session.CreateCriteria<Version>()
                    .Add(Restrictions.Eq("IsLatest", true))
                    .List<Version>();

                if (versions.Count == 0)
                {
                    throw new ApplicationException("Не найдена версия приложения в БД");
                }
                if (versions.Count > 1)
                {
                    throw new ApplicationException("Найдено более одной актуальной версии приложения в БД");
                }

                var ver = versions[0];

                if (ver.DbVersion < dbVersion)
                {
                    throw new ApplicationException("Версия БД ниже версии приложения. Обновите БД, затем запустите снова.");
                }
                if (ver.DbVersion > dbVersion)
                {
                    throw new ApplicationException("Версия БД выше версии приложения. Обновите приложение, затем запустите снова.");
                }
            }
        }

        public static void SaveVersionToDatabase(Configuration configuration, int current)
        {
            using (var sessionFactory = configuration.BuildSessionFactory())
            using (var session = sessionFactory.OpenSession())
            {
                // Every row is loaded, not just the flagged one, so after this loop no row keeps
                // IsLatest and the new row below becomes the only one CheckDatabaseVersion
                // accepts.
                var versions = session.CreateCriteria<Version>().List<Version>();
                foreach (var version in versions)
                {
                    version.IsLatest = false;
                    session.SaveOrUpdate(version);
                }

                var assemblyVersion = Assembly.GetExecutingAssembly().GetName().Version;
                var newVersion = new Version
                                     {
                                         DbVersion = current,
                                         IsLatest = true,
                                         Major = assemblyVersion.Major,
                                         Minor = assemblyVersion.Minor,
                                         Update = assemblyVersion.Build,
                                         UpdateDateTime = DateTime.Now
                                     };

                session.Save(newVersion);
                // Pending changes are written here; there is no transaction, and disposing the
                // session does not flush.
                session.Flush();
                session.Clear();
            }
        }

        /// <summary>
        /// A protected instance field rather than a constant, so a subclass constructor can point
        /// Configure at another embedded resource.
        /// </summary>
        protected string CONFIGURATION_FILE_NAME = "Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Resources.DbConfigurations.Firebird.xml";

        /// <summary>
        /// The version number of an update script, e.g. 15 for prefix + "15.sql"; a name whose suffix
        /// is not an integer sorts last.
        /// </summary>
        protected static int GetScriptVersion(string resourceName, string prefix)
        {
            int version;
            // Replace removes every occurrence of the prefix and only the last extension is
            // stripped, so "...ToVersion15a.sql" or "...ToVersion15.1.sql" yields int.MaxValue.
            return int.TryParse(Path.GetFileNameWithoutExtension(resourceName.Replace(prefix, "")), out version) ? version : int.MaxValue;
        }
    }
}
