/*
 * Holds a timezone record (id, name, code and gmt text) together with its list of Countries, and
 * raises PropertyChanged when a setter stores a new value. A setter skips both assignment and
 * notification when the value matches the current one, using ordinal equality for strings and
 * reference equality for the list. OnPropertyChanged then invokes whatever handlers the add and
 * remove accessors hold in propertyChanged.
 */
namespace MachineManager.Models.Base {

    using System;
    using System.Collections.Generic;
    using System.ComponentModel;

    public class Timezones : INotifyPropertyChanged {
        int _id;
        string _name;
        string _code;
        string _gmt;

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
                if (String.Equals(_name, value, StringComparison.Ordinal)) {
                    return;
                }
                _name = value;
                OnPropertyChanged(eventArgsCache.name);
            }
        }

        public string code {
            get {
                return _code;
            }
            set {
                // code is compared character by character, so a change in case alone counts as a
                // new value and notifies.
                if (String.Equals(_code, value, StringComparison.Ordinal)) {
                    return;
                }
                _code = value;
                OnPropertyChanged(eventArgsCache.code);
            }
        }

        public string gmt {
            get {
                return _gmt;
            }
            set {
                // gmt is kept as text and never parsed here. Any difference in its characters is a
                // change, even if two strings would mean the same thing to a reader.
                if (String.Equals(_gmt, value, StringComparison.Ordinal)) {
                    return;
                }
                _gmt = value;
                OnPropertyChanged(eventArgsCache.gmt);
            }
        }

        /// <summary>
        /// Starts empty for each instance; the Countries setter is the only path here that raises
        /// an event for this list.
        /// </summary>
        private List<MachineManager.Models.Countries> _countries = new List<MachineManager.Models.Countries>();

        public List<MachineManager.Models.Countries> Countries {
            get {
                return _countries;
            }
            set {
                // Object.Equals on lists checks identity, so replacing the list with an
                // equal-looking copy still notifies.
                if (Object.Equals(_countries, value)) {
                    return;
                }
                _countries = value;
                OnPropertyChanged(eventArgsCache.Countries);
            }
        }

        [NonSerialized]
        PropertyChangedEventHandler propertyChanged;

        public event PropertyChangedEventHandler PropertyChanged {
            add {
                PropertyChangedEventHandler original, current, updated;
                current = propertyChanged;
                // Each pass rebuilds the combined delegate from the latest field value and retries
                // until no other thread has swapped it in the meantime.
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
            // Does nothing when propertyChanged is null, which is the state before any handler is
            // added or after the last is removed.
            if (propertyChanged != null) {
                propertyChanged(this, eventArgs);
            }
        }
    }
}
