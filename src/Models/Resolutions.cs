using MachineManager.Models.Base;

namespace MachineManager.Models
{
    /// <summary>
    /// Resolution collection, supported by vBox / virtual machine
    /// </summary>
    public class Resolutions : MachineManager.Models.Base.Resolutions
    { // class start
        public string Name
        { // property name start
            get
            { // get start
                // For example, width 1920 and height 1080 give "1920x1080".
                return width + "x" + height;
            } // get end
        } // property name end
    } // class end
}
