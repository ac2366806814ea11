using System.Diagnostics;
using System.Threading.Tasks;

namespace MachineManager.Helpers
{
    /// <summary>
    /// Starts a process and waits for its end.
    /// </summary>
    public static class Execute
    {
        public static void Run(string fileName, string arguments, bool askForElevation, bool createNoWindow)
        {
            Log.WL("Running '{0}' {1}", fileName, arguments);
            var startInfo = new ProcessStartInfo(fileName, arguments)
            {
                // Elevation is asked for through the shell's "runas" verb, which needs the shell.
                UseShellExecute = askForElevation,
                CreateNoWindow = createNoWindow
            };
            if (askForElevation)
            {
                startInfo.Verb = "runas";
            }

            using (var process = Process.Start(startInfo))
            {
                process.WaitForExit();
                Log.WL("'{0}' exited with code {1}", fileName, process.ExitCode);
            }
        }

        public static Task RunAsync(string fileName, string arguments, bool askForElevation, bool createNoWindow)
        {
            return Task.Run(() => Run(fileName, arguments, askForElevation, createNoWindow));
        }
    }
}
