/*
 * Edits the VirtualBox default machine folder from a settings window that binds to itself. The
 * constructor fades the owner window, and closing this window removes that fade. Browse opens a
 * WinForms folder picker while this window is faded, and writes the chosen path straight into the
 * VirtualBox system properties through DefaultMachineFolder.
 */
using MachineManager.DialogLib;
using MachineManager.Helpers;
using MachineManager.WindowFaderLib;
using MahApps.Metro.Controls;
using System;
using System.Security.Principal;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;

using Clipboard = System.Windows.Clipboard;
using MessageBox = System.Windows.MessageBox;

namespace MachineManager.Manager
{
  /// <summary>
  /// Interaction logic for ConfigWindow.xaml
  /// </summary>
  public partial class ConfigWindow : MetroWindow
  {
    public ActivityIndicator ActivityIndicator { get; set; }
    public Manager.Config.Config Config { get; set; }

    private VirtualBox.VirtualBox VirtualBox;

    public string DefaultMachineFolder
    {
      // Returns null when no VirtualBox instance was supplied, so bindings show an empty value
      // instead of throwing.
      get => VirtualBox == null ? null : VirtualBox.SystemProperties.DefaultMachineFolder;
      // Writes go straight to VirtualBox; with no instance they are silently dropped.
      set { if(VirtualBox != null) VirtualBox.SystemProperties.DefaultMachineFolder = value; }
    }


    WindowFader windowFader = new WindowFader();
    WindowFader thisWindowFader = new WindowFader();
    public ConfigWindow(MetroWindow ownerWindow, Manager.Config.Config Config, VirtualBox.VirtualBox VirtualBox)
    {
      InitializeComponent();
      // Binding to the window itself lets the XAML reach Config, ActivityIndicator and
      // DefaultMachineFolder directly.
      DataContext = this;

      this.Config = Config;
      this.VirtualBox = VirtualBox;

      ActivityIndicator = new ActivityIndicator();
      ActivityIndicator.ScaleFactor = 0.85;

      // The owner stays faded until MetroWindow_Closed disposes this fader.
      windowFader.Apply(ownerWindow);
    }

    public async Task SaveSettings()
    {
      //Save the default machine folder
      VirtualBox.SystemProperties.DefaultMachineFolder = DefaultMachineFolder;
    }

    private void Button_Save_Click(object sender, RoutedEventArgs e)
    {
      // The folder was already written when it was picked in Browse_Click, so this handler only
      // closes the window.
      Close();
    }

    private void MetroWindow_Closed(object sender, EventArgs e)
    {
      windowFader.Dispose();
    }

    private void Browse_Click(object sender, RoutedEventArgs e)
    {
      // A second fader dims this window only while the modal dialog is open, leaving the owner's
      // fade untouched.
      thisWindowFader.Apply(this);
      var folderBrowserDialog = new FolderBrowserDialog();
      // Cancelling the dialog leaves the current folder unchanged.
      if (folderBrowserDialog.ShowDialog(this.GetIWin32Window()) == System.Windows.Forms.DialogResult.OK)
      {
        DefaultMachineFolder = folderBrowserDialog.SelectedPath;
      }
      thisWindowFader.Dispose();
    }
  }
}
