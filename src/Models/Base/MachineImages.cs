/*
 * Describes a machine image as plain fields (names, file name, an OS type string, a language key,
 * two short-valued flags) plus its Language object and a list of Machines. Every setter raises
 * PropertyChanged, named after the property, only when the new value differs from the stored one,
 * with strings compared ordinally and objects through object.Equals. The language_id key and the
 * Language object are stored separately and never synchronised. The Machines list starts empty,
 * and changes made inside it raise no event here.
 */
namespace MachineManager.Models.Base
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;

    public class MachineImages : INotifyPropertyChanged
    {
        private int _id;
        private string _name;
        private string _fileName;
        private string _osTypeId;
        private short _isTorrent;
        private int _languageId;
        private string _iconResourceName;
        private short _visible;
        private MachineManager.Models.Languages _language;
        /// <summary>
        /// Starts as an empty list so the getter returns a usable collection before anything is
        /// assigned; it can still become null if a caller sets Machines to null.
        /// </summary>
        private List<MachineManager.Models.Machines> _machines = new List<MachineManager.Models.Machines>();

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        public virtual void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            // The local copy keeps the null check and the invocation on the same delegate even if
            // a handler unsubscribes on another thread in between.
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, eventArgs);
            }
        }

        public int id
        {
            get
            {
                return this._id;
            }
            set
            {
                if (this._id != value)
                {
                    this._id = value;
                    this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(id)));
                }
            }
        }

        public string name
        {
            get
            {
                return this._name;
            }
            set
            {
                // Ordinal comparison is case-sensitive and culture-free: "Disk" to "disk" raises
                // an event, two nulls count as equal, and null versus "" counts as a change.
                if (!string.Equals(this._name, value, StringComparison.Ordinal))
                {
                    this._name = value;
                    this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(name)));
                }
            }
        }

        public string file_name
        {
            get
            {
                return this._fileName;
            }
            set
            {
                if (!string.Equals(this._fileName, value, StringComparison.Ordinal))
                {
                    this._fileName = value;
                    this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(file_name)));
                }
            }
        }

        public string os_type_id
        {
            get
            {
                return this._osTypeId;
            }
            set
            {
                if (!string.Equals(this._osTypeId, value, StringComparison.Ordinal))
                {
                    this._osTypeId = value;
                    this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(os_type_id)));
                }
            }
        }

        /// <summary>
        /// The flag is a short, not a bool, and the setter accepts any short value; only a
        /// differing value raises the event.
        /// </summary>
        public short is_torrent
        {
            get
            {
                return this._isTorrent;
            }
            set
            {
                if (this._isTorrent != value)
                {
                    this._isTorrent = value;
                    this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(is_torrent)));
                }
            }
        }

        public int language_id
        {
            get
            {
                return this._languageId;
            }
            set
            {
                // Changing this key does not touch Language, so both must be set to keep them
                // consistent.
                if (this._languageId != value)
                {
                    this._languageId = value;
                    this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(language_id)));
                }
            }
        }

        public string icon_resource_name
        {
            get
            {
                return this._iconResourceName;
            }
            set
            {
                if (!string.Equals(this._iconResourceName, value, StringComparison.Ordinal))
                {
                    this._iconResourceName = value;
                    this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(icon_resource_name)));
                }
            }
        }

        public short visible
        {
            get
            {
                return this._visible;
            }
            set
            {
                if (this._visible != value)
                {
                    this._visible = value;
                    this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(visible)));
                }
            }
        }

        public MachineManager.Models.Languages Language
        {
            get
            {
                return this._language;
            }
            set
            {
                // Same instance or two nulls stay silent; for different instances the Languages
                // type's Equals decides whether an event fires.
                if (!object.Equals(this._language, value))
                {
                    this._language = value;
                    this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(Language)));
                }
            }
        }

        public List<MachineManager.Models.Machines> Machines
        {
            get
            {
                return this._machines;
            }
            set
            {
                // List<T> keeps reference equality, so assigning a new list with identical
                // contents still raises an event, while Add or Remove on the current list raises
                // none.
                if (!object.Equals(this._machines, value))
                {
                    this._machines = value;
                    this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(Machines)));
                }
            }
        }
    }
}
