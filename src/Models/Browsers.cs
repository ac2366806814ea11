using MachineManager.Models.Base;
using MachineManager.PathsLib;
using System.IO;

namespace MachineManager.Models
{
    /// <summary>
    /// Collection of browsers
    /// </summary>
    public class Browsers : MachineManager.Models.Base.Browsers
    { // class start
        private string _installFolder = string.Empty;
        public string InstallFolder
        { // property name start
            get
            { // get start
                if (_installFolder == string.Empty)
                {
                    // Cached after first use, so later changes to name or id do not move the
                    // folder.
                    _installFolder = System.IO.Path.Combine(Paths.BrowsersDirectory, name + "_" + id);
                }
                return _installFolder;
            } // get end
        } // property name end

        /// <summary>
        /// Display name with the language code appended, or "(system language)" when no Language is
        /// set.
        /// </summary>
        public string Name
        { // property name start
            get
            { // get start
                var tmpName = name;
                if (this.Language != null) tmpName = tmpName + " (" + Language.code_long + ")";
                else tmpName += " (system language)";
                return tmpName;
            } // get end
        } // property name end
    } // class end
}
