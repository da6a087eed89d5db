using System;
using System.Net;
using Draveno.Cyrovel.Velbevo.OfflineApplication.IntegrationClient;
using Xunit;

namespace OfflineApplication.Tests.Integration
{
    /// <summary>The program's own client on the paths that no job test takes, against the server stand-in.</summary>
    public class IntegrationServerTests : TestServer
    {
        private IOnlineIntegration Client(bool secure, string password = null)
        {
            var client = OnlineIntegrationServiceFactory.Default.GetOnlineIntegraionService(
                _url + (secure ? "/secure" : "/public"), new Draveno.Cyrovel.Velbevo.OfflineApplication.Configuration.ProxySettings(), TimeSpan.FromSeconds(30), secure, false);
            if (password != null)
            {
                client.SetCredentials("resp", password);
            }
            return client;
        }

        [Fact]
        public void CredentialsGoOnlyToSecureService_AndConnectionFailureStaysWebException()
        {
            using (var unsecure = Client(false, "secret"))
            {
                Assert.Equal("Не заданы имя пользователя и пароль", Assert.Throws<ApplicationException>(() => unsecure.UploadReports(new byte[1])).Message);
            }

            // A server that cannot be reached stays a WebException, which the actions report as a connection failure.
            _server.Dispose();
            using (var client = Client(false))
            {
                Assert.Throws<WebException>(() => client.GetActualVersion());
            }
        }
    }
}
