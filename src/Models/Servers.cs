using MachineManager.Models.Base;

namespace MachineManager.Models
{
    /// <summary>
    /// Empty subclass over the base model, kept as the concrete type.
    /// </summary>
    public class Servers : MachineManager.Models.Base.Servers
    { // class start
    } // class end
}
