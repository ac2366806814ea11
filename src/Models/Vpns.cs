using MachineManager.Models.Base;

namespace MachineManager.Models
{
    /// <summary>
    /// Empty subclass over the base model, kept as the concrete type.
    /// </summary>
    public class Vpns : MachineManager.Models.Base.Vpns
    { // class start
    } // class end
}
