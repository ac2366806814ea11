namespace MachineManager.Downloader
{
    /// <summary>
    /// Pending until Start, Active while running, then one of the three ends.
    /// </summary>
    public enum States { Pending, Active, Completed, Cancelled, Failed }
}
