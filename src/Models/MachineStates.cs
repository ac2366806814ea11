/*
 * Defines machine states with explicit values; Unknown is zero, hence the default.
 */
namespace MachineManager.Models
{
    public enum MachineStates { Unknown = 0, Installing = 1, Starting = 2, Running = 3, Stopped = 4, Aborted = 5 }
}
