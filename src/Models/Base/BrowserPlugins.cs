using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace MachineManager.Models.Base
{
    /// <summary>
    /// Base model for a browser plugin; each setter raises PropertyChanged only when the value
    /// changes.
    /// </summary>
    public class BrowserPlugins : INotifyPropertyChanged
    { // class start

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

        private int _browser_id;
        public int browser_id
        { // property name start
            set
            {
                if (_browser_id == value) return;
                _browser_id = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(browser_id)));
            } // setter end
            get { return _browser_id; }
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

        private string _hash;
        public string hash
        { // property name start
            set
            { // setter start
                if (string.Equals(_hash, value, StringComparison.Ordinal)) return;
                _hash = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(hash)));
            } // setter end
            get { return _hash; }
        } // property name end

        private string _link;
        public string link
        { // property name start
            set
            { // setter start
                if (string.Equals(_link, value, StringComparison.Ordinal)) return;
                _link = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(link)));
            } // setter end
            get { return _link; }
        } // property name end



        private MachineManager.Models.Browsers _browser;
        public MachineManager.Models.Browsers Browser
        { // property name start
            set
            {
                if (Equals(_browser, value)) return;
                _browser = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Browser)));
            } // setter end
            get { return _browser; }
        } // property name end

        /// <summary>
        /// Starts as an empty list rather than null; changes inside the list raise no event.
        /// </summary>
        private List<MachineManager.Models.MachineBrowserPlugins> _machineBrowserPlugins = new List<MachineManager.Models.MachineBrowserPlugins>();
        public List<MachineManager.Models.MachineBrowserPlugins> MachineBrowserPlugins
        { // property name start
            set
            { // setter start
                // Equals compares references here, so only swapping in another list instance
                // notifies.
                if (Equals(_machineBrowserPlugins, value)) return;
                _machineBrowserPlugins = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(MachineBrowserPlugins)));
            } // setter end
            get
            { // getter start
                return _machineBrowserPlugins;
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
            var handler = PropertyChanged;
            if (handler != null) handler(this, eventArgs);
        }
        #endregion
    } // class end
}
