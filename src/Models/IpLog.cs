using MachineManager.Models.Base;

namespace MachineManager.Models
{
    /// <summary>
    /// Empty subclass over the base model, kept as the concrete type.
    /// </summary>
    public class IpLog : MachineManager.Models.Base.IpLog
    { // class start
    } // class end
}
