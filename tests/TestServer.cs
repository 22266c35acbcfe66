using System;
using System.Net;
using System.Net.Sockets;
using Cydanor.Helpers;
using Microsoft.AspNetCore.Builder;

namespace Cydanor.Tests
{
    /// <summary>
    /// The web API stand-in on a free loopback port, with WebApiHttpClient pointed at it.
    /// </summary>
    public sealed class TestServer : IDisposable
    {
        readonly WebApplication app;

        public TestServer()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var url = "http://127.0.0.1:" + port + "/";
            app = WebApi.Server.Build(url);
            app.StartAsync().Wait();
            WebApiHttpClient.basePath = url;
        }

        public void Dispose()
        {
            app.StopAsync().Wait();
        }
    }
}
