using MachineManager.Models.Base;

namespace MachineManager.Models
{
    /// <summary>
    /// Empty subclass over the base model, kept as the concrete type.
    /// </summary>
    public class HubTraffic : MachineManager.Models.Base.HubTraffic
    { // class start
    } // class end
}
