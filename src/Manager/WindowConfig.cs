/*
 * Saves and restores a WPF window's position, size and maximized state. Create captures them from
 * a live window, and Apply writes them back. Sentinel values mark unset fields: -1 for position
 * and 9999 for size. Size and maximized state are captured and applied only for resizable windows.
 * Apply does nothing when the saved top-left corner lies outside the combined screen area.
 */
using MachineManager.Helpers;
using System.Linq;
using System.Windows;

namespace MachineManager.Manager
{
  public class WindowConfig
  {
    /// <summary>
    /// -1 means no saved coordinate, so Apply leaves that coordinate to the window.
    /// </summary>
    public double Left = -1;
    public double Top = -1;

    //Window sizing should not be applied on fixed width/height windows
    public double Width = 9999;
    /// <summary>
    /// Create replaces these sentinels only for resizable windows.
    /// </summary>
    public double Height = 9999;

    public bool Maximized = false;

    #region Static Methods

    public static void Apply(WindowConfig config, Window window)
    {
      //Check if it is a valid config by checking for windows below side screens

      if (!ValidConfig(config, window))
        return;


      //Window position configurations
      if (config.Left != -1 || config.Top != -1)
      {
        // Without Manual, WPF places the window by its startup location and ignores Left and Top.
        window.WindowStartupLocation = WindowStartupLocation.Manual;
      }

      if (config.Left != -1)
      {
        window.Left = config.Left;
      }

      if (config.Top != -1)
      {
        window.Top = config.Top;
      }

      //Window sizing configuration
      if (window.ResizeMode == ResizeMode.CanResize || window.ResizeMode == ResizeMode.CanResizeWithGrip)
      {
        if (config.Width != 9999)
        {
          window.Width = config.Width;
        }

        if (config.Height != 9999)
        {
          window.Height = config.Height;
        }

        if (config.Maximized)
        {
          window.WindowState = WindowState.Maximized;
        }
      }
    }

    public static bool ValidConfig(WindowConfig config, Window window)
    {
      // Only the top-left corner is tested, edges inclusive. For example, with VirtualScreenLeft
      // -1920 and width 3840, a Left from -1920 to 1920 passes and 2000 fails, so a window saved
      // on a monitor that is now gone keeps its default placement.
      return
        SystemParameters.VirtualScreenLeft <= config.Left
        &&
        SystemParameters.VirtualScreenLeft + SystemParameters.VirtualScreenWidth >= config.Left
      &&
        SystemParameters.VirtualScreenTop <= config.Top
        &&
        SystemParameters.VirtualScreenTop + SystemParameters.VirtualScreenHeight >= config.Top
        ;
    }

    public static WindowConfig Create(Window window)
    {
      Log.WL("Creating config from '{0}'", window.Name);
      var config = new WindowConfig();

      // Position is recorded for every window, fixed-size or not.
      config.Left = window.Left;
      config.Top = window.Top;

      //Only save width/height config that can be adjusted 
      if (window.ResizeMode == ResizeMode.CanResize || window.ResizeMode == ResizeMode.CanResizeWithGrip)
      {
        // A maximized window still stores its Width and Height alongside the flag.
        config.Maximized = window.WindowState == WindowState.Maximized;

        config.Width = window.Width;
        config.Height = window.Height;
      }

      return config;
    }
    #endregion
  }
}
