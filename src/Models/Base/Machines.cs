/*
 * Holds the full configuration of one machine: integer keys for its user, country, VPN category,
 * VPN, image, resolution, scale factor, browser and wallpaper, a name, an encryption flag with its
 * stored password string, two lists of link records and one object property per key. Every
 * property follows one pattern: the setter compares the new value with the field (ints by value,
 * strings ordinally, objects and lists with object.Equals), stores it, then calls
 * OnPropertyChanged with the property name. Nothing links a key to its object, so setting
 * country_id leaves Country untouched and callers keep both in step. The link lists start empty,
 * and changes to their contents raise no event on this object.
 */
namespace MachineManager.Models.Base
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;

    public class Machines : INotifyPropertyChanged
    {
        private int _id;
        private int _userId;
        private string _name;
        private int _countryId;
        private int _vpnCategoryId;
        private int _vpnId;
        private int _machineImageId;
        private int _resolutionId;
        private int _scaleFactorId;
        /// <summary>
        /// Kept as a short rather than a bool; the setter accepts any short value with no range
        /// check.
        /// </summary>
        private short _useEncryption;
        /// <summary>
        /// Held exactly as assigned; no encryption or decryption happens anywhere in this class.
        /// </summary>
        private string _encryptionPasswordEncrypted;
        private int _browserId;
        private int _wallpaperId;
        /// <summary>
        /// Both link lists are created empty here, so code can enumerate or add to them right away
        /// on a new instance.
        /// </summary>
        private List<MachineManager.Models.MachineBrowserPlugins> _machineBrowserPlugins = new List<MachineManager.Models.MachineBrowserPlugins>();
        private List<MachineManager.Models.MachineFonts> _machineFonts = new List<MachineManager.Models.MachineFonts>();
        private MachineManager.Models.VpnCategories _vpnCategory;
        private MachineManager.Models.Countries _country;
        private MachineManager.Models.MachineImages _machineImage;
        private MachineManager.Models.Resolutions _resolution;
        private MachineManager.Models.Browsers _browser;
        private MachineManager.Models.Wallpapers _wallpaper;
        private MachineManager.Models.ScaleFactors _scaleFactor;
        private MachineManager.Models.Users _user;
        private MachineManager.Models.Vpns _vpn;

        /// <summary>
        /// Marking the event's backing field keeps subscribers out of formatter-based serialization
        /// of this object.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Virtual, so a subclass can override it to observe or filter every notification, because
        /// all setters go through it after storing the new value.
        /// </summary>
        public virtual void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            // Reading the delegate once into a local avoids a NullReferenceException if the last
            // handler unsubscribes on another thread between the check and the call.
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
                // A new instance holds 0 in every int field, so setting id = 0 stays silent;
                // changing it from 0 to 12 raises one event named "id".
                if (this._id != value)
                {
                    this._id = value;
                    this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(id)));
                }
            }
        }

        public int user_id
        {
            get
            {
                return this._userId;
            }
            set
            {
                if (this._userId != value)
                {
                    this._userId = value;
                    this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(user_id)));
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
                // Ordinal comparison: "Box" to "box" counts as a change, null to null does not,
                // and null to "" does.
                if (!string.Equals(this._name, value, StringComparison.Ordinal))
                {
                    this._name = value;
                    this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(name)));
                }
            }
        }

        public int country_id
        {
            get
            {
                return this._countryId;
            }
            set
            {
                if (this._countryId != value)
                {
                    this._countryId = value;
                    this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(country_id)));
                }
            }
        }

        public int vpn_category_id
        {
            get
            {
                return this._vpnCategoryId;
            }
            set
            {
                if (this._vpnCategoryId != value)
                {
                    this._vpnCategoryId = value;
                    this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(vpn_category_id)));
                }
            }
        }

        public int vpn_id
        {
            get
            {
                return this._vpnId;
            }
            set
            {
                // Only the key changes here; Vpn keeps whatever object it held before.
                if (this._vpnId != value)
                {
                    this._vpnId = value;
                    this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(vpn_id)));
                }
            }
        }

        public int machine_image_id
        {
            get
            {
                return this._machineImageId;
            }
            set
            {
                if (this._machineImageId != value)
                {
                    this._machineImageId = value;
                    this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(machine_image_id)));
                }
            }
        }

        public int resolution_id
        {
            get
            {
                return this._resolutionId;
            }
            set
            {
                if (this._resolutionId != value)
                {
                    this._resolutionId = value;
                    this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(resolution_id)));
                }
            }
        }

        public int scale_factor_id
        {
            get
            {
                return this._scaleFactorId;
            }
            set
            {
                if (this._scaleFactorId != value)
                {
                    this._scaleFactorId = value;
                    this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(scale_factor_id)));
                }
            }
        }

        public short use_encryption
        {
            get
            {
                return this._useEncryption;
            }
            set
            {
                // Changing the value from 0 to 1 raises one event named "use_encryption"; setting
                // 1 again raises nothing.
                if (this._useEncryption != value)
                {
                    this._useEncryption = value;
                    this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(use_encryption)));
                }
            }
        }

        public string encryption_password_encrypted
        {
            get
            {
                return this._encryptionPasswordEncrypted;
            }
            set
            {
                // A changed string raises an event named "encryption_password_encrypted", so any
                // listener receives the property name but reads the value itself from the getter.
                if (!string.Equals(this._encryptionPasswordEncrypted, value, StringComparison.Ordinal))
                {
                    this._encryptionPasswordEncrypted = value;
                    this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(encryption_password_encrypted)));
                }
            }
        }

        public int browser_id
        {
            get
            {
                return this._browserId;
            }
            set
            {
                if (this._browserId != value)
                {
                    this._browserId = value;
                    this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(browser_id)));
                }
            }
        }

        public int wallpaper_id
        {
            get
            {
                return this._wallpaperId;
            }
            set
            {
                if (this._wallpaperId != value)
                {
                    this._wallpaperId = value;
                    this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(wallpaper_id)));
                }
            }
        }

        public List<MachineManager.Models.MachineBrowserPlugins> MachineBrowserPlugins
        {
            get
            {
                return this._machineBrowserPlugins;
            }
            set
            {
                // List<T> uses reference equality, so replacing the list with another holding the
                // same items still raises an event, while adding or removing items in the current
                // list raises none.
                if (!object.Equals(this._machineBrowserPlugins, value))
                {
                    this._machineBrowserPlugins = value;
                    this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(MachineBrowserPlugins)));
                }
            }
        }

        public List<MachineManager.Models.MachineFonts> MachineFonts
        {
            get
            {
                return this._machineFonts;
            }
            set
            {
                // Assigning null passes this check and stores null, after which the getter returns
                // null instead of the empty list created at construction.
                if (!object.Equals(this._machineFonts, value))
                {
                    this._machineFonts = value;
                    this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(MachineFonts)));
                }
            }
        }

        public MachineManager.Models.VpnCategories VpnCategory
        {
            get
            {
                return this._vpnCategory;
            }
            set
            {
                // Same instance or null over null raises nothing; for two different instances the
                // VpnCategories type's Equals decides.
                if (!object.Equals(this._vpnCategory, value))
                {
                    this._vpnCategory = value;
                    this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(VpnCategory)));
                }
            }
        }

        public MachineManager.Models.Countries Country
        {
            get
            {
                return this._country;
            }
            set
            {
                if (!object.Equals(this._country, value))
                {
                    this._country = value;
                    this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(Country)));
                }
            }
        }

        /// <summary>
        /// The image object is independent of machine_image_id; setting one never changes the
        /// other.
        /// </summary>
        public MachineManager.Models.MachineImages MachineImage
        {
            get
            {
                return this._machineImage;
            }
            set
            {
                if (!object.Equals(this._machineImage, value))
                {
                    this._machineImage = value;
                    this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(MachineImage)));
                }
            }
        }

        public MachineManager.Models.Resolutions Resolution
        {
            get
            {
                return this._resolution;
            }
            set
            {
                if (!object.Equals(this._resolution, value))
                {
                    this._resolution = value;
                    this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(Resolution)));
                }
            }
        }

        public MachineManager.Models.Browsers Browser
        {
            get
            {
                return this._browser;
            }
            set
            {
                if (!object.Equals(this._browser, value))
                {
                    this._browser = value;
                    this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(Browser)));
                }
            }
        }

        public MachineManager.Models.Wallpapers Wallpaper
        {
            get
            {
                return this._wallpaper;
            }
            set
            {
                if (!object.Equals(this._wallpaper, value))
                {
                    this._wallpaper = value;
                    this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(Wallpaper)));
                }
            }
        }

        public MachineManager.Models.ScaleFactors ScaleFactor
        {
            get
            {
                return this._scaleFactor;
            }
            set
            {
                if (!object.Equals(this._scaleFactor, value))
                {
                    this._scaleFactor = value;
                    this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(ScaleFactor)));
                }
            }
        }

        public MachineManager.Models.Users User
        {
            get
            {
                return this._user;
            }
            set
            {
                // The event name comes from nameof, so renaming the property renames the event's
                // PropertyName with it.
                if (!object.Equals(this._user, value))
                {
                    this._user = value;
                    this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(User)));
                }
            }
        }

        public MachineManager.Models.Vpns Vpn
        {
            get
            {
                return this._vpn;
            }
            set
            {
                // A differing Vpn raises one event named "Vpn"; vpn_id is left as it was.
                if (!object.Equals(this._vpn, value))
                {
                    this._vpn = value;
                    this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(Vpn)));
                }
            }
        }
    }
}
