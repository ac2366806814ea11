using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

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

        /// <summary>
        /// The folders ordered by their names read as versions, part by part, so "10" comes after
        /// "9" and "1.10" after "1.9".
        /// </summary>
        public static IEnumerable<string> ByVersion(IEnumerable<string> folders)
        {
            return folders.OrderBy(folder => string.Join(".", Path.GetFileName(folder).Split('.').Select(part => part.PadLeft(10, '0'))), StringComparer.Ordinal);
        }
    }
}
