using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using log4net;
using log4net.Appender;
using log4net.Config;
using RalbeTec.Reshare.Stubs;

namespace RalbeTec.Reshare.Tests
{
    /// <summary>
    /// Starts the stand-in back end on free loopback ports for one test, and counts what the
    /// library logs about it.
    /// </summary>
    public sealed class StandIn : IDisposable
    {
        private static readonly MemoryAppender _log = new MemoryAppender();

        public string ApiUrl { get; } = $"http://127.0.0.1:{FreePort()}/";
        public string OpenUrlListenerUrl { get; } = $"http://127.0.0.1:{FreePort()}/";
        public ReshareServer Server { get; private set; }

        static StandIn()
        {
            BasicConfigurator.Configure(LogManager.GetRepository(typeof(ReshareBaseClient).Assembly), _log);
        }

        public StandIn()
        {
            Restart();
        }

        /// <summary>
        /// A new stand-in on the same ports, which knows none of the tokens that the last one issued.
        /// </summary>
        public void Restart()
        {
            Server?.Dispose();
            Server = new ReshareServer(ApiUrl, OpenUrlListenerUrl, "diku", "admin", "admin", "data.json");
            Server.Start();
        }

        public ReshareSearchClient SearchClient(string password = "admin") =>
            new ReshareSearchClient(ApiUrl, "diku", "admin", password);

        public ReshareRequestClient RequestClient() =>
            new ReshareRequestClient(ApiUrl, OpenUrlListenerUrl, "diku", "diku", "admin", "admin");

        public int LoggedLines(string start) =>
            _log.GetEvents().Count(e => e.RenderedMessage.StartsWith(start, StringComparison.Ordinal));

        public void Dispose() => Server.Dispose();

        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
