using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Threading;
using Microsoft.AspNetCore.Builder;
using TimelineServer;

namespace MyTimeline.Tests
{
    /// <summary>The network of the tests: the server replacement on a free loopback port, reached through the proxy setting.</summary>
    public static class Web
    {
        private static TimelineService service;
        private static string serverAddress;
        private static readonly List<TcpClient> held = new List<TcpClient>();

        /// <summary>The server replacement, emptied, with the app's requests pointed at it.</summary>
        public static TimelineService Server()
        {
            if (service == null)
            {
                service = new TimelineService();
                var app = service.Build(new[] { "--urls", "http://127.0.0.1:0" });
                app.StartAsync().Wait();
                serverAddress = app.Urls.First();
            }
            service.Devices.Clear();
            service.Users.Clear();
            service.Uploads.Clear();
            WebRequest.DefaultWebProxy = new WebProxy(serverAddress);
            return service;
        }

        /// <summary>Points the app's requests at a loopback port where nothing listens.</summary>
        public static void NoServer()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + port);
        }

        /// <summary>Points the app's requests at a server that gives every request the same raw answer, or none at all.</summary>
        public static void Raw(string answer)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port);
            Task.Run(async () =>
            {
                while (true)
                {
                    var client = await listener.AcceptTcpClientAsync();
                    lock (held) held.Add(client);
                    if (answer == null) continue;
                    var stream = client.GetStream();
                    var buffer = new byte[4096];
                    await stream.ReadAsync(buffer, 0, buffer.Length);
                    var bytes = Encoding.ASCII.GetBytes(answer);
                    await stream.WriteAsync(bytes, 0, bytes.Length);
                    client.Close();
                }
            });
        }

        /// <summary>Runs the UI thread until the condition holds; false after ten seconds.</summary>
        public static bool WaitFor(Func<bool> condition)
        {
            var end = DateTime.UtcNow.AddSeconds(10);
            while (!condition())
            {
                if (DateTime.UtcNow > end) return false;
                Dispatcher.Run(TimeSpan.FromMilliseconds(100));
            }
            return true;
        }
    }
}
