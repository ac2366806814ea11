/*
 * Describes a language with an identifier, a name and two code strings, and carries lists of
 * browsers, countries and machine images. Setters compare against the stored value and return
 * early on a match. Otherwise they assign and raise PropertyChanged, so listeners hear only about
 * real changes. The lists begin empty and are replaced whole through their setters, and edits made
 * inside a list raise no event.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
// ReSharper disable InconsistentNaming
// ReSharper disable EmptyStatement

namespace MachineManager.Models.Base
{
#pragma warning disable CS1591
    public class Languages : System.ComponentModel.INotifyPropertyChanged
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

        public string code
        {  
            get => _code;
            set
            {
                // Ordinal comparison is case-sensitive, so changing "en" to "EN" counts as a
                // change. code and code_long are independent, and neither is derived from the
                // other.
                if (string.Equals(_code, value, StringComparison.Ordinal))
                {
                    return;
                }

                _code = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(code)));
            }
        }

        public string code_long
        {  
            get => _code_long;
            set
            {
                if (string.Equals(_code_long, value, StringComparison.Ordinal))
                {
                    return;
                }

                _code_long = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(code_long)));
            }
        }

        public List<MachineManager.Models.Browsers> Browsers
        {
            get => _browsers;
            set
            {
                // List keeps reference Equals, so assigning the same list object again is silent,
                // while assigning an equal copy raises the event.
                if (Equals(_browsers, value))
                {
                    return;
                }

                _browsers = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Browsers)));
            }
        }

        public List<MachineManager.Models.Countries> Countries
        {
            get => _countries;
            set
            {
                // Null is allowed here. Equals between a live list and null is false, so null is
                // stored and announced, and later readers get null instead of an empty list.
                if (Equals(_countries, value))
                {
                    return;
                }

                _countries = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Countries)));
            }
        }

        public List<MachineManager.Models.MachineImages> MachineImages
        {
            get => _machine_images;
            set
            {
                if (Equals(_machine_images, value))
                {
                    return;
                }

                _machine_images = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(MachineImages)));
            }
        }

        private int _id;
        private string _name;
        private string _code;
        private string _code_long;

        private List<MachineManager.Models.Browsers> _browsers = new List<MachineManager.Models.Browsers>();
        private List<MachineManager.Models.Countries> _countries = new List<MachineManager.Models.Countries>();
        /// <summary>
        /// All three lists start empty so a new instance can be enumerated at once.
        /// </summary>
        private List<MachineManager.Models.MachineImages> _machine_images = new List<MachineManager.Models.MachineImages>();

        public Languages() { }

        [field: NonSerialized]
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Setters pass a fresh PropertyChangedEventArgs for each change. Handlers run on the
        /// calling thread before the setter returns.
        /// </summary>
        public virtual void OnPropertyChanged(System.ComponentModel.PropertyChangedEventArgs eventArgs)
        {
            PropertyChanged?.Invoke(this, eventArgs);
        }
    }
#pragma warning restore CS1591
}
