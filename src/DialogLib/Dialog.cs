using System.Windows;

namespace MachineManager.DialogLib
{
    /// <summary>
    /// Message boxes over the owner window when one is given. The details, when given, follow the
    /// message after a blank line.
    /// </summary>
    public static class Dialog
    {
        public static void Message(string title, string message, string details = null, Window owner = null)
        {
            Show(title, message, details, owner, MessageBoxButton.OK, MessageBoxImage.Information);
        }

        public static bool Confirm(string title, string message, string details = null, Window owner = null)
        {
            return Show(title, message, details, owner, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes;
        }

        private static MessageBoxResult Show(string title, string message, string details, Window owner, MessageBoxButton buttons, MessageBoxImage image)
        {
            string text = string.IsNullOrEmpty(details) ? message : message + "\n\n" + details;
            if (owner == null)
            {
                return MessageBox.Show(text, title, buttons, image);
            }
            return MessageBox.Show(owner, text, title, buttons, image);
        }
    }
}
