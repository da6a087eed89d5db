/*
 * Configures NHibernate for a Firebird database given by the caller's connection string and an
 * optional configuration file, and by default checks that the stored version equals DBVERSION; it
 * never creates or upgrades the database.
 */
using System;

namespace OfflineApplication.Business.Data
{
    public class FbNetworkInitializer : FbBaseInitializer
    {
        /// <summary>
        /// A null or empty connectionString throws ArgumentNullException; the values are kept for
        /// Configure, which ignores its own argument and uses the pathToConfig given here.
        /// </summary>
        public FbNetworkInitializer(string connectionString, bool checkDbVersion = true, string pathToConfig = null)
        {
            if (string.IsNullOrEmpty(connectionString))
            {
                throw new ArgumentNullException("connectionString");
            }
            _connectionString = connectionString;
            _checkDbVersion = checkDbVersion;
            _pathToConfig = pathToConfig;

            CONFIGURATION_FILE_NAME = CONFIGURATION_FIREBIRD;
        }

        public override string ConnectionString
        {
            get { return _connectionString; }
        }

        public override NHibernate.Cfg.Configuration Configure(string pathToConfig = null)
        {
            NHibernate.Cfg.Configuration result;
            if (_pathToConfig != null)
            {
                result = base.Configure(_pathToConfig);
            }
            else
            {
                result = base.Configure(null);
            }
            if (_checkDbVersion)
            {
                // A mismatch throws ApplicationException; passing checkDbVersion false skips the
                // check and the session factory it builds.
                CheckDatabaseVersion(result, DBVERSION);
            }

            return result;
        }

        private readonly string _connectionString;
        private readonly bool _checkDbVersion;
        private readonly string _pathToConfig;

        public const string CONFIGURATION_FIREBIRD
            = "Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Resources.DbConfigurations.Firebird.xml";

    }
}
