using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Xunit;

namespace MachineManager.Tests
{
    /// <summary>
    /// The stand-in server on a free loopback port, serving a folder of its own for downloads.
    /// </summary>
    public class ServerFixture : IAsyncLifetime
    {
        private WebApplication app;

        public string Url { get; private set; }
        public string Files { get; } = Path.Combine(Path.GetTempPath(), "mm-files-" + Guid.NewGuid().ToString("N"));

        public async Task InitializeAsync()
        {
            Directory.CreateDirectory(Files);
            app = StubServer.Program.Build(new[] { "--urls", "http://127.0.0.1:0", "--files", Files });
            await app.StartAsync();
            Url = app.Urls.First();
        }

        public async Task DisposeAsync()
        {
            await app.StopAsync();
            Directory.Delete(Files, true);
        }
    }
}
