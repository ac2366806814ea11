/*
 * Downloads an installer from the configured downloads URL into the temporary directory and runs
 * it silently with reboot suppressed. It then checks every second, for up to 300 seconds, whether
 * a COM class can be created. Each phase runs inside a disposable ActivityIndicator scope that
 * shows its message for that step. A download or install exception, or a timeout, closes the
 * window with DialogResult false. Success closes it with true.
 */
using MachineManager.Downloader;
using MachineManager.Helpers;
using MachineManager.PathsLib;
using MahApps.Metro.Controls;
using Microsoft.Win32;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;

namespace MachineManager.Manager
{
  /// <summary>
  /// Interaction logic for InstallerWindow.xaml
  /// </summary>
  public partial class InstallerWindow : MetroWindow
  {
    public ActivityIndicator ActivityIndicator { get; set; }

    public InstallerWindow()
    {
      InitializeComponent();
      // Binding the window to itself lets the XAML reach the ActivityIndicator property.
      this.DataContext = this;

      this.ActivityIndicator = new ActivityIndicator();
      this.ActivityIndicator.ScaleFactor = 0.85;

      // Setup is started from the constructor, so the work begins as soon as the window is
      // created.
      Setup();
    }

    #region Working methods

    public async Task Setup()
    {
      // The relative path is appended directly, so downloadsUrl must not end with a slash.
      string url = ((App)Application.Current).Config.downloadsUrl + "/downloads/VirtualBox/VirtualBox-5.2.2-119230-Win.exe";
      
      WebDownloader downloader;


      using (var indicator = ActivityIndicator.GetDisposable("Downloading VirtualBox"))
      {
        downloader = new WebDownloader()
        {
          FromUrl = url,
          ToFolder = Paths.TmpDirectory,
          EnsureUniqueName = true
        };

        try
        {
          await downloader.Start();
        }
        catch (Exception ex)
        {
          Log.WL("Error while downloading VirtualBox from '{0}' to '{1}': {2}", url, Paths.TmpDirectory, ex.Message);
          DialogResult = false;
          Close();
          return;
        }
        Log.WL("Download completed to '{0}' '{1}'", downloader.Path, downloader.Name);
      }

      using (var indicator = ActivityIndicator.GetDisposable("Starting VirtualBox Installation"))
      {
        try
        {
          // downloader is assigned in the first block, and this line is reached only when that
          // download succeeded.
          await Execute.RunAsync(downloader.Path, "--silent --msiparams REBOOT=ReallySuppress", true, false);
        }
        catch (Exception ex)
        {
          Log.WL("Error while installing VirtualBox from '{0}': {1}", downloader.Path, ex.Message);
          DialogResult = false;
          Close();
          return;
        }

        Log.WL("Setup complete!");
      }
      int timeoutSeconds = 300; //5 minutes Assumedly
      int timePassedSeconds = 0;
      int sleepSeconds = 1;

      using (var indicator = ActivityIndicator.GetDisposable("Waiting for VirtualBox Installation to complete"))
      {

        // With 1-second sleeps and a 300-second limit, the loop makes at most 300 checks and
        // leaves at the first success.
        while (timePassedSeconds < timeoutSeconds)
        {
          bool localPassed = CheckVirtualBoxInstalled();

          if (localPassed)
          {
            break;
          }

          await Task.Delay(sleepSeconds * 1000);
          timePassedSeconds += sleepSeconds;

        }

        // This final check decides the outcome, so a success that appears during the last wait
        // still counts.
        bool passed = CheckVirtualBoxInstalled();

        if (!passed)
        {
          Log.WL("VirtualBox installation timed out!");
          DialogResult = false;
          Close();
          return;
        }

        Log.WL("Setup complete!");
        DialogResult = true;
        Close();
      }
    }

    /// <summary>
    /// Reports success when the COM class for that CLSID can be created, and any exception from the
    /// lookup or the creation returns false.
    /// </summary>
    private bool CheckVirtualBoxInstalled()
    {
      try
      {
        var type = Type.GetTypeFromCLSID(
          new Guid("B1A7A4F2-47B9-4A1E-82B2-07CCD5323C3F"));

        var VirtualBox = Activator.CreateInstance(type) as VirtualBox.VirtualBox;
      }
      catch (Exception ex)
      {
        return false;
      }

      return true;
    }
    #endregion
  }
}
