/*
 * Redirects requests made through WebRequest.Create for the listed hosts to local stub servers.
 * Each field passes its server through Route, which registers a Loopback creator per host prefix,
 * so registration happens when the class is first used and stays process-wide.
 */
using System;
using System.Net;
using Stubs;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// The stand-in servers, started once; the product's own hosts are routed to them.
    /// </summary>
    static class Servers
    {
        public const string Salt = "test-salt";

        public static readonly BaiduOcrServer Ocr = Route(new BaiduOcrServer(), "https://aip.baidubce.com");

        /// <summary>
        /// Salt is passed to PayServer and kept public, so tests can share the same value.
        /// </summary>
        public static readonly PayServer Pay = Route(new PayServer(Salt,
            new PayServer.Product { Key = "0054", Title = "Year", Price = "68", Unit = "CNY", VIPType = 12 },
            new PayServer.Product { Key = "0055", Title = "Month", Price = "18", Unit = "CNY", VIPType = 1 },
            new PayServer.Product { Key = "0056", Title = "Quarter", Price = "38.5", Unit = "CNY", VIPType = 3 },
            new PayServer.Product { Key = "0082", Title = "Other channel", Price = "10", Unit = "CNY", VIPType = 1 }),
            "https://pay.appvendor.example", "https://pay.paysvc.example");

        /// <summary>
        /// Returning the same T lets each field keep its concrete server type.
        /// </summary>
        private static T Route<T>(T server, params string[] hosts) where T : LoopbackServer
        {
            foreach (string host in hosts)
            {
                WebRequest.RegisterPrefix(host, new Loopback { Port = server.Port });
            }
            return server;
        }

        private class Loopback : IWebRequestCreate
        {
            public int Port;

            public WebRequest Create(Uri uri) => WebRequest.CreateHttp($"http://127.0.0.1:{Port}{uri.PathAndQuery}");
        }
    }
}
