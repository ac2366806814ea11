using System;
using System.IO;
using System.Threading.Tasks;
using MachineManager.Helpers;
using Xunit;

namespace MachineManager.Tests
{
    public class HelpersTests
    {
        // Synchronous on purpose: the mutex belongs to the thread that took it, and an await could
        // move the test to another one before Dispose.
#pragma warning disable xUnit1031
        [Fact]
        public void SingleGlobalInstance_RefusesASecondHolderUntilTheFirstIsDisposed()
        {
            string id = Guid.NewGuid().ToString();
            var first = new SingleGlobalInstance(1000, id);

            // The second holder tries from another thread.
            Assert.Throws<TimeoutException>(() => Task.Run(() => new SingleGlobalInstance(200, id)).GetAwaiter().GetResult());

            first.Dispose();
            Task.Run(() =>
            {
                using (var second = new SingleGlobalInstance(1000, id))
                {
                    Assert.True(second._hasHandle);
                }
            }).GetAwaiter().GetResult();
        }
#pragma warning restore xUnit1031

        [Fact]
        public async Task RunAsync_ReturnsOnlyWhenTheProcessHasEnded()
        {
            string file = Path.Combine(Path.GetTempPath(), "mm-run-" + Guid.NewGuid().ToString("N"));

            await Execute.RunAsync("sh", "-c \"sleep 0.5; echo done > '" + file + "'\"", false, true);

            Assert.True(File.Exists(file));
            File.Delete(file);
        }
    }
}
