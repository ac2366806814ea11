using MachineManager.Models.Base;

namespace MachineManager.Models
{
    /// <summary>
    /// Empty subclass over the base model, kept as the concrete type.
    /// </summary>
    public class VpnCategories : MachineManager.Models.Base.VpnCategories
    { // class start
    } // class end
}
