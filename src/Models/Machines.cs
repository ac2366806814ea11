using MachineManager.Downloader;
using MachineManager.Models.Base;
using System;
using System.ComponentModel;
using System.Windows.Media.Imaging;
using VirtualBox;

namespace MachineManager.Models
{
    /// <summary>
    /// Collection of Machines
    /// </summary>
    public class Machines : MachineManager.Models.Base.Machines
    { // class start

        #region ignore properties

        // enumeration of radio button for state selection
        private MachineStates _state;
        public MachineStates State
        { // property name start
            set
            {
                if (_state == value) return;
                _state = value;
                // StateIconName is derived from State, so its binding is refreshed alongside.
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(StateIconName)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(State)));
            } // setter end
            get { return _state; }
        } // property name end

        /// <summary>
        /// Maps the state to a MahApps icon name; any state not listed falls back to the question
        /// icon.
        /// </summary>
        public string StateIconName
        { // property name start
            get
            { // get start
                var iconName = "appbar_question";
                switch (State)
                {
                    case MachineStates.Unknown:
                        iconName = "appbar_question";
                        break;
                    case MachineStates.Installing:
                        iconName = "appbar_disk_download";
                        break;
                    case MachineStates.Starting:
                        iconName = "appbar_refresh_counterclockwise_up";
                        break;
                    case MachineStates.Running:
                        iconName = "appbar_control_play";
                        break;
                    case MachineStates.Stopped:
                        iconName = "appbar_control_stop";
                        break;
                    case MachineStates.Aborted:
                        iconName = "appbar_stop";
                        break;
                }
                return iconName;
            } // get end
        } // property name end

        // prefered drive letter on manager side
        public String ManagerDriveLetter = String.Empty;

        // vitualbox varibales
        public IMachine VBoxMachine;
        /// <summary>
        /// Plain fields raise no change notification, so bindings to them do not update.
        /// </summary>
        public IMachine VBoxBaseMachine;
        public Session VBoxSession;
        public IGuestSession VBoxGuestSession;


        private bool _hasPicture;
        public bool HasPicture
        { // property name start
            set
            {
                if (_hasPicture == value) return;
                _hasPicture = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(HasPicture)));
            } // setter end
            get { return _hasPicture; }
        } // property name end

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

        private BitmapImage _imageValue;
        /// <summary>
        /// Private backing property that raises change events for both Image and itself.
        /// </summary>
        private BitmapImage _image
        { // property name start
            set
            { // setter start
                if (Equals(_imageValue, value)) return;
                _imageValue = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Image)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(_image)));
            } // setter end
            get
            { // getter start
                return _imageValue;
            } // getter end
        } // property name end

        // property for machines screenshot
        public BitmapImage Image
        { // property name start
            set
            { // setter start
                // Compares against the current image, so setting the same instance raises nothing.
                if (Equals(Image, value)) return;
                _image = value;
                // HasPicture follows Image, being false only when the image is set to null.
                HasPicture = value != null;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(HasPicture)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Image)));
            } // setter end
            get
            { // getter start
                return _image;
            } // getter end   
        } // property name end

        private DownloadCollection _downloadCollection = new DownloadCollection();
        public DownloadCollection DownloadCollection
        { // property name start
            set
            { // setter start
                if (Equals(_downloadCollection, value)) return;
                _downloadCollection = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(DownloadCollection)));
            } // setter end
            get
            { // getter start
                return _downloadCollection;
            }
            // getter end
        } // property name end

        private bool _isDownloading;
        public bool IsDownloading
        { // property name start
            set
            { // setter start
                if (_isDownloading == value) return;
                _isDownloading = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsDownloading)));
            } // setter end
            get
            { // getter start
                return _isDownloading;
            }
            // getter end
        } // property name end
        #endregion    
    } // class end
}
