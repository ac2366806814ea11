/*
 * Holds one country record as settable properties and tells listeners about each real change.
 * Every setter compares the incoming value with its backing field and returns early when they
 * match. Otherwise it stores the value and raises PropertyChanged with the property name. The
 * scalar keys sit beside object references and a machine list, and nothing here keeps timezone_id
 * in step with Timezone or language_id with Language, so setting one leaves the other as it was.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
// ReSharper disable InconsistentNaming
// ReSharper disable EmptyStatement

namespace MachineManager.Models.Base
{
#pragma warning disable CS1591
    public class Countries : System.ComponentModel.INotifyPropertyChanged
    {
        public int id
        {  
            get => _id;
            set
            {
                // The field defaults to 0, so assigning 0 to a fresh instance raises no event.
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
                // Ordinal comparison is case-sensitive, so changing "Paris" to "paris" raises the
                // event. Null is equal only to null, so going from null to an empty string also
                // raises.
                if (string.Equals(_name, value, StringComparison.Ordinal))
                {
                    return;
                }

                _name = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(name)));
            }
        }

        public int timezone_id
        {  
            get => _timezone_id;
            set
            {
                if (_timezone_id == value)
                {
                    return;
                }

                _timezone_id = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(timezone_id)));
            }
        }

        public int language_id
        {  
            get => _language_id;
            set
            {
                if (_language_id == value)
                {
                    return;
                }

                _language_id = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(language_id)));
            }
        }

        public MachineManager.Models.Timezones Timezone
        {
            get => _timezone;
            set
            {
                // Static object.Equals handles null on either side before deferring to the type's
                // own Equals, so assigning null over an already null reference is silent.
                if (Equals(_timezone, value))
                {
                    return;
                }

                _timezone = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Timezone)));
            }
        }

        public MachineManager.Models.Languages Language
        {
            get => _language;
            set
            {
                if (Equals(_language, value))
                {
                    return;
                }

                _language = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Language)));
            }
        }

        public List<MachineManager.Models.Machines> Machines
        {
            get => _machines;
            set
            {
                // List does not override Equals, so this is a reference check. A new list with the
                // same items raises the event, while Add or Remove on the current list raises
                // nothing.
                if (Equals(_machines, value))
                {
                    return;
                }

                _machines = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Machines)));
            }
        }

        private int _id;
        private string _name;
        private int _timezone_id;
        private int _language_id;

        private MachineManager.Models.Timezones _timezone;
        private MachineManager.Models.Languages _language;
        /// <summary>
        /// Starts as an empty list so readers can enumerate it without a null check until something
        /// assigns null.
        /// </summary>
        private List<MachineManager.Models.Machines> _machines = new List<MachineManager.Models.Machines>();

        public Countries() { }

        [field: NonSerialized]
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        public virtual void OnPropertyChanged(System.ComponentModel.PropertyChangedEventArgs eventArgs)
        {
            PropertyChanged?.Invoke(this, eventArgs);
        }
    }
#pragma warning restore CS1591
}
