/*
 * Records traffic counters for a hub id and a user id: byte counts in each direction, running
 * totals, and a last-updated time, with optional references to hub and user objects. Setters raise
 * PropertyChanged only on a real change, after storing the new value. Nothing here adds per-period
 * bytes into the totals or stamps last_updated_date. Whoever fills the record sets each field
 * separately, and each assignment raises its own event.
 */
using System;
using System.ComponentModel;
// ReSharper disable InconsistentNaming
// ReSharper disable EmptyStatement

namespace MachineManager.Models.Base
{
#pragma warning disable CS1591
    public class HubTraffic : System.ComponentModel.INotifyPropertyChanged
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

        public int hub_id
        {  
            get => _hub_id;
            set
            {
                if (_hub_id == value)
                {
                    return;
                }

                _hub_id = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(hub_id)));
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

        public DateTime last_updated_date
        {  
            get => _last_updated_date;
            set
            {
                // Boxing into object.Equals calls DateTime.Equals, which compares ticks only. So
                // replacing a Local value with a Utc value of the same ticks raises no event and
                // keeps the old Kind.
                if (Equals(_last_updated_date, value))
                {
                    return;
                }

                _last_updated_date = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(last_updated_date)));
            }
        }

        public long outgoing_traffic_bytes
        {  
            get => _outgoing_traffic_bytes;
            set
            {
                // This is plain long equality. Any value is accepted, including negatives, and
                // setting the same count twice, such as 1500 then 1500, raises nothing the second
                // time.
                if (_outgoing_traffic_bytes == value)
                {
                    return;
                }

                _outgoing_traffic_bytes = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(outgoing_traffic_bytes)));
            }
        }

        public long outgoing_traffic_total_bytes
        {  
            get => _outgoing_traffic_total_bytes;
            set
            {
                // The total is stored independently of outgoing_traffic_bytes. Setting the bytes
                // to 500 does not change this value, and nothing keeps the total at least that
                // large.
                if (_outgoing_traffic_total_bytes == value)
                {
                    return;
                }

                _outgoing_traffic_total_bytes = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(outgoing_traffic_total_bytes)));
            }
        }

        public long incoming_traffic_bytes
        {  
            get => _incoming_traffic_bytes;
            set
            {
                if (_incoming_traffic_bytes == value)
                {
                    return;
                }

                _incoming_traffic_bytes = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(incoming_traffic_bytes)));
            }
        }

        public long incoming_traffic_total_bytes
        {  
            get => _incoming_traffic_total_bytes;
            set
            {
                if (_incoming_traffic_total_bytes == value)
                {
                    return;
                }

                _incoming_traffic_total_bytes = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(incoming_traffic_total_bytes)));
            }
        }

        public MachineManager.Models.Hubs Hub
        {
            get => _hub;
            set
            {
                // Hub and hub_id are separate fields. Assigning a Hubs object leaves hub_id
                // unchanged, so both have to be set to keep them consistent.
                if (Equals(_hub, value))
                {
                    return;
                }

                _hub = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Hub)));
            }
        }

        public MachineManager.Models.Users User
        {
            get => _user;
            set
            {
                // As with Hub, the user_id key is not derived from this reference.
                if (Equals(_user, value))
                {
                    return;
                }

                _user = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(User)));
            }
        }

        private int _id;
        private int _hub_id;
        private int _user_id;
        private DateTime _last_updated_date;
        private long _outgoing_traffic_bytes;
        private long _outgoing_traffic_total_bytes;
        private long _incoming_traffic_bytes;
        private long _incoming_traffic_total_bytes;

        private MachineManager.Models.Hubs _hub;
        private MachineManager.Models.Users _user;

        /// <summary>
        /// Leaves every counter at 0, last_updated_date at DateTime.MinValue, and both references
        /// null.
        /// </summary>
        public HubTraffic() { }

        [field: NonSerialized]
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Handlers run synchronously inside the setter. If one throws, the field has already been
        /// updated and the exception reaches whoever called the setter.
        /// </summary>
        public virtual void OnPropertyChanged(System.ComponentModel.PropertyChangedEventArgs eventArgs)
        {
            PropertyChanged?.Invoke(this, eventArgs);
        }
    }
#pragma warning restore CS1591
}
