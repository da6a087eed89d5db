// Стоит вместо: сервер ТОГС, с которым работает программа (шаблоны, приём отчётов, уведомления, обновления).
using System;
using System.Threading;

namespace IntegrationServer
{
    /// <summary>
    /// Запуск сервера: IntegrationServer.exe &lt;порт&gt; &lt;папка&gt;.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port;
            if (args.Length != 2 || !Int32.TryParse(args[0], out port))
            {
                Console.Error.WriteLine("Usage: IntegrationServer.exe <port> <folder>");
                return 1;
            }

            using (var server = new ReportingServer(args[1]))
            {
                server.Start(port);
                Console.WriteLine("Integration server on http://127.0.0.1:{0}/ serving {1}", port, server.Folder);
                var stop = new ManualResetEvent(false);
                Console.CancelKeyPress += (sender, e) =>
                {
                    e.Cancel = true;
                    stop.Set();
                };
                stop.WaitOne();
            }
            return 0;
        }
    }
}
