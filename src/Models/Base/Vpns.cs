/*
 * Holds one VPN record with its id, category id, name, path, a list of Users and a reference to
 * its category. Each setter raises PropertyChanged only when the stored value actually changes.
 * The numeric key and the object reference are kept separately and are never synced by this class.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace MachineManager.Models.Base
{
  public class Vpns : INotifyPropertyChanged
  {
    private int _id;
    private int _vpnCategoryId;
    private string _name;
    private string _path;
    private Models.VpnCategories _vpnCategory;

    public int id
    {
      get { return this._id; }
      set {
        if (this._id == value) return;
        this._id = value;
        this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(id)));
      }
    }

    public int vpn_category_id
    {
      get { return this._vpnCategoryId; }
      set {
        // Changing this id leaves VpnCategory untouched. For example, setting 5 while VpnCategory
        // still holds category 3 leaves the two disagreeing until the caller updates both.
        if (this._vpnCategoryId == value) return;
        this._vpnCategoryId = value;
        this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(vpn_category_id)));
      }
    }

    public string name
    {
      get { return this._name; }
      set {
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

    public List<Models.Users> Users
    {
      get { return this._users; }
      set {
        // This is a reference comparison. Reassigning the same list instance is ignored, and
        // mutating the list never raises the event.
        if (object.Equals(this._users, value)) return;
        this._users = value;
        this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(Users)));
      }
    }

    public Models.VpnCategories VpnCategory
    {
      get { return this._vpnCategory; }
      set {
        if (object.Equals(this._vpnCategory, value)) return;
        this._vpnCategory = value;
        this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(VpnCategory)));
      }
    }

    /// <summary>
    /// The attribute targets the event's backing delegate field, so serializers that honor it skip
    /// the subscribed handlers.
    /// </summary>
    [field: NonSerialized]
    public event PropertyChangedEventHandler PropertyChanged;

    private List<Models.Users> _users = new List<Models.Users>();

    /// <summary>
    /// Public and virtual, so a subclass can override it to react to every change, and any caller
    /// can raise a notification for any property name.
    /// </summary>
    public virtual void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
    {
      this.PropertyChanged?.Invoke(this, eventArgs);
    }
  }
}
