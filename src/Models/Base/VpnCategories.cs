/*
 * Holds one category record (id, name, path and its list of Vpns) and raises PropertyChanged
 * whenever a setter stores a new value. Each setter compares first and returns early, so assigning
 * an equal value notifies no one.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace MachineManager.Models.Base
{
  public class VpnCategories : INotifyPropertyChanged
  {
    private int _id;
    private string _name;
    private string _path;

    public int id
    {
      get { return this._id; }
      set {
        if (this._id == value) return;
        this._id = value;
        this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(id)));
      }
    }

    public string name
    {
      get { return this._name; }
      set {
        // Ordinal comparison treats "Work" and "work" as different and raises the event, while
        // null to null raises nothing.
        if (string.Equals(this._name, value, StringComparison.Ordinal)) return;
        this._name = value;
        this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(name)));
      }
    }

    public string path
    {
      get { return this._path; }
      set {
        if (string.Equals(this._path, value, StringComparison.Ordinal)) return;
        this._path = value;
        this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(path)));
      }
    }

    public List<Models.Vpns> Vpns
    {
      get { return this._vpns; }
      set {
        // List does not override Equals, so this is a reference check. A new list with identical
        // items raises the event, but adding to the current list does not.
        if (object.Equals(this._vpns, value)) return;
        this._vpns = value;
        this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(Vpns)));
      }
    }

    [field: NonSerialized]
    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Starts empty rather than null, so a fresh instance can be enumerated at once.
    /// </summary>
    private List<Models.Vpns> _vpns = new List<Models.Vpns>();

    public virtual void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
    {
      this.PropertyChanged?.Invoke(this, eventArgs);
    }
  }
}
