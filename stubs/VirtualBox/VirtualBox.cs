// Stand-in for VirtualBox's COM API, a host program that can't be had here. It is not VirtualBox:
// it keeps the registered machines in a list and their settings and extra data in memory, every
// progress is complete at once, and a guest is a set of folder and file names in which the
// automounted shared folders appear as drives from E: on. Only the members that the program calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace VirtualBox
{
    public enum ProcessorFeature { ProcessorFeature_HWVirtEx }
    public enum VBoxEventType { VBoxEventType_OnExtraDataChanged, VBoxEventType_OnMachineRegistered }
    public enum LockType { LockType_Write }
    public enum CloneMode { CloneMode_MachineState }
    public enum CloneOptions { CloneOptions_Link }
    public enum CleanupMode { CleanupMode_Full }
    public enum ClipboardMode { ClipboardMode_Disabled, ClipboardMode_Bidirectional }
    public enum DnDMode { DnDMode_Disabled, DnDMode_Bidirectional }
    public enum AdditionsRunLevelType { AdditionsRunLevelType_Desktop }
    public enum GuestSessionWaitForFlag { GuestSessionWaitForFlag_Start }
    public enum ProcessCreateFlag { ProcessCreateFlag_IgnoreOrphanedProcesses = 1, ProcessCreateFlag_WaitForProcessStartOnly }
    public enum ProcessWaitForFlag { ProcessWaitForFlag_Start = 1, ProcessWaitForFlag_Terminate }
    public enum ProcessStatus { ProcessStatus_Started = 1, ProcessStatus_TerminatedNormally }
    public enum DirectoryCreateFlag { DirectoryCreateFlag_Parents = 1 }
    public enum FileCopyFlag { }

    public interface IHost
    {
        uint MemorySize { get; }
        uint MemoryAvailable { get; }
        uint ProcessorCoreCount { get; }
        int Acceleration3DAvailable { get; }
        int GetProcessorFeature(ProcessorFeature feature);
    }

    public interface ISystemProperties
    {
        string DefaultMachineFolder { get; set; }
    }

    public interface IProgress
    {
        int Completed { get; }
        int ResultCode { get; }
        string Description { get; }
        uint OperationCount { get; }
        uint Operation { get; }
        string OperationDescription { get; }
        void WaitForCompletion(int timeout);
    }

    public interface ISnapshot
    {
        IMachine Machine { get; }
    }

    public interface ISharedFolder
    {
        string Name { get; }
    }

    public interface IMachine
    {
        string Id { get; }
        string Name { get; }
        string SettingsFilePath { get; }
        uint SnapshotCount { get; }
        ISnapshot CurrentSnapshot { get; }
        ISharedFolder[] SharedFolders { get; }
        ClipboardMode ClipboardMode { get; set; }
        DnDMode DnDMode { get; set; }
        uint MemorySize { get; set; }
        uint VRAMSize { get; set; }
        uint CPUCount { get; set; }
        string GetExtraData(string key);
        void SetExtraData(string key, string value);
        void SaveSettings();
        void LockMachine(Session session, LockType lockType);
        IProgress LaunchVMProcess(Session session, string name, string environment);
        IProgress TakeSnapshot(string name, string description, int pause, out string id);
        IProgress CloneTo(IMachine target, CloneMode mode, CloneOptions[] options);
        void Unregister(CleanupMode cleanupMode);
        void RemoveSharedFolder(string name);
        void CreateSharedFolder(string name, string hostPath, int writable, int automount);
    }

    public interface IConsole
    {
        IGuest Guest { get; }
    }

    public interface IGuest
    {
        IGuestSession CreateSession(string user, string password, string domain, string sessionName);
        int GetAdditionsStatus(AdditionsRunLevelType level);
    }

    public interface IGuestSession
    {
        void WaitFor(uint waitFor, uint timeoutMS);
        IGuestProcess ProcessCreate(string executable, string[] arguments, string[] environmentChanges, ProcessCreateFlag[] flags, uint timeoutMS);
        IProgress FileCopyToGuest(string source, string destination, FileCopyFlag[] flags);
        void FileCopy(string source, string destination, FileCopyFlag[] flags);
        void DirectoryCreate(string path, uint mode, DirectoryCreateFlag[] flags);
        void DirectoryRemove(string path);
        void FsObjRemove(string path);
        int DirectoryExists(string path, int followSymlinks);
        int FileExists(string path, int followSymlinks);
    }

    public interface IGuestProcess
    {
        ProcessStatus Status { get; }
        uint WaitFor(uint waitFor, uint timeoutMS);
    }

    public interface IEvent
    {
        VBoxEventType Type { get; }
    }

    public interface IExtraDataChangedEvent : IEvent
    {
        string Key { get; }
        string Value { get; }
    }

    public interface IMachineRegisteredEvent : IEvent
    {
        string MachineId { get; }
        int Registered { get; }
    }

    public interface IEventListener
    {
        void HandleEvent(IEvent aEvent);
    }

    public interface IEventSource
    {
        void RegisterListener(IEventListener listener, VBoxEventType[] interesting, int active);
    }

    /// <summary>
    /// One server for the whole process, as VirtualBox is one server for all its clients.
    /// </summary>
    public class VirtualBox
    {
        private static readonly List<Machine> machines = new List<Machine>();
        private static readonly Host host = new Host();
        private static readonly SystemProperties systemProperties = new SystemProperties();
        private static readonly EventSource eventSource = new EventSource();

        /// <summary>
        /// Always reports the same version strings, whereas VirtualBox reports those of the
        /// installed server.
        /// </summary>
        public string Version => "5.2.2";
        public string APIVersion => "5_2";
        public IHost Host => host;
        public ISystemProperties SystemProperties => systemProperties;
        public IEventSource EventSource => eventSource;

        public IMachine[] Machines
        {
            get { lock (machines) return machines.ToArray<IMachine>(); }
        }

        public IMachine OpenMachine(string settingsFile)
        {
            if (!File.Exists(settingsFile)) throw new FileNotFoundException("Settings file not found", settingsFile);
            // The name comes from the file name and the Id is a new random one on every call,
            // whereas VirtualBox reads both from the settings file, so here opening one file twice
            // gives two machines with different Ids.
            return new Machine(Path.GetFileNameWithoutExtension(settingsFile), settingsFile);
        }

        public IMachine CreateMachine(string settingsFile, string name, string[] groups, string osTypeId, string flags)
        {
            if (string.IsNullOrEmpty(settingsFile))
                settingsFile = Path.Combine(systemProperties.DefaultMachineFolder, name, name + ".vbox");
            return new Machine(name, settingsFile);
        }

        public void RegisterMachine(IMachine machine)
        {
            lock (machines)
            {
                if (machines.Any(m => m.Id == machine.Id)) throw new InvalidOperationException("Machine already registered");
                machines.Add((Machine)machine);
            }
            eventSource.Fire(new MachineRegisteredEvent(machine.Id, 1));
        }

        internal static void Unregister(Machine machine)
        {
            lock (machines)
            {
                if (!machines.Remove(machine)) throw new InvalidOperationException("Machine not registered");
            }
            eventSource.Fire(new MachineRegisteredEvent(machine.Id, 0));
        }

        internal static void ExtraDataChanged(Machine machine, string key, string value)
        {
            bool registered;
            lock (machines) registered = machines.Contains(machine);
            if (registered) eventSource.Fire(new ExtraDataChangedEvent(key, value));
        }
    }

    public class Session
    {
        public IMachine Machine { get; internal set; }
        public IConsole Console { get; internal set; }

        public void UnlockMachine()
        {
            if (Machine == null) throw new InvalidOperationException("Session is not locked");
            ((Machine)Machine).Locked = false;
            Machine = null;
            Console = null;
        }
    }

    internal class Host : IHost
    {
        /// <summary>
        /// Fixed host figures: VirtualBox reports the host's real memory size and free memory,
        /// while here only the core count comes from the running computer.
        /// </summary>
        public uint MemorySize => 16384;
        public uint MemoryAvailable => 8192;
        public uint ProcessorCoreCount => (uint)Environment.ProcessorCount;
        public int Acceleration3DAvailable => 1;
        /// <summary>
        /// Answers 1 for every feature, where VirtualBox reports whether the host processor
        /// actually supports it.
        /// </summary>
        public int GetProcessorFeature(ProcessorFeature feature) => 1;
    }

    internal class SystemProperties : ISystemProperties
    {
        public string DefaultMachineFolder { get; set; } =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "VirtualBox VMs");
    }

    internal class Progress : IProgress
    {
        public Progress(int resultCode = 0, string description = "")
        {
            ResultCode = resultCode;
            Description = description;
        }

        public int Completed => 1;
        public int ResultCode { get; }
        public string Description { get; }
        public uint OperationCount => 1;
        public uint Operation => 0;
        public string OperationDescription => Description;
        public void WaitForCompletion(int timeout) { }
    }

    internal class Snapshot : ISnapshot
    {
        public IMachine Machine { get; set; }
    }

    internal class SharedFolder : ISharedFolder
    {
        public string Name { get; set; }
        public string HostPath { get; set; }
        public bool AutoMount { get; set; }
    }

    internal class Machine : IMachine
    {
        private readonly Dictionary<string, string> extraData = new Dictionary<string, string>();
        private readonly List<SharedFolder> sharedFolders = new List<SharedFolder>();
        private readonly List<Snapshot> snapshots = new List<Snapshot>();
        internal bool Locked;

        public Machine(string name, string settingsFilePath)
        {
            Id = Guid.NewGuid().ToString();
            Name = name;
            SettingsFilePath = settingsFilePath;
        }

        public string Id { get; }
        public string Name { get; }
        public string SettingsFilePath { get; }
        public uint SnapshotCount => (uint)snapshots.Count;
        public ISnapshot CurrentSnapshot => snapshots.LastOrDefault();
        public ISharedFolder[] SharedFolders => sharedFolders.ToArray<ISharedFolder>();
        internal IEnumerable<SharedFolder> AutoMountedFolders => sharedFolders.Where(f => f.AutoMount);
        /// <summary>
        /// These setters take effect at once on any machine, while VirtualBox refuses settings
        /// changes unless the machine is locked by a session, and keeps them only after
        /// SaveSettings.
        /// </summary>
        public ClipboardMode ClipboardMode { get; set; }
        public DnDMode DnDMode { get; set; }
        public uint MemorySize { get; set; } = 1024;
        public uint VRAMSize { get; set; } = 16;
        public uint CPUCount { get; set; } = 1;

        public string GetExtraData(string key)
        {
            lock (extraData) return extraData.TryGetValue(key, out var value) ? value : string.Empty;
        }

        public void SetExtraData(string key, string value)
        {
            lock (extraData)
            {
                if (string.IsNullOrEmpty(value)) extraData.Remove(key);
                else extraData[key] = value;
            }
            VirtualBox.ExtraDataChanged(this, key, value);
        }

        /// <summary>
        /// Writes nothing, unlike VirtualBox, which writes the settings to the settings file.
        /// </summary>
        public void SaveSettings() { }

        public void LockMachine(Session session, LockType lockType)
        {
            if (Locked) throw new InvalidOperationException("Machine is already locked");
            Locked = true;
            session.Machine = this;
        }

        public IProgress LaunchVMProcess(Session session, string name, string environment)
        {
            if (Locked) return new Progress(1, "Machine is locked by another session");
            Locked = true;
            session.Machine = this;
            session.Console = new GuestConsole(this);
            return new Progress();
        }

        public IProgress TakeSnapshot(string name, string description, int pause, out string id)
        {
            // The pause argument is ignored, and the snapshot's machine gets only what CopyTo
            // copies, without shared folders, whereas a VirtualBox snapshot holds the machine's
            // whole settings and disk state.
            var copy = new Machine(Name, SettingsFilePath);
            CopyTo(copy);
            snapshots.Add(new Snapshot { Machine = copy });
            id = copy.Id;
            return new Progress();
        }

        public IProgress CloneTo(IMachine target, CloneMode mode, CloneOptions[] options)
        {
            // Mode and options are ignored, and only what CopyTo copies reaches the target;
            // VirtualBox clones the disks and all settings, shared folders included.
            CopyTo((Machine)target);
            return new Progress();
        }

        private void CopyTo(Machine target)
        {
            target.ClipboardMode = ClipboardMode;
            target.DnDMode = DnDMode;
            target.MemorySize = MemorySize;
            target.VRAMSize = VRAMSize;
            target.CPUCount = CPUCount;
            lock (extraData)
                foreach (var pair in extraData) target.extraData[pair.Key] = pair.Value;
        }

        public void Unregister(CleanupMode cleanupMode)
        {
            VirtualBox.Unregister(this);
        }

        public void RemoveSharedFolder(string name)
        {
            if (sharedFolders.RemoveAll(f => f.Name == name) == 0)
                throw new ArgumentException("No shared folder named " + name);
        }

        public void CreateSharedFolder(string name, string hostPath, int writable, int automount)
        {
            if (sharedFolders.Any(f => f.Name == name))
                throw new ArgumentException("A shared folder named " + name + " exists already");
            sharedFolders.Add(new SharedFolder { Name = name, HostPath = hostPath, AutoMount = automount == 1 });
        }
    }

    internal class GuestConsole : IConsole
    {
        public GuestConsole(Machine machine)
        {
            Guest = new Guest(machine);
        }

        public IGuest Guest { get; }
    }

    internal class Guest : IGuest
    {
        private readonly Machine machine;

        public Guest(Machine machine)
        {
            this.machine = machine;
        }

        public IGuestSession CreateSession(string user, string password, string domain, string sessionName)
        {
            // User, password, domain and name are ignored, so any credentials give a session,
            // whereas VirtualBox starts the session in the guest under that account.
            return new GuestSession(machine);
        }

        /// <summary>
        /// Always 1 for any level, where VirtualBox reports whether the Guest Additions reached it.
        /// </summary>
        public int GetAdditionsStatus(AdditionsRunLevelType level) => 1;
    }

    internal class GuestSession : IGuestSession
    {
        private readonly HashSet<string> directories = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "C:" };
        private readonly HashSet<string> files = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<char, string> drives = new Dictionary<char, string>();

        public GuestSession(Machine machine)
        {
            char letter = 'E';
            foreach (var folder in machine.AutoMountedFolders)
                drives[letter++] = folder.HostPath;
        }

        private static string Normalize(string path)
        {
            return path.Replace('/', '\\').TrimEnd('\\');
        }

        /// <summary>
        /// The host path behind a path on a shared folder's drive, or null.
        /// </summary>
        private string OnHost(string path)
        {
            if (path.Length < 2 || path[1] != ':' || !drives.TryGetValue(char.ToUpperInvariant(path[0]), out var root))
                return null;
            return Path.Combine(root, path.Substring(2).TrimStart('\\').Replace('\\', Path.DirectorySeparatorChar));
        }

        /// <summary>
        /// Returns at once, while VirtualBox waits until the session reaches the state asked for or
        /// the timeout ends.
        /// </summary>
        public void WaitFor(uint waitFor, uint timeoutMS) { }

        /// <summary>
        /// The stand-in is not a Windows guest: whatever it is given starts, as a started process.
        /// </summary>
        public IGuestProcess ProcessCreate(string executable, string[] arguments, string[] environmentChanges, ProcessCreateFlag[] flags, uint timeoutMS)
        {
            return new GuestProcess();
        }

        public IProgress FileCopyToGuest(string source, string destination, FileCopyFlag[] flags)
        {
            if (!File.Exists(source)) return new Progress(1, "Source file not found: " + source);
            destination = Normalize(destination);
            if (DirectoryExists(destination, 0) == 1) destination += "\\" + Path.GetFileName(source);
            files.Add(destination);
            return new Progress();
        }

        public void FileCopy(string source, string destination, FileCopyFlag[] flags)
        {
            if (FileExists(source, 0) != 1) throw new FileNotFoundException("No such file on the guest", source);
            files.Add(Normalize(destination));
        }

        public void DirectoryCreate(string path, uint mode, DirectoryCreateFlag[] flags)
        {
            path = Normalize(path);
            string parent = path.Contains("\\") ? path.Substring(0, path.LastIndexOf('\\')) : null;
            if (parent != null && DirectoryExists(parent, 0) != 1)
            {
                if (!flags.Contains(DirectoryCreateFlag.DirectoryCreateFlag_Parents))
                    throw new DirectoryNotFoundException("No such folder on the guest: " + parent);
                DirectoryCreate(parent, mode, flags);
            }
            directories.Add(path);
        }

        public void DirectoryRemove(string path)
        {
            if (!directories.Remove(Normalize(path))) throw new DirectoryNotFoundException("No such folder on the guest: " + path);
        }

        public void FsObjRemove(string path)
        {
            if (!files.Remove(Normalize(path))) throw new FileNotFoundException("No such file on the guest", path);
        }

        public int DirectoryExists(string path, int followSymlinks)
        {
            path = Normalize(path);
            string onHost = OnHost(path);
            return (onHost != null ? Directory.Exists(onHost) : directories.Contains(path)) ? 1 : 0;
        }

        public int FileExists(string path, int followSymlinks)
        {
            path = Normalize(path);
            string onHost = OnHost(path);
            return (onHost != null ? File.Exists(onHost) : files.Contains(path)) ? 1 : 0;
        }
    }

    internal class GuestProcess : IGuestProcess
    {
        public ProcessStatus Status { get; private set; } = ProcessStatus.ProcessStatus_Started;

        public uint WaitFor(uint waitFor, uint timeoutMS)
        {
            if (waitFor == (uint)ProcessWaitForFlag.ProcessWaitForFlag_Terminate)
                Status = ProcessStatus.ProcessStatus_TerminatedNormally;
            return waitFor;
        }
    }

    internal class EventSource : IEventSource
    {
        private readonly List<KeyValuePair<IEventListener, VBoxEventType[]>> listeners = new List<KeyValuePair<IEventListener, VBoxEventType[]>>();

        public void RegisterListener(IEventListener listener, VBoxEventType[] interesting, int active)
        {
            // The active flag is ignored and Fire calls every listener directly; in VirtualBox a
            // listener registered as passive (0) gets nothing pushed and must fetch its events
            // from the source.
            lock (listeners) listeners.Add(new KeyValuePair<IEventListener, VBoxEventType[]>(listener, interesting));
        }

        internal void Fire(IEvent aEvent)
        {
            KeyValuePair<IEventListener, VBoxEventType[]>[] current;
            lock (listeners) current = listeners.ToArray();
            foreach (var pair in current)
                if (pair.Value.Contains(aEvent.Type)) pair.Key.HandleEvent(aEvent);
        }
    }

    internal class ExtraDataChangedEvent : IExtraDataChangedEvent
    {
        public ExtraDataChangedEvent(string key, string value)
        {
            Key = key;
            Value = value;
        }

        public VBoxEventType Type => VBoxEventType.VBoxEventType_OnExtraDataChanged;
        public string Key { get; }
        public string Value { get; }
    }

    internal class MachineRegisteredEvent : IMachineRegisteredEvent
    {
        public MachineRegisteredEvent(string machineId, int registered)
        {
            MachineId = machineId;
            Registered = registered;
        }

        public VBoxEventType Type => VBoxEventType.VBoxEventType_OnMachineRegistered;
        public string MachineId { get; }
        public int Registered { get; }
    }
}
