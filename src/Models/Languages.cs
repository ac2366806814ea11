using MachineManager.Models.Base;

namespace MachineManager.Models
{
    /// <summary>
    /// Collection of languages
    /// </summary>
    public class Languages : MachineManager.Models.Base.Languages
    { // class start
    } // class end
}
