using MachineManager.Models.Base;
using System.ComponentModel;
using MachineManager.Downloader;
using VirtualBox;

namespace MachineManager.Models
{
    /// <summary>
    /// Collcection of Machine images
    /// </summary>
    public class MachineImages : MachineManager.Models.Base.MachineImages
    { // class start

        private IMachine _vBoxMachine;
        public IMachine VBoxMachine
        { // property name start
            set
            {
                if (Equals(_vBoxMachine, value)) return;
                _vBoxMachine = value;
                // Ready is derived from VBoxMachine, so bindings to it are notified here too.
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Ready)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(VBoxMachine)));
            } // setter end
            get { return _vBoxMachine; }
        } // property name end

        private Downloader.Downloader _downloader;
        public Downloader.Downloader Downloader
        { // property name start
            set
            {
                if (Equals(_downloader, value)) return;
                _downloader = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Downloader)));
            } // setter end
            get { return _downloader; }
        } // property name end

        /// <summary>
        /// True once a VirtualBox machine is attached, false while VBoxMachine is null.
        /// </summary>
        public bool Ready => VBoxMachine != null;

        private bool _busy;
        public bool Busy
        { // property name start
            set
            {
                if (_busy == value) return;
                _busy = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Busy)));
            } // setter end
            get { return _busy; }
        } // property name end    
    } // class end
}
