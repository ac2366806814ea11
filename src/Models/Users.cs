using MachineManager.Models.Base;

namespace MachineManager.Models
{
    /// <summary>
    /// Collection of users
    /// </summary>
    public class Users : MachineManager.Models.Base.Users
    { // class start
    } // class end
}
