/*
 * Holds a server record (id, name, hostname, address and last_update_at) with its list of Hubs,
 * and notifies listeners through INotifyPropertyChanged. Integer setters compare with ==, string
 * setters with ordinal equality, and the Hubs setter with Object.Equals. Only a differing value is
 * stored and handed to OnPropertyChanged, which invokes the handlers kept by the PropertyChanged
 * accessors.
 */
namespace MachineManager.Models.Base {

    using System;
    using System.Collections.Generic;
    using System.ComponentModel;

    public class Servers : INotifyPropertyChanged {
        int _id;
        string _name;
        string _hostname;
        string _address;
        int _lastUpdateAt;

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
                // Ordinal comparison is case-sensitive: changing "Alpha" to "alpha" stores the new
                // text and notifies. Two nulls count as equal, but null and "" differ.
                if (String.Equals(_name, value, StringComparison.Ordinal)) {
                    return;
                }
                _name = value;
                OnPropertyChanged(eventArgsCache.name);
            }
        }

        public string hostname {
            get {
                return _hostname;
            }
            set {
                // No format check is made, so any string, including null or empty, is accepted as
                // a hostname or address.
                if (String.Equals(_hostname, value, StringComparison.Ordinal)) {
                    return;
                }
                _hostname = value;
                OnPropertyChanged(eventArgsCache.hostname);
            }
        }

        public string address {
            get {
                return _address;
            }
            set {
                if (String.Equals(_address, value, StringComparison.Ordinal)) {
                    return;
                }
                _address = value;
                OnPropertyChanged(eventArgsCache.address);
            }
        }

        public int last_update_at {
            get {
                return _lastUpdateAt;
            }
            set {
                // Kept as a plain int with no conversion; only a changed number raises the event.
                if (_lastUpdateAt == value) {
                    return;
                }
                _lastUpdateAt = value;
                OnPropertyChanged(eventArgsCache.last_update_at);
            }
        }

        /// <summary>
        /// Every instance starts with its own empty list. Hubs added to it directly raise no
        /// PropertyChanged, because only replacing the list goes through the setter.
        /// </summary>
        private List<MachineManager.Models.Hubs> _hubs = new List<MachineManager.Models.Hubs>();

        public List<MachineManager.Models.Hubs> Hubs {
            get {
                return _hubs;
            }
            set {
                if (Object.Equals(_hubs, value)) {
                    return;
                }
                _hubs = value;
                OnPropertyChanged(eventArgsCache.Hubs);
            }
        }

        [NonSerialized]
        PropertyChangedEventHandler propertyChanged;

        public event PropertyChangedEventHandler PropertyChanged {
            add {
                PropertyChangedEventHandler original, current, updated;
                current = propertyChanged;
                // Compare-and-swap loop: if another thread replaced propertyChanged after it was
                // read, CompareExchange returns that newer delegate and the combine is retried on
                // it.
                do {
                    original = current;
                    updated = (PropertyChangedEventHandler)Delegate.Combine(original, value);
                    current = System.Threading.Interlocked.CompareExchange(ref propertyChanged, updated, original);
                } while (current != original);
            }
            remove {
                PropertyChangedEventHandler original, current, updated;
                current = propertyChanged;
                do {
                    original = current;
                    updated = (PropertyChangedEventHandler)Delegate.Remove(original, value);
                    current = System.Threading.Interlocked.CompareExchange(ref propertyChanged, updated, original);
                } while (current != original);
            }
        }

        public virtual void OnPropertyChanged(PropertyChangedEventArgs eventArgs) {
            // Handlers run in the order they were added, each receiving this Servers instance as
            // sender and the same event args.
            if (propertyChanged != null) {
                propertyChanged(this, eventArgs);
            }
        }
    }
}
