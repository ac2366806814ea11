using MachineManager.Models.Base;

namespace MachineManager.Models
{
    /// <summary>
    /// Empty subclass over the base model, kept as the concrete type.
    /// </summary>
    public class Hubs : MachineManager.Models.Base.Hubs
    { // class start
    } // class end
}
