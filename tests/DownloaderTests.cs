/*
 * Checks WebDownloader by serving files from the fixture's folder and downloading them over HTTP
 * into a temporary folder. xUnit creates a new instance for each test, so each test gets its own
 * target folder, and Dispose removes it again. The tests cover a full download, a name clash, a
 * missing source and a cancel, and check State, Complete and what is left on disk.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using MachineManager.Downloader;
using Xunit;

namespace MachineManager.Tests
{
    public class DownloaderTests : IClassFixture<ServerFixture>, IDisposable
    {
        private readonly ServerFixture server;
        /// <summary>
        /// The GUID in the name keeps the folders of different tests and runs apart.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "mm-downloads-" + Guid.NewGuid().ToString("N"));

        public DownloaderTests(ServerFixture server)
        {
            this.server = server;
        }

        public void Dispose()
        {
            if (Directory.Exists(folder)) Directory.Delete(folder, true);
        }

        private byte[] Serve(string path, int size)
        {
            var bytes = new byte[size];
            // Seeding with the size makes the bytes repeatable, so a failing run can be reproduced
            // with the same content.
            new Random(size).NextBytes(bytes);
            string file = Path.Combine(server.Files, path);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllBytes(file, bytes);
            return bytes;
        }

        private WebDownloader Downloader(string path, bool ensureUniqueName = false)
        {
            return new WebDownloader { FromUrl = server.Url + "/" + path, ToFolder = folder, EnsureUniqueName = ensureUniqueName };
        }

        [Fact]
        public async Task Start_WritesTheFilesBytes_AndEndsComplete()
        {
            var bytes = Serve("images/windows10.zip", 300000);
            var downloader = Downloader("images/windows10.zip");

            await downloader.Start();

            // All 300000 bytes are compared, so any lost or reordered chunk fails the test, and
            // Name is expected to be the URL's last segment.
            Assert.Equal(bytes, File.ReadAllBytes(downloader.Path));
            Assert.Equal("windows10.zip", downloader.Name);
            Assert.True(downloader.Complete);
            Assert.Equal(States.Completed, downloader.State);
            Assert.Equal(100, downloader.Percentage);
        }

        [Fact]
        public async Task EnsureUniqueName_KeepsATakenFile_AndWritesAFreeName()
        {
            Serve("wallpapers/lake.jpg", 1000);
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "lake.jpg"), "taken");
            var downloader = Downloader("wallpapers/lake.jpg", ensureUniqueName: true);

            await downloader.Start();

            // The taken name gets " (2)" before the extension, and the file already there keeps
            // its content.
            Assert.Equal("lake (2).jpg", downloader.Name);
            Assert.Equal("taken", File.ReadAllText(Path.Combine(folder, "lake.jpg")));
            Assert.Equal(1000, new FileInfo(downloader.Path).Length);
        }

        [Fact]
        public async Task AMissingFile_FailsStart_AndLeavesNoFile()
        {
            var downloader = Downloader("images/missing.zip");

            await Assert.ThrowsAsync<HttpRequestException>(downloader.Start);

            Assert.Equal(States.Failed, downloader.State);
            Assert.False(downloader.Complete);
            // Directory.GetFiles throws when the folder does not exist, so this also expects the
            // downloader to have created the folder before failing.
            Assert.Empty(Directory.GetFiles(folder));
        }

        [Fact]
        public async Task Cancel_EndsARunningDownload_WithoutAFile()
        {
            // At 8 MiB, the first Percentage change arrives while the transfer is still running.
            Serve("images/large.zip", 8 * 1024 * 1024);
            var downloader = Downloader("images/large.zip");
            downloader.PropertyChanged += (sender, e) =>
            {
                // Every Percentage change calls Cancel, and ThrowsAnyAsync accepts
                // OperationCanceledException or any subclass of it, such as TaskCanceledException.
                if (e.PropertyName == nameof(downloader.Percentage)) downloader.Cancel();
            };

            await Assert.ThrowsAnyAsync<OperationCanceledException>(downloader.Start);

            Assert.Equal(States.Cancelled, downloader.State);
            Assert.False(downloader.Complete);
            Assert.Empty(Directory.GetFiles(folder));
        }
    }
}
