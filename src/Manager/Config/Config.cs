/*
 * Holds the program's user settings, including window layouts, server addresses, the remembered
 * login and default machine sizes, and round-trips them through an XML file with XmlSerializer.
 * Load reads the file, or falls back to a fresh instance with the field defaults. Save replaces
 * the file. The setters raise PropertyChanged only when a value actually changes, so bound views
 * update without redundant notifications.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Xml.Serialization;

using MachineManager.Helpers;

namespace MachineManager.Manager.Config
{
    [Serializable]
    public class Config : INotifyPropertyChanged
    {
        /// <summary>
        /// XmlSerializer writes only public fields and read-write properties, so this event never
        /// ends up in the saved file.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Public fields are serialized like properties. Each one starts as a fresh WindowConfig,
        /// so a file that lacks the element still leaves a usable object here.
        /// </summary>
        public WindowConfig loginWindow = new WindowConfig();
        public WindowConfig mainWindow = new WindowConfig();

        /// <summary>
        /// Where the program reaches the web API, the downloads host (the VirtualBox installer and
        /// the wallpapers) and the host of the user's share.
        /// </summary>
        public string apiUrl = "https://manager.example/api";
        public string downloadsUrl = "https://downloads.example";
        public string shareHost = "203.0.113.10";

        private string _username = string.Empty;
        public string Username
        {
            set
            {
                // The comparison is ordinal, so a change only in case, such as "Bob" to "bob",
                // still counts as a change and notifies.
                if (string.Equals(_username, value, StringComparison.Ordinal)) return;
                _username = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Username)));
            }
            get { return _username; }
        }

        private bool _rememberMe;
        public bool RememberMe
        {
            set
            {
                if (_rememberMe == value) return;
                _rememberMe = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(RememberMe)));
            }
            get
            {
                return _rememberMe;
            }
        }

        #region default values
        /// <summary>
        /// These initializers are also the values a loaded config keeps when the file lacks the
        /// matching element, since XmlSerializer constructs the object before filling in what it
        /// finds.
        /// </summary>
        private uint _machineCoreCount = 2;
        public uint MachineCoreCount
        {
            set
            {
                if (_machineCoreCount == value) return;
                _machineCoreCount = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(MachineCoreCount)));
            }
            get { return _machineCoreCount; }
        }

        private uint _machineRAMSize = 2048;
        public uint MachineRAMSize
        {
            set
            {
                if (_machineRAMSize == value) return;
                _machineRAMSize = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(MachineRAMSize)));
            }
            get { return _machineRAMSize; }
        }

        private uint _machineVRAMSize = 128;
        public uint MachineVRAMSize
        {
            set
            {
                if (_machineVRAMSize == value) return;
                _machineVRAMSize = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(MachineVRAMSize)));
            }
            get { return _machineVRAMSize; }
        }

        private bool _machineEnableCopyPaste = true;
        public bool MachineEnableCopyPaste
        {
            set
            {
                if (_machineEnableCopyPaste == value) return;
                _machineEnableCopyPaste = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(MachineEnableCopyPaste)));
            }
            get { return _machineEnableCopyPaste; }
        }

        private bool _machineEnableDragDrop = true;
        public bool MachineEnableDragDrop
        {
            set
            {
                if (_machineEnableDragDrop == value) return;
                _machineEnableDragDrop = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(MachineEnableDragDrop)));
            }
            get { return _machineEnableDragDrop; }
        }
        #endregion

        // on property changed event
        public virtual void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            // The delegate is copied first, so a handler removed on another thread between the
            // null check and the call cannot leave a null to invoke.
            var handler = PropertyChanged;
            handler?.Invoke(this, eventArgs);
        }

        public void Save(string path = "config.xml")
        {
            try
            {
                var serializer = new XmlSerializer(typeof(Config));

                // File.OpenWrite does not truncate an existing file. Without this delete, a new
                // XML shorter than the old one would leave the old tail behind and corrupt the
                // file. Deleting a file that does not exist is not an error, so the first save
                // works.
                File.Delete(path);

                using (var writer = File.OpenWrite(path))
                {
                    serializer.Serialize(writer, this);
                }
            }
            catch (Exception e)
            {
                // Any failure from the delete, the open or serialization reaches the caller as a
                // generic exception, with the original kept as InnerException.
                throw new Exception("An error occurred", e);
            }
        }

        public static Config Load(string path = "config.xml")
        {
            var serializer = new XmlSerializer(typeof(Config));
            try
            {
                using (var reader = File.OpenRead(path))
                {
                    // Deserialize builds a new Config through the parameterless constructor and
                    // assigns values through the setters. No handlers are attached yet, so those
                    // change events reach nobody.
                    return (Config)serializer.Deserialize(reader);
                }
            }
            catch (Exception ex)
            {
                // A missing file, unreadable XML or a shape mismatch all land here. The error is
                // logged and defaults are returned, so a read failure is never passed to the
                // caller.
                Log.WriteLine("An error occured while loading config from '{0}': '{1}'", path, ex.Message);
                return new Config();
            }
        }
    }
}
