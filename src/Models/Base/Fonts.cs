/*
 * Describes a font entry with an identifier, a display name and a file name, plus a list of
 * machine-font objects. A setter raises PropertyChanged only when it receives a value different
 * from the stored one. Each setter assigns the field before raising, so a handler that reads the
 * property sees the new value.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
// ReSharper disable InconsistentNaming
// ReSharper disable EmptyStatement

namespace MachineManager.Models.Base
{
#pragma warning disable CS1591
    public class Fonts : System.ComponentModel.INotifyPropertyChanged
    {
        public int id
        {  
            get => _id;
            set
            {
                if (_id == value)
                {
                    return;
                }

                _id = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(id)));
            }
        }

        public string name
        {  
            get => _name;
            set
            {
                if (string.Equals(_name, value, StringComparison.Ordinal))
                {
                    return;
                }

                _name = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(name)));
            }
        }

        public string file_name
        {  
            get => _file_name;
            set
            {
                // file_name is matched ordinally like name, so changing "Arial.ttf" to "arial.ttf"
                // counts as a change.
                if (string.Equals(_file_name, value, StringComparison.Ordinal))
                {
                    return;
                }

                _file_name = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(file_name)));
            }
        }

        public List<MachineManager.Models.MachineFonts> MachineFonts
        {
            get => _machine_fonts;
            set
            {
                if (Equals(_machine_fonts, value))
                {
                    return;
                }

                _machine_fonts = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(MachineFonts)));
            }
        }

        private int _id;
        private string _name;
        private string _file_name;

        /// <summary>
        /// Starts empty. Setting null later stores null and raises the event, because Equals
        /// between a live list and null is false.
        /// </summary>
        private List<MachineManager.Models.MachineFonts> _machine_fonts = new List<MachineManager.Models.MachineFonts>();

        public Fonts() { }

        /// <summary>
        /// The attribute targets the compiler-generated delegate field behind the event, which
        /// keeps subscribers out of formatter-based serialization of this object.
        /// </summary>
        [field: NonSerialized]
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        public virtual void OnPropertyChanged(System.ComponentModel.PropertyChangedEventArgs eventArgs)
        {
            PropertyChanged?.Invoke(this, eventArgs);
        }
    }
#pragma warning restore CS1591
}
