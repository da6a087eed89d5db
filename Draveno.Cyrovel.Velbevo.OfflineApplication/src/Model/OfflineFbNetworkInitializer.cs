/*
 * Builds a connection string from a database configuration element and passes it to the base
 * initializer.
 */
using Draveno.Cyrovel.Velbevo.OfflineApplication.Configuration;
using OfflineApplication.Business.Data;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Model
{
    internal class OfflineFbNetworkInitializer : FbNetworkInitializer
    {
        public static string CreateConnectionStringFromConfig(DatabaseConfigurationElement configuration)
        {
            // User, password, database, server and port come from the configuration, and every
            // other setting is fixed for all connections. Each placeholder is filled in the order
            // of the arguments below.
            return string.Format(@"User={0};
									Password={1};
									Database={2};
									DataSource={3};
									Port={4};
									Dialect=3;
									Charset=WIN1251;
									Pooling=true;
									BLOBS TO CACHE=65000;
									MinPoolSize=0;MaxPoolSize=50;Packet Size=8192;ServerType=0;",
								configuration.UserName, configuration.Password,
								configuration.DbName, configuration.ServerName, 
                                    configuration.Port);
        }

        public OfflineFbNetworkInitializer(DatabaseConfigurationElement configuration)
            :base(CreateConnectionStringFromConfig(configuration), true, null)
        {            
        }
    }
}
