using MachineManager.Models.Base;

namespace MachineManager.Models
{
    /// <summary>
    /// Empty subclass over the base model, kept as the concrete type.
    /// </summary>
    public class Fonts : MachineManager.Models.Base.Fonts
    { // class start
    } // class end
}
