using System;
using System.Linq;
using ApiServer;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;

namespace BELBEVIO.Tests
{
    /// <summary>
    /// Runs the API stand-in (stubs/ApiServer) in this process on a free loopback port.
    /// </summary>
    public class ApiServerFixture : IDisposable
    {
        WebApplication app;

        public ApiServerFixture()
        {
            Start("http://127.0.0.1:0");
        }

        /// <summary>
        /// The address that the clients take, ending in /v1; it stays the same across restarts.
        /// </summary>
        public string BaseUrl { get; private set; }

        public State State => app.Services.GetRequiredService<State>();

        /// <summary>
        /// Starts the server again on the same port with fresh state, so every issued token is forgotten.
        /// </summary>
        public void Restart()
        {
            var url = app.Urls.First();
            Dispose();
            Start(url);
        }

        public void Dispose()
        {
            app.StopAsync().GetAwaiter().GetResult();
            app.DisposeAsync().AsTask().GetAwaiter().GetResult();
        }

        void Start(string url)
        {
            app = Server.Create(new[] { "--urls", url });
            app.StartAsync().GetAwaiter().GetResult();
            BaseUrl = app.Urls.First() + "/v1";
        }
    }
}
