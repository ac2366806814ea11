/*
 * Holds one wallpaper record with its id, pack id, file name, web path, the Machines list and a
 * reference to its pack. Every setter compares the incoming value with the stored one and raises
 * PropertyChanged only on a difference, naming the property through nameof. The pack id and the
 * WallpaperPack reference are stored independently, so updating one does not change the other.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace MachineManager.Models.Base
{
  public class Wallpapers : INotifyPropertyChanged
  {
    private int _id;
    private int _wallpaperPackId;
    private string _fileName;
    private string _webPath;
    private Models.WallpaperPacks _wallpaperPack;

    public int id
    {
      get { return this._id; }
      set {
        if (this._id == value) return;
        this._id = value;
        this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(id)));
      }
    }

    public int wallpaper_pack_id
    {
      get { return this._wallpaperPackId; }
      set {
        // A new instance already holds 0 here, so assigning 0 raises no event.
        if (this._wallpaperPackId == value) return;
        this._wallpaperPackId = value;
        this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(wallpaper_pack_id)));
      }
    }

    public string file_name
    {
      get { return this._fileName; }
      set {
        // Uses ordinal comparison, so a case-only change such as "A.jpg" to "a.jpg" counts as a
        // change and notifies.
        if (string.Equals(this._fileName, value, StringComparison.Ordinal)) return;
        this._fileName = value;
        this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(file_name)));
      }
    }

    public string web_path
    {
      get { return this._webPath; }
      set {
        if (string.Equals(this._webPath, value, StringComparison.Ordinal)) return;
        this._webPath = value;
        this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(web_path)));
      }
    }

    public List<Models.Machines> Machines
    {
      get { return this._machines; }
      set {
        // Equality here is by reference. A different list with the same machines still raises the
        // event, while items added to the current list go unreported.
        if (object.Equals(this._machines, value)) return;
        this._machines = value;
        this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(Machines)));
      }
    }

    public Models.WallpaperPacks WallpaperPack
    {
      get { return this._wallpaperPack; }
      set {
        if (object.Equals(this._wallpaperPack, value)) return;
        this._wallpaperPack = value;
        this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(WallpaperPack)));
      }
    }

    [field: NonSerialized]
    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Initialized to an empty list so Machines is never null until a caller assigns null.
    /// </summary>
    private List<Models.Machines> _machines = new List<Models.Machines>();

    public virtual void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
    {
      // The delegate is read once, so a handler unsubscribing on another thread between the
      // check and the call cannot cause a null invocation.
      this.PropertyChanged?.Invoke(this, eventArgs);
    }
  }
}
