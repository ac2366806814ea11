/*
 * Holds one user record: identity and login strings, credential strings, short-typed flags, a
 * wallpaper pack id, an active_until time and share and VPN strings. It also carries linked
 * HubTraffics, Hubs, IpLogs and Machines lists and a single WallpaperPack reference. Every
 * property follows the same pattern: compare the new value with the stored one and return if
 * equal, otherwise store it and pass its eventArgsCache entry to OnPropertyChanged.
 * OnPropertyChanged then calls the handlers the lock-free PropertyChanged accessors have
 * collected. No setter touches any field but its own.
 */
namespace MachineManager.Models.Base {

    using System;
    using System.Collections.Generic;
    using System.ComponentModel;

    public class Users : INotifyPropertyChanged {
        int _id;
        string _name;
        string _login;
        string _passwordHash;
        string _authKey;
        string _accessToken;
        short _isSysAdmin;
        short _isAdmin;
        short _useVpns;
        int _wallpaperPackId;
        DateTime _activeUntil;
        string _sambaUsername;
        string _sambaPassword;
        string _sambaShareName;
        string _vpnPassword;

        public int id {
            get {
                return _id;
            }
            set {
                // A fresh instance has id 0, so assigning 0 returns here without raising anything.
                if (_id == value) {
                    return;
                }
                _id = value;
                OnPropertyChanged(eventArgsCache.id);
            }
        }

        public string name {
            get {
                return _name;
            }
            set {
                // Ordinal equality: "Admin" and "admin" differ, and null versus "" differ, but
                // null replacing null is ignored.
                if (String.Equals(_name, value, StringComparison.Ordinal)) {
                    return;
                }
                _name = value;
                OnPropertyChanged(eventArgsCache.name);
            }
        }

        public string login {
            get {
                return _login;
            }
            set {
                if (String.Equals(_login, value, StringComparison.Ordinal)) {
                    return;
                }
                _login = value;
                OnPropertyChanged(eventArgsCache.login);
            }
        }

        public string password_hash {
            get {
                return _passwordHash;
            }
            set {
                // The setter stores exactly the string it receives; no hashing or transformation
                // happens in this class.
                if (String.Equals(_passwordHash, value, StringComparison.Ordinal)) {
                    return;
                }
                _passwordHash = value;
                OnPropertyChanged(eventArgsCache.password_hash);
            }
        }

        public string auth_key {
            get {
                return _authKey;
            }
            set {
                if (String.Equals(_authKey, value, StringComparison.Ordinal)) {
                    return;
                }
                _authKey = value;
                OnPropertyChanged(eventArgsCache.auth_key);
            }
        }

        public string access_token {
            get {
                return _accessToken;
            }
            set {
                if (String.Equals(_accessToken, value, StringComparison.Ordinal)) {
                    return;
                }
                _accessToken = value;
                OnPropertyChanged(eventArgsCache.access_token);
            }
        }

        public short is_sys_admin {
            get {
                return _isSysAdmin;
            }
            set {
                // The flags are compared as plain shorts and no range is enforced, so any short
                // value is stored when it differs.
                if (_isSysAdmin == value) {
                    return;
                }
                _isSysAdmin = value;
                OnPropertyChanged(eventArgsCache.is_sys_admin);
            }
        }

        public short is_admin {
            get {
                return _isAdmin;
            }
            set {
                if (_isAdmin == value) {
                    return;
                }
                _isAdmin = value;
                OnPropertyChanged(eventArgsCache.is_admin);
            }
        }

        public short use_vpns {
            get {
                return _useVpns;
            }
            set {
                if (_useVpns == value) {
                    return;
                }
                _useVpns = value;
                OnPropertyChanged(eventArgsCache.use_vpns);
            }
        }

        public int wallpaper_pack_id {
            get {
                return _wallpaperPackId;
            }
            set {
                // Changing wallpaper_pack_id does not update WallpaperPack, and assigning
                // WallpaperPack does not update this id. A caller setting one must set the other
                // if both are expected to agree.
                if (_wallpaperPackId == value) {
                    return;
                }
                _wallpaperPackId = value;
                OnPropertyChanged(eventArgsCache.wallpaper_pack_id);
            }
        }

        public DateTime active_until {
            get {
                return _activeUntil;
            }
            set {
                // The default comparer uses DateTime.Equals, which compares ticks and ignores
                // Kind. A value that differs only in Kind is treated as equal: it is not stored
                // and raises no event. A new instance starts at DateTime.MinValue.
                if (EqualityComparer<DateTime>.Default.Equals(_activeUntil, value)) {
                    return;
                }
                _activeUntil = value;
                OnPropertyChanged(eventArgsCache.active_until);
            }
        }

        public string samba_username {
            get {
                return _sambaUsername;
            }
            set {
                if (String.Equals(_sambaUsername, value, StringComparison.Ordinal)) {
                    return;
                }
                _sambaUsername = value;
                OnPropertyChanged(eventArgsCache.samba_username);
            }
        }

        public string samba_password {
            get {
                return _sambaPassword;
            }
            set {
                // Stored as given, like the other string properties; ordinal comparison means any
                // character change notifies.
                if (String.Equals(_sambaPassword, value, StringComparison.Ordinal)) {
                    return;
                }
                _sambaPassword = value;
                OnPropertyChanged(eventArgsCache.samba_password);
            }
        }

        public string samba_share_name {
            get {
                return _sambaShareName;
            }
            set {
                if (String.Equals(_sambaShareName, value, StringComparison.Ordinal)) {
                    return;
                }
                _sambaShareName = value;
                OnPropertyChanged(eventArgsCache.samba_share_name);
            }
        }

        public string vpn_password {
            get {
                return _vpnPassword;
            }
            set {
                if (String.Equals(_vpnPassword, value, StringComparison.Ordinal)) {
                    return;
                }
                _vpnPassword = value;
                OnPropertyChanged(eventArgsCache.vpn_password);
            }
        }

        /// <summary>
        /// Each list field starts as a new empty list per instance, so the getters return non-null
        /// until a caller assigns null.
        /// </summary>
        private List<MachineManager.Models.HubTraffic> _hubTraffics = new List<MachineManager.Models.HubTraffic>();

        public List<MachineManager.Models.HubTraffic> HubTraffics {
            get {
                return _hubTraffics;
            }
            set {
                // Object.Equals on lists falls back to reference identity. Assigning a new list
                // notifies even if it holds the same items, and mutating the current list notifies
                // nobody.
                if (Object.Equals(_hubTraffics, value)) {
                    return;
                }
                _hubTraffics = value;
                OnPropertyChanged(eventArgsCache.HubTraffics);
            }
        }

        private List<MachineManager.Models.Hubs> _hubs = new List<MachineManager.Models.Hubs>();

        public List<MachineManager.Models.Hubs> Hubs {
            get {
                return _hubs;
            }
            set {
                if (Object.Equals(_hubs, value)) {
                    return;
                }
                _hubs = value;
                OnPropertyChanged(eventArgsCache.Hubs);
            }
        }

        private List<MachineManager.Models.IpLog> _ipLogs = new List<MachineManager.Models.IpLog>();

        public List<MachineManager.Models.IpLog> IpLogs {
            get {
                return _ipLogs;
            }
            set {
                if (Object.Equals(_ipLogs, value)) {
                    return;
                }
                _ipLogs = value;
                OnPropertyChanged(eventArgsCache.IpLogs);
            }
        }

        private List<MachineManager.Models.Machines> _machines = new List<MachineManager.Models.Machines>();

        public List<MachineManager.Models.Machines> Machines {
            get {
                return _machines;
            }
            set {
                if (Object.Equals(_machines, value)) {
                    return;
                }
                _machines = value;
                OnPropertyChanged(eventArgsCache.Machines);
            }
        }

        MachineManager.Models.WallpaperPacks _wallpaperPack;

        public MachineManager.Models.WallpaperPacks WallpaperPack {
            get {
                return _wallpaperPack;
            }
            set {
                // Object.Equals returns true for the same reference or two nulls, and false when
                // only one side is null. Otherwise the pack's own Equals decides whether this
                // assignment is skipped.
                if (Object.Equals(_wallpaperPack, value)) {
                    return;
                }
                _wallpaperPack = value;
                OnPropertyChanged(eventArgsCache.WallpaperPack);
            }
        }

        /// <summary>
        /// Kept out of formatter-based serialization so subscribers are not written with the user
        /// data.
        /// </summary>
        [NonSerialized]
        PropertyChangedEventHandler propertyChanged;

        public event PropertyChangedEventHandler PropertyChanged {
            add {
                PropertyChangedEventHandler original, current, updated;
                current = propertyChanged;
                do {
                    original = current;
                    // If another thread swaps propertyChanged between the read and
                    // CompareExchange, the loop repeats with that newer delegate. No concurrent
                    // subscription is overwritten.
                    updated = (PropertyChangedEventHandler)Delegate.Combine(original, value);
                    current = System.Threading.Interlocked.CompareExchange(ref propertyChanged, updated, original);
                } while (current != original);
            }
            remove {
                PropertyChangedEventHandler original, current, updated;
                current = propertyChanged;
                do {
                    original = current;
                    // Delegate.Remove drops the last matching occurrence. A handler added twice
                    // needs two removals, and removing an unknown handler changes nothing.
                    updated = (PropertyChangedEventHandler)Delegate.Remove(original, value);
                    current = System.Threading.Interlocked.CompareExchange(ref propertyChanged, updated, original);
                } while (current != original);
            }
        }

        /// <summary>
        /// Virtual and public, so a derived class or outside caller can raise a notification with
        /// any args. Every setter above goes through it.
        /// </summary>
        public virtual void OnPropertyChanged(PropertyChangedEventArgs eventArgs) {
            if (propertyChanged != null) {
                propertyChanged(this, eventArgs);
            }
        }
    }
}
