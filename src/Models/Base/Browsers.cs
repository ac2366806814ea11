using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace MachineManager.Models.Base
{
    /// <summary>
    /// Base model for a browser; each setter notifies only on a real change so bindings do not
    /// refresh needlessly.
    /// </summary>
    public class Browsers : INotifyPropertyChanged
    { // start class
        #region property helper
        private int _id;
        public int id
        { // property name start
            set
            {
                if (_id == value) return;
                _id = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.id)));
            } // setter end
            get { return _id; }
        } // property name end

        private string _name;
        public string name
        { // property name start
            set
            { // setter start
                // Ordinal comparison, so a change in case alone counts as a change.
                if (string.Equals(_name, value, StringComparison.Ordinal)) return;
                _name = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(name)));
            } // setter end
            get { return _name; }
        } // property name end

        private string _file_name;
        public string file_name
        { // property name start
            set
            { // setter start
                if (string.Equals(_file_name, value, StringComparison.Ordinal)) return;
                _file_name = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(file_name)));
            } // setter end
            get { return _file_name; }
        } // property name end

        private string _package_name;
        public string package_name
        { // property name start
            set
            { // setter start
                if (string.Equals(_package_name, value, StringComparison.Ordinal)) return;
                _package_name = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(package_name)));
            } // setter end
            get { return _package_name; }
        } // property name end

        private string _installedFileName;
        public string installed_file_name
        { // property name start
            set
            { // setter start
                if (string.Equals(_installedFileName, value, StringComparison.Ordinal)) return;
                _installedFileName = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(installed_file_name)));
            } // setter end
            get { return _installedFileName; }
        } // property name end

        private string _url;
        public string url
        { // property name start
            set
            { // setter start
                if (string.Equals(_url, value, StringComparison.Ordinal)) return;
                _url = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(url)));
            } // setter end
            get { return _url; }
        } // property name end

        private string _version;
        public string version
        { // property name start
            set
            { // setter start
                if (string.Equals(_version, value, StringComparison.Ordinal)) return;
                _version = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(version)));
            } // setter end
            get { return _version; }
        } // property name end

        private int _language_id;
        public int language_id
        { // property name start
            set
            {
                if (_language_id == value) return;
                _language_id = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(language_id)));
            } // setter end
            get { return _language_id; }
        } // property name end

        /// <summary>
        /// Starts as an empty list rather than null; adding or removing items raises no event.
        /// </summary>
        private List<MachineManager.Models.BrowserPlugins> _browserPlugins = new List<MachineManager.Models.BrowserPlugins>();
        public List<MachineManager.Models.BrowserPlugins> BrowserPlugins
        { // property name start
            set
            { // setter start
                // Equals compares references here, so only swapping in another list instance
                // notifies.
                if (Equals(_browserPlugins, value)) return;
                _browserPlugins = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(BrowserPlugins)));
            } // setter end
            get
            { // getter start
                return _browserPlugins;
            } // getter end
        } // property name end


        /// <summary>
        /// When null, the derived Name shows "(system language)".
        /// </summary>
        private MachineManager.Models.Languages _language;
        public MachineManager.Models.Languages Language
        { // property name start
            set
            {
                if (Equals(_language, value)) return;
                _language = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Language)));
            } // setter end
            get { return _language; }
        } // property name end

        /// <summary>
        /// Starts as an empty list rather than null; changes inside the list raise no event.
        /// </summary>
        private List<MachineManager.Models.Machines> _machines = new List<MachineManager.Models.Machines>();
        public List<MachineManager.Models.Machines> Machines
        { // property name start
            set
            { // setter start
                if (Equals(_machines, value)) return;
                _machines = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Machines)));
            } // setter end
            get
            { // getter start
                return _machines;
            } // getter end
        } // property name end
        #endregion

        #region PropertyChanged

        /// <summary>
        /// Keeps subscribers out of binary serialization of the model.
        /// </summary>
        [field: NonSerializedAttribute()]
        public event PropertyChangedEventHandler PropertyChanged;

        // on property changed event
        public virtual void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            // Copied to a local so a subscriber removed on another thread cannot cause a null
            // call.
            var handler = PropertyChanged;
            if (handler != null) handler(this, eventArgs);
        }
        #endregion
    } // class end
}
