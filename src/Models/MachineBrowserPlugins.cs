using MachineManager.Models.Base;

namespace MachineManager.Models
{
    /// <summary>
    /// Empty subclass over the base model, kept as the concrete type.
    /// </summary>
    public class MachineBrowserPlugins : MachineManager.Models.Base.MachineBrowserPlugins
    { // class start
    } // class end
}
