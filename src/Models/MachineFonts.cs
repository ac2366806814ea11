using MachineManager.Models.Base;

namespace MachineManager.Models
{
    /// <summary>
    /// Empty subclass over the base model, kept as the concrete type.
    /// </summary>
    public class MachineFonts : MachineManager.Models.Base.MachineFonts
    { // class start
    } // class end
}
