using MachineManager.Models.Base;

namespace MachineManager.Models
{
    /// <summary>
    /// Empty subclass over the base model, kept as the concrete type.
    /// </summary>
    public class Countries : MachineManager.Models.Base.Countries

    { // class start
    } // class end
}
