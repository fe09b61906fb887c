using System;
using System.Net;
using System.Net.Sockets;
using Ticketpark.StandIn;

namespace Zalrotor.Tests
{
    internal static class StandIns
    {
        /// <summary>
        /// Starts the ticketing stand-in on a free port of this machine; gives its address.
        /// </summary>
        public static TicketparkStandIn Start(TimeSpan tokenLifetime, out string url)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var standIn = new TicketparkStandIn("catalogue.json", port, tokenLifetime);
            standIn.Start();
            url = $"http://127.0.0.1:{port}";
            return standIn;
        }
    }
}
