using MachineManager.Models.Base;

namespace MachineManager.Models
{
    /// <summary>
    /// Scale factor collection, supported vBox / virtual machine
    /// </summary>
    public class ScaleFactors : MachineManager.Models.Base.ScaleFactors
    { // class start
        public string Name
        { // property name start
            get
            { // get start
                // For example, a percentage of 125 gives "125%".
                return percentage + "%";
            } // get end
        } // property name end
    } // class end
}
