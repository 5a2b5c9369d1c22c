/*
 * Serves as the main window and as its own data-binding source: the constructor sets DataContext
 * to itself, and most property setters raise PropertyChanged through OnPropertyChanged. Two Player
 * decks are each routed to an output device resolved from the NAudio endpoint list, while a master
 * device backs MasterVolume and MasterMute through its endpoint volume. Timers drive the
 * behaviour: a one-second clock, a thread-pool fade timer, an auto-mixer timer started and stopped
 * by the AutoMixer setter, and a project timer controlled by ProjectPlay. Startup restores
 * settings, may load a project and song lists from JSON, then may switch on sync, project play and
 * a delayed auto-mixer. Device changes re-enter RefreshAudioDevices on the UI thread.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using FFMpegCore;
using NAudio.CoreAudioApi;
using PartyMix.Audio;
using PartyMix.Common;
using PartyMix.Controls;
using PartyMix.Lyrics;
using PartyMix.Model;

namespace PartyMix;

/// <summary>
/// Main window for PartyMix application.
/// </summary>
public partial class MainWindow : Window, INotifyPropertyChanged
{
    /// <summary>
    /// Being a System.Timers.Timer, its Elapsed handler runs on a thread-pool thread rather than
    /// the UI thread, unlike the DispatcherTimer fields below.
    /// </summary>
    private System.Timers.Timer fadeTimer;
    private float fadeStep = 1f;
    private bool fadeToRight = true;
    private bool autoPlaylistChange = false;
    private bool publishedPlaylistCollectionChanged = false;
    /// <summary>
    /// The first command-line element is the program itself, so Length &gt; 1 means at least one
    /// extra argument was passed; in that case the constructor skips loading the startup project
    /// and lists.
    /// </summary>
    private bool isOpenArgs => Environment.GetCommandLineArgs().Length > 1;

    private DispatcherTimer clockTimer;
    private DispatcherTimer autoMixerTimer;
    private DispatcherTimer projectTimer;
    private VideoPlayerWindow videoPlayer = new VideoPlayerWindow(false);
    private LyricsWindow lyricsWindow = new LyricsWindow();
    private readonly LyricsProvider _lyrics = new LyricsProvider("YOUR_LYRICS_API_TOKEN");

    private MMDeviceEnumerator deviceEnumerator;
    private DeviceNotificationClient deviceNotificationClient;
    private YoutubeExplode.YoutubeClient youtubeClient;
    public Player PlayerLeft { get; set; } = new Player();
    public Player PlayerRight { get; set; } = new Player();

    private MMDevice _device;
    /// <summary>
    /// The setter also raises MasterVolume, because that getter reads the endpoint volume of
    /// whichever device is now assigned.
    /// </summary>
    public MMDevice Device
    {
        get => _device;
        set
        {
            _device = value;
            OnPropertyChanged(nameof(Device));
            OnPropertyChanged(nameof(MasterVolume));
        }
    }

    private MMDeviceCollection _mmDevices;
    public MMDeviceCollection MMDevices
    {
        get => _mmDevices;
        set
        {
            _mmDevices = value;
            OnPropertyChanged(nameof(MMDevices));
        }
    }

    private AudioDevices _myAudioDevices = new AudioDevices();
    public AudioDevices MyAudioDevices
    {
        get => _myAudioDevices;
        set
        {
            _myAudioDevices = value;
            OnPropertyChanged(nameof(MyAudioDevices));
        }
    }

    private AudioDevice _playerLeftAudioDevice;
    public AudioDevice PlayerLeftAudioDevice
    {
        get => _playerLeftAudioDevice;
        set
        {
            // Skips the rest when the incoming device has the same number and name, so
            // RefreshAudioDevices can reassign an equivalent object without switching the player's
            // output again.
            if (AudioDeviceEquals(_playerLeftAudioDevice, value))
                return;

            _playerLeftAudioDevice = value;
            OnPropertyChanged(nameof(PlayerLeftAudioDevice));
            // A null assignment is stored and announced, but the player's current output is left
            // untouched.
            if (_playerLeftAudioDevice != null)
            {
                PlayerLeft.SwitchOutputDevice(_playerLeftAudioDevice.DeviceNumber);
            }
        }
    }

    private AudioDevice _playerRightAudioDevice;
    public AudioDevice PlayerRightAudioDevice
    {
        get => _playerRightAudioDevice;
        set
        {
            // Same rule as the left deck: equal devices are ignored, and null is stored without
            // switching the player.
            if (AudioDeviceEquals(_playerRightAudioDevice, value))
                return;

            _playerRightAudioDevice = value;
            OnPropertyChanged(nameof(PlayerRightAudioDevice));
            if (_playerRightAudioDevice != null)
            {
                PlayerRight.SwitchOutputDevice(_playerRightAudioDevice.DeviceNumber);
            }
        }
    }

    private Project _currentProject = new Project();
    public Project CurrentProject
    {
        get => _currentProject;
        set
        {
            _currentProject = value;
            OnPropertyChanged(nameof(CurrentProject));

            // Remove handler first to avoid multiple subscriptions
            CurrentProject.ProjectSongList.CollectionChanged -= CurrentProject_CollectionChanged;
            // Subscribing after removal keeps the handler attached at most once to this project's
            // song list, even if the same project is assigned twice.
            CurrentProject.ProjectSongList.CollectionChanged += CurrentProject_CollectionChanged;
        }
    }

    private SongList _availableSongList = new SongList();
    public SongList AvailableSongList
    {
        get => _availableSongList;
        set
        {
            _availableSongList = value;
            OnPropertyChanged(nameof(AvailableSongList));
        }
    }

    private SongList _playlistSongList = new SongList();
    public SongList PlaylistSongList
    {
        get => _playlistSongList;
        set
        {
            _playlistSongList = value;
            OnPropertyChanged(nameof(PlaylistSongList));

            //to understand changes on songs added or deleted
            PlaylistSongList.Songs.CollectionChanged -= PlaylistSongListSongs_CollectionChanged;
            // The constructor assigns _playlistSongList to this property, so this subscription is
            // also made for the initial empty list.
            PlaylistSongList.Songs.CollectionChanged += PlaylistSongListSongs_CollectionChanged;
        }
    }

    private Song _selectedPlaylistSong;
    public Song SelectedPlaylistSong
    {
        get => _selectedPlaylistSong;
        set
        {
            _selectedPlaylistSong = value;
            OnPropertyChanged(nameof(SelectedPlaylistSong));
            //on manual sellect, select the entire group
            if (_selectGroup)
            {
                // Clear current SelectedItems and select only those matching the group
                lvwPlaylistSongs.SelectedItems.Clear();
                // With group selection on, a null or ungrouped song leaves the list view with
                // nothing selected after the clear above.
                if (value != null && value.Grouped)
                {
                    // The selection is queued at Background priority, so it runs after the current
                    // selection change has been processed, rather than being overwritten by it.
                    Dispatcher.BeginInvoke((Action)(() =>
                    {
                        // ToList snapshots the items before SelectedItems changes, and Append adds
                        // the clicked song itself; for example, GroupedCodes {B, C} selects the
                        // items coded B and C plus the song that was clicked.
                        foreach (Song oSong in lvwPlaylistSongs.Items.Cast<Song>().ToList().Where(song => value.GroupedCodes.Contains(song.Code)).ToList().Append(value))
                            lvwPlaylistSongs.SelectedItems.Add(oSong);
                    }), DispatcherPriority.Background);
                }
            }
        }
    }

    private bool _autoMixer;
    public bool AutoMixer
    {
        get => _autoMixer;
        set
        {
            _autoMixer = value;
            if (value)
            {
                //check files before start autoMixer
                if (PlaylistSongList.Songs.Any(s => !s.FileExists))
                {
                    this.ShowStatus(Icons.WarningIcon, "There are invalid songs in playlist! Please check your playlist and try again.");
                    _autoMixer = false;
                    return;
                }
                autoMixerTimer.Start();
                this.RecalculatePlayTimes(true, true);
                // This runs after the recalculation, so UpdatePlaylist sees the new play times; it
                // happens only for a published list while sync is on.
                if (PlaylistSongList.Status == BaseSongList.ListStatus.Published && SyncData)
                {
                    UpdatePlaylist();
                }
            }
            else
            {
                // Turning the auto-mixer off also stops the project timer, without changing
                // _projectPlay or ProjectPlayContent.
                if (projectTimer.IsEnabled)
                    projectTimer.Stop();
                autoMixerTimer.Stop();
            }
            OnPropertyChanged(nameof(AutoMixer));
        }
    }

    public float MasterVolume
    {
        // The endpoint scalar runs from 0 to 1 and is exposed from 0 to 100; for example, 0.35
        // reads as 35, and the getter returns 0 when there is no device.
        get => Device?.AudioEndpointVolume?.MasterVolumeLevelScalar * 100 ?? 0;
        set
        {
            if (Device?.AudioEndpointVolume == null)
                return;
            // Converts back to a scalar, so a bound value of 50 becomes 0.5.
            Device.AudioEndpointVolume.MasterVolumeLevelScalar = value / 100f;
            // Raising the volume above zero unmutes the device; setting it to 0 leaves the mute
            // state as it is.
            if (value > 0 && MasterMute)
                MasterMute = false;
            OnPropertyChanged(nameof(MasterVolume));
        }
    }

    public bool MasterMute
    {
        get => Device?.AudioEndpointVolume?.Mute ?? false;
        set 
        {
            if (Device?.AudioEndpointVolume == null)
                return;
            Device.AudioEndpointVolume.Mute = value; 
            OnPropertyChanged(nameof(MasterMute));
        }
    }

    public bool StopSongOnAutoFade { get; set; }

    private bool _selectGroup;
    public bool SelectGroup
    {
        get => _selectGroup;
        set
        {
            _selectGroup = value;
            OnPropertyChanged(nameof(SelectGroup));
        }
    }

    private bool _syncData;
    public bool SyncData
    {
        get => _syncData;
        set
        {
            // Only transitions act, so setting true twice does not start DoSyncData again.
            // DoSyncData is called before _syncData is updated, so during its synchronous part
            // SyncData still reads false.
            if (value && !_syncData)
            {
                SyncDataContent = SyncDataStatus.SyncDataOn.ToString();
                publishedPlaylistCollectionChanged = true;
                DoSyncData();
            }
            else if (!value && _syncData)
            {
                SyncDataContent = SyncDataStatus.SyncDataOff.ToString();
                // Cancels the running sync through its token source, if one exists.
                _ctsSyncData?.Cancel();
            }
            _syncData = value; 
            OnPropertyChanged(nameof(SyncData));
        }
    }

    /// <summary>
    /// The initial label matches the flag's default of false.
    /// </summary>
    private string _syncDataContent = MainWindow.SyncDataStatus.SyncDataOff.ToString();
    public string SyncDataContent
    {
        get => _syncDataContent;
        set
        {
            _syncDataContent = value; 
            OnPropertyChanged(nameof(SyncDataContent));
        }
    }

    private string _statusIcon = Icons.InfoIcon.ToString();
    public string StatusIcon
    {
        get => _statusIcon;
        set
        {
            _statusIcon = value;
            OnPropertyChanged(nameof(StatusIcon));
        }
    }

    private string _statusText = string.Empty;
    public string StatusText
    {
        get => _statusText;
        set
        {
            _statusText = value;
            OnPropertyChanged(nameof(StatusText));
        }
    }

    private string _qRcodeURL = string.Empty;
    public string QRcodeURL
    {
        get => _qRcodeURL;
        private set
        {
            _qRcodeURL = value;
            OnPropertyChanged(nameof(QRcodeURL));
        }
    }

    private bool _inProgress;
    public bool InProgress
    {
        get => _inProgress;
        set
        {
            _inProgress = value;
            OnPropertyChanged(nameof(InProgress));
        }
    }

    private string _progressText = "Please wait...";
    public string ProgressText
    {
        get => _progressText;
        set
        {
            _progressText = value;
            OnPropertyChanged(nameof(ProgressText));
        }
    }
    private int _progressValue;
    public int ProgressValue
    {
        get => _progressValue;
        set
        {
            _progressValue = value;
            OnPropertyChanged(nameof(ProgressValue));
        }
    }
    /// <summary>
    /// Each header and direction pair records the column a list view was last sorted by and its
    /// direction, starting at Ascending.
    /// </summary>
    private GridViewColumnHeader _lastHeaderAvailableClicked;
    private ListSortDirection _lastDirectionAvailable = ListSortDirection.Ascending;
    private GridViewColumnHeader _lastHeaderPlaylistClicked;
    private ListSortDirection _lastDirectionPlaylist = ListSortDirection.Ascending;
    private GridViewColumnHeader _lastHeaderProjectClicked;
    private ListSortDirection _lastDirectionProject = ListSortDirection.Ascending;

    private bool _projectPlay;
    public bool ProjectPlay
    {
        get => _projectPlay;
        set
        {
            // Reuses the SyncData status strings as the label for project play.
            if (value)
            {
                ProjectPlayContent = SyncDataStatus.SyncDataOn.ToString();
                // The playlist is cleared only when the timer is not already running, so setting
                // true again does not wipe a playlist the running project has built.
                if (!projectTimer.IsEnabled)
                {
                    PlaylistSongList.Clear();
                    projectTimer.Start();
                }
            }
            else
            {
                ProjectPlayContent = SyncDataStatus.SyncDataOff.ToString();
                if (projectTimer.IsEnabled)
                {
                    projectTimer.Stop();
                }
            }
            _projectPlay = value;
            OnPropertyChanged(nameof(ProjectPlay));
        }
    }

    private string _projectPlayContent = MainWindow.SyncDataStatus.SyncDataOff.ToString();
    public string ProjectPlayContent
    {
        get => _projectPlayContent;
        set
        {
            _projectPlayContent = value;
            OnPropertyChanged(nameof(ProjectPlayContent));
        }
    }

    /// <summary>
    /// Baseline clones are taken right after loading, and are replaced whenever a project or
    /// playlist is opened.
    /// </summary>
    private Project initialCurrentProject = new Project();
    private SongList initialPlaylistSongList = new SongList();
    private BusyIndicator _busyIndicator = new BusyIndicator();
    public BusyIndicator BusyIndicator
    {
        get => _busyIndicator;
        set
        {
            _busyIndicator = value;
            OnPropertyChanged(nameof(BusyIndicator));
        }
    }

    public event PropertyChangedEventHandler PropertyChanged;
    private void OnPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    private Point dragStartPoint;
    List<Song> itemsToDrag = new List<Song>();
    private ChannelMeteringSampleProvider leftChMeter;
    private ChannelMeteringSampleProvider rightChMeter;
    private const string Characters = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
    private readonly Random Random = new Random();
    /// <summary>
    /// Cancelled when SyncData is switched off.
    /// </summary>
    private CancellationTokenSource _ctsSyncData;
    private CancellationTokenSource cts;

    public MainWindow()
    {
        InitializeComponent();

        // The update check runs on the thread pool and is not awaited, so window construction
        // continues at once.
        _ = Task.Run(CheckForUpdateAsync);

        // DataContext is set before the properties are reassigned, so their PropertyChanged events
        // reach the new bindings.
        DataContext = this;
        // Assigning the backing fields back through their setters attaches the CollectionChanged
        // handlers for the initial playlist and project.
        PlaylistSongList = _playlistSongList;
        CurrentProject = _currentProject;

        //general settings
        WindowState = (WindowState)Properties.Settings.Default.WindowState;

        InitializeDeviceWatcher();

        // Setup a timer to update the clock every second
        clockTimer = new DispatcherTimer();
        clockTimer.Interval = TimeSpan.FromSeconds(1);
        clockTimer.Tick += ClockTimer_Tick;
        clockTimer.Start();

        PlayerLeft.PlayTimer.Tick += playerLeftTimer_Tick;
        PlayerRight.PlayTimer.Tick += playerRightTimer_Tick;

        // Initialize the fade timer
        fadeTimer = new System.Timers.Timer();
        // The interval in milliseconds is FadeTimerInSeconds divided by 0.2; for example, 10
        // seconds gives a 50 ms tick.
        fadeTimer.Interval = Properties.Settings.Default.FadeTimerInSeconds / 0.2;
        // The lambda reads StopSongOnAutoFade at each tick, so a change takes effect on the next
        // tick.
        fadeTimer.Elapsed += (sender, e) => FadeTimer_Tick(sender, e, StopSongOnAutoFade);

        autoMixerTimer = new DispatcherTimer()
        {
            Interval = TimeSpan.FromMilliseconds(500)
        };
        autoMixerTimer.Tick += AutoMixerTimer_Tick;

        projectTimer = new DispatcherTimer()
        {
            Interval = TimeSpan.FromSeconds(1)
        };
        projectTimer.Tick += ProjectTimer_Tick;
        //load settings
        LoadSettingsData();

        if (!isOpenArgs)
        {
            // Each startup file needs both its flag and an existing path; a missing file is
            // skipped without a message.
            if (Properties.Settings.Default.LoadProjectOnStartup && File.Exists(Properties.Settings.Default.ProjectOnStartup))
            {
                chkProjectMode.IsChecked = true;
                CurrentProject = ReadProjectFromJson(Properties.Settings.Default.ProjectOnStartup);
                // The clone becomes the baseline for the loaded project.
                initialCurrentProject = this.CurrentProject.Clone();
            }
            if (Properties.Settings.Default.LoadAvailableListOnStartup && File.Exists(Properties.Settings.Default.AvailableListOnStartup))
            {
                AvailableSongList = ReadListFromJson(Properties.Settings.Default.AvailableListOnStartup);
            }
            if (Properties.Settings.Default.LoadPlaylistOnStartup && File.Exists(Properties.Settings.Default.PlaylistOnStartup))
            {
                PlaylistSongList = ReadListFromJson(Properties.Settings.Default.PlaylistOnStartup);
                initialPlaylistSongList = PlaylistSongList.Clone();
                // A QR code is generated only after a playlist has actually been loaded.
                this.GetQRcode();
            }
        }
        
        //SyncData Settings
        if (Properties.Settings.Default.StartSyncDataOnStartup)
        {
            // This comes after the lists are loaded, so DoSyncData starts with the startup
            // playlist in place.
            SyncData = true;
        }
        //Project Settings
        if (Properties.Settings.Default.StartProjectPlayOnStartup && CurrentProject.ProjectSongList.Count > 0)
        {
            ProjectPlay = true;
        }
        //AutoMixer Settings
        if (Properties.Settings.Default.StartAutoMixerOnStartup)
        {
            // The delay runs off the UI thread. The setter is then invoked on the dispatcher,
            // because it starts a DispatcherTimer and changes bound state.
            _ = Task.Run(async () =>
            {
                await Task.Delay(Properties.Settings.Default.AutoMixerStartupDelay);
                Application.Current.Dispatcher.Invoke(() =>
                {
                    AutoMixer = true;
                });
            });
        }

        //global ffMpeg config
        GlobalFFOptions.Configure(new FFOptions { BinaryFolder = AppContext.BaseDirectory });

        youtubeClient = GetYouTubeClient(false);

        this.ShowStatus(Icons.InfoIcon, "PartyMix loaded! Get ready to have some fun!!!");
    }

    private void CreateFolderStructure()
    {
        // An empty setting is first filled with the current SharedData default, then copied back
        // into SharedData before the folders are created.
        if (Properties.Settings.Default.DownloadFolderPath == string.Empty)
        {
            Properties.Settings.Default.DownloadFolderPath = SharedData.DownloadFolder;
        }
        try // If you do this it saves you from checking if the save folder actually exists yourself.
        {
            SharedData.DownloadFolder = Properties.Settings.Default.DownloadFolderPath;
            // CreateDirectory does nothing for folders that already exist. If any call throws, the
            // catch below skips the folders after it.
            Directory.CreateDirectory(Properties.Settings.Default.DownloadFolderPath);
            Directory.CreateDirectory(SharedData.SongsFolder);
            Directory.CreateDirectory(SharedData.VideosFolder);
            Directory.CreateDirectory(SharedData.LyricsFolder);
            Directory.CreateDirectory(SharedData.ArtworksFolder);
            Directory.CreateDirectory(SharedData.JinglesFolder);
            Directory.CreateDirectory(SharedData.MyListsFolder);
        }
        catch (Exception)
        {
        }
    }

    public void OpenPlaylist(string filePath)
    {
        // A path that does not exist leaves the current playlist, baseline and QR code unchanged.
        if (File.Exists(filePath))
        {
            PlaylistSongList = ReadListFromJson(filePath);
            initialPlaylistSongList = PlaylistSongList.Clone();
            this.GetQRcode();
        }

    }
    public void OpenProject(string filePath)
    {
        if (File.Exists(filePath))
        {
            // The checkbox is checked before loading, the same order the constructor uses for a
            // startup project.
            chkProjectMode.IsChecked = true;
            CurrentProject = ReadProjectFromJson(filePath);
            initialCurrentProject = this.CurrentProject.Clone();
        }
    }
    public void InitializeDeviceWatcher()
    {
        try
        {
            // If creating the enumerator or registering the callback throws, the user is told and
            // an application shutdown is requested.
            deviceEnumerator = new MMDeviceEnumerator();
            deviceNotificationClient = new DeviceNotificationClient();
            deviceNotificationClient.DevicesChanged += OnAudioDevicesChanged;
            deviceEnumerator.RegisterEndpointNotificationCallback(deviceNotificationClient);
            // RefreshAudioDevices catches its own exceptions, so a failed refresh never reaches
            // the catch below.
            RefreshAudioDevices();
        }
        catch (Exception)
        {
            MessageBox.Show("No active Audio controller device could be found! PartyMix will shutdown...");
            Application.Current.Shutdown();
        }
    }

    private void OnAudioDevicesChanged(object? sender, EventArgs e)
    {
        // Invoke runs the refresh synchronously on the UI thread, because it updates bound
        // properties and the device combo box.
        Application.Current.Dispatcher.Invoke(RefreshAudioDevices);
    }

    private void RefreshAudioDevices()
    {
        try
        {
            // Get updated list of audio devices
            MMDevices = deviceEnumerator.EnumerateAudioEndPoints(DataFlow.Render, DeviceState.Active);

            // Restore selected Master device
            var selectedMaster = MMDevices.FirstOrDefault(d => d.ID == Properties.Settings.Default.MasterAudioDevice)
                                ?? deviceEnumerator.GetDefaultAudioEndpoint(DataFlow.Render, Role.Multimedia);
            var defaultID = selectedMaster.ID;
            // Queued at Background priority, so the search runs after pending higher-priority work
            // such as the binding update for the new MMDevices collection.
            Dispatcher.BeginInvoke((Action)(() =>
            {
                if (cbDevices.Items.Count > 0)
                {
                    for (int i = 0; i < cbDevices.Items.Count; i++)
                    {
                        if (cbDevices.Items[i] is MMDevice d && d.ID == defaultID)
                        {
                            cbDevices.SelectedIndex = i;
                            break;
                        }
                    }
                }
            }), DispatcherPriority.Background);

            // The previous selections are captured before LoadDevices refreshes the device list.
            var oldPlayerLeftAudioDevice = PlayerLeftAudioDevice;
            var oldPlayerRightAudioDevice = PlayerRightAudioDevice;

            // Update MyAudioDevices (your internal list for player outputs)
            MyAudioDevices.LoadDevices();

            // Try to restore device by old name → name from settings → fallback
            var resolvedPlayerLeft = MyAudioDevices.Devices.FirstOrDefault(d => d.Name == oldPlayerLeftAudioDevice?.Name)
                                ?? MyAudioDevices.Devices.FirstOrDefault(d => d.Name == Properties.Settings.Default.PlayerLeftAudioDevice);

            var resolvedPlayerRight = MyAudioDevices.Devices.FirstOrDefault(d => d.Name == oldPlayerRightAudioDevice?.Name)
                                   ?? MyAudioDevices.Devices.FirstOrDefault(d => d.Name == Properties.Settings.Default.PlayerRightAudioDevice);

            // Fallback to first available device if still not found
            PlayerLeftAudioDevice = resolvedPlayerLeft ?? MyAudioDevices.Devices.FirstOrDefault();
            PlayerRightAudioDevice = resolvedPlayerRight ?? MyAudioDevices.Devices.FirstOrDefault();
        }
        catch (Exception)
        {
        }
    }

    private bool AudioDeviceEquals(AudioDevice? a, AudioDevice? b)
    {
        // Also returns true when both are null.
        if (ReferenceEquals(a, b)) return true;
        if (a == null || b == null) return false;

        // Both fields must match; for example, the same name with numbers 1 and 2 counts as
        // different.
        return a.DeviceNumber == b.DeviceNumber && a.Name == b.Name;
    }


    #region Available List Events
    private void btnNewAvailableList_Click(object sender, RoutedEventArgs e)
    {
        // The existing list object is emptied in place rather than replaced.
        this.AvailableSongList.FullPath = string.Empty;
        this.AvailableSongList.Songs.Clear();
        // Clearing the startup path stops the next launch from reloading the old list.
        Properties.Settings.Default.AvailableListOnStartup = string.Empty;
        Properties.Settings.Default.Save();
        this.AvailableSongList.Status = BaseSongList.ListStatus.New;
    }
    private void btnOpenAvailableList_Click(object sender, RoutedEventArgs e)
    {
        // The list, startup path and Saved status are changed only when the import reports
        // success.
        if (this.ImportListFromJson(out string jsonFilePath, out SongList tempSongList))
        {
            this.AvailableSongList = tempSongList;
            Properties.Settings.Default.AvailableListOnStartup = jsonFilePath;
            Properties.Settings.Default.Save();
            // Status is set after assignment, so it applies to the newly loaded list.
            this.AvailableSongList.Status = BaseSongList.ListStatus.Saved;

            this.ShowStatus(Icons.InfoIcon, $"Available songs list loaded. Total songs into list: {this.AvailableSongList.Songs.Count}.");
        }
    }

    #endregion
}
