/*
 * Holds a wallpaper pack record (id, name, folder and a short content flag) with the Users and
 * Wallpapers lists linked to it, and raises PropertyChanged on every real change. Value setters
 * compare with == or ordinal string equality, list setters with Object.Equals. An equal value
 * returns before anything is stored. OnPropertyChanged invokes the handlers combined into
 * propertyChanged by the add and remove accessors.
 */
namespace MachineManager.Models.Base {

    using System;
    using System.Collections.Generic;
    using System.ComponentModel;

    public class WallpaperPacks : INotifyPropertyChanged {
        int _id;
        string _name;
        string _folder;
        short _containsAdultContent;

        public int id {
            get {
                return _id;
            }
            set {
                if (_id == value) {
                    return;
                }
                _id = value;
                OnPropertyChanged(eventArgsCache.id);
            }
        }

        public string name {
            get {
                return _name;
            }
            set {
                // Case-sensitive: renaming "Nature" to "nature" counts as a change, stores it and
                // notifies.
                if (String.Equals(_name, value, StringComparison.Ordinal)) {
                    return;
                }
                _name = value;
                OnPropertyChanged(eventArgsCache.name);
            }
        }

        public string folder {
            get {
                return _folder;
            }
            set {
                // folder is kept as an unchecked string; this class never touches the file system
                // with it.
                if (String.Equals(_folder, value, StringComparison.Ordinal)) {
                    return;
                }
                _folder = value;
                OnPropertyChanged(eventArgsCache.folder);
            }
        }

        public short contains_adult_content {
            get {
                return _containsAdultContent;
            }
            set {
                // Any short value is accepted; only a value equal to the stored one is ignored.
                if (_containsAdultContent == value) {
                    return;
                }
                _containsAdultContent = value;
                OnPropertyChanged(eventArgsCache.contains_adult_content);
            }
        }

        /// <summary>
        /// Nothing here updates the other side of a link, so adding a user to this list changes
        /// nothing on that user object.
        /// </summary>
        private List<MachineManager.Models.Users> _users = new List<MachineManager.Models.Users>();

        public List<MachineManager.Models.Users> Users {
            get {
                return _users;
            }
            set {
                // Reference comparison: a different list instance with the same users still
                // notifies, and assigning null stores null.
                if (Object.Equals(_users, value)) {
                    return;
                }
                _users = value;
                OnPropertyChanged(eventArgsCache.Users);
            }
        }

        /// <summary>
        /// Starts empty for each pack; items added through the getter raise no event.
        /// </summary>
        private List<MachineManager.Models.Wallpapers> _wallpapers = new List<MachineManager.Models.Wallpapers>();

        public List<MachineManager.Models.Wallpapers> Wallpapers {
            get {
                return _wallpapers;
            }
            set {
                if (Object.Equals(_wallpapers, value)) {
                    return;
                }
                _wallpapers = value;
                OnPropertyChanged(eventArgsCache.Wallpapers);
            }
        }

        [NonSerialized]
        PropertyChangedEventHandler propertyChanged;

        public event PropertyChangedEventHandler PropertyChanged {
            add {
                PropertyChangedEventHandler original, current, updated;
                current = propertyChanged;
                do {
                    original = current;
                    // Loops until CompareExchange confirms the field still held the delegate the
                    // combine was built from, so handlers added concurrently are all kept.
                    updated = (PropertyChangedEventHandler)Delegate.Combine(original, value);
                    current = System.Threading.Interlocked.CompareExchange(ref propertyChanged, updated, original);
                } while (current != original);
            }
            remove {
                PropertyChangedEventHandler original, current, updated;
                current = propertyChanged;
                do {
                    original = current;
                    // Removing the only handler leaves the field null, so later setter calls
                    // invoke nothing.
                    updated = (PropertyChangedEventHandler)Delegate.Remove(original, value);
                    current = System.Threading.Interlocked.CompareExchange(ref propertyChanged, updated, original);
                } while (current != original);
            }
        }

        public virtual void OnPropertyChanged(PropertyChangedEventArgs eventArgs) {
            // Handlers receive this pack as sender; with no subscribers the call is skipped.
            if (propertyChanged != null) {
                propertyChanged(this, eventArgs);
            }
        }
    }
}
