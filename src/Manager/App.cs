/*
 * On startup, loads settings from config.xml and takes a single-instance lock, waiting up to 1000
 * ms. If the lock can't be taken, the app shuts down before any window opens; otherwise it shows
 * the login window. On exit, it clears the username unless RememberMe is set and saves the
 * settings to the same file. It then releases the lock if one is held, removes the K: drive
 * mapping and deletes the temporary directory.
 */
using MachineManager.DialogLib;
using MachineManager.Helpers;
using MachineManager.Manager.Config;
using MachineManager.PathsLib;
using System;
using System.IO;
using System.IO.Compression;
using System.Windows;

namespace MachineManager.Manager
{
  /// <summary>
  /// Interaction logic for App.xaml
  /// </summary>
  public partial class App : Application
  {
    private SingleGlobalInstance singleGlobalInstance;

    public Config.Config Config;

    private void Application_Startup(object sender, StartupEventArgs e)
    {
      Log.WriteLine("Starting...");

      // Config is loaded before the lock attempt, so Application_Exit can still save it when
      // startup shuts down early.
      Config = Manager.Config.Config.Load("config.xml");

      int millisecondsOfWaiting = 1000;
      try
      {
        //This will ensure only one instance of the app is running
        singleGlobalInstance = new SingleGlobalInstance(millisecondsOfWaiting, "d4a8f461-6de7-4b7f-bd43-6be318bcc15e"); //call this on app startup
      }
      catch (Exception ex)
      {
        Log.WriteLine("Could not obtain the handle ({0}ms)! ({1})", millisecondsOfWaiting, ex.Message);
        // Shutdown raises the Exit event, so Application_Exit still runs here with
        // singleGlobalInstance left null.
        Application.Current.Shutdown();
        return;
      }

      //Create the main window
      var loginWindow = new LoginWindow();
      loginWindow.Show();
      Console.WriteLine("Ending");
    }

    private void Application_Exit(object sender, ExitEventArgs e)
    {
      Log.WL("Exiting application");
      if (!Config.RememberMe)
      {
        Config.Username = string.Empty;
      }

      //Make sure the configuration file is saved
      Log.WL("Saving Config");
      Config.Save("config.xml");

      Log.WL("Disposing of global instance");
      //Make sure to release the global instance single lock
      if (singleGlobalInstance != null && singleGlobalInstance._hasHandle)
      {
        singleGlobalInstance.Dispose();
      }

      //Remove the network drive if it exists
      Helpers.Execute.Run("net", "use K: /DELETE /Y", askForElevation: false, createNoWindow: true);

      Log.WL("Checking tmp directory '{0}'", Paths.TmpDirectory);
      // The existence check avoids an exception from deleting a directory that was never created.
      if (Directory.Exists(Paths.TmpDirectory))
      {
        Log.WL("Deleting tmp directory");
        //Remove the tmp directory
        Directory.Delete(Paths.TmpDirectory, recursive: true);
      }
    }
  }
}
