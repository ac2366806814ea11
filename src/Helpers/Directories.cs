using System.IO;

namespace MachineManager.Helpers
{
    public static class Directories
    {
        /// <summary>
        /// Deletes the folder and all in it, read-only files included.
        /// </summary>
        public static void Delete(string path)
        {
            if (!Directory.Exists(path)) return;

            foreach (string file in Directory.GetFiles(path, "*", SearchOption.AllDirectories))
            {
                File.SetAttributes(file, FileAttributes.Normal);
            }
            Directory.Delete(path, true);
        }
    }
}
