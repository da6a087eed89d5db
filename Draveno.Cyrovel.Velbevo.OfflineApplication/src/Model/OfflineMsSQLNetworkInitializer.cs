/*
 * Turns a database configuration element into a SQL Server connection string and hands it to the
 * base initializer.
 */
using System.Data.SqlClient;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Configuration;
using OfflineApplication.Business.Data;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Model
{
    public class OfflineMsSQLNetworkInitializer : MsSqlInitializer
    {
        public static string CreateConnectionStringFromConfig(DatabaseConfigurationElement configuration)
        {
            // The port is appended after a comma only when it is set: server "srv" with port 1433
            // gives "Data Source=srv,1433", and without a port it gives just "srv". The timeout is
            // in seconds.
            return string.Format(@"Data Source={0}{4};Initial Catalog={1};USER ID={2};PWD={3};Connection Timeout=900;",
                                configuration.ServerName, configuration.DbName, configuration.UserName, configuration.Password, configuration.Port.HasValue ? "," + configuration.Port.ToString() : "");
        }

        public OfflineMsSQLNetworkInitializer(DatabaseConfigurationElement configuration)
            : base(CreateConnectionStringFromConfig(configuration), true, null)
        {
        }
    }
}
