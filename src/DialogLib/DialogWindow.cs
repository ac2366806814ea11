using System.Windows;

namespace MachineManager.DialogLib
{
    /// <summary>
    /// A window for dialogs; the messages themselves are shown by Dialog.
    /// </summary>
    public class DialogWindow : Window
    {
    }
}
