/*
 * Holds a hub record: server and user keys, name, IP and ISP strings, a signal reading and a
 * status code. It also carries a list of traffic records and optional server and user references.
 * Each setter skips equal values and otherwise stores then notifies, so listeners get one
 * PropertyChanged per actual change. Keys and references are independent fields, and no setter
 * checks format or range.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
// ReSharper disable InconsistentNaming
// ReSharper disable EmptyStatement

namespace MachineManager.Models.Base
{
#pragma warning disable CS1591
    public class Hubs : System.ComponentModel.INotifyPropertyChanged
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

        public int server_id
        {  
            get => _server_id;
            set
            {
                if (_server_id == value)
                {
                    return;
                }

                _server_id = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(server_id)));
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

        public string gateway_ip
        {  
            get => _gateway_ip;
            set
            {
                if (string.Equals(_gateway_ip, value, StringComparison.Ordinal))
                {
                    return;
                }

                _gateway_ip = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(gateway_ip)));
            }
        }

        public string isp_name
        {  
            get => _isp_name;
            set
            {
                // A null isp_name and an empty one are distinct under ordinal comparison, so
                // switching between them raises the event.
                if (string.Equals(_isp_name, value, StringComparison.Ordinal))
                {
                    return;
                }

                _isp_name = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(isp_name)));
            }
        }

        public string wan_ip
        {  
            get => _wan_ip;
            set
            {
                if (string.Equals(_wan_ip, value, StringComparison.Ordinal))
                {
                    return;
                }

                _wan_ip = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(wan_ip)));
            }
        }

        public int signal_strength
        {  
            get => _signal_strength;
            set
            {
                // Any int is stored as given with no range check. Both -70 and 70 are accepted,
                // and a change from one to the other raises the event.
                if (_signal_strength == value)
                {
                    return;
                }

                _signal_strength = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(signal_strength)));
            }
        }

        public int status_id
        {  
            get => _status_id;
            set
            {
                // status_id is a bare number here. Nothing maps it to a meaning or restricts its
                // values.
                if (_status_id == value)
                {
                    return;
                }

                _status_id = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(status_id)));
            }
        }

        public List<MachineManager.Models.HubTraffic> HubTraffics
        {
            get => _hubtraffics;
            set
            {
                // This is a reference comparison, since List keeps object.Equals. Replacing the
                // list with a copy raises the event, while editing items in place does not.
                if (Equals(_hubtraffics, value))
                {
                    return;
                }

                _hubtraffics = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(HubTraffics)));
            }
        }

        public MachineManager.Models.Servers Server
        {
            get => _server;
            set
            {
                // server_id is not read from Server. Setting the object alone leaves the key at
                // its old value.
                if (Equals(_server, value))
                {
                    return;
                }

                _server = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Server)));
            }
        }

        public MachineManager.Models.Users User
        {
            get => _user;
            set
            {
                if (Equals(_user, value))
                {
                    return;
                }

                _user = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(User)));
            }
        }

        private int _id;
        private int _server_id;
        private int _user_id;
        private string _name;
        private string _gateway_ip;
        private string _isp_name;
        private string _wan_ip;
        private int _signal_strength;
        private int _status_id;

        /// <summary>
        /// Initialised empty so HubTraffics can be enumerated on a new instance. The property can
        /// still return null once null is assigned.
        /// </summary>
        private List<MachineManager.Models.HubTraffic> _hubtraffics = new List<MachineManager.Models.HubTraffic>();
        private MachineManager.Models.Servers _server;
        private MachineManager.Models.Users _user;

        /// <summary>
        /// There is no setup beyond the field initialisers, so numeric fields begin at 0 and
        /// strings and single references at null.
        /// </summary>
        public Hubs() { }

        /// <summary>
        /// The field-targeted attribute excludes the generated handler field from formatter
        /// serialization, so subscribers are not carried along.
        /// </summary>
        [field: NonSerialized]
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The method is public and virtual, so callers can raise a change for any name and derived
        /// types can intercept every notification. With no subscribers it does nothing.
        /// </summary>
        public virtual void OnPropertyChanged(System.ComponentModel.PropertyChangedEventArgs eventArgs)
        {
            PropertyChanged?.Invoke(this, eventArgs);
        }
    }
#pragma warning restore CS1591
}
