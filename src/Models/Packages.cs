using MachineManager.Helpers;
using MachineManager.Models.Base;
using MachineManager.PathsLib;
using System.IO;
using System.Linq;

namespace MachineManager.Models
{
    /// <summary>
    /// Collection of packages
    /// </summary>
    public class Packages : MachineManager.Models.Base.Packages
    { // class start
        private string _latestVersionPath = string.Empty;
        public string LatestVersionPath
        { // property name start
            get
            { // get start
                // Resolved once; an empty result is not cached, so the lookup repeats until a
                // version with an exe is found.
                if (_latestVersionPath == string.Empty)
                {
                    var pathName = Path.Combine(Paths.BaseDirectory, name);
                    Log.WL("Package directory: '{0}'", pathName);
                    if (!Directory.Exists(pathName))
                    {
                        Log.WriteLine("Could not find directory '{0}'", pathName);
                        return _latestVersionPath;
                    }
                    var dirs = Directory.GetDirectories(pathName);
                    // Folders are walked from the highest version down, taking the first one
                    // holding name + ".exe" as the latest.
                    foreach (var version in Directories.ByVersion(dirs).Reverse())
                    { // loop all versions of package
                        // check if version exists
                        var exePath = Path.Combine(pathName, version, name + ".exe");
                        if (File.Exists(exePath))
                        { // if there is a exe for this package then return path
                            _latestVersionPath = Path.Combine(pathName, version);
                            Log.WL("Package directory: '{0}'", _latestVersionPath);
                            break;
                        }
                    } // loop end
                }
                return _latestVersionPath;
            } // get end
        } // property name end
        
    } // class end
}
