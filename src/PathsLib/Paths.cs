using System;
using System.IO;

namespace MachineManager.PathsLib
{
    /// <summary>
    /// Folders on the host and inside the Windows guest.
    /// </summary>
    public static class Paths
    {
        /// <summary>
        /// The program's folder. It holds the packages as &lt;package&gt;/&lt;version&gt;/&lt;package&gt;.exe,
        /// the VPNS package and the Control folder, and is shared to the guests as "Manager".
        /// </summary>
        public static string BaseDirectory => AppDomain.CurrentDomain.BaseDirectory;

        /// <summary>
        /// Downloads land here. The folder is the program's own, since it is deleted at exit.
        /// </summary>
        public static string TmpDirectory => Path.Combine(Path.GetTempPath(), "MachineManager");

        public static string WallpaperDirectory => Path.Combine(BaseDirectory, "Wallpapers");

        public static string BrowsersDirectory => Path.Combine(BaseDirectory, "Browsers");

        /// <summary>
        /// Paths inside the Windows guest, so always with backslashes.
        /// </summary>
        public static string GuestBaseDirectory => "C:\\MachineManager";

        public static string GuestSetupDirectory => GuestBaseDirectory + "\\Setup";
    }
}
