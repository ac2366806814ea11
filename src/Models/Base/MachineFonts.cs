/*
 * Records which font is attached to which machine, holding the two integer keys next to the linked
 * Fonts and Machines objects and raising PropertyChanged only on real value changes. Each setter
 * writes the field before it notifies, so a handler reading the property sees the new value. Keys
 * and objects never update each other, so callers must keep font_id and Font in step themselves.
 */
namespace MachineManager.Models.Base
{
    using System;
    using System.ComponentModel;

    public class MachineFonts : INotifyPropertyChanged
    {
        private int _id;
        private int _machineId;
        private int _fontId;
        private MachineManager.Models.Fonts _font;
        private MachineManager.Models.Machines _machine;

        /// <summary>
        /// Applied to the event's hidden backing field, so attached handlers are not carried along
        /// when the object is serialized by a formatter.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Being virtual, this is the single point every setter goes through, so a subclass can
        /// override it to observe or suppress all notifications.
        /// </summary>
        public virtual void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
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

        public int machine_id
        {
            get
            {
                return this._machineId;
            }
            set
            {
                if (this._machineId != value)
                {
                    this._machineId = value;
                    this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(machine_id)));
                }
            }
        }

        public int font_id
        {
            get
            {
                return this._fontId;
            }
            set
            {
                // Integer comparison means setting font_id from 3 to 3 fires nothing, while 3 to 4
                // fires one event named "font_id".
                if (this._fontId != value)
                {
                    this._fontId = value;
                    this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(font_id)));
                }
            }
        }

        public MachineManager.Models.Fonts Font
        {
            get
            {
                return this._font;
            }
            set
            {
                // Assigning null over null, or the same Fonts instance again, raises no event; a
                // different instance raises one unless the type's Equals reports it equal.
                if (!object.Equals(this._font, value))
                {
                    this._font = value;
                    this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(Font)));
                }
            }
        }

        public MachineManager.Models.Machines Machine
        {
            get
            {
                return this._machine;
            }
            set
            {
                if (!object.Equals(this._machine, value))
                {
                    this._machine = value;
                    this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(Machine)));
                }
            }
        }
    }
}
