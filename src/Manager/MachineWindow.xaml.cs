/*
 * Creates or edits one machine record in a window owned by another MetroWindow, with its fields
 * bound to this object. The constructor stores the owner, the user and an optional machine, then
 * starts Setup. Setup sets the field-visibility flags and builds the UI. It then loads the shared
 * static lookup lists once per process, fetches a random machine when none was passed, filters the
 * VPN list and maps the machine's ids onto lookup objects. The public selection properties store a
 * choice, and copy its id into Machine, only after SetupComplete is true. Save sends Machine
 * through the client and closes the window with DialogResult true.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using MachineManager.Downloader;
using MachineManager.Helpers;
using MachineManager.Models;
using MachineManager.RestWrapper;
using MahApps.Metro.Controls;

namespace MachineManager.Manager
{
    public partial class MachineWindow : MetroWindow, INotifyPropertyChanged
    {
        // We need all this global lookup data to make all 
        // show the correct value when downloaded
        public static ObservableCollection<Browsers> Browsers { get; set; } = new ObservableCollection<Browsers>();
        public static ObservableCollection<Countries> Countries { get; set; } = new ObservableCollection<Countries>();
        public static ObservableCollection<Fonts> Fonts { get; set; } = new ObservableCollection<Fonts>();
        public static ObservableCollection<Languages> Languages { get; set; } = new ObservableCollection<Languages>();
        public static ObservableCollection<MachineImages> MachineImages { get; set; } = new ObservableCollection<MachineImages>();
        public static ObservableCollection<Resolutions> Resolutions { get; set; } = new ObservableCollection<Resolutions>();
        public static ObservableCollection<ScaleFactors> ScaleFactors { get; set; } = new ObservableCollection<ScaleFactors>();
        public static ObservableCollection<Timezones> Timezones { get; set; } = new ObservableCollection<Timezones>();
        public static ObservableCollection<Vpns> Vpns { get; set; } = new ObservableCollection<Vpns>();
        /// <summary>
        /// Subset of Vpns whose vpn_category_id matches the current machine's, rebuilt in place by
        /// RefreshVpns. Like the other lists it is static, so every open MachineWindow shares and
        /// refills this same instance.
        /// </summary>
        public static ObservableCollection<Vpns> VpnsFiltered { get; set; } = new ObservableCollection<Vpns>();
        public static ObservableCollection<VpnCategories> VpnCategories { get; set; } = new ObservableCollection<VpnCategories>();

        private Helpers.ActivityIndicator _activityIndicator;

        /// <summary>
        /// Setup creates this right after InitializeComponent. LoadData and GetRandomMachine open a
        /// disposable on it, with a message, around their service calls, so it must exist before
        /// either of them runs.
        /// </summary>
        public Helpers.ActivityIndicator ActivityIndicator
        {
            get => _activityIndicator;
            set
            {
                if (Equals(_activityIndicator, value)) return;
                _activityIndicator = value;
                OnPropertyChanged();
            }
        }
        
        private Machines _machine;

        /// <summary>
        /// Null when the window was opened to create a machine; Setup then replaces it with one
        /// from the service. The selection setters and RefreshVpns read and write its id fields.
        /// </summary>
        public Machines Machine
        {
            get => _machine;
            set
            {
                if (Equals(_machine, value)) return;
                _machine = value;
                OnPropertyChanged();
            }
        }

        // Flags for hiding certain fields / rows
        public bool ShowAllFields {
            get => _showAllFields;
            set
            {
                if (_showAllFields == value) return;
                _showAllFields = value;
                OnPropertyChanged();
            }
        }

        public bool ShowBrowser {
            get => _showBrowser;
            set
            {
                if (_showBrowser == value) return;
                _showBrowser = value;
                OnPropertyChanged();
            }
        }

        public bool ShowVpns {
            get
            {
                return _showVpns;
            }
            set
            {
                if (_showVpns == value) return;
                _showVpns = value;
                OnPropertyChanged();
            }
        }

        public bool ShowResolutions {
            get
            {
                return _showResolutions;
            }
            set
            {
                if (_showResolutions == value) return;
                _showResolutions = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Defaults: all fields, browser and resolutions shown, VPNs hidden. Setup overwrites each
        /// flag from the machine and the user before the UI is built.
        /// </summary>
        private bool _showAllFields = true;
        private bool _showBrowser = true;
        private bool _showVpns;
        private bool _showResolutions = true;

        private MetroWindow _ownerWindow;

        /// <summary>
        /// Owner passed to the constructor. Setup makes it this window's Owner and applies the
        /// fader to it; MetroWindow_Closed later disposes that fader.
        /// </summary>
        private MetroWindow ownerWindow
        {
            get => _ownerWindow;
            set
            {
                if (Equals(_ownerWindow, value)) return;
                _ownerWindow = value;
                OnPropertyChanged();
            }
        }

        private Users _user;

        /// <summary>
        /// Read once in Setup for use_vpns. A null user makes Setup fault, and the constructor's
        /// continuation then closes the window.
        /// </summary>
        private Users User
        {
            get => _user;
            set
            {
                if (Equals(_user, value)) return;
                _user = value;
                OnPropertyChanged();
            }
        }

        private bool _setupComplete;

        /// <summary>
        /// Gate for the selection setters. Until Setup sets it, they leave their stored value and
        /// Machine unchanged and only raise a change notification.
        /// </summary>
        private bool SetupComplete
        {
            get => _setupComplete;
            set
            {
                if (_setupComplete == value) return;
                _setupComplete = value;
                OnPropertyChanged();
            }
        }

        private Client _clientValue;

        /// <summary>
        /// Raises the change for both Client and itself, so bindings to the public property also
        /// see a newly assigned client.
        /// </summary>
        private Client _client
        {
            get => _clientValue;
            set
            {
                if (Equals(_clientValue, value)) return;
                _clientValue = value;
                OnPropertyChanged(nameof(Client));
                OnPropertyChanged();
            }
        }

        public Client Client
        {
            // With no client assigned, this falls back to Client.MainInstance. The setter compares
            // against that effective value, so assigning MainInstance while none is set changes
            // nothing.
            get => _client ?? Client.MainInstance;
            set
            {
                if (Equals(Client, value)) return;
                _client = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Applied to the owner window in Setup and disposed when this window closes.
        /// </summary>
        private WindowFaderLib.WindowFader windowFader = new WindowFaderLib.WindowFader();

        public MachineWindow(MetroWindow ownerWindow, Users user, Machines machine = null)
        {
            // Setup runs synchronously up to its first await that does not complete at once. So
            // the flags, InitializeComponent and DataContext are in place before the constructor
            // returns, and any exception thrown inside Setup surfaces as a faulted task.
            this.ownerWindow = ownerWindow;
            Machine = machine;
            User = user;
            // Setup goes on after the constructor returns, so a failure is observed here: it is
            // logged and closes the window instead of leaving it half set up.
            Setup().ContinueWith(task =>
            {
                // The continuation is scheduled on the synchronization context captured while the
                // constructor runs, so Close executes on the window's own thread.
                Log.WriteLine("Could not set up the machine window: '{0}'", task.Exception.GetBaseException().Message);
                Close();
            }, CancellationToken.None, TaskContinuationOptions.OnlyOnFaulted, TaskScheduler.FromCurrentSynchronizationContext());
        }
        
        
        /// <summary>
        /// Order matters here. The visibility flags are set before InitializeComponent so the first
        /// binding pass reads them, and the ActivityIndicator must exist before LoadData uses it.
        /// The lookup lists must be loaded before a machine's ids can be matched against them.
        /// SetupComplete is raised before the final AssignModels so its setters actually store the
        /// selections and write ids back.
        /// </summary>
        public async Task Setup()
        {
            Log.WL("MachineWindow Setup");

            // Hide some fields when we are editing, not creating new
            if (Machine != null)
            {
                ShowAllFields = false;
            }
            
            // Hide some other fields if user is using VPN
            ShowVpns = User.use_vpns == 1;
            // Derived after both other flags. Editing with use_vpns 0: ShowAllFields and ShowVpns
            // are false, so ShowBrowser is false and ShowResolutions is true. Creating with
            // use_vpns 1: ShowVpns is true, so ShowBrowser and ShowResolutions are both false.
            ShowBrowser = !ShowVpns && ShowAllFields;
            ShowResolutions = !ShowVpns;

            Owner = ownerWindow;
            windowFader.Apply(ownerWindow);

            InitializeComponent();
            DataContext = this;

            ActivityIndicator = new ActivityIndicator {ScaleFactor = 0.85};

            await LoadData();

            if (Machine == null)
            {
                Title = "New Machine";
                // The AssignModels call inside GetRandomMachine runs while SetupComplete is still
                // false, so it only raises notifications. The selections are stored by the
                // AssignModels call at the end of Setup.
                await GetRandomMachine();
            }
            
            // Needs Machine, so it comes after a random machine has been fetched; while Machine is
            // still null it does nothing.
            RefreshVpns();

            SetupComplete = true;
            // AssignModels runs on a thread-pool thread here, so the PropertyChanged events its
            // setters raise come from that thread.
            await Task.Run(() =>
            {
                AssignModels();
            });
        }

        /// <summary>
        /// Clears and refills the shared collection instead of replacing it, so anything holding
        /// the existing instance sees the change. Example: Vpns with category ids 1, 2 and 1 and a
        /// Machine.vpn_category_id of 1 leave the first and third entries in VpnsFiltered.
        /// </summary>
        private void RefreshVpns()
        {
            if (Vpns == null || VpnCategories == null || Machine == null) return;
            Console.WriteLine("RefreshVNPs, VPN Count: {0}, VPN Category Count: {1}, category_id: {2}", Vpns.Count, VpnCategories.Count, Machine.vpn_category_id);
            
            VpnsFiltered.Clear();
            
            foreach (var vpn in Vpns.Where(x => x.vpn_category_id == Machine.vpn_category_id).ToList())
            {
                VpnsFiltered.Add(vpn);
            }
        }

        /// <summary>
        /// Starts a query for each lookup list that is still empty, then awaits them one by one.
        /// The queries therefore run concurrently, and the first failing one in list order raises
        /// the error. Because the lists are static, a later window finds them filled and queries
        /// nothing, while a list left empty is queried again next time.
        /// </summary>
        private async Task LoadData()
        {
            Log.WriteLine("Loading Data");

            using (ActivityIndicator.GetDisposable("Loading Data"))
            {
                try
                {
                    var tasks = new List<Task>();

                    // Only query when we don't have any
                    if (Browsers.Count == 0) tasks.Add(Client.Query(Browsers, true));
                    if (Countries.Count == 0) tasks.Add(Client.Query(Countries, true));
                    if (Fonts.Count == 0) tasks.Add(Client.Query(Fonts, true));
                    if (Languages.Count == 0) tasks.Add(Client.Query(Languages, true));
                    if (MachineImages.Count == 0) tasks.Add(Client.Query(MachineImages, true));
                    if (Resolutions.Count == 0) tasks.Add(Client.Query(Resolutions, true));
                    if (ScaleFactors.Count == 0) tasks.Add(Client.Query(ScaleFactors, true));
                    if (Timezones.Count == 0) tasks.Add(Client.Query(Timezones, true));
                    if (Vpns.Count == 0) tasks.Add(Client.Query(Vpns, true));
                    if (VpnCategories.Count == 0) tasks.Add(Client.Query(VpnCategories, true));

                    foreach (var task in tasks)
                    {
                        await task;
                    }
                }
                catch (Exception exception)
                {
                    Log.WriteLine("Could not load data: '{0}'", exception.Message);
                    DialogLib.Dialog.Message("Error", "Could not load base data!", exception.Message, this);
                    Close();
                    // Ends Setup too, which must not go on with a closed window.
                    throw;
                }
            }

            Log.WL("Data loaded!");
        }

        /// <summary>
        /// Try to get a Random Machine from the Machines Service
        /// </summary>
        private async Task GetRandomMachine()
        {
            Log.WriteLine("Getting a random machine");

            using (ActivityIndicator.GetDisposable("Getting a random Machine"))
            {
                try
                {
                    Machine = await Client.Action<Machines>("random");
                    AssignModels();
                }
                catch (Exception exception)
                {
                    Log.WriteLine("Error while getting a random machine: '{0}'", exception.Message);
                    DialogLib.Dialog.Message("Error", "There was a problem while getting a random machine!", exception.Message, this);
                    DialogResult = false;
                    Close();
                }
            }
        }

        /// <summary>
        /// Assign data from Machine to the GUI
        /// </summary>
        private void AssignModels()
        {
            // Looks up each lookup object by the id stored on Machine. A missing id gives null,
            // and once setup is complete the matching setter reads value.id and throws. The catch
            // logs that, and every assignment after it in this list is skipped. Vpn comes last
            // because its setter accepts null.
            Log.WL("Assigning models");

            try
            {
                Country = Countries.FirstOrDefault(x => x.id == Machine.country_id);
                MachineImage = MachineImages.FirstOrDefault(x => x.id == Machine.machine_image_id);
                Resolution = Resolutions.FirstOrDefault(x => x.id == Machine.resolution_id);
                ScaleFactor = ScaleFactors.FirstOrDefault(x => x.id == Machine.scale_factor_id);
                Browser = Browsers.FirstOrDefault(x => x.id == Machine.browser_id);
                VpnCategory = VpnCategories.FirstOrDefault(x => x.id == Machine.vpn_category_id);
                Vpn = Vpns.FirstOrDefault(x => x.id == Machine.vpn_id);
            }
            catch (Exception e)
            {
                Log.WL("Could not assign models: {0}", e.Message);
            }

            Log.WL("Models assigned");
        }

        private async void Button_Click_1(object sender, System.Windows.RoutedEventArgs e)
        {
            // Save handles service errors itself and keeps the window open when one occurs.
            await Save();
        }

        /// <summary>
        /// Saves the Machine to the Service
        /// </summary>
        private async Task Save()
        {
            // Don't save the Image
            Machine.Image = null;

            // A failed save logs, shows a dialog and returns, leaving the window open for another
            // try with the same Machine. Only a successful save sets DialogResult true and closes
            // the window.
            Log.WriteLine("Saving machine '{0}', wallpaper_id: '{1}'", Machine.name, Machine.wallpaper_id);

            try
            {
                await Client.Save(Machine);
            }
            catch (Exception exception)
            {
                Log.WriteLine("Error while saving: '{0}'", exception.Message);
                DialogLib.Dialog.Message("Error", "There was a problem while saving the machine!", exception.Message,this);
                return;
            }

            DialogResult = true;
            Close();
        }

        private void MetroWindow_Closed(object sender, EventArgs e)
        {
            // Releases the fader that Setup applied to the owner window.
            windowFader.Dispose();
        }

        private void SplitButton_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Rebuilds VpnsFiltered from Machine.vpn_category_id, which the VpnCategory setter
            // updates once setup is complete.
            RefreshVpns();
        }

        private Countries _countryValue;

        /// <summary>
        /// This backing property raises the change for both the public property and itself, so
        /// bindings on either name update.
        /// </summary>
        private Countries _country
        {
            get => _countryValue;
            set
            {
                if (Equals(_countryValue, value)) return;
                _countryValue = value;
                OnPropertyChanged(nameof(Country));
                OnPropertyChanged(nameof(_country));
            }
        }

        /// <summary>
        /// Before SetupComplete, the stored value and Machine stay as they were and only the
        /// notification fires, so a bound control reads the old value back. After it, the choice is
        /// stored and its id copied into Machine.country_id. Every selection property below follows
        /// this pattern.
        /// </summary>
        public Countries Country
        {
            get => _country;
            set
            {
                if (Equals(Country, value)) return;
                if (SetupComplete)
                {
                    _country = value;
                    if(Machine != null) Machine.country_id = value.id;
                }
                OnPropertyChanged();
            }
        }

        private MachineImages _machineImageValue;

        private MachineImages _machineImage
        {
            get => _machineImageValue;
            set
            {
                if (Equals(_machineImageValue, value)) return;
                _machineImageValue = value;
                OnPropertyChanged(nameof(MachineImage));
                OnPropertyChanged(nameof(_machineImage));
            }
        }

        /// <summary>
        /// Same gate as Country; the chosen image's id goes to Machine.machine_image_id.
        /// </summary>
        public MachineImages MachineImage
        {
            get => _machineImage;
            set
            {
                if (Equals(MachineImage, value)) return;
                if (SetupComplete)
                {
                    _machineImage = value;
                    if(Machine != null) Machine.machine_image_id = value.id;
                }
                OnPropertyChanged();
            }
        }

        private Resolutions _resolutionValue;

        private Resolutions _resolution
        {
            get => _resolutionValue;
            set
            {
                if (Equals(_resolutionValue, value)) return;
                _resolutionValue = value;
                OnPropertyChanged(nameof(Resolution));
                OnPropertyChanged(nameof(_resolution));
            }
        }

        /// <summary>
        /// Same gate as Country; the chosen resolution's id goes to Machine.resolution_id.
        /// </summary>
        public Resolutions Resolution
        {
            get => _resolution;
            set
            {
                if (Equals(Resolution, value)) return;
                if (SetupComplete)
                {
                    _resolution = value;
                    if(Machine != null) Machine.resolution_id = value.id;
                }
                OnPropertyChanged();
            }
        }

        private ScaleFactors _scaleFactorValue;

        private ScaleFactors _scaleFactor
        {
            get => _scaleFactorValue;
            set
            {
                if (Equals(_scaleFactorValue, value)) return;
                _scaleFactorValue = value;
                OnPropertyChanged(nameof(ScaleFactor));
                OnPropertyChanged(nameof(_scaleFactor));
            }
        }

        public ScaleFactors ScaleFactor
        {
            get => _scaleFactor;
            set
            {
                if (Equals(ScaleFactor, value)) return;
                if (SetupComplete)
                {
                    _scaleFactor = value;
                    if(Machine != null) Machine.scale_factor_id = value.id;
                }
                OnPropertyChanged();
            }
        }

        private Browsers _browserValue;

        private Browsers _browser
        {
            get => _browserValue;
            set
            {
                if (Equals(_browserValue, value)) return;
                _browserValue = value;
                OnPropertyChanged(nameof(Browser));
                OnPropertyChanged(nameof(_browser));
            }
        }

        /// <summary>
        /// Same gate as Country; the chosen browser's id goes to Machine.browser_id.
        /// </summary>
        public Browsers Browser
        {
            get => _browser;
            set
            {
                if (Equals(Browser, value)) return;
                if (SetupComplete)
                {
                    _browser = value;
                    if(Machine != null) Machine.browser_id = value.id;
                }
                OnPropertyChanged();
            }
        }

        private Wallpapers _wallpaperValue;

        private Wallpapers _wallpaper
        {
            get => _wallpaperValue;
            set
            {
                if (Equals(_wallpaperValue, value)) return;
                _wallpaperValue = value;
                OnPropertyChanged(nameof(Wallpapers));
                OnPropertyChanged(nameof(_wallpaper));
            }
        }

        /// <summary>
        /// This property's name is the type name Wallpapers, and AssignModels never sets it, so it
        /// changes only through bindings. The wallpaper_id it writes is what Save logs.
        /// </summary>
        public Wallpapers Wallpapers
        {
            get => _wallpaper;
            set
            {
                if (Equals(Wallpapers, value)) return;
                if (SetupComplete)
                {
                    _wallpaper = value;
                    if(Machine != null) Machine.wallpaper_id = value.id;
                }
                OnPropertyChanged();
            }
        }

        private VpnCategories _vpnCategoryValue;

        private VpnCategories _vpnCategory
        {
            get => _vpnCategoryValue;
            set
            {
                if (Equals(_vpnCategoryValue, value)) return;
                _vpnCategoryValue = value;
                OnPropertyChanged(nameof(VpnCategory));
                OnPropertyChanged(nameof(_vpnCategory));
            }
        }

        /// <summary>
        /// Changing the category updates Machine.vpn_category_id. RefreshVpns then uses that id to
        /// refill VpnsFiltered, and the Vpn setter checks it when it receives null.
        /// </summary>
        public VpnCategories VpnCategory
        {
            get => _vpnCategory;
            set
            {
                if (Equals(VpnCategory, value)) return;
                if (SetupComplete)
                {
                    _vpnCategory = value;
                    if(Machine != null) Machine.vpn_category_id = value.id;
                }
                OnPropertyChanged();
            }
        }

        private Vpns _vpnValue;

        private Vpns _vpn
        {
            get => _vpnValue;
            set
            {
                if (Equals(_vpnValue, value)) return;
                _vpnValue = value;
                OnPropertyChanged(nameof(Vpn));
                OnPropertyChanged(nameof(_vpn));
            }
        }

        public Vpns Vpn
        {
            // Unlike the other selection setters, this one accepts null without reading value.id.
            get => _vpn;
            set
            {
                if (Equals(Vpn, value)) return;
                if (SetupComplete)
                {
                    _vpn = value;
                    // A null Vpn, as when the filtered list is refilled, keeps Machine.vpn_id while
                    // that VPN is of the machine's category; after a category change it clears it.
                    if(Machine != null && value != null) Machine.vpn_id = value.id;
                    else if(Machine != null && Vpns.Any(x => x.id == Machine.vpn_id && x.vpn_category_id != Machine.vpn_category_id)) Machine.vpn_id = 0;
                }
                OnPropertyChanged();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        
        /// <summary>
        /// Raises PropertyChanged with the given arguments; derived windows can override it.
        /// </summary>
        public virtual void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            PropertyChanged?.Invoke(this, eventArgs);
        }

        /// <summary>
        /// CallerMemberName fills in the name of the property whose setter calls this, so the
        /// setters pass nothing. The backing properties pass nameof explicitly to raise the change
        /// for their public counterparts too.
        /// </summary>
        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }
    }
}
