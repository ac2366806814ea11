/*
 * Holds a scale factor's id and percentage together with the Machines linked to it. Listeners are
 * notified whenever a setter receives a value different from the stored one. Handlers live in the
 * propertyChanged field, updated by lock-free accessor loops, and are invoked with this record as
 * sender.
 */
namespace MachineManager.Models.Base {

    using System;
    using System.Collections.Generic;
    using System.ComponentModel;

    public class ScaleFactors : INotifyPropertyChanged {
        int _id;
        int _percentage;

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

        public int percentage {
            get {
                return _percentage;
            }
            set {
                // Nothing limits the range: zero, negative values and values above 100 are all
                // stored. The only input ignored is one equal to the current value.
                if (_percentage == value) {
                    return;
                }
                _percentage = value;
                OnPropertyChanged(eventArgsCache.percentage);
            }
        }

        private List<MachineManager.Models.Machines> _machines = new List<MachineManager.Models.Machines>();

        public List<MachineManager.Models.Machines> Machines {
            get {
                return _machines;
            }
            set {
                // The comparison is by reference, so assigning null stores null, raises the event,
                // and leaves the getter returning null afterwards.
                if (Object.Equals(_machines, value)) {
                    return;
                }
                _machines = value;
                OnPropertyChanged(eventArgsCache.Machines);
            }
        }

        /// <summary>
        /// Excluded from formatter-based serialization, so subscribers are not carried along with
        /// the data.
        /// </summary>
        [NonSerialized]
        PropertyChangedEventHandler propertyChanged;

        public event PropertyChangedEventHandler PropertyChanged {
            add {
                PropertyChangedEventHandler original, current, updated;
                current = propertyChanged;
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
                    // Removing a handler that was never added leaves the invocation list
                    // unchanged. Removing the last handler leaves null, which OnPropertyChanged
                    // treats as having no subscribers.
                    updated = (PropertyChangedEventHandler)Delegate.Remove(original, value);
                    current = System.Threading.Interlocked.CompareExchange(ref propertyChanged, updated, original);
                } while (current != original);
            }
        }

        /// <summary>
        /// Virtual, so a derived class can change how every setter's notification is raised.
        /// </summary>
        public virtual void OnPropertyChanged(PropertyChangedEventArgs eventArgs) {
            if (propertyChanged != null) {
                propertyChanged(this, eventArgs);
            }
        }
    }
}
