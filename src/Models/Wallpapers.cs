using MachineManager.Models.Base;
using MachineManager.PathsLib;
using System;
using System.IO;

namespace MachineManager.Models
{
    /// <summary>
    /// Wallpaper model with paths derived from the wallpaper pack and file name.
    /// </summary>
    public class Wallpapers : MachineManager.Models.Base.Wallpapers
    { // class start
        #region relative and absolute path
        private string _pathAbsolute = string.Empty;
        public string PathAbsolute
        { // property name start
            get
            { // get start
                // The absolute path is recomputed on each call, since it is never cached, and
                // rests on the cached relative path.
                if (_pathAbsolute == String.Empty) return Path.Combine(Paths.WallpaperDirectory, PathRelative);
                return _pathAbsolute;
            } // get end
        } // property name end

        private string _pathRelative = string.Empty;
        public string PathRelative
        { // property name start
            get
            { // get start
                // check for empty
                if (_pathRelative == string.Empty)
                {
                    // if there is a wallpaper pack, then pack name in path is required
                    if (WallpaperPack != null) _pathRelative = Path.Combine(WallpaperPack.name, file_name);
                    else _pathRelative = Path.Combine(file_name);
                }
                // Cached after first use, so setting a pack later does not change the path.
                return _pathRelative;
            } // get end
        } // property name end
        #endregion
    } // class end
}
