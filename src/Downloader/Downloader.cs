using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace MachineManager.Downloader
{
    /// <summary>
    /// A download from FromUrl into ToFolder. Every change raises PropertyChanged under the
    /// property's name.
    /// </summary>
    public abstract class Downloader : INotifyPropertyChanged
    {
        private string _fromUrl;
        private string _toFolder;
        private bool _ensureUniqueName;
        private string _path;
        private string _name;
        private States _state;
        private bool _complete;
        private int _percentage;

        public string FromUrl { get => _fromUrl; set => Set(ref _fromUrl, value); }

        public string ToFolder { get => _toFolder; set => Set(ref _toFolder, value); }

        /// <summary>
        /// When set, a file name that is taken in ToFolder gets a free variant instead of being
        /// overwritten.
        /// </summary>
        public bool EnsureUniqueName { get => _ensureUniqueName; set => Set(ref _ensureUniqueName, value); }

        /// <summary>
        /// The file written.
        /// </summary>
        public string Path { get => _path; protected set => Set(ref _path, value); }

        /// <summary>
        /// The file name of Path.
        /// </summary>
        public string Name { get => _name; protected set => Set(ref _name, value); }

        public States State { get => _state; protected set => Set(ref _state, value); }

        public bool Complete { get => _complete; protected set => Set(ref _complete, value); }

        /// <summary>
        /// 0 to 100.
        /// </summary>
        public int Percentage { get => _percentage; protected set => Set(ref _percentage, value); }

        public abstract Task Start();

        public abstract void Cancel();

        public event PropertyChangedEventHandler PropertyChanged;

        protected void Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value)) return;
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
