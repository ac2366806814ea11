/*
 * Checks that Packages.LatestVersionPath is empty while the package folder under
 * Paths.BaseDirectory is missing, and otherwise names the highest numbered version folder that
 * holds the package's exe.
 */
using System;
using System.IO;
using MachineManager.PathsLib;
using Xunit;

namespace MachineManager.Tests
{
    public class PackagesTests
    {
        [Fact]
        public void LatestVersionPath_IsTheHighestVersionHoldingTheExe_OrEmptyWithoutTheFolder()
        {
            // A fresh random name keeps the folder from meeting an existing package or one left by
            // an earlier run.
            string name = "mm-package-" + Guid.NewGuid().ToString("N");
            Assert.Equal(string.Empty, new MachineManager.Models.Packages { name = name }.LatestVersionPath);

            // Listed by name, "9" comes after "10"; the highest one has no exe yet.
            string folder = Path.Combine(Paths.BaseDirectory, name);
            for (int version = 1; version <= 12; version++)
            {
                Directory.CreateDirectory(Path.Combine(folder, version.ToString()));
                if (version < 12) File.WriteAllText(Path.Combine(folder, version.ToString(), name + ".exe"), "");
            }
            try
            {
                Assert.Equal(Path.Combine(folder, "11"), new MachineManager.Models.Packages { name = name }.LatestVersionPath);
            }
            finally
            {
                // Deleting in finally removes all twelve version folders even when the assertion
                // fails.
                Directory.Delete(folder, true);
            }
        }
    }
}
