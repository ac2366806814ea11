/*
 * Holds a log entry with a user id, a machine id, an int named ip_address_long, an added_at time
 * and an optional user reference. Setters store a value only when it differs from the current one,
 * then raise PropertyChanged naming the property. There is a reference object for the user but
 * only the bare machine_id for the machine.
 */
using System;
using System.ComponentModel;
// ReSharper disable InconsistentNaming
// ReSharper disable EmptyStatement

namespace MachineManager.Models.Base
{
#pragma warning disable CS1591
    public class IpLog : System.ComponentModel.INotifyPropertyChanged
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

        public int user_id
        {  
            get => _user_id;
            set
            {
                if (_user_id == value)
                {
                    return;
                }

                _user_id = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(user_id)));
            }
        }

        public int machine_id
        {  
            get => _machine_id;
            set
            {
                if (_machine_id == value)
                {
                    return;
                }

                _machine_id = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(machine_id)));
            }
        }

        public int ip_address_long
        {  
            get => _ip_address_long;
            set
            {
                // This is int equality, so any 32-bit value is accepted, including negatives. No
                // conversion to or from text happens here.
                if (_ip_address_long == value)
                {
                    return;
                }

                _ip_address_long = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(ip_address_long)));
            }
        }

        public DateTime added_at
        {  
            get => _added_at;
            set
            {
                // object.Equals on DateTime compares ticks and ignores Kind. Re-setting the same
                // instant marked Utc instead of Local therefore raises nothing.
                if (Equals(_added_at, value))
                {
                    return;
                }

                _added_at = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(added_at)));
            }
        }

        public MachineManager.Models.Users User
        {
            get => _user;
            set
            {
                // user_id is kept separately, and assigning User does not update it.
                if (Equals(_user, value))
                {
                    return;
                }

                _user = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(User)));
            }
        }

        private int _id;
        private int _user_id;
        private int _machine_id;
        private int _ip_address_long;
        private DateTime _added_at;

        private MachineManager.Models.Users _user;

        /// <summary>
        /// added_at begins at DateTime.MinValue until set. Nothing here stamps the current time.
        /// </summary>
        public IpLog() { }

        [field: NonSerialized]
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        public virtual void OnPropertyChanged(System.ComponentModel.PropertyChangedEventArgs eventArgs)
        {
            // The null-conditional invoke reads the delegate once, so a handler removed between
            // the null check and the call cannot cause a null reference exception.
            PropertyChanged?.Invoke(this, eventArgs);
        }
    }
#pragma warning restore CS1591
}
