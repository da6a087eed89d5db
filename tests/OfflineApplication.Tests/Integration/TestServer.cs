extern alias server;
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using server::IntegrationServer;

namespace OfflineApplication.Tests.Integration
{
    /// <summary>
    /// The reporting server stand-in started on a free local port for each test, serving a temp folder whose users.txt
    /// knows the user "resp" with the password "secret"; stopped and its folder removed after the test.
    /// </summary>
    public abstract class TestServer : IDisposable
    {
        protected readonly string _folder = Path.Combine(Path.GetTempPath(), "IntegrationServer_" + Guid.NewGuid().ToString("N"));
        protected readonly ReportingServer _server;
        protected readonly string _url;

        protected TestServer()
        {
            _server = new ReportingServer(_folder);
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            _server.Start(port);
            _url = "http://127.0.0.1:" + port;
            File.WriteAllLines(Path.Combine(_folder, "users.txt"), new[] { "resp:secret" });
        }

        public virtual void Dispose()
        {
            _server.Dispose();
            Directory.Delete(_folder, true);
        }
    }
}
