namespace MachineManager.Helpers.Network
{
    /// <summary>
    /// A mapped network drive. The share is mounted with "net use" (MainWindow.Setup), so this
    /// type carries nothing yet.
    /// </summary>
    public class NetworkDrive
    {
    }
}
