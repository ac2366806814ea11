// Stand-in for MahApps.Metro, which is not served here: MetroWindow is a plain WPF Window, and the
// XmlnsDefinition lets the XAML find it under MahApps' namespace URI. Not MahApps.Metro itself.
using System.Windows;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/controls", "MahApps.Metro.Controls")]

namespace MahApps.Metro.Controls
{
    public class MetroWindow : Window
    {
    }
}
