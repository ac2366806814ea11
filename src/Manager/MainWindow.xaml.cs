/*
 * Main window of a desktop manager that pairs records from the REST Client (the user, machines,
 * machine images and VPN servers) with VirtualBox machines on the host, linking the two through
 * extra-data ids written into each VM. Setup loads the user first, maps the user's network share,
 * subscribes to VirtualBox events, and then starts loading machines, images and servers without
 * awaiting them, with servers reloaded in an endless loop. Launching a machine clones it from its
 * base image when it has no VM yet, applies settings and shared folders under short write locks,
 * starts the VM, waits for the guest desktop, finds the drive letter of the Manager share and runs
 * a VPN client or browser installer inside the guest. Image and wallpaper downloads go through the
 * shared Downloads collection that the UI shows. Guest file helpers wrap guest session calls and
 * turn failures into log lines and false results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Collections.ObjectModel;

using System.Diagnostics;
using System.Runtime.InteropServices;
using VirtualBox;
using MahApps.Metro.Controls;
using MachineManager.PathsLib;
using MachineManager.Models;
using MachineManager.RestWrapper;
using System.Windows.Media.Imaging;
using System.IO;
using System.IO.Compression;

using MachineManager.Helpers.Network;
using MachineManager.Helpers;
using MachineManager.DialogLib;

namespace MachineManager.Manager
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : MetroWindow, INotifyPropertyChanged, IEventListener
    {
        /// <summary>
        /// Backing field for the indicator that long operations scope with using
        /// (ActivityIndicator.GetDisposable(text)); it is created in the constructor before Setup
        /// runs, because Setup already opens such scopes.
        /// </summary>
        private ActivityIndicator _ActivityIndicator;
        public ActivityIndicator ActivityIndicator
        {
            get
            {
                return _ActivityIndicator;
            }

            set
            {
                // Equal values return early so that bound views are only notified on a real
                // change; the other properties in this class follow the same pattern.
                if (object.Equals(_ActivityIndicator, value))
                    return;

                _ActivityIndicator = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(ActivityIndicator)));
            }
        }


        private Helpers.Network.NetworkDrive drive;


        private Config.Config _Config;
        public Config.Config Config
        {
            get
            {
                return _Config;
            }

            set
            {
                if (object.Equals(_Config, value))
                    return;

                _Config = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Config)));
            }
        }


        /// <summary>
        /// Private backing property for Client; it raises change notifications for both names so
        /// that bindings on the public Client refresh whenever the stored value changes.
        /// </summary>
        private Client _clientValue;
        private Client _client
        {
            get
            {
                return _clientValue;
            }

            set
            {
                if (object.Equals(_clientValue, value))
                    return;

                _clientValue = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Client)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(_client)));
            }
        }

        public Client Client
        {
            get
            {
                // With no client of its own, the window falls back to the shared
                // Client.MainInstance, so every REST call here always has a client to use.
                if (_client != null)
                    return _client;

                return Client.MainInstance;
            }

            set
            {
                // The comparison is made against the effective Client, so assigning
                // Client.MainInstance while _client is null is ignored and _client stays null.
                if (object.Equals(Client, value))
                    return;

                _client = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Client)));
            }
        }

        /// <summary>
        /// Single VirtualBox object created with the window; lookups, registrations, machine
        /// creation and the event subscription in Setup all go through this instance, and
        /// ConfigWindow receives the same one.
        /// </summary>
        public VirtualBox.VirtualBox virtualBox = new VirtualBox.VirtualBox();
        public string BaseTitle = "Manager";

        /// <summary>
        /// Client is set before InitializeComponent so that the first bindings already see it, and
        /// Config must be read from the App before WindowConfig.Apply restores the saved window
        /// layout.
        /// </summary>
        public MainWindow(Client client)
        {
            this.Client = client;

            InitializeComponent();

            // The XAML binds to this window's own properties, which is why each of them raises
            // PropertyChanged.
            DataContext = this;            

            this.ActivityIndicator = new ActivityIndicator();
            this.ActivityIndicator.ScaleFactor = 0.85;

            this.Config = ((App)Application.Current).Config;

            WindowConfig.Apply(this.Config.mainWindow, this);

            // The returned Task is not awaited; Setup runs synchronously up to its first await
            // that does not finish at once, and the rest continues on the UI thread after the
            // constructor has returned.
            Setup();
        }

        /// <summary>
        /// Acts on the row selected in lvDownloads; the cast requires that row to be a Downloader.
        /// </summary>
        private void DownloadCancel(object sender, RoutedEventArgs e)
        {
            Log.WriteLine("Canceling download");
            Downloader.Downloader task = (Downloader.Downloader)lvDownloads.SelectedItem;
            task.Cancel();
        }

        /// <summary>
        /// The download is cancelled before it leaves Downloads, so a removed row does not keep
        /// transferring in the background.
        /// </summary>
        private void DownloadRemove(object sender, RoutedEventArgs e)
        {
            Log.WriteLine("Removing download");
            Downloader.Downloader task = (Downloader.Downloader)lvDownloads.SelectedItem;
            task.Cancel();

            this.Downloads.Remove(task);
        }

        /// <summary>
        /// Saves the window layout into Config before shutdown, then cancels downloads and ends the
        /// whole application, not just this window.
        /// </summary>
        private void MetroWindow_Closed(object sender, EventArgs e)
        {
            Log.WL("MainWindow Closed");

            // Counterpart of WindowConfig.Apply in the constructor; the captured layout is
            // restored the next time the window opens.
            this.Config.mainWindow = WindowConfig.Create(this);

            Log.WL("Cancelling downloads");
            // Cancel all downloads
            foreach (Downloader.Downloader task in this.Downloads)
            {
                Log.WL("Cancelling download '{0}'", task.Name);
                // Only downloads in the Active state are cancelled; finished or already cancelled
                // entries are left as they are.
                if (task.State == Downloader.States.Active)
                    task.Cancel();
            }
            
            Log.WL("Done closing main window");

            // Quit the application
            Application.Current.Shutdown();
        }


        /// <summary>
        /// The toolbar button and Button_New_Click both route to NewMachine, so both paths behave
        /// the same.
        /// </summary>
        private void New_Machine_Button_Click(object sender, RoutedEventArgs e)
        {
            this.NewMachine();
        }

        /// <summary>
        /// Passing null as the machine opens MachineWindow for creation; the list is reloaded only
        /// when the dialog returns true, and LoadMachines(true) reports its own errors in a dialog.
        /// </summary>
        private void NewMachine()
        {
            MachineWindow machineWindow = new MachineWindow(this, User, null);
            bool? result = machineWindow.ShowDialog();

            if (result == true)
            {
                Log.WriteLine("Refreshing machine list");
                this.LoadMachines(true);
            }
        }

        /// <summary>
        /// An async void handler, so any exception from LaunchMachine has to be caught here; it is
        /// logged and shown to the user. Unlike the menu item, this path shows no activity
        /// indicator around the launch.
        /// </summary>
        private async void Launch_Machine_Button_Click(object sender, RoutedEventArgs e)
        {
            Models.Machines machine = (Machines)this.lvMachines.SelectedItem;
            try
            {
                await LaunchMachine(machine);
            }
            catch (Exception ex)
            {
                Log.WL("Could not launch machine: '{0}'", ex.Message);
                Dialog.Message("Cannot Launch Machine", ex.Message, null, this);
            }
        }

        /// <summary>
        /// Selecting the row on mouse-down makes the context menu handlers, which all read
        /// lvMachines.SelectedItem, act on the row that was clicked.
        /// </summary>
        private void ListViewItem_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {

            Console.WriteLine("Item clicked!");

            Machines machine = (sender as ListViewItem).DataContext as Machines;
            this.lvMachines.SelectedItem = machine;
        }

        /// <summary>
        /// Same launch as the button, but the "Launching machine" indicator stays up for the whole
        /// launch, including the nested indicators that LaunchMachine opens.
        /// </summary>
        private async void MenuItem_LaunchMachine_Click(object sender, RoutedEventArgs e)
        {
            Models.Machines machine = (Machines)this.lvMachines.SelectedItem;
            
            using (ActivityIndicator.GetDisposable("Launching machine"))
            {
                try
                {
                    await LaunchMachine(machine);
                }
                catch (Exception ex)
                {
                    Log.WL("Could not launch machine: '{0}'", ex.Message);
                    Dialog.Message("Cannot Launch Machine", ex.Message, null, this);
                }
            }
        }

        /// <summary>
        /// Passing the selected machine opens MachineWindow in edit mode; the list is reloaded only
        /// on a true dialog result.
        /// </summary>
        private async void MenuItem_Edit_Click(object sender, RoutedEventArgs e)
        {
            Models.Machines machine = (Machines)this.lvMachines.SelectedItem;
            MachineWindow machineWindow = new MachineWindow(this, User, machine);
            bool? result = machineWindow.ShowDialog();

            if (result == true)
            {
                Log.WriteLine("Refreshing machine list");
                this.LoadMachines(true);
            }
        }

        /// <summary>
        /// The machine is deleted only when Dialog.Confirm returns true; DeleteMachine then removes
        /// it from the server, the list and disk.
        /// </summary>
        private async void MenuItem_Delete_Click(object sender, RoutedEventArgs e)
        {
            Models.Machines machine = (Machines)this.lvMachines.SelectedItem;

            DialogWindow dialogWindow = new DialogWindow();

            if (Dialog.Confirm("Confirm Deletion", "Do you really want to delete this machine?", null, this))
            {
                await this.DeleteMachine(machine);
            }
        }

        private void MenuItem_Exit_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// The settings window gets the same Config object and VirtualBox instance, so its changes
        /// apply directly to this window's state; ShowDialog blocks until it closes.
        /// </summary>
        private void Button_Settings_Click(object sender, RoutedEventArgs e)
        {
            Window w = new ConfigWindow(this, this.Config, this.virtualBox);
            w.Owner = this;
            w.ShowDialog();
        }

        private void Button_New_Click(object sender, RoutedEventArgs e)
        {
            this.NewMachine();
        }

        private Users _user;

        /// <summary>
        /// Setting a non-null user also writes the window title as BaseTitle plus the name in
        /// brackets, for example "Manager [admin]"; setting null leaves the previous title in
        /// place.
        /// </summary>
        public Users User
        {
            get
            {
                return _user;
            }

            set
            {
                if (object.Equals(_user, value))
                    return;

                _user = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(User)));

                if (_user != null)
                {
                    base.Title = this.BaseTitle + " [" + _user.name + "]";
                }
            }
        }

        /// <summary>
        /// This collection is passed to Client.Query as its target on every load, so the same
        /// instance stays bound; the setter is only needed to swap in another collection.
        /// </summary>
        private ObservableCollection<Models.Machines> _machines = new ObservableCollection<Models.Machines>();

        public ObservableCollection<Models.Machines> Machines
        {
            get
            {
                return _machines;
            }

            set
            {
                if (object.Equals(_machines, value))
                    return;

                _machines = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Machines)));
            }
        }

        private ObservableCollection<Models.MachineImages> _machineImages = new ObservableCollection<Models.MachineImages>();

        public ObservableCollection<Models.MachineImages> MachineImages
        {
            get
            {
                return _machineImages;
            }

            set
            {
                if (object.Equals(_machineImages, value))
                    return;

                _machineImages = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(MachineImages)));
            }
        }


        /// <summary>
        /// With showIndicator true, load errors are logged and shown in a dialog and the method
        /// returns before linking; with false, exceptions propagate to the caller. On success the
        /// VirtualBox links and wallpapers are recomputed for the loaded machines.
        /// </summary>
        public async Task LoadMachines(bool showIndicator = false)
        {
            Log.WriteLine("Loading machines...");

            // Load machines from web server.
            if (showIndicator)
            {
                using (ActivityIndicator.GetDisposable("Refreshing machines"))
                {
                    try
                    {
                        await this.Client.Query<Models.Machines>(this.Machines, true);
                    }
                    catch (Exception e)
                    {
                        Log.WriteLine("Error while loading machines: '{0}'", e.Message);
                        Dialog.Message("Communication Error", "There was a problem while loading machine list.", e.Message, this);
                        return;
                    }

                }
            }
            else
            {
                await this.Client.Query<Models.Machines>(this.Machines, true);
            }

            // Refresh all IMachines to include Machine properties
            this.RefreshIMachines();
            this.RefreshMachineWallpapers();
        }

        /// <summary>
        /// Always shows an indicator and reports errors in a dialog. On success RefreshIMachines
        /// runs again because AssignIMachine also links VMs to machine images and base machines.
        /// </summary>
        public async Task LoadMachineImages()
        {
            Log.WriteLine("Loading machine images...");

            // Get all machines that are installed
            using (ActivityIndicator.GetDisposable("Loading Operating Systems"))
            {
                try
                {
                    await this.Client.Query<Models.MachineImages>(this.MachineImages, true);
                }
                catch (Exception e)
                {
                    Log.WriteLine("Error while loading machine images: '{0}'", e.Message);
                    Dialog.Message("Communication Error", "There was a problem while loading operating system list.", e.Message, this);
                    return;
                }

                // Refresh machines.
                this.RefreshIMachines();
            }
        }

        /// <summary>
        /// Downloads are inserted at index 0 so the newest is listed first; Download searches this
        /// list by URL to reuse transfers, and closing the window cancels the active ones.
        /// </summary>
        private ObservableCollection<MachineManager.Downloader.Downloader> _downloads = new ObservableCollection<MachineManager.Downloader.Downloader>();
        public ObservableCollection<MachineManager.Downloader.Downloader> Downloads
        {
            get
            {
                return _downloads;
            }

            set
            {
                if (object.Equals(_downloads, value))
                    return;

                _downloads = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Downloads)));
            }
        }

        private ObservableCollection<string> _downloadUrls = new ObservableCollection<string>();
        public ObservableCollection<string> DownloadUrls
        {
            get
            {
                return _downloadUrls;
            }

            set
            {
                if (object.Equals(_downloadUrls, value))
                    return;

                _downloadUrls = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(DownloadUrls)));
            }
        }

        /// <summary>
        /// Polls every 50 ms until the task leaves the Active state, so it also returns for a
        /// cancelled or failed download; the caller must check the result itself.
        /// </summary>
        private async Task<Downloader.Downloader> DownloadSync(string url, bool attachToExisting = true)
        {
            Downloader.Downloader task = this.Download(url, attachToExisting);

            // Wait for task to finish
            while (task.State == Downloader.States.Active)
                await Task.Delay(50);

            return task;
        }

        /// <summary>
        /// Reuses any entry in Downloads with exactly the same FromUrl, finished entries included.
        /// With attachToExisting true that entry is returned; with false the result is null. New
        /// URLs that contain ".torrent" anywhere, even in a query string, go to the torrent
        /// downloader, and all others use HTTP.
        /// </summary>
        private Downloader.Downloader Download(string url, bool attachToExisting = true)
        {
            Log.WriteLine("Downloading: '{0}'", url);
            foreach (Downloader.Downloader downloader in this.Downloads)
            {
                if (downloader.FromUrl == url)
                {
                    // Already downloading.
                    if (!attachToExisting)
                    {
                        return null;
                    }
                    else
                    {
                        return downloader;
                    }
                }
            }

            if (url.Contains(".torrent"))
            {
                return DownloadTorrent(url);
            }
            else
            {
                return DownloadHTTP(url);
            }
        }

        /// <summary>
        /// Starts a fresh HTTP download, with no reuse by URL, and waits on the Complete flag
        /// rather than on the State used by DownloadSync.
        /// </summary>
        private async Task<Downloader.Downloader> DownloadHTTPSync(string url)
        {
            var downloader = DownloadHTTP(url);
            while (!downloader.Complete)
                await Task.Delay(50);

            return downloader;
        }

        /// <summary>
        /// Files land in Paths.TmpDirectory with EnsureUniqueName set, so repeated downloads of the
        /// same name do not collide. The entry is added to Downloads before Start so the UI lists
        /// it right away.
        /// </summary>
        private Downloader.Downloader DownloadHTTP(string url)
        {
            Downloader.WebDownloader downloader = new Downloader.WebDownloader();
            downloader.FromUrl = url;
            downloader.ToFolder = Paths.TmpDirectory;
            downloader.EnsureUniqueName = true;

            this.Downloads.Insert(0, downloader);
            downloader.Start();

            return downloader;
        }

        /// <summary>
        /// Torrent counterpart of DownloadHTTPSync, waiting on Complete in 50 ms steps.
        /// </summary>
        private async Task<Downloader.Downloader> DownloadTorrentSync(string url)
        {
            var downloader = DownloadTorrent(url);
            while (!downloader.Complete)
                await Task.Delay(50);

            return downloader;
        }




        /// <summary>
        /// Configured the same way as DownloadHTTP: temporary folder, unique names, listed before
        /// it starts.
        /// </summary>
        private Downloader.Downloader DownloadTorrent(string url)
        {
            Downloader.TorrentDownloader downloader = new Downloader.TorrentDownloader();
            downloader.FromUrl = url;
            downloader.ToFolder = Paths.TmpDirectory;
            downloader.EnsureUniqueName = true;

            this.Downloads.Insert(0, downloader);
            downloader.Start();

            return downloader;
        }


        /// <summary>
        /// Passes only the id, so SetupMachineImage works on the object currently held in
        /// MachineImages.
        /// </summary>
        private async void MenuItem_MachineImage_Download_Click(object sender, RoutedEventArgs e)
        {
            MachineImages machineImage = (MachineImages)this.lvMachineImages.SelectedItem;
            await this.SetupMachineImage(machineImage.id);
        }

        /// <summary>
        /// First throws when no loaded image has this id, which can happen when LaunchMachine
        /// passes a machine_image_id before the images have loaded. The image's file_name is used
        /// as the download URL, the ZIP is extracted into the VirtualBox default machine folder,
        /// and the .vbox inside is registered.
        /// </summary>
        private async Task SetupMachineImage(int id)
        {
            // Always refetch to make sure we always have an updated machineimage
            var mi = this.MachineImages.First(x => x.id == id);

            Log.WL("Setting up Machine Image '{0}'", mi.name);
            // Busy stops two setups of the same image from running at once, and is cleared however
            // the setup ends.
            if (mi.Busy)
            {
                Log.WL("Cannot setup machine '{0}', because it is busy", mi.name);
                return;
            }
            mi.Busy = true;

            try
            {
                // DownloadHTTP is called directly, so this download is never merged with an
                // earlier one for the same URL.
                Log.WL("Starting Machine Image download from '{0}'", mi.file_name);
                // Begin downloading the ZIP containing the base machine
                mi.Downloader = this.DownloadHTTP(mi.file_name);
                while (!mi.Downloader.Complete)
                    await Task.Delay(50);


                // The folder name carries the image id; an image with id 7 is extracted to
                // "base-7" under DefaultMachineFolder.
                string targetPath = Path.Combine(this.virtualBox.SystemProperties.DefaultMachineFolder, "base-" + mi.id);
                Log.WL("Extracting Machine Image from '{0}' to '{1}'", mi.Downloader.Path, targetPath);
                // Extraction runs on the thread pool to keep the UI responsive.
                // ZipFile.ExtractToDirectory throws when a file it writes already exists, so
                // setting up an image whose folder is still present fails here, and the finally
                // block clears Busy.
                await Task.Run(() =>
                {
                    ZipFile.ExtractToDirectory(mi.Downloader.Path, targetPath);
                });

                Log.WL("Attaching machine");
                await this.AttachMachine(targetPath, mi.id);

                Log.WL("Refreshing Machines");

                // Links the new base VM to its image and machines; the MachineRegistered event may
                // already have linked it.
                this.RefreshIMachines();
            }
            finally
            {
                mi.Busy = false;
            }
        }

        /// <summary>
        /// Looks only at files directly in the folder, not in subfolders, and compares the
        /// extension case-sensitively with ".vbox". The first file that opens, is tagged and
        /// registers ends the loop; a failure is logged and the next .vbox file is tried. A folder
        /// with no usable .vbox returns without error.
        /// </summary>
        private async Task AttachMachine(string folder, int id)
        {
            Log.WL("AttachMachine folder '{0}' to id '{1}'", folder, id);
            // find the machineimage file
            string[] files = Directory.GetFiles(folder);

            foreach (string file in files)
            {
                string ext = Path.GetExtension(file);
                Log.WL("Extension: '{0}'", ext);
                if (ext == ".vbox")
                {
                    // Attach the file!
                    try
                    {
                        IMachine imachine = this.virtualBox.OpenMachine(file);
                        // The MachineImage id tag is what AssignIMachine later uses to treat this
                        // VM as the base for that image. Settings are saved before registration,
                        // so the registered machine already carries the id.
                        await Task.Run(() =>
                        {
                            imachine.SetExtraData("MM/v3/MachineImage/id", id.ToString());
                        });
                        await Task.Run(() =>
                        {
                            imachine.SaveSettings();
                        });

                        await Task.Run(() =>
                        {
                            this.virtualBox.RegisterMachine(imachine);
                        });

                        break;
                    }
                    catch (Exception e)
                    {
                        Log.ER("Could not attach machine: {0}", e.Message);
                    }
                }
            }
        }


        /// <summary>
        /// Filled in place by Client.Query in LoadServers, which the polling loop repeats.
        /// </summary>
        private ObservableCollection<Models.Servers> _servers = new ObservableCollection<Models.Servers>();

        public ObservableCollection<Models.Servers> Servers
        {
            get
            {
                return _servers;
            }

            set
            {
                if (object.Equals(_servers, value))
                    return;

                _servers = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Servers)));
            }
        }

        /// <summary>
        /// With the indicator, errors are only logged, with no dialog, unlike machines and images;
        /// without it, exceptions reach the caller, which for LoadServersPerpetually means its own
        /// catch.
        /// </summary>
        public async Task LoadServers(bool showIndicator = false)
        {
            Log.WriteLine("Loading Servers...");

            // Load servers from web server.
            if (showIndicator)
            {
                using (ActivityIndicator.GetDisposable("Refreshing VPN Servers"))
                {
                    try
                    {
                        await this.Client.Query<Models.Servers>(this.Servers, true);
                    }
                    catch (Exception e)
                    {
                        Log.WriteLine("Error while loading servers: '{0}'", e.Message);
                        return;
                    }
                }
            }
            else
            {
                await this.Client.Query<Models.Servers>(this.Servers, true);
            }
        }

        /// <summary>
        /// Nothing sets execute to false, so the loop runs for the life of the window. Each failure
        /// is logged and polling goes on; because the delay follows each load, the period is the
        /// load time plus 5 seconds.
        /// </summary>
        public async Task LoadServersPerpetually()
        {
            // Runs concurrently to check available servers every 5 seconds.
            bool execute = true;
            while (execute)
            {
                try
                {
                    await LoadServers(false);
                }
                catch (Exception e)
                {
                    Log.WL("Error while loading servers perpetually: {0}", e.Message);
                }

                await Task.Delay(5000);
            }
        }

        /// <summary>
        /// Passes every machine registered in VirtualBox, so links are rebuilt for all of them.
        /// </summary>
        public void RefreshIMachines()
        {
            Log.WL("RefreshIMachines");
            // Called after get of machines to put the Machine volatile data that the manager has into the Machines
            this.AssignIMachines(this.virtualBox.Machines);
        }

        /// <summary>
        /// Linear search of the registered machines by their Id string; returns null when none
        /// matches.
        /// </summary>
        public IMachine FindIMachine(string id)
        {
            foreach (IMachine i in this.virtualBox.Machines)
            {
                if (i.Id == id)
                {
                    return i;
                }
            }
            return null;
        }

        /// <summary>
        /// Each VM is handled in its own try, so one failing COM call is logged and the others are
        /// still linked.
        /// </summary>
        public void AssignIMachines(System.Array imachines)
        {
            Log.WL("AssignIMachines");

            // Cross-reference loaded and available machines
            foreach (IMachine i in imachines)
            {
                Log.WL("Checking machine...");
                try
                {
                    Log.WL("'{0}'", i.Name);
                    this.AssignIMachine(i);
                }
                catch(Exception e)
                {
                    Log.WL("Could not assign imachines '{0}'", e.Message);
                }
            }
        }

        /// <summary>
        /// Reads two tags from the VM. A Machine id tag links it as VBoxMachine of the machine with
        /// that id; a MachineImage id tag links it as VBoxBaseMachine of every machine built on
        /// that image and as VBoxMachine of the image. For example, a VM tagged with image "3"
        /// becomes the base for each machine whose MachineImage.id is 3. Clones get an empty image
        /// tag in CloneMachine, so they are never taken for a base.
        /// </summary>
        public void AssignIMachine(IMachine imachine)
        {
            Log.WL("AssignIMachine '{0}' ({1})", imachine.Name, imachine.Id);
            // Determine machine of found IMachine
            string machineExtraDataId = imachine.GetExtraData("MM/v3/Machine/id");
            string machineImageExtraDataId = imachine.GetExtraData("MM/v3/MachineImage/id");

            foreach (Machines machine in this.Machines)
            {
                // Match IMachine to Machine
                if (machine.id.ToString() == machineExtraDataId && machine.VBoxMachine != imachine)
                {
                    Log.WL("IMachine matched to Machine '{0}' => '{1}'", imachine.Name, machine.name);
                    machine.VBoxMachine = imachine;
                }

                // Match IMachine to base Machine
                if (machine.MachineImage != null)
                {
                    if (machine.MachineImage.id.ToString() == machineImageExtraDataId && machine.VBoxBaseMachine != imachine)
                    {
                        Log.WL("Base IMachine matched to Machine '{0}' => '{1}'", imachine.Name, machine.name);
                        machine.VBoxBaseMachine = imachine;
                    }
                }
            }

            // Determine machine image of found IMachine
            foreach (MachineImages machineimage in this.MachineImages)
            {
                // Match IMachine to MachineImage
                if (machineimage.id.ToString() == machineImageExtraDataId && machineimage.VBoxMachine != imachine)
                {
                    Log.WL("Machine Image assigned to MachineImages '{0} => '{1}'", imachine.Name, machineimage.name);
                    machineimage.VBoxMachine = imachine;
                }
            }
        }

        /// <summary>
        /// IEventListener callback for the listener registered in Setup; only the two event types
        /// subscribed there are handled, and any other type is ignored.
        /// </summary>
        public void HandleEvent(IEvent aEvent)
        {
            switch (aEvent.Type)
            {
                case VBoxEventType.VBoxEventType_OnExtraDataChanged:
                    ExtraDataChangedEvent(aEvent);
                    break;
                case VBoxEventType.VBoxEventType_OnMachineRegistered:
                    MachineRegisteredEvent(aEvent);
                    break;
            }
        }

        /// <summary>
        /// Only logs the change of key and value; it does not relink machines.
        /// </summary>
        public void ExtraDataChangedEvent(IEvent aEvent)
        {
            var evt = (IExtraDataChangedEvent)aEvent;
            Log.WL("ExtraDataChanged '{0}' to '{1}'", evt.Key, evt.Value);
        }

        /// <summary>
        /// Links a newly registered VM at once instead of waiting for the next full refresh. A
        /// Registered value of 1 means a registration; unregistrations are only logged.
        /// </summary>
        public void MachineRegisteredEvent(IEvent aEvent)
        {
            var evt = (IMachineRegisteredEvent)aEvent;

            Log.WL("New machine registered with id '{0}'", evt.MachineId);

            if (evt.Registered == 1)
            {
                IMachine im = this.FindIMachine(evt.MachineId);
                if (im != null)
                {
                    this.AssignIMachine(im);
                }
            }
        }

        /// <summary>
        /// The wallpaper path is WallpaperDirectory, then the pack name, then file_name, all taken
        /// from the server; a pack "nature" with file "lake.jpg" gives ...\nature\lake.jpg. A file
        /// already present is loaded directly; otherwise the pack folder is created and a download
        /// starts without being awaited, and the image is set once the file has been moved into
        /// place.
        /// </summary>
        public void RefreshMachineWallpapers()
        {
            foreach (Machines m in Machines)
            {
                if(m.Wallpaper != null)
                {
                    string wallpaperPackDirectory = Path.Combine(Paths.WallpaperDirectory, m.Wallpaper.WallpaperPack.name);
                    string wallpaperPath = Path.Combine(wallpaperPackDirectory, m.Wallpaper.file_name);
                    // Both steps are checked: the pack folder must lie below the wallpaper root
                    // and the file below the pack folder, so a pack name such as "..\x" is
                    // skipped.
                    if (!IsInsideDirectory(Paths.WallpaperDirectory, wallpaperPackDirectory) || !IsInsideDirectory(wallpaperPackDirectory, wallpaperPath))
                    {
                        Log.WriteLine("Wallpaper '{0}' in '{1}' is outside the wallpaper directory, skipping", m.Wallpaper.file_name, wallpaperPackDirectory);
                        continue;
                    }

                    if (File.Exists(wallpaperPath))
                    {
                        m.Image = new BitmapImage(new Uri(wallpaperPath));
                    } else
                    {
                        Log.WriteLine("Wallpaper '{0}' in '{1}' does not exist, downloading", m.Wallpaper.file_name, wallpaperPackDirectory);
                        
                        if (!Directory.Exists(wallpaperPackDirectory))
                            Directory.CreateDirectory(wallpaperPackDirectory);
                        
                        // The URL is Config.downloadsUrl and web_path joined with no separator
                        // added. The returned Task is not awaited, so the loop moves on to the
                        // next machine.
                        this.DownloadWallpaper(this.Config.downloadsUrl + m.Wallpaper.web_path, wallpaperPath, m);
                    }
                }
            }
        }

        /// <summary>
        /// Both paths are made absolute with GetFullPath and compared as a case-insensitive prefix.
        /// The root gets a trailing separator first, so with root "C:\W" the path "C:\W\p\f.jpg" is
        /// inside, while "C:\W2\f.jpg" and "C:\W" itself are not. An empty base means the current
        /// directory, and any exception from an invalid path gives false.
        /// </summary>
        private static bool IsInsideDirectory(string baseDirectory, string path)
        {
            try
            {
                string root = Path.GetFullPath(string.IsNullOrEmpty(baseDirectory) ? "." : baseDirectory);
                if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
                    root += Path.DirectorySeparatorChar;

                string full = Path.GetFullPath(path);
                return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// DownloadSync reuses a running download of the same URL, so two machines with the same
        /// wallpaper share one transfer. The second File.Move then fails because the file has
        /// already moved; that is logged, and the image is still loaded from the target path, which
        /// the first move filled.
        /// </summary>
        public async Task DownloadWallpaper(string url, string path, Machines machine)
        {
            Downloader.Downloader dl = await this.DownloadSync(url);

            try
            {
                File.Move(dl.Path, path);
            } catch (Exception e)
            {
                Log.WL("Could not move file '{0}' to '{1}': {2}", dl.Path, path, e.Message);
            }

            machine.Image = new BitmapImage(new Uri(path));
        }

        /// <summary>
        /// Takes a write lock with a new Session, takes the snapshot through session.Machine, polls
        /// the progress every 50 ms and returns the new snapshot id. When the snapshot fails, the
        /// lock is released before the exception, as the inline comment describes.
        /// </summary>
        public async Task<string> CreateSnapshot(VirtualBox.IMachine im, string name = "MM Clone Snapshot")
        {
            Log.WL("Creating snapshot '{0}' on '{1}' [{2}]", name, im.Name, im.Id);
            VirtualBox.Session session = new VirtualBox.Session();
            im.LockMachine(session, VirtualBox.LockType.LockType_Write);

            if (session == null)
            {
                throw new Exception("Could not lock machine!");
            }

            string id = string.Empty;
            using (ActivityIndicator.GetDisposable("Creating a snapshot"))
            {
                // Changes have to go through the session's own machine object, which holds the
                // lock, not through the im passed in.
                VirtualBox.IMachine machineWithLock = session.Machine;

                VirtualBox.IProgress progress = machineWithLock.TakeSnapshot(name, "", 0, out id);

                while (progress.Completed != 1)
                    await Task.Delay(50);

                // A ResultCode other than 0 is a failure HRESULT. The machine is unlocked before
                // the exception is raised.
                if (progress.ResultCode != 0) {
                    string err = string.Format("Could not create snapshot: {0}", progress.Description);
                    Log.WL(err);
                    session.UnlockMachine();
                    throw new Exception(err);
                }

                Log.WL("Snapshot created with id '{0}'", id);
            }

            // The success path releases the lock after the indicator scope has closed, then
            // returns the id filled in by TakeSnapshot.
            session.UnlockMachine();

            return id;
        }

        /// <summary>
        /// Creates a VM with the model's name and the OS type of its image, with an empty settings
        /// path and no groups, then fills it by cloning the base. The tags are then rewritten: the
        /// image id is cleared so the clone is not taken for a base, and the Machine id is set so
        /// AssignIMachine links the clone to this model. Registration runs on the thread pool.
        /// </summary>
        public async Task<IMachine> CloneMachine(IMachine source, Machines model)
        {
            Log.WL("Starting machine clone process");

            IMachine target = this.virtualBox.CreateMachine(string.Empty, model.name, null, model.MachineImage.os_type_id, string.Empty);
            await this.CloneMachine(source, target);

            // The target is not registered yet, so it is changed directly and saved without taking
            // a session lock.
            target.SetExtraData("MM/v3/MachineImage/id", string.Empty);
            target.SetExtraData("MM/v3/Machine/id", model.id.ToString());
            target.SaveSettings();

            using (ActivityIndicator.GetDisposable("Registering Machine"))
            {
                await Task.Run(() =>
                {
                    this.virtualBox.RegisterMachine(target);
                });
            }

            return target;
        }

        /// <summary>
        /// A linked clone starts from a snapshot, so a base VM without one gets a snapshot first.
        /// The clone uses the current snapshot's machine state, and a failed progress is thrown as
        /// an exception carrying its description.
        /// </summary>
        public async Task CloneMachine(VirtualBox.IMachine from, VirtualBox.IMachine to)
        {
            Log.WL("Cloning machine from '{0}' [{1}] to '{2}' [{3}]", from.Name, from.Id, to.Name, to.Id);
            using (ActivityIndicator.GetDisposable("Cloning Machine"))
            {
                if (from.SnapshotCount == 0)
                {
                    // We need a snapshot before cloning
                    await this.CreateSnapshot(from);
                }

                // CloneOptions_Link makes the clone's disks differencing images on top of the
                // snapshot instead of full copies, so the clone depends on the base VM's disks.
                CloneOptions[] cloneOptions = { CloneOptions.CloneOptions_Link };
                VirtualBox.IProgress progress = from.CurrentSnapshot.Machine.CloneTo(to, VirtualBox.CloneMode.CloneMode_MachineState, cloneOptions);

                while (progress.Completed != 1)
                    await Task.Delay(50);

                if (progress.ResultCode == 0)
                {
                    Log.WL("Cloning process complete! '{0}'", progress.Description);
                }
                else
                {
                    string err = string.Format("Could not clone machine: '{0}'", progress.Description);
                    Log.WL(err);
                    throw new Exception(err);
                }
            }
        }
        
        /// <summary>
        /// Launch order: get or clone the VM, apply attributes, set shared folders, start the VM,
        /// wait for the guest desktop, find the Manager drive letter, then run the VPN client or
        /// the browser installer. The attribute and folder steps come before the start because both
        /// need a write lock, which a running VM holds.
        /// </summary>
        public async Task LaunchMachine(Machines m)
        {
            Log.WL("Launching machine '{0}' [{1}]", m.name, m.id);
            var imachine = m.VBoxMachine;


            if (imachine == null)
            {
                Log.WL("IMachine not found");
                // Create new from the base machine

                if (m.VBoxBaseMachine == null)
                {
                    // When the user agrees, the operating systems tab is shown and image setup
                    // starts without being awaited; the method then returns, so the machine has to
                    // be launched again once setup has finished.
                    DialogWindow dw = new DialogWindow();
                    if (Dialog.Confirm("Cannot Launch Machine", "Could not find the operating system!\nWould you like to download it?", null, this))
                    {
                        // Switch to operating systems tab.
                        this.tabsMain.SelectedIndex = 1;
                        this.SetupMachineImage(m.machine_image_id);
                    }

                    Log.ER("No base machine found for '{0}'", m.name);
                    return;
                }

                // Create the machine attached to the base MachineImage
                imachine = await this.CloneMachine(m.VBoxBaseMachine, m);
                
                // Stored before the later steps because MountSharedDrives reads m.VBoxMachine
                // instead of taking the VM as a parameter.
                m.VBoxMachine = imachine;
            }

            if (imachine == null)
            {
                Dialog.Message("Cannot Launch Machine", "Could not find a suitable machine to launch!", null, this);
                Log.ER("Cannot launch machine, no IMachine found!");
            }


            await this.ApplyAttributes(m, imachine);

            await this.MountSharedDrives(m);

            // The session returned here stays tied to the running VM; it is kept on the machine
            // model and used to reach the guest.
            VirtualBox.Session session = await this.LaunchIMachine(imachine);
            m.VBoxSession = session;

            // The guest session is needed by every later step: the drive letter probe,
            // ExecuteProcess and the guest file checks all go through m.VBoxGuestSession.
            VirtualBox.IGuestSession manager = await this.GetGuestSession(m.VBoxSession);
            m.VBoxGuestSession = manager;

            // Determine which drive letter is the manager directory

            m.ManagerDriveLetter = this.FindManagerDriveLetter(m);

            // use_vpns is an integer flag; only the value 1 picks the VPN path, and any other
            // value installs the browser.
            if (User.use_vpns == 1)
            {
                // Launch VPN on guest
                await this.LaunchVPNOnGuest(m);
            }
            else
            {
                // Install Chrome
                await this.InstallBrowser(m);
            }
        }

        /// <summary>
        /// Probes drive letters from A to Z for a "Control" directory at the root and returns the
        /// first hit as a root such as "E:\", or null when none matches. Each probe goes through
        /// GuestDirectoryExists, which turns errors into false, so missing drives are simply
        /// skipped.
        /// </summary>
        public string FindManagerDriveLetter(Machines machine)
        {
            for (char c = 'A'; c <= 'Z'; c++)
            {
                string file = c.ToString() + ":\\";
                string test = Path.Combine(file, "Control");
                Log.WL("Checking: '{0}'", test);
                if (this.GuestDirectoryExists(machine, test))
                {
                    Log.WL("FOUND LETTER: '{0}'", file);
                    return file;
                }
            }
            return null;
        }

        /// <summary>
        /// The config directory is the Manager share's VPNS package folder for the latest version
        /// plus the category path, and openvpn-gui is started with --config_dir and --connect for
        /// the chosen VPN file. ExecuteProcess returns once the process has started.
        /// </summary>
        public async Task LaunchVPNOnGuest(Machines machine)
        {
            Log.WL("Launching VPN on '{0}'", machine.name);

            string configDir = Path.Combine(this.GetPackagePathOnGuest(machine, "VPNS"), machine.VpnCategory.path);

            Log.WL("VPN Folder: '{0}', VPN Config: '{1}'", configDir, machine.Vpn.path);
            await this.ExecuteProcess(machine, "C:\\Program Files\\OpenVPN\\bin\\openvpn-gui.exe", new string[]
            {
                "--config_dir",     configDir,
                "--connect",        machine.Vpn.path,
            });
        }


        /// <summary>
        /// The version folder is chosen on the host from Paths.BaseDirectory\package, taking the
        /// entry that Directories.ByVersion puts last; Last throws when there is none. The guest
        /// path is built from the share's drive letter, for example E:\Pkg\&lt;version&gt;\Pkg.exe,
        /// and it is opened through explorer.exe in the guest.
        /// </summary>
        public async Task LaunchPackageOnGuest(Machines machine, string packageName)
        {
            Log.WL("Launching package '{0}' on '{1}'", packageName, machine.name);

            // Launch package installer
            string packageLastVersionPath = Path.GetFileName(Directories.ByVersion(Directory.GetDirectories(Path.Combine(Paths.BaseDirectory, packageName))).Last());
            string packagePath = Path.Combine(machine.ManagerDriveLetter, packageName, packageLastVersionPath, packageName + ".exe");
            Log.WL("'{0}' PackagePath: '{1}'", packageName, packagePath);
            await this.ExecuteProcess(machine, "C:\\Windows\\explorer.exe", packagePath);
        }

        /// <summary>
        /// Host-side directory listing works for the guest path because MountSharedDrives shares
        /// Paths.BaseDirectory into the guest as "Manager", so the same version folder exists under
        /// the guest drive letter.
        /// </summary>
        public string GetPackagePathOnGuest(Machines machine, string packageName)
        {
            // Determine the latest package version
            string packageLastVersionPath = Path.GetFileName(Directories.ByVersion(Directory.GetDirectories(Path.Combine(Paths.BaseDirectory, packageName))).Last());
            string packagePath = Path.Combine(machine.ManagerDriveLetter, packageName, packageLastVersionPath);
            Log.WL("Package's '{0}' path on guest: '{1}'", packageName, packagePath);

            return packagePath;
        }


        /// <summary>
        /// The installer runs only when the browser's installed_file_name is missing on the guest.
        /// Any error is logged and not rethrown, so LaunchMachine still completes.
        /// </summary>
        public async Task InstallBrowser(Machines machine)
        {
            Log.WL("Installing Browser '{0}'", machine.Browser.name);
            try
            {
                if (!this.GuestFileExists(machine, machine.Browser.installed_file_name))
                {
                    await this.LaunchPackageOnGuest(machine, machine.Browser.package_name);
                }
            }
            catch (Exception e)
            {
                Log.WL("Could not install Chrome: '{0}'", e.Message);
            }
        }


        /// <summary>
        /// The server record is deleted first; if that call throws, the exception leaves before the
        /// list or any files change. Afterwards the VM's settings folder is deleted and the VM is
        /// unregistered with full cleanup, which is only done for machines that have a linked VM.
        /// </summary>
        public async Task DeleteMachine(Machines machine)
        {
            using (ActivityIndicator.GetDisposable("Deleting Machine from Server"))
            {
                Log.WL("Before machine delete: '{0}' [{1}]", machine.name, machine.id);
                await this.Client.Delete<Models.Machines>(machine);
                this.Machines.Remove(machine);
            }

            using (ActivityIndicator.GetDisposable("Deleting Machine Files"))
            {
                // Delete machine files
                if (machine.VBoxMachine != null) { 
                    Directories.Delete(System.IO.Path.GetDirectoryName(machine.VBoxMachine.SettingsFilePath));

                    // Unregister machine
                    machine.VBoxMachine.Unregister(CleanupMode.CleanupMode_Full);
                }
            }
        }
        
        /// <summary>
        /// Opens the VM in the normal GUI window with a new session, polls the launch progress
        /// every 50 ms and returns that session for guest access.
        /// </summary>
        public async Task<VirtualBox.Session> LaunchIMachine(IMachine im)
        {
            using (ActivityIndicator.GetDisposable("Launching Machine"))
            {
                // Every method here makes a Session of its own, and each one holds its own lock
                // or launch.
                VirtualBox.Session session = new VirtualBox.Session();
                // "gui" opens the normal VirtualBox window. A failed launch throws, so the caller
                // does not wait on a guest that never runs.
                VirtualBox.IProgress progress = im.LaunchVMProcess(session, "gui", "");

                while (progress.Completed != 1)
                    await Task.Delay(50);

                if (progress.ResultCode == 0)
                {
                    Log.WL("Machine launched!");
                }
                else
                {
                    string err = string.Format("Could not launch machine: '{0}'", progress.Description);
                    Log.WL(err);
                    throw new Exception(err);
                }

                return session;
            }
        }


        public async Task<IGuestSession> GetGuestSession(VirtualBox.Session session)
        {
            using (ActivityIndicator.GetDisposable("Waiting for Virtual Machine"))
            {
                // Something is whacky in the VirtualBox api's, the desktop doesn't really appear to start until we 
                //  register a session :(

                IGuestSession guestSession = session.Console.Guest.CreateSession("Admin", string.Empty, string.Empty, string.Empty);

                Log.WL("Waiting for start");

                // Creates a guest session as the account "Admin" with an empty password, then
                // blocks on the thread pool until the session has started; a timeout of 0 means no
                // time limit.
                await Task.Run(() =>
                {
                    guestSession.WaitFor((uint)GuestSessionWaitForFlag.GuestSessionWaitForFlag_Start, 0);
                });

                // Polls every 50 ms until Guest Additions report the Desktop run level. The loop
                // has no upper bound, so it returns only once the guest desktop is up.
                Log.WL("waiting for desktop!");

                // Wait until desktop is started
                while(session.Console.Guest.GetAdditionsStatus(VirtualBox.AdditionsRunLevelType.AdditionsRunLevelType_Desktop) != 1)
                    await Task.Delay(50);

                return guestSession;
            }
        }


        /// <summary>
        /// Starts a guest process and returns as soon as it has started, without waiting for it to
        /// end, and the process handle is discarded. The path is also prepended to the arguments,
        /// so for path P and arguments a, b the list passed is P, a, b. Failures are written to the
        /// console and rethrown. The method contains no await, so it runs synchronously.
        /// </summary>
        public async Task ExecuteProcess(Machines machine, string path, params string[] arguments)
        {
            VirtualBox.ProcessCreateFlag[] flags = new ProcessCreateFlag[2];
            flags[0] = VirtualBox.ProcessCreateFlag.ProcessCreateFlag_IgnoreOrphanedProcesses;
            flags[1] = VirtualBox.ProcessCreateFlag.ProcessCreateFlag_WaitForProcessStartOnly;
            var environmentChanges = new string[0];

            List<string> final_arguments = arguments.ToList();
            final_arguments.Insert(0, path);
            arguments = final_arguments.ToArray();

            Log.WL("Launching '{0}', args: '{1}'", path, string.Join("','", arguments));

            try
            {
                machine.VBoxGuestSession.ProcessCreate(path, arguments, environmentChanges, flags, 0);
            }
            catch (Exception e)
            {
                System.Console.WriteLine("Could not launch process: '{0}'", e.Message);
                throw;
            }
        }

        /// <summary>
        /// Tries up to 15 times, waiting 150 ms after each exception, a missing file included, so
        /// at most 2.25 s is spent in delays. After the last failure it returns without throwing.
        /// The path is prepended to the arguments once, before the loop, so every retry uses the
        /// same list.
        /// </summary>
        public async Task ExecuteProcessEx(Machines machine, string path, bool wait = false, params string[] arguments)
        {
            int numMaxRetries = 15;
            int numRetries = 0;
            int delayMS = 150;
            uint timeout = 5000; // Wait maximum 5s until we got the process info

            List<string> final_arguments = arguments.ToList();
            final_arguments.Insert(0, path);
            arguments = final_arguments.ToArray();

            while (numRetries < numMaxRetries)
            {
                try
                {
                    Log.WL("Launching '{0}', args: '{1}'", path, string.Join("','", arguments));
                    if (!this.GuestFileExists(machine, path))
                    {
                        throw new Exception(String.Format("File '{0}' does not exist", path));
                    }

                    VirtualBox.ProcessStatus status;
                    // Starting from Launch menu item
                    var environmentChanges = new string[0];

                    // A one-element array that holds the enum's default value, passed as the
                    // creation flags.
                    VirtualBox.ProcessCreateFlag[] flags = new ProcessCreateFlag[1];

#pragma warning disable IDE0017 // Simplify object initialization
                    Log.WL("Starting process");
                    VirtualBox.IGuestProcess process = await Task.Run(() =>
                    {
                        return machine.VBoxGuestSession.ProcessCreate(path, arguments, environmentChanges, flags, 0);
                    });

                    // Waits up to the 5000 ms timeout for the start; a process that has not
                    // started by then is only logged as an error and not retried.
                    Log.WL("Waiting for process to be started");
                    // Wait for start
                    await Task.Run(() => {
                        return process.WaitFor((uint)ProcessWaitForFlag.ProcessWaitForFlag_Start, timeout);
                    });

                    if (process.Status != ProcessStatus.ProcessStatus_Started)
                    {
                        Log.ER("Process not started!");
                    }

                    if (wait)
                    {
                        // Wait until process terminates
                        Log.WL("Waiting for process to finish");
                        // With wait set, blocks on the calling thread until the process ends; a
                        // timeout of 0 sets no limit.
                        process.WaitFor((uint)VirtualBox.ProcessWaitForFlag.ProcessWaitForFlag_Terminate, 0);
                        Log.WL("Process finished");
                    }
                    status = process.Status;
                    Log.WL("Process status: '{0}'", status);
#pragma warning restore IDE0017 // Simplify object initialization
                    break;
                }
                catch (Exception e)
                {
                    Log.WL("Exception while launching process: '{0}'", e.Message);
                    await Task.Delay(delayMS);
                    numRetries++;
                }
            }
        }


        /// <summary>
        /// Takes a write lock, copies the clipboard, drag-and-drop, memory, video memory and CPU
        /// count from Config, writes the extra-data keys, saves on the thread pool and releases the
        /// lock. Keys are written only when their source exists, so the VM keeps the values from an
        /// earlier launch when a source is null.
        /// </summary>
        public async Task ApplyAttributes(Models.Machines from, IMachine to)
        {
            using (ActivityIndicator.GetDisposable("Applying Machine Attributes"))
            {
                VirtualBox.Session session = new VirtualBox.Session();
                try
                {
                    // A failed lock is logged and rethrown, since session.Machine is then unusable.
                    to.LockMachine(session, VirtualBox.LockType.LockType_Write);
                } catch (Exception e)
                {
                    Log.Error("Could not lock machine to apply attributes: '{0}'", e.Message);
                    throw;
                }

                IMachine machine = session.Machine;
                
                try
                {
                    // Each feature is either fully bidirectional or disabled, following the two
                    // Config booleans.
                    machine.ClipboardMode = this.Config.MachineEnableCopyPaste ? ClipboardMode.ClipboardMode_Bidirectional : ClipboardMode.ClipboardMode_Disabled;
                    machine.DnDMode = this.Config.MachineEnableDragDrop ? DnDMode.DnDMode_Bidirectional : DnDMode.DnDMode_Disabled;
                    machine.MemorySize = this.Config.MachineRAMSize;
                    machine.VRAMSize = this.Config.MachineVRAMSize;
                    machine.CPUCount = this.Config.MachineCoreCount;

                    // Both the country and its timezone must be present; the timezone code is
                    // stored under an MM/v3 key.
                    if(from.Country != null && from.Country.Timezone != null)
                        this.SetExtraData(machine, "MM/v3/Timezone", from.Country.Timezone.code);

                    if(from.Resolution != null) {
                        // Stored as "width,height", so 1920 by 1080 becomes "1920,1080" in
                        // GUI/LastGuestSizeHint.
                        string resolution = from.Resolution.width.ToString() + "," + from.Resolution.height.ToString();
                        this.SetExtraData(machine, "GUI/LastGuestSizeHint", resolution);
                    }

                    if (from.ScaleFactor != null)
                    {
                        // Server percent to VirtualBox factor, for example 125 gives "1.25", in the
                        // invariant culture whatever the locale.
                        string factor = (from.ScaleFactor.percentage / 100.0f).ToString(System.Globalization.CultureInfo.InvariantCulture);
                        this.SetExtraData(machine, "GUI/ScaleFactor", factor);
                    }

                    if (from.Wallpaper != null)
                    {
                        // Stores the wallpaper's relative path and file name separately as two
                        // MM/v3 keys.
                        this.SetExtraData(machine, "MM/v3/Wallpaper/Path", from.Wallpaper.PathRelative);
                        this.SetExtraData(machine, "MM/v3/Wallpaper/Filename", from.Wallpaper.file_name);
                    }

                    // Make UI pretty
                    this.SetExtraData(machine, "GUI/MenuBar/Enabled", "false");
                    this.SetExtraData(machine, "GUI/StatusBar/Enabled", "false");

                    // Guest auto-resize is turned on only for VPN users and explicitly turned off
                    // for everyone else.
                    if (User.use_vpns == 1)
                    {
                        this.SetExtraData(machine, "GUI/AutoresizeGuest", "true");
                    }
                    else
                    {
                        this.SetExtraData(machine, "GUI/AutoresizeGuest", "false");
                    }


                    await Task.Run(() =>
                    {
                        machine.SaveSettings();
                    });
                }
                finally
                {
                    // Released even if a setter or SaveSettings throws.
                    session.UnlockMachine();
                }
            }
        }


        /// <summary>
        /// Failures are logged and swallowed, so one rejected key does not stop the remaining keys
        /// or the SaveSettings call in ApplyAttributes.
        /// </summary>
        public void SetExtraData(IMachine machine, string key, string value)
        {
            Log.WL("Setting '{0}' extra data '{1}' to '{2}'", machine.Name, key, value);
            try
            {
                machine.SetExtraData(key, value);
            }
            catch (Exception e)
            {
                Log.WL("Could not set extra data '{0}' to '{1}': {2}", key, value, e.Message);
            }
        }

        /// <summary>
        /// Every existing shared folder is removed and the set is rebuilt: "Documents" points at
        /// K:\, the drive Setup maps, but only when the user has a share name, and "Manager" always
        /// points at Paths.BaseDirectory. Both are created with writable 0 and automount 1.
        /// </summary>
        public async Task MountSharedDrives(Models.Machines m)
        {
            Log.WL("Mounting shared drives");

            // Lock the machine
            VirtualBox.Session session = new VirtualBox.Session();
            IMachine machine = null;

            try
            {
                // A write lock fails if the machine is running or already locked; the catch then
                // logs and rethrows, and no shares change.
                m.VBoxMachine.LockMachine(session, VirtualBox.LockType.LockType_Write);
                machine = session.Machine;

                // Empty shares
                foreach (VirtualBox.ISharedFolder fold in machine.SharedFolders)
                {
                    machine.RemoveSharedFolder(fold.Name);
                    Log.WL("Folder: '{0}'", fold.Name);
                }

                // Mount share(s)
                if (User.samba_share_name != null)
                    machine.CreateSharedFolder("Documents", "K:\\", 0, 1);

                // FindManagerDriveLetter and the package path helpers rely on this share being
                // present in the guest.
                machine.CreateSharedFolder("Manager", Paths.BaseDirectory, 0, 1);
                
                machine.SaveSettings();

                session.UnlockMachine();

            }
            catch (Exception e)
            {
                // Unlocks only when the session has a machine attached, then rethrows so
                // LaunchMachine stops before starting the VM.
                if (session.Machine != null)
                    session.UnlockMachine();

                Log.WL("error: {0}", e.Message); 
                throw;
            }
        }

        /// <summary>
        /// Copies the files of the latest MachineSetup package into the guest setup directory,
        /// replacing existing files.
        /// </summary>
        public async Task SetupDirectories(Machines m)
        {
            MachineManager.Models.Packages package = new MachineManager.Models.Packages { name = "MachineSetup" };
            await this.CopyDirectoryToGuest(m, package.LatestVersionPath, Paths.GuestSetupDirectory, true);
        }

        public async Task CopyWallpaper(Models.Machines m)
        {
            using (ActivityIndicator.GetDisposable("Copying Wallpaper"))
            {
                await this.CopyFileToGuest(m, m.Image.UriSource.ToString().Replace("file:///", ""), Paths.GuestBaseDirectory, true);
            }            
        }

        /// <summary>
        /// An existing guest file is kept when overwrite is false and deleted first when it is
        /// true. Copy errors are logged and not rethrown, so callers cannot tell a failed copy from
        /// a successful one.
        /// </summary>
        public async Task CopyFileToGuest(Models.Machines machine, string hostPath, string guestPath, bool overwrite = false)
        {
            if (this.GuestFileExists(machine, guestPath)) {
                if (!overwrite)
                {
                    Log.WL("File '{0}' already exists on guest", guestPath);
                    return;
                }
                else
                {
                    this.GuestDeleteFile(machine, guestPath);
                }
            }

            try
            {
                Log.WL("Copying '{0}' to '{1}'", hostPath, guestPath);

                VirtualBox.FileCopyFlag[] flags = new VirtualBox.FileCopyFlag[0];

#pragma warning disable IDE0017 // Simplify object initialization
                VirtualBox.IProgress progress = machine.VBoxGuestSession.FileCopyToGuest(hostPath, guestPath, flags);
                Log.WL("Progress, operationCount: {0}, operation: {1} ({2})", progress.OperationCount, progress.Operation, progress.OperationDescription);
#pragma warning restore IDE0017 // Simplify object initialization
                await Task.Run(() =>
                {
                    // Waits for the whole progress; -1 waits with no limit.
                    progress.WaitForCompletion(-1);
                });

                Log.WL("Done");
            }
            catch (Exception e)
            {
                Log.WL("Error while copying file: {0}", e.Message);
            }
        }

        /// <summary>
        /// Creates the target directory together with any missing parents, then copies only the
        /// top-level files one at a time; subdirectories are not copied. Errors are logged, not
        /// rethrown.
        /// </summary>
        public async Task CopyDirectoryToGuest(Models.Machines machine, string hostPath, string guestPath, bool overwrite = false)
        {
            // Create the target path of the host directory
            this.GuestCreateDirectory(machine, guestPath);

            try
            {
                Log.WL("Copying directory '{0}' to '{1}'", hostPath, guestPath);

                VirtualBox.FileCopyFlag[] flags = new VirtualBox.FileCopyFlag[0];

                string[] fileNames = Directory.GetFiles(hostPath);
                foreach (string filename in fileNames)
                {
                    await CopyFileToGuest(machine, filename, guestPath, overwrite);
                }
            }
            catch (Exception e)
            {
                Log.WL("Error while copying directory: {0}", e.Message);
            }
        }


        /// <summary>
        /// Returns false and logs when the guest call throws, for example when the session is gone.
        /// </summary>
        public bool GuestCreateDirectory(Models.Machines machine, String path)
        {
            Log.WL("Creating guest directory '{0}'", path);
            bool ret = true;
            try
            {
                VirtualBox.DirectoryCreateFlag[] flags = new VirtualBox.DirectoryCreateFlag[1];
                flags[0] = VirtualBox.DirectoryCreateFlag.DirectoryCreateFlag_Parents;
                // Parents flag creates missing parent folders; 0x1FF is the octal mode 0777
                // (rwxrwxrwx), since C# has no octal literals.
                machine.VBoxGuestSession.DirectoryCreate(path, 0x1FF, flags);
            }
            catch (Exception e)
            {
                Log.WL("Could not create directory '{0}': {1}", path, e.Message);
                ret = false;
            }

            return ret;
        }

        /// <summary>
        /// Performs a guest-side FileCopy from one path to the other; returns false and logs when
        /// the call throws.
        /// </summary>
        public bool GuestMoveFile(Models.Machines machine, String from, String to)
        {
            Log.WL("Moving guest file from '{0}' to '{1}'", from, to);

            bool ret = true;
            try
            {
                VirtualBox.FileCopyFlag[] flags = new VirtualBox.FileCopyFlag[0];
                machine.VBoxGuestSession.FileCopy(from, to, flags);
            }
            catch (Exception e)
            {
                Log.WL("Could not move file from '{0}' to '{1}': {2}", from, to, e.Message);
                ret = false;
            }

            return ret;            
        }


        /// <summary>
        /// Removes the directory through the guest session; a failure is logged and returned as
        /// false.
        /// </summary>
        public bool GuestDeleteDirectory(Models.Machines machine, String path)
        {
            Log.WL("Deleting guest directory '{0}'", path);
            bool ret = true;
            try
            {
                machine.VBoxGuestSession.DirectoryRemove(path);
            }
            catch (Exception e)
            {
                Log.WL("Could not delete directory '{0}': {1}", path, e.Message);
                ret = false;
            }

            return ret;
        }

        /// <summary>
        /// Uses FsObjRemove on the path; returns false on any exception.
        /// </summary>
        public bool GuestDeleteFile(Models.Machines machine, String path)
        {
            Log.WL("Deleting guest file '{0}'", path);
            bool ret = true;
            try
            {
                machine.VBoxGuestSession.FsObjRemove(path);
            }
            catch (Exception e)
            {
                Log.WL("Could not delete file '{0}': {1}", path, e.Message);
                ret = false;
            }
            return ret;
        }

        /// <summary>
        /// The second argument 0 leaves symlinks unfollowed. Any exception, such as a missing drive
        /// or a null guest session, yields false, which is what lets FindManagerDriveLetter probe
        /// every letter.
        /// </summary>
        public bool GuestDirectoryExists(Models.Machines machine, string path)
        {
            bool exists = false;
            try
            {
                exists = machine.VBoxGuestSession.DirectoryExists(path, 0) == 1;
            }
            catch (Exception e) { }
            return exists;
        }

        /// <summary>
        /// Same error handling as GuestDirectoryExists; used by InstallBrowser, ExecuteProcessEx
        /// and CopyFileToGuest, which all read false as not present.
        /// </summary>
        public bool GuestFileExists(Models.Machines machine, string path)
        {
            bool exists = false;
            try
            {
                exists = machine.VBoxGuestSession.FileExists(path, 0) == 1;
            }
            catch (Exception e) { }
            return exists;
        }

        /// <summary>
        /// Only writes a log line.
        /// </summary>
        public async Task LaunchSetup(Machines m)
        {
            Log.WL("Launching Setup!");
        }
        
        /// <summary>
        /// The user is loaded first because the title, the share credentials and use_vpns depend on
        /// it; if that fails, the error is shown and the application shuts down. A failed drive
        /// mapping is only reported. The VirtualBox listener is registered as active, so VirtualBox
        /// calls HandleEvent itself, and the three loads are started without being awaited, so they
        /// run concurrently on the UI thread.
        /// </summary>
        public async Task Setup()
        {           
            Log.WriteLine("Setting up MainWindow");

            // Load user
            try
            {
                using (ActivityIndicator.GetDisposable("Loading user data"))
                {
                    await this.LoadUser();
                }
            }
            catch(Exception e)
            {
                Log.WriteLine("Error while loading user data: '{0}'", e.Message);
                // Inform user about error
                Dialog.Message("Error!", e.Message);
                // Shutdown application
                Application.Current.Shutdown();
                return;
            }

            // Mount drive
            try
            {
                // "net use * /d /y" drops every mapped network connection without prompting, not
                // just K:. K: is then mapped to the user's share on Config.shareHost with the
                // quoted password and user name, and /p:no keeps the mapping from persisting.
                using (ActivityIndicator.GetDisposable("Mounting shared folder"))
                {
                    // Remove current drive
                    await MachineManager.Helpers.Execute.RunAsync("net", "use * /d /y", false, true);

                    // Add new mount
                    await MachineManager.Helpers.Execute.RunAsync("net", "use K: " + QuoteArgument(@"\\" + this.Config.shareHost + @"\" + User.samba_share_name) + " " + QuoteArgument(User.samba_password) + " /USER:" + QuoteArgument(User.samba_username) + " /p:no", false, true);
                }
            } catch (Exception e)
            {
                Log.WriteLine("Error while mounting shared drive: '{0}'", e.Message);
                Dialog.Message("Could not mount shared drive!", e.Message);
            }

            // Match machines as VirtualBox registers them
            this.virtualBox.EventSource.RegisterListener(this, new VBoxEventType[] { VBoxEventType.VBoxEventType_OnExtraDataChanged, VBoxEventType.VBoxEventType_OnMachineRegistered }, 1);

            // Load machines
            this.LoadMachines(true);

            // Load machine images (operating systems)
            this.LoadMachineImages();

            // Check available servers every 5 seconds
            this.LoadServersPerpetually();
        }

        /// <summary>
        /// Wraps the value in double quotes after stripping any quotes inside it; null becomes "".
        /// A value such as ab"c is passed as "abc", so a password containing a quote is sent
        /// changed.
        /// </summary>
        private static string QuoteArgument(string value)
        {
            return "\"" + (value ?? string.Empty).Replace("\"", string.Empty) + "\"";
        }

        public async Task LoadUser()
        {
            Log.WriteLine("Loading user information");
            // The "me" action returns the logged-in user; setting User updates the title, and any
            // exception propagates to Setup.
            this.User = await this.Client.Action<Models.Users>("me");  // Get current logged user.
        }

        /// <summary>
        /// The attribute applies to the event's backing field, so subscribed handlers are left out
        /// if the object is serialized.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        public virtual void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            // The handler is copied into a local first, so a subscriber removed between the null
            // check and the call cannot cause a null reference.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, eventArgs);
            }
        }
    }
}
