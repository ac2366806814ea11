/*
 * Holds one resolution record (id, width, height, pixel count and a short flag) plus its list of
 * Machines, and reports each change through INotifyPropertyChanged. Each setter compares the
 * incoming value with the stored one. Only a different value is stored and passed, as its
 * eventArgsCache entry, to OnPropertyChanged. That method invokes the handlers that the
 * PropertyChanged accessors have combined into propertyChanged.
 */
namespace MachineManager.Models.Base {

    using System;
    using System.Collections.Generic;
    using System.ComponentModel;

    public class Resolutions : INotifyPropertyChanged {
        int _id;
        int _width;
        int _height;
        int _numPixels;
        short _isPopular;

        public int id {
            get {
                return _id;
            }
            set {
                // An equal value returns before any assignment, so setting id to 5 twice raises
                // one notification, and setting 0 on a fresh instance raises none.
                if (_id == value) {
                    return;
                }
                _id = value;
                OnPropertyChanged(eventArgsCache.id);
            }
        }

        public int width {
            get {
                return _width;
            }
            set {
                if (_width == value) {
                    return;
                }
                _width = value;
                OnPropertyChanged(eventArgsCache.width);
            }
        }

        public int height {
            get {
                return _height;
            }
            set {
                if (_height == value) {
                    return;
                }
                _height = value;
                OnPropertyChanged(eventArgsCache.height);
            }
        }

        /// <summary>
        /// num_pixels is stored on its own and is never computed from width and height. Setting
        /// width to 1920 and height to 1080 leaves it unchanged until 2073600 is assigned to it
        /// directly.
        /// </summary>
        public int num_pixels {
            get {
                return _numPixels;
            }
            set {
                if (_numPixels == value) {
                    return;
                }
                _numPixels = value;
                OnPropertyChanged(eventArgsCache.num_pixels);
            }
        }

        public short is_popuplar {
            get {
                return _isPopular;
            }
            set {
                if (_isPopular == value) {
                    return;
                }
                _isPopular = value;
                OnPropertyChanged(eventArgsCache.is_popuplar);
            }
        }

        private List<MachineManager.Models.Machines> _machines = new List<MachineManager.Models.Machines>();

        public List<MachineManager.Models.Machines> Machines {
            get {
                return _machines;
            }
            set {
                // List does not override Equals, so this is a reference comparison. Assigning a
                // new list with the same items still notifies, while adding to the list returned
                // by the getter notifies nobody.
                if (Object.Equals(_machines, value)) {
                    return;
                }
                _machines = value;
                OnPropertyChanged(eventArgsCache.Machines);
            }
        }

        [NonSerialized]
        PropertyChangedEventHandler propertyChanged;

        public event PropertyChangedEventHandler PropertyChanged {
            add {
                PropertyChangedEventHandler original, current, updated;
                current = propertyChanged;
                // Retries until CompareExchange finds the field still holding the delegate that
                // was read. If another thread changed the subscribers in between, the combine is
                // redone on the newer value, so neither change is lost.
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
            if (propertyChanged != null) {
                propertyChanged(this, eventArgs);
            }
        }
    }
}
