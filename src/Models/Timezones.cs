using MachineManager.Models.Base;

namespace MachineManager.Models
{
    /// <summary>
    /// Collection of timezones
    /// </summary>
    public class Timezones : MachineManager.Models.Base.Timezones
    { // class start
    } // class end
}
