using MachineManager.Models.Base;

namespace MachineManager.Models
{
    /// <summary>
    /// Empty subclass over the base model, kept as the concrete type.
    /// </summary>
    public class BrowserPlugins : MachineManager.Models.Base.BrowserPlugins
    { // class start
    } // class end
}
