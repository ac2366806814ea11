/*
 * Defines four ordered status states, with Pending as the zero default.
 */
namespace MachineManager.Manager
{
    public enum StatusItemStates { Pending, Insufficient, BareMinimum, Passed }
}
