/*
 * Runs the program's start-up window. It loads window placement from the application config and
 * makes sure a VirtualBox object can be created; if it can't, it offers an installer dialog, and
 * the program shuts down when that doesn't succeed. It then fills an observable list of status
 * rows by comparing host and VirtualBox figures against fixed thresholds, and shows the status
 * panel only when every check passed. A login through the lazily built REST client opens
 * MainWindow and closes this window, while a failed login leaves it open. The window is its own
 * DataContext and raises PropertyChanged so bindings follow its properties.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using MahApps.Metro.Controls;
using MachineManager;
using MachineManager.DialogLib;
using MachineManager.Helpers;
using MachineManager.Manager;
using MachineManager.Manager.Config;
using ByteSizeLib;
using System.ComponentModel;
using System.Windows.Controls;
using System.IO.Compression;
using System.Collections.ObjectModel;

namespace MachineManager.Manager {
	public partial class LoginWindow : MetroWindow, INotifyPropertyChanged {
		/// <summary>
		/// DriveInfo names are compared against this value with ":\" appended, so it must be a bare
		/// letter; a value such as "K:" would never match.
		/// </summary>
		public String SharedDriveLetter = "K";

		private ActivityIndicator _activityIndicator;
		private RestWrapper.Client _api;
		private Config.Config _config;
		private bool _statusVisible;
		private bool _statusHidden;
		/// <summary>
		/// This is created with the window so Check can add rows before anything is bound to it.
		/// </summary>
		private ObservableCollection<StatusItem> _statusItems = new ObservableCollection<StatusItem>();

		public LoginWindow() {
			Log.WL("Initializing LoginWindow");
			InitializeComponent();
			// Neither CheckVirtualBox nor InstallVirtualBox awaits an unfinished task, so Init
			// runs to its end before the constructor returns.
			Init();
		}

		/// <summary>
		/// SetupWindowConfig must run first because Api reads its URL from Config, and CheckStatus
		/// creates a VirtualBox object, which only works once CheckVirtualBox has succeeded.
		/// </summary>
		public async void Init() {
			Log.WL("Init()");
			// We want both to be locking (so first we verify VirtualBox, and then we execute the rest)
			SetupInterface();
			SetupWindowConfig();
			// Without VirtualBox neither the status checks nor MainWindow can run, so the program ends.
			if(!await CheckVirtualBox()) {
				Application.Current.Shutdown();
				return;
			}
			// Any BareMinimum or Insufficient row makes CheckStatus return false, which keeps the
			// panel hidden and the window narrowed to the login grid.
			ToggleSystemStatus(CheckStatus());
			
		}

		public void SetupInterface() {
			Log.WL("Setting up the interface");
			// Setting the DataContext for this MetroWindow
			DataContext = this;
			// The indicator is assigned through the property after DataContext is set, so bindings
			// receive it through PropertyChanged.
			ActivityIndicator = new ActivityIndicator();
			ActivityIndicator.ScaleFactor = 0.85; // Workaround because the Image we use cuts off the text at a normal size because it has a transparent border

			// Setting the current year of the copyright 
			String currentYear = DateTime.Now.Year.ToString();
			// This replaces the :CURRENT_YEAR: marker in the label text with the local year.
			lblCopyright.Content = lblCopyright.Content.ToString().Replace(":CURRENT_YEAR:", currentYear);
		}

		public void SetupWindowConfig() {
			Log.WL("Setting up window config");
			// Config is the object held by App, and Apply restores the loginWindow entry that
			// MetroWindow_Closed writes back.
			Config = ((App)App.Current).Config;
			WindowConfig.Apply(this.Config.loginWindow, this);
		}

		/// <summary>
		/// Null arguments fall back to the text boxes, which lets the UI handlers call this without
		/// arguments.
		/// </summary>
		private async void Login(String username = null, String password = null) {
			if(username == null) {
				username = txtLogin.Text;
			}
			if(password == null) {
				password = txtPassword.Password;
			}
			try {
				// The using block disposes the indicator handle whether the call returns or
				// throws.
				using(ActivityIndicator.GetDisposable("Logging in")) {
					await Api.Login(username, password);
				}
			} catch(Exception e) {
				Log.WL("Error while logging in: '{0}'", e.Message);
				Dialog.Message("Login failed", e.Message, null, this);
				return;
			}
			// This line is reached only after a successful login, and MainWindow gets the same
			// client instance that logged in.
			new MainWindow(Api).Show();
			this.Close();
		}

		/// <summary>
		/// This returns true when VirtualBox is found or an install succeeds, and false when the
		/// user declines or every install attempt fails.
		/// </summary>
		public async Task<bool> CheckVirtualBox() {
			Log.WL("Checking VirtualBox");
			if(CheckVirtualBoxInstalled()) {
				return true;
			}
			if(Dialog.Confirm("Could not find VirtualBox", "Would you like to download and install VirtualBox?")) {
				return await InstallVirtualBox();
			}
			return false;
		}

		/// <summary>
		/// The installer is shown modally at most twice, stopping at the first DialogResult of
		/// true; a false or null result counts as a failed attempt.
		/// </summary>
		public async Task<bool> InstallVirtualBox() {
			Log.WL("Setting up VirtualBox");
			bool success = false;

			int maxNumRetries = 2;
			int numRetries = 0;

			while(!success && numRetries < maxNumRetries) {
				// A new window is created on each pass because a WPF window can't be shown again
				// once it has closed.
				var installerWindow = new InstallerWindow();
				installerWindow.ShowDialog();
				if(installerWindow.DialogResult == true) {
					success = true;
					break;
				}
				Log.WL("Could not download VirtualBox, retrying.");

				numRetries++;
			}
			return success;
		}

		/// <summary>
		/// Whether VirtualBox is installed is judged only by whether constructing the object
		/// throws, and the object is discarded.
		/// </summary>
		public bool CheckVirtualBoxInstalled() {
			Log.WL("Checking if VirtualBox is installed");
			try {
				VirtualBox.VirtualBox vbox = new VirtualBox.VirtualBox();
			} catch(Exception e) {
				Log.WL("Could not find VirtualBox: '{0}'", e.Message);
				return false;
			}
			return true;
		}

		public ActivityIndicator ActivityIndicator {
			get { return _activityIndicator; }
			set {
				if(Equals(_activityIndicator, value)) return;
				_activityIndicator = value;
				OnPropertyChanged("ActivityIndicator");
			}
		}

		public Config.Config Config {
			get { return _config; }
			set {
				if(Equals(_config, value)) return;
				_config = value;
				OnPropertyChanged("Config");
			}
		}

		/// <summary>
		/// The client is built on first use from Config.apiUrl, so Config must already be set;
		/// later changes to apiUrl don't reach the existing client.
		/// </summary>
		RestWrapper.Client Api {
			get {
				if(_api == null) {
					_api = new RestWrapper.Client(Config.apiUrl);
				}
				return _api;
			}
		}

		#region System status
		public ObservableCollection<StatusItem> StatusItems {
			get {
				return _statusItems;
			}
			set {
				if(Equals(_statusItems, value)) return;
				_statusItems = value;
				OnPropertyChanged("StatusItems");
			}
		}

		/// <summary>
		/// Each Check call appends one row to StatusItems, and &amp;= keeps success true only while
		/// every call returns Passed, so BareMinimum counts as failure here. Calling this twice
		/// appends a second set of rows.
		/// </summary>
		private bool CheckStatus() {
			VirtualBox.VirtualBox vbox = new VirtualBox.VirtualBox();

			bool success = true;

			// Start check

			// VirtualBox
			success &= Check(name: "VirtualBox version", 
							 value: vbox.Version, 
							 targetValue: "5.2.2");

			// Versions are compared as exact strings, so any other version, higher ones included,
			// is Insufficient.
			success &= Check(name: "VirtualBox API version", 
							 value: vbox.APIVersion, 
							 targetValue: "5_2");


			// System
			success &= Check(name: "System RAM", 
							 value: ByteSize.FromMegaBytes(vbox.Host.MemorySize), 
							 minimum: ByteSize.FromGigaBytes(8), 
							 recommended: ByteSize.FromGigaBytes(16));
			// Host memory is reported in megabytes and converted before it is compared against
			// gigabyte thresholds. For example, 12288 MB becomes 12 GB, which is at least 8 but
			// below 16, so System RAM comes out BareMinimum.
			success &= Check(name: "Available RAM", 
							 value: ByteSize.FromMegaBytes(vbox.Host.MemoryAvailable), 
							 minimum: ByteSize.FromGigaBytes(2), 
							 recommended: ByteSize.FromGigaBytes(4));
			// The int overload turns a targetValue of true into 1, so this check passes only when
			// the reported value is exactly 1.
			success &= Check(name: "Virtualization support", 
							 value: vbox.Host.GetProcessorFeature(VirtualBox.ProcessorFeature.ProcessorFeature_HWVirtEx),
							 targetValue: true);
			success &= Check(name: "3D Acceleration available", 
							 value: vbox.Host.Acceleration3DAvailable,
							 targetValue: true);
			// For example, 3 cores is at least 2 but below 4, which gives BareMinimum with the
			// description "Recommended: 4".
			success &= Check(name: "CPU Cores", 
							 value: vbox.Host.ProcessorCoreCount, 
							 minValue: 2, 
							 recommendedValue: 4);

			// Disks
			uint numDrives = 0; 
			// Only fixed drives are counted; removable, network and optical drives are skipped
			// here and in the free-space loop below.
			foreach(DriveInfo driveInfo in DriveInfo.GetDrives()) {
				if(driveInfo.DriveType == DriveType.Fixed) {
					numDrives++;
				}
			}
			success &= Check(name: "Number or HDD's",
							 value: numDrives, 
							 minValue: 1, 
							 recommendedValue: 2);

			foreach(DriveInfo driveInfo in DriveInfo.GetDrives()) {
				if(driveInfo.DriveType == DriveType.Fixed) {
					// This adds one row per fixed drive. For example, 30 GB free is at least 20
					// but below 50, so that drive is BareMinimum.
					success &= Check(name: String.Format("Drive {0} empty space", driveInfo.Name), 
									 value: ByteSize.FromBytes(driveInfo.AvailableFreeSpace),
									 minimum: ByteSize.FromGigaBytes(20),
									 recommended: ByteSize.FromGigaBytes(50));
				}
			}
			// See if the drive letter we want to use is available
			bool isDriveLetterAvailable = true;
			// The letter counts as taken if any existing drive's root name equals it followed by
			// ":\".
			foreach(DriveInfo driveInfo in DriveInfo.GetDrives()) {
				if (driveInfo.Name == SharedDriveLetter + ":\\") {
					isDriveLetterAvailable = false;
					break;
				}
			}
			// The bool is passed as 1 or 0 to reach the int overload, so the row reads YES when
			// the letter is free.
			success &= Check(name: String.Format("Drive letter {0} available", SharedDriveLetter),
							 value: isDriveLetterAvailable ? 1 : 0,
							 targetValue: true);
			return success;
		}

		/// <summary>
		/// Two thresholds give three states: below minimum is Insufficient, at or above recommended
		/// is Passed, and anything in between is BareMinimum. Only Passed returns true, and
		/// Description names the threshold that was missed.
		/// </summary>
		public bool Check(String name, ByteSize value, ByteSize minimum, ByteSize recommended) {
			Log.WriteLine("Checking '{0}', value: '{1}', minimum: '{2}', recommended: '{3}'", name, value, minimum, recommended);
			StatusItemStates state;
			if (value < minimum) {
				state = StatusItemStates.Insufficient;
			} else if (value >= recommended) {
				state = StatusItemStates.Passed;
			} else {
				state = StatusItemStates.BareMinimum;
			}
			StatusItem item = new StatusItem {
				Name = name,
				Value = value.ToString(),
				RecommendedValue = recommended.ToString(),
				State = state,
			};
			if (state == StatusItemStates.BareMinimum) {
				item.Description = String.Format("Recommended: {0}", recommended);
			}
			if (state == StatusItemStates.Insufficient) {
				item.Description = String.Format("Minimum: {0}", minimum);
			}
			StatusItems.Add(item);
			return state == StatusItemStates.Passed;
		}

		/// <summary>
		/// The rules match the ByteSize overload, applied to unsigned counts; a value equal to
		/// minValue but below recommendedValue is BareMinimum.
		/// </summary>
		public bool Check(String name, uint value, uint minValue, uint recommendedValue) {
			Log.WriteLine("Checking '{0}', value: '{1}', minValue: '{2}', recommendedValue: '{3}'", name, value, minValue, recommendedValue);
			StatusItemStates state;
			if (value < minValue) {
				state = StatusItemStates.Insufficient;
			} else if (value >= recommendedValue) {
				state = StatusItemStates.Passed;
			} else {
				state = StatusItemStates.BareMinimum;
			}
			StatusItem item = new StatusItem {
				Name = name,
				Value = value.ToString(),
				RecommendedValue = recommendedValue.ToString(),
				State = state,
			};
			if (state == StatusItemStates.BareMinimum) {
				item.Description = String.Format("Recommended: {0}", recommendedValue);
			}
			if (state == StatusItemStates.Insufficient) {
				item.Description = String.Format("Minimum: {0}", minValue);
			}
			StatusItems.Add(item);
			return state == StatusItemStates.Passed;
		}

		/// <summary>
		/// The value must equal 1 or 0 exactly, and only 1 displays as YES. A value of 2 shows NO
		/// and fails against a target of true. RecommendedValue and Description stay null.
		/// </summary>
		public bool Check(String name, int value, bool targetValue) {
			Log.WriteLine("Checking '{0}', value: '{1}', targetValue: '{2}'", name, value, targetValue);
			var state = value == (targetValue ? 1 : 0) ? StatusItemStates.Passed : StatusItemStates.Insufficient;
			StatusItem item = new StatusItem {
				Name = name,
				Value = value == 1 ? "YES" : "NO",
				State = state,
			};
			StatusItems.Add(item);
			return state == StatusItemStates.Passed;
		}

		/// <summary>
		/// == compares the strings ordinally, so a null value fails unless targetValue is also
		/// null, and it displays as an empty string.
		/// </summary>
		public bool Check(String name, String value, String targetValue) {
			Log.WriteLine("Checking '{0}', value: '{1}', targetValue: '{2}'", name, value, targetValue);
			var state = value == targetValue ? StatusItemStates.Passed : StatusItemStates.Insufficient;
			StatusItem item = new StatusItem {
				Name = name,
				Value = value ?? "",
				State = state,
			};
			StatusItems.Add(item);
			return state == StatusItemStates.Passed;
		}

		public bool StatusVisible {
			get {
				return _statusVisible;
			}
			set {
				if(_statusVisible == value) return;
				_statusVisible = value;
				OnPropertyChanged("StatusVisible");
			}
		}
		public bool StatusHidden {
			get {
				return _statusHidden;
			}
			set {
				if(_statusHidden == value) return;
				_statusHidden = value;
				OnPropertyChanged("StatusHidden");
			}
		}

		/// <summary>
		/// The current state is read from the grid's Visibility, not from StatusVisible, and then
		/// flipped.
		/// </summary>
		public void ToggleSystemStatus() {
			bool currentValue = gridStatus.Visibility == Visibility.Visible;
			ToggleSystemStatus(!currentValue);
		}

		/// <summary>
		/// The window width is the sum of the grids' Width values, so both grids need explicit
		/// widths, because an unset Width is NaN. Hidden, unlike Collapsed, keeps the grid in the
		/// layout.
		/// </summary>
		public void ToggleSystemStatus(bool show) {
			if (show) {
				Width = gridLogin.Width + gridStatus.Width;
			} else {
				Width = gridLogin.Width;
			}

			gridStatus.Visibility = show ? Visibility.Visible : Visibility.Hidden;
			// After this call StatusHidden is always the inverse of StatusVisible.
			StatusVisible = show;
			StatusHidden = !show;
		}
		#endregion


		#region UI binding methods
		private void lblToggleStatus_MouseDown(object sender, MouseButtonEventArgs e) {
			ToggleSystemStatus();
		}

		/// <summary>
		/// Enter in the login box moves focus to the password box, and Enter there submits.
		/// </summary>
		private void txtLogin_KeyDown(object sender, KeyEventArgs e) {
			if (e.Key == Key.Return) {
				txtPassword.Focus();
			}
		}

		private void txtPassword_KeyDown(object sender, KeyEventArgs e) {
			if (e.Key == Key.Return) {
				Login();
			}
		}
		private void btnLogin_Click(object sender, RoutedEventArgs e) {
			Login();
		}

		/// <summary>
		/// The current window state goes into Config.loginWindow, the same entry SetupWindowConfig
		/// applies.
		/// </summary>
		private void MetroWindow_Closed(object sender, EventArgs e) {
			Config.loginWindow = WindowConfig.Create(this);
		}
		#endregion UI binding methods

		// Events
		public event PropertyChangedEventHandler PropertyChanged;

		public virtual void OnPropertyChanged(PropertyChangedEventArgs eventArgs) {
			PropertyChanged?.Invoke(this, eventArgs);
		}

		private void OnPropertyChanged(String propertyName) {
			OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
		}
	}
}
