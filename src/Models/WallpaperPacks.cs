using MachineManager.Models.Base;

namespace MachineManager.Models
{
    /// <summary>
    /// Collection of wallpaperpacks
    /// </summary>
    public class WallpaperPacks : MachineManager.Models.Base.WallpaperPacks
    { // class start
    } // class end
}
