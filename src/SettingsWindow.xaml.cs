/*
 * Backs a settings dialog that loads the stored application Settings into its controls, lets the
 * user edit them, and writes them back only when OK is clicked. Audio devices passed to the
 * constructor are matched to stored names or IDs. Jingle slots are filled by a file picker,
 * microphone recording or a demo download, and their paths pass through notifying properties bound
 * to the XAML. The rest talks to a remote JSON API: each request wraps SharedData.ApiJsonPayload
 * with a function name, posts it with SharedData.ApiToken as Authorization, and checks a boolean
 * "status" field in the reply. Only the reload button and Enter in the password box rebuild that
 * payload from the typed credentials; the other calls use whatever payload is current. Published
 * lists can be listed, deleted, toggled active, shared, opened in a browser or downloaded into the
 * local lists folder.
 */
using Microsoft.Win32;
using NAudio.CoreAudioApi;
using NAudio.Wave;
using PartyMix.Common;
using PartyMix.Helper;
using PartyMix.Model;
using PartyMix.Properties;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Net.Mail;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;

namespace PartyMix
{
    public partial class SettingsWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Shared item source of the three player and jingle device combo boxes; ReadSettings and
        /// SaveSettings match its entries by Name.
        /// </summary>
        private AudioDevices _audioDevices;
        /// <summary>
        /// Item source of the master device combo box; unlike the other devices, entries are
        /// matched and stored by ID.
        /// </summary>
        private MMDeviceCollection _mmDevices;
        /// <summary>
        /// Replaced as a whole by GetPublishedLists rather than filled item by item, so the
        /// PublishedLists setter can notify the bound list view.
        /// </summary>
        private ObservableCollection<PublishedSongList> _publishedLists = new();
        private PublishedSongList _publishedList = new();
        /// <summary>
        /// SaveSettings reads this field directly, so a folder chosen in the dialog is persisted
        /// only when OK is clicked.
        /// </summary>
        private string _downloadFolderPath;
        /// <summary>
        /// The nine jingle fields are written back by SaveSettings straight from these fields, so a
        /// path set through a property, a picker or the reflection in GetDemoJingles is saved the
        /// same way.
        /// </summary>
        private string _jingle1Path;
        private string _jingle2Path;
        private string _jingle3Path;
        private string _jingle4Path;
        private string _jingle5Path;
        private string _jingle6Path;
        private string _jingle7Path;
        private string _jingle8Path;
        private string _jingle9Path;

        /// <summary>
        /// Non-null while a recording is in progress; btnRecordJingle_Click uses null to decide
        /// whether a click starts or stops, and the RecordingStopped handler sets it back to null.
        /// </summary>
        private WaveInEvent waveIn;

        /// <summary>
        /// Steps run in a fixed order: item sources are assigned before ReadSettings because
        /// selecting a device needs the items present, and the published lists are fetched last
        /// with whatever SharedData.ApiJsonPayload holds at that moment.
        /// </summary>
        public SettingsWindow(AudioDevices myAudioDevices, MMDeviceCollection mmDevices)
        {
            InitializeComponent();
            _audioDevices = myAudioDevices;
            _mmDevices = mmDevices;
            // Points the XAML bindings at this window, so the path properties below update their
            // bound controls through PropertyChanged.
            DataContext = this;
            cbPlayerLeftAudioDevice.ItemsSource = _audioDevices.Devices;
            cbPlayerRightAudioDevice.ItemsSource = _audioDevices.Devices;
            cbJinglesAudioDevice.ItemsSource = _audioDevices.Devices;
            cbMasterAudioDevice.ItemsSource = _mmDevices;
            ReadSettings();
            GetPublishedLists();
        }

        /// <summary>
        /// Raises a change on every assignment so the list view rebinds when GetPublishedLists
        /// swaps in a new collection.
        /// </summary>
        public ObservableCollection<PublishedSongList> PublishedLists
        {
            get => _publishedLists;
            set
            {
                _publishedLists = value;
                OnPropertyChanged(nameof(PublishedLists));
            }
        }

        public PublishedSongList PublishedList
        {
            get => _publishedList;
            set
            {
                _publishedList = value;
                OnPropertyChanged(nameof(PublishedList));
            }
        }


        /// <summary>
        /// Bound to the download folder display; btnDownloadFolderPath_Click and ReadSettings set
        /// it through this setter so the control refreshes.
        /// </summary>
        public string DownloadFolderPath
        {
            get => _downloadFolderPath;
            set
            {
                _downloadFolderPath = value;
                OnPropertyChanged(nameof(DownloadFolderPath));
            }
        }

        /// <summary>
        /// Each JingleNPath property follows the same pattern, and GetDemoJingles finds them by the
        /// exact name "Jingle{i}Path", so renaming one breaks the demo download for that slot.
        /// </summary>
        public string Jingle1Path
        {
            get => _jingle1Path;
            set
            {
                _jingle1Path = value;
                OnPropertyChanged(nameof(Jingle1Path));
            }
        }

        public string Jingle2Path
        {
            get => _jingle2Path;
            set
            {
                _jingle2Path = value;
                OnPropertyChanged(nameof(Jingle2Path));
            }
        }

        public string Jingle3Path
        {
            get => _jingle3Path;
            set
            {
                _jingle3Path = value;
                OnPropertyChanged(nameof(Jingle3Path));
            }
        }

        public string Jingle4Path
        {
            get => _jingle4Path;
            set
            {
                _jingle4Path = value;
                OnPropertyChanged(nameof(Jingle4Path));
            }
        }

        public string Jingle5Path
        {
            get => _jingle5Path;
            set
            {
                _jingle5Path = value;
                OnPropertyChanged(nameof(Jingle5Path));
            }
        }

        public string Jingle6Path
        {
            get => _jingle6Path;
            set
            {
                _jingle6Path = value;
                OnPropertyChanged(nameof(Jingle6Path));
            }
        }

        public string Jingle7Path
        {
            get => _jingle7Path;
            set
            {
                _jingle7Path = value;
                OnPropertyChanged(nameof(Jingle7Path));
            }
        }

        public string Jingle8Path
        {
            get => _jingle8Path;
            set
            {
                _jingle8Path = value;
                OnPropertyChanged(nameof(Jingle8Path));
            }
        }

        public string Jingle9Path
        {
            get => _jingle9Path;
            set
            {
                _jingle9Path = value;
                OnPropertyChanged(nameof(Jingle9Path));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged with the given name; a null handler means nothing is bound and
        /// the call does nothing.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        
        /// <summary>
        /// Each select handler keeps the existing path when the picker is cancelled, because
        /// SelectJingle then returns an empty string.
        /// </summary>
        private void btnSelectJingle1_Click(object sender, RoutedEventArgs e)
        {
            var file = SelectJingle();
            if (file != null && !string.IsNullOrEmpty(file))
            {
                Jingle1Path = file;
            }
        }

        private void btnSelectJingle2_Click(object sender, RoutedEventArgs e)
        {
            var file = SelectJingle();
            if (file != null && !string.IsNullOrEmpty(file))
            {
                Jingle2Path = file;
            }
        }

        private void btnSelectJingle3_Click(object sender, RoutedEventArgs e)
        {
            var file = SelectJingle();
            if (file != null && !string.IsNullOrEmpty(file))
            {
                Jingle3Path = file;
            }
        }

        private void btnSelectJingle4_Click(object sender, RoutedEventArgs e)
        {
            var file = SelectJingle();
            if (file != null && !string.IsNullOrEmpty(file))
            {
                Jingle4Path = file;
            }
        }

        private void btnSelectJingle5_Click(object sender, RoutedEventArgs e)
        {
            var file = SelectJingle();
            if (file != null && !string.IsNullOrEmpty(file))
            {
                Jingle5Path = file;
            }
        }

        private void btnSelectJingle6_Click(object sender, RoutedEventArgs e)
        {
            var file = SelectJingle();
            if (file != null && !string.IsNullOrEmpty(file))
            {
                Jingle6Path = file;
            }
        }

        private void btnSelectJingle7_Click(object sender, RoutedEventArgs e)
        {
            var file = SelectJingle();
            if (file != null && !string.IsNullOrEmpty(file))
            {
                Jingle7Path = file;
            }
        }

        private void btnSelectJingle8_Click(object sender, RoutedEventArgs e)
        {
            var file = SelectJingle();
            if (file != null && !string.IsNullOrEmpty(file))
            {
                Jingle8Path = file;
            }
        }

        private void btnSelectJingle9_Click(object sender, RoutedEventArgs e)
        {
            var file = SelectJingle();
            if (file != null && !string.IsNullOrEmpty(file))
            {
                Jingle9Path = file;
            }
        }

        /// <summary>
        /// Builds the filter from SharedData.SupportedAudioFiles; with extensions ".mp3" and ".wav"
        /// it becomes "Audio Files|*.mp3;*.wav|All Files|*.*". Returns the chosen path, or an empty
        /// string (never null) when the dialog is cancelled.
        /// </summary>
        private string SelectJingle()
        {
            var openFileDialog = new OpenFileDialog
            {
                Filter = $"Audio Files|{string.Join(";", SharedData.SupportedAudioFiles.Select(ext => $"*{ext}"))}|All Files|*.*",
                InitialDirectory = SharedData.JinglesFolder,
                CheckFileExists = true,
            };
            if (openFileDialog.ShowDialog() == true)
            {
                return openFileDialog.FileName;
            }
            return string.Empty;
        }

        /// <summary>
        /// Opens a WaveInEvent with its default format and a WaveFileWriter on the chosen path,
        /// which creates or overwrites that file before any audio arrives.
        /// </summary>
        private void StartRecordJingle(string jinglePath)
        {
            waveIn = new WaveInEvent();
            var writer = new WaveFileWriter(jinglePath, waveIn.WaveFormat);
            // Writes only BytesRecorded bytes, since the buffer handed over can be larger than the
            // audio captured in this block.
            waveIn.DataAvailable += (s, a) =>
            {
                writer.Write(a.Buffer, 0, a.BytesRecorded);
            };
            // Disposing the writer finishes the WAV file; clearing waveIn here is what lets the
            // next button click start a new recording.
            waveIn.RecordingStopped += (s, a) =>
            {
                writer.Dispose();
                waveIn.Dispose();
                waveIn = null;
            };
            // If starting fails, the writer is closed so the file is released, then the exception
            // goes to the caller, which disposes waveIn and reports the error.
            try
            {
                waveIn.StartRecording();
            }
            catch
            {
                writer.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Expects a recording in progress; the file and device cleanup is done by the
        /// RecordingStopped handler, not here.
        /// </summary>
        private void StopRecordJingle()
        {
            waveIn.StopRecording();
        }

        /// <summary>
        /// Acts as a start/stop toggle keyed on waveIn. The recorded file path is not written into
        /// any JingleNPath property by this code.
        /// </summary>
        private void btnRecordJingle_Click(object sender, RoutedEventArgs e)
        {
            if (waveIn == null)
            {
                // CheckFileExists is off so the user can type a new file name as the recording
                // destination.
                var openFileDialog = new OpenFileDialog
                {
                    Title = "Select destination file for your jingle",
                    InitialDirectory = SharedData.JinglesFolder,
                    CheckFileExists = false,
                    Filter = "Wave Files|*.wav"
                };
                if (openFileDialog.ShowDialog() == true)
                {
                    try
                    {
                        StartRecordJingle(openFileDialog.FileName);
                        btnRecordJingle.Content = "Stop Recording";
                    }
                    catch (Exception ex)
                    {
                        // StartRecordJingle may have created the device before failing, so it is
                        // disposed and cleared to leave the button in its start state.
                        waveIn?.Dispose();
                        waveIn = null;
                        MessageBox.Show($"Error starting recording. Error: {ex.Message}", "Error", MessageBoxButton.OK,
                            MessageBoxImage.Error);
                    }
                }
            }
            else
            {
                StopRecordJingle();
                btnRecordJingle.Content = "Record Jingle";
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            // A recording still running when the window closes is stopped, which releases the device and the file.
            waveIn?.StopRecording();
            base.OnClosed(e);
        }

        /// <summary>
        /// Closes without SaveSettings, so all edits in the dialog are dropped and the stored
        /// Settings stay as they were.
        /// </summary>
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // Handle close action
            DialogResult = false;
            Close();
        }

        /// <summary>
        /// Settings are saved before DialogResult is set, so code reacting to a true result already
        /// sees the new values.
        /// </summary>
        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            SaveSettings();
            // Handle save action
            DialogResult = true;
            Close();
        }

        /// <summary>
        /// Copies every stored Setting into its control; the password is decrypted with Cryptor and
        /// numbers are shown with ToString.
        /// </summary>
        private void ReadSettings()
        {
            tbUserName.Text = Settings.Default.LoginUsername;
            tbPassword.Password = Cryptor.Decrypt(Settings.Default.LoginPassword);
            chkLoadAvailableListOnStartup.IsChecked = Settings.Default.LoadAvailableListOnStartup;
            chkLoadPlaylistOnStartup.IsChecked = Settings.Default.LoadPlaylistOnStartup;
            chkLoadProjectOnStartup.IsChecked = Settings.Default.LoadProjectOnStartup;
            chkClearAvailableListOnLoadFromLocalFolder.IsChecked =
                Settings.Default.ClearAvailableListOnLoadFromLocalFolder;
            chkPlaySongOnPlaylistDoubleClick.IsChecked = Settings.Default.PlaySongOnPlaylistDoubleClick;
            chkStopSongOnAutoFadeButtonClick.IsChecked = Settings.Default.StopSongOnAutoFadeButtonClick;
            chkStopSongOnAutoFadePlaylistDoubleClick.IsChecked = Settings.Default.StopSongOnAutoFadePlaylistDoubleClick;
            chkStartAutoMixerOnStartup.IsChecked = Settings.Default.StartAutoMixerOnStartup;
            chkStartSyncDataOnStartup.IsChecked = Settings.Default.StartSyncDataOnStartup;
            chkStartProjectPlayOnStartup.IsChecked = Settings.Default.StartProjectPlayOnStartup;
            DownloadFolderPath = Settings.Default.DownloadFolderPath;
            chkAllowSyncWithUnpublishedPlaylist.IsChecked = Settings.Default.AllowSyncWithUnpublishedPlaylist;
            tbFadeTimerInSeconds.Text = Settings.Default.FadeTimerInSeconds.ToString();
            tbAutoMixerPeriodInSeconds.Text = Settings.Default.AutoMixerPeriodInSeconds.ToString();
            tbAutoMixerStartupDelay.Text = Settings.Default.AutoMixerStartupDelay.ToString();
            cbStartingSongWhenAutoMixerStart.SelectedIndex = Settings.Default.StartingSongWhenAutoMixerStart;
            tbSyncDataPeriod.Text = Settings.Default.SyncDataPeriod.ToString();
            chkRemoveSongFromPlaylistAfterPlayed.IsChecked = Settings.Default.RemoveSongFromPlaylistAfterPlayed;
            chkShowToolTip.IsChecked = Settings.Default.ShowToolTip;
            chkShowWaveformTimeline.IsChecked = Settings.Default.ShowWaveformTimeline;
            chkShowCoverArt.IsChecked = Settings.Default.ShowCoverArt;
            chkShowVuMeter.IsChecked = Settings.Default.ShowVuMeter;
            tbMaxSearchResults.Text = Settings.Default.MaxSearchResults.ToString();
            Jingle1Path = Settings.Default.Jingle1Path;
            Jingle2Path = Settings.Default.Jingle2Path;
            Jingle3Path = Settings.Default.Jingle3Path;
            Jingle4Path = Settings.Default.Jingle4Path;
            Jingle5Path = Settings.Default.Jingle5Path;
            Jingle6Path = Settings.Default.Jingle6Path;
            Jingle7Path = Settings.Default.Jingle7Path;
            Jingle8Path = Settings.Default.Jingle8Path;
            Jingle9Path = Settings.Default.Jingle9Path;
            // Each device combo falls back to the first device when the stored name is not in the
            // list; for example a stored name no longer present selects Devices[0], and an empty
            // list leaves the selection null.
            cbPlayerLeftAudioDevice.SelectedItem =
                _audioDevices.Devices.FirstOrDefault(d => d.Name == Settings.Default.PlayerLeftAudioDevice) ??
                _audioDevices.Devices.FirstOrDefault();
            cbPlayerRightAudioDevice.SelectedItem =
                _audioDevices.Devices.FirstOrDefault(d => d.Name == Settings.Default.PlayerRightAudioDevice) ??
                _audioDevices.Devices.FirstOrDefault();
            cbJinglesAudioDevice.SelectedItem =
                _audioDevices.Devices.FirstOrDefault(d => d.Name == Settings.Default.JinglesAudioDevice) ??
                _audioDevices.Devices.FirstOrDefault();
            // A stored master ID that is not found falls back to the system default render
            // endpoint for the multimedia role.
            var defaultMasterAudioDevice =
                _mmDevices.FirstOrDefault(d => d.ID == Settings.Default.MasterAudioDevice) ??
                GetDefaultMasterAudioDevice();
            var defaultID = defaultMasterAudioDevice.ID;
            // Selection is deferred at Background priority so it runs after the combo box has
            // generated its items, and it compares IDs because the fallback device object from a
            // new enumerator is not one of the collection's items.
            Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (cbMasterAudioDevice.Items.Count > 0)
                    {
                        for (int i = 0; i < cbMasterAudioDevice.Items.Count; i++)
                        {
                            var device = cbMasterAudioDevice.Items[i] as MMDevice;
                            if (device != null && device.ID == defaultID)
                            {
                                cbMasterAudioDevice.SelectedIndex = i;
                                break; // Exit the loop once found
                            }
                        }
                    }
                }),
                System.Windows.Threading.DispatcherPriority.Background);
        }

        /// <summary>
        /// Asks a new MMDeviceEnumerator for the default render endpoint with the Multimedia role;
        /// the enumerator is disposed once the device is returned.
        /// </summary>
        private MMDevice GetDefaultMasterAudioDevice()
        {
            using (var enumerator = new MMDeviceEnumerator())
            {
                return enumerator.GetDefaultAudioEndpoint(DataFlow.Render, Role.Multimedia);
            }
        }

        /// <summary>
        /// Writes every control back into Settings and saves them. Unchecked or indeterminate check
        /// boxes map to false, except PlaySongOnPlaylistDoubleClick and ShowToolTip, which default
        /// to true when IsChecked is null.
        /// </summary>
        private void SaveSettings()
        {
            Settings.Default.LoginUsername = tbUserName.Text;
            Settings.Default.LoginPassword = Cryptor.Encrypt(tbPassword.Password);
            Settings.Default.LoadAvailableListOnStartup = chkLoadAvailableListOnStartup.IsChecked ?? false;
            Settings.Default.LoadPlaylistOnStartup = chkLoadPlaylistOnStartup.IsChecked ?? false;
            Settings.Default.LoadProjectOnStartup = chkLoadProjectOnStartup.IsChecked ?? false;
            Settings.Default.ClearAvailableListOnLoadFromLocalFolder =
                chkClearAvailableListOnLoadFromLocalFolder.IsChecked ?? false;
            Settings.Default.PlaySongOnPlaylistDoubleClick = chkPlaySongOnPlaylistDoubleClick.IsChecked ?? true;
            Settings.Default.StopSongOnAutoFadeButtonClick = chkStopSongOnAutoFadeButtonClick.IsChecked ?? false;
            Settings.Default.StopSongOnAutoFadePlaylistDoubleClick =
                chkStopSongOnAutoFadePlaylistDoubleClick.IsChecked ?? false;
            Settings.Default.StartAutoMixerOnStartup = chkStartAutoMixerOnStartup.IsChecked ?? false;
            Settings.Default.StartSyncDataOnStartup = chkStartSyncDataOnStartup.IsChecked ?? false;
            Settings.Default.StartProjectPlayOnStartup = chkStartProjectPlayOnStartup.IsChecked ?? false;
            Settings.Default.DownloadFolderPath = _downloadFolderPath;
            Settings.Default.AllowSyncWithUnpublishedPlaylist = chkAllowSyncWithUnpublishedPlaylist.IsChecked ?? false;
            // Unparseable text stores a fixed fallback rather than failing: for example "abc"
            // gives 3 here, -5 for the auto-mixer period, 5000 for the startup delay and sync
            // period, and 100 for max search results; "7" is stored as 7.
            Settings.Default.FadeTimerInSeconds = Int32.TryParse(tbFadeTimerInSeconds.Text, out var fadeTimerInSeconds)
                ? fadeTimerInSeconds
                : 3;
            Settings.Default.AutoMixerPeriodInSeconds = Int32.TryParse(tbAutoMixerPeriodInSeconds.Text,
                out var autoMixerPeriodInSeconds)
                ? autoMixerPeriodInSeconds
                : -5;
            Settings.Default.AutoMixerStartupDelay =
                Int32.TryParse(tbAutoMixerStartupDelay.Text, out var autoMixerStartupDelay)
                    ? autoMixerStartupDelay
                    : 5000;
            Settings.Default.StartingSongWhenAutoMixerStart = cbStartingSongWhenAutoMixerStart.SelectedIndex;
            Settings.Default.SyncDataPeriod =
                Int32.TryParse(tbSyncDataPeriod.Text, out var syncDataPeriod) ? syncDataPeriod : 5000;
            Settings.Default.RemoveSongFromPlaylistAfterPlayed =
                chkRemoveSongFromPlaylistAfterPlayed.IsChecked ?? false;
            Settings.Default.ShowToolTip = chkShowToolTip.IsChecked ?? true;
            Settings.Default.ShowWaveformTimeline = chkShowWaveformTimeline.IsChecked ?? false;
            Settings.Default.ShowCoverArt = chkShowCoverArt.IsChecked ?? false;
            Settings.Default.ShowVuMeter = chkShowVuMeter.IsChecked ?? false;
            Settings.Default.MaxSearchResults =
                Int32.TryParse(tbMaxSearchResults.Text, out var maxSearchResults) ? maxSearchResults : 100;
            Settings.Default.Jingle1Path = _jingle1Path;
            Settings.Default.Jingle2Path = _jingle2Path;
            Settings.Default.Jingle3Path = _jingle3Path;
            Settings.Default.Jingle4Path = _jingle4Path;
            Settings.Default.Jingle5Path = _jingle5Path;
            Settings.Default.Jingle6Path = _jingle6Path;
            Settings.Default.Jingle7Path = _jingle7Path;
            Settings.Default.Jingle8Path = _jingle8Path;
            Settings.Default.Jingle9Path = _jingle9Path;
            // The casts assume each combo box has a selection, which ReadSettings sets whenever
            // the device lists are not empty.
            Settings.Default.PlayerLeftAudioDevice = ((AudioDevice)cbPlayerLeftAudioDevice.SelectedItem).Name;
            Settings.Default.PlayerRightAudioDevice = ((AudioDevice)cbPlayerRightAudioDevice.SelectedItem).Name;
            Settings.Default.JinglesAudioDevice = ((AudioDevice)cbJinglesAudioDevice.SelectedItem).Name;
            Settings.Default.MasterAudioDevice = ((MMDevice)cbMasterAudioDevice.SelectedItem).ID;
            // Persists all assigned values in one step; nothing reaches disk before this call.
            Settings.Default.Save();
        }

        /// <summary>
        /// Rejects a typed chunk unless it consists only of digits, so "12" passes while "-" or "."
        /// is blocked; it checks only the new input, not the resulting text.
        /// </summary>
        private void PositiveNumbersOnly(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !PositiveDigitsAllowed(e.Text);
        }

        private bool PositiveDigitsAllowed(string text)
        {
            Regex regex = new Regex("^[0-9]+$");
            return regex.IsMatch(text);
        }

        /// <summary>
        /// Checks the text as it would look after inserting the input at the caret, which allows
        /// one leading minus: typing "-" before "5" gives "-5" and is allowed, typing it after
        /// gives "5-" and is blocked.
        /// </summary>
        private void NumbersOnly(object sender, TextCompositionEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            string newText = textBox.Text.Insert(textBox.SelectionStart, e.Text);
            Regex regex = new Regex("^-?[0-9]*$");
            e.Handled = !regex.IsMatch(newText);
        }

        /// <summary>
        /// Opens SharedData.RegisterURL through the shell so the default browser handles it, and
        /// marks the event handled so the hyperlink does no navigation of its own.
        /// </summary>
        private void LinkRegister_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Open the URL in the default web browser
            Process.Start(new ProcessStartInfo(SharedData.RegisterURL) { UseShellExecute = true });
            e.Handled = true;
        }

        /// <summary>
        /// Clears the shown lists at once, then posts the request on a thread pool task without
        /// awaiting it. The body is the payload fields plus the function name in braces, e.g.
        /// {"username":"a","password":"b","function":"get_published_lists"}. A failed status code
        /// or a false status leaves the list empty.
        /// </summary>
        private void GetPublishedLists()
        {
            PublishedLists?.Clear();
            Task.Run(async () =>
            {
                string jsonContent = "{" + SharedData.ApiJsonPayload + "," +
                                     "\"function\":\"get_published_lists\"}";
                using (var httpClient = new HttpClient())
                {
                    httpClient.DefaultRequestHeaders.Add("Authorization", SharedData.ApiToken);
                    var content = new StringContent(jsonContent, Encoding.UTF8, "application/json");
                    var response = await httpClient.PostAsync(SharedData.ApiURL, content);
                    if (response.IsSuccessStatusCode)
                    {
                        string result = await response.Content.ReadAsStringAsync();
                        JsonElement jsonObj = JsonSerializer.Deserialize<JsonElement>(result);
                        if (jsonObj.GetProperty("status").GetBoolean())
                        {
                            // The "lists" element is turned back into JSON text and deserialized
                            // again into PublishedSongList objects.
                            List<PublishedSongList> lists = JsonSerializer.Deserialize<List<PublishedSongList>>(
                                jsonObj.GetProperty("lists").ToString());
                            if (lists != null)
                            {
                                // Assigned through the property so PropertyChanged fires and the
                                // list view picks up the new collection.
                                PublishedLists = new ObservableCollection<PublishedSongList>(lists);
                            }
                        }
                    }
                }
            });
        }
        
        /// <summary>
        /// The id is added without quotes, so an id of "42" becomes "playlist_id":42 in the body.
        /// The caller returns before the request ends; on success the lists are fetched again, and
        /// exceptions are shown in a message box.
        /// </summary>
        private async void DeletePublishedList(string listId)
        {
            string jsonContent = "{" + SharedData.ApiJsonPayload + "," + "\"function\":" +
                                 "\"delete_published_list\"," + "\"playlist_id\":" + listId +
                                 "}";
            try
            {
                using (var httpClient = new HttpClient())
                {
                    httpClient.DefaultRequestHeaders.Add("Authorization", SharedData.ApiToken);
                    var content = new StringContent(jsonContent, Encoding.UTF8, "application/json");
                    var response = await httpClient.PostAsync(SharedData.ApiURL, content);
                    if (response.IsSuccessStatusCode)
                    {
                        string result = await response.Content.ReadAsStringAsync();
                        JsonElement jsonObj = JsonSerializer.Deserialize<JsonElement>(result);
                        if (jsonObj.GetProperty("status").GetBoolean())
                        {
                            // Handle successful deletion
                            GetPublishedLists(); // Refresh the list after deletion
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error deleting the playlist. Error: {ex.Message}", "Error", MessageBoxButton.OK,
                    MessageBoxImage.Error);
            }
        }
        
        /// <summary>
        /// The payload is rebuilt from the text boxes first so the reload uses the credentials
        /// currently typed in.
        /// </summary>
        private void btnReloadPublishedLists_Click(object sender, RoutedEventArgs e)
        {
            CorrectPayloadWithSettingsData();
            GetPublishedLists();
        }

        private void CorrectPayloadWithSettingsData()
        {
            SharedData.ApiJsonPayload = "\"username\":\"###USER###\",\"password\":\"###PASS###\"";
            SharedData.ApiJsonPayload = SharedData.ApiJsonPayload.Replace("###USER###", JsonEncodedText.Encode(tbUserName.Text).ToString());
            SharedData.ApiJsonPayload = SharedData.ApiJsonPayload.Replace("###PASS###", JsonEncodedText.Encode(tbPassword.Password).ToString());
        }
        /// <summary>
        /// Deletes only after the user confirms with Yes; without a selection the click does
        /// nothing.
        /// </summary>
        private void btnDeletePublishedList_Click(object sender, RoutedEventArgs e)
        {
            if (lvwPublishedLists.SelectedItem != null)
            {
                var selectedList = (PublishedSongList)lvwPublishedLists.SelectedItem;
                var result = MessageBox.Show($"Are you sure you want to delete playlist: {selectedList.Name}?",
                    "Confirm delete", MessageBoxButton.YesNo, MessageBoxImage.Warning);
                if (result == MessageBoxResult.Yes)
                {
                    DeletePublishedList(selectedList.Id);
                }
            }
        }

        /// <summary>
        /// Lists with Consumer credentials are refused. Inactive lists become Active, and every
        /// other status becomes Inactive.
        /// </summary>
        private void btnActivatePublishedList_Click(object sender, RoutedEventArgs e)
        {
            if (lvwPublishedLists.SelectedItem != null)
            {
                var selectedList = (PublishedSongList)lvwPublishedLists.SelectedItem;
                if (selectedList.Credentials == PublishedSongList.Credential.Consumer)
                {
                    MessageBox.Show($"You cannot change the status of a playlist you don't own.", "Action not allowed", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                var action = selectedList.DBstatus == PublishedSongList.DBStatus.Inactive ? "activate" : "deactivate";
                var result = MessageBox.Show($"Are you sure you want to {action} playlist: {selectedList.Name}?",
                    "Confirm action", MessageBoxButton.YesNo, MessageBoxImage.Question);
                if (result == MessageBoxResult.Yes)
                {
                    // The enum is cast to int because ChangeStatusPublishedList places the value
                    // in the JSON body as a bare number.
                    var newDBstatus = selectedList.DBstatus == PublishedSongList.DBStatus.Inactive
                        ? (int)PublishedSongList.DBStatus.Active
                        : (int)PublishedSongList.DBStatus.Inactive;
                    ChangeStatusPublishedList(selectedList.Id, newDBstatus);
                }
            }
        }

        /// <summary>
        /// Both the id and the status go into the body unquoted. On a true status the lists are
        /// reloaded; exceptions are shown in a message box.
        /// </summary>
        private async void ChangeStatusPublishedList(string id, int dBstatus)
        {
            string jsonContent = "{" + SharedData.ApiJsonPayload + "," + "\"function\":" +
                                 "\"change_status_published_list\"," + "\"playlist_id\":" + id + "," + "\"status\":" +
                                 dBstatus+
                                 "}";
            try
            {
                using (var httpClient = new HttpClient())
                {
                    httpClient.DefaultRequestHeaders.Add("Authorization", SharedData.ApiToken);
                    var content = new StringContent(jsonContent, Encoding.UTF8, "application/json");
                    var response = await httpClient.PostAsync(SharedData.ApiURL, content);
                    if (response.IsSuccessStatusCode)
                    {
                        string result = await response.Content.ReadAsStringAsync();
                        JsonElement jsonObj = JsonSerializer.Deserialize<JsonElement>(result);
                        if (jsonObj.GetProperty("status").GetBoolean())
                        {
                            GetPublishedLists(); // Refresh the list after status change
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error changing the playlist status. Error: {ex.Message}", "Error", MessageBoxButton.OK,
                    MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Opens SharedData.PlaylistURL followed by the selected list's Code through the shell.
        /// </summary>
        private void btnNavigatePublishedList_Click(object sender, RoutedEventArgs e)
        {
            if (lvwPublishedLists.SelectedItem == null)
            {
                return;
            }

            Process.Start(new ProcessStartInfo
            {
                FileName = SharedData.PlaylistURL + ((PublishedSongList)lvwPublishedLists.SelectedItem).Code,
                UseShellExecute = true
            });
        }

        /// <summary>
        /// The local file is named after the list plus ".pml" inside SharedData.MyListsFolder. A
        /// name that would resolve outside that folder is refused, and an existing file is never
        /// overwritten.
        /// </summary>
        private void btnDownloadPublishedList_Click(object sender, RoutedEventArgs e)
        {
            var selectedList = (PublishedSongList)lvwPublishedLists.SelectedItem;
            if (selectedList == null)
            {
                return;
            }

            var filePath = Path.Combine(SharedData.MyListsFolder, selectedList.Name + ".pml");
            if (!IsInsideFolder(SharedData.MyListsFolder, filePath))
            {
                MessageBox.Show(
                    $"The playlist name '{selectedList.Name}' cannot be used as a file name in your local playlists folder.",
                    "Invalid playlist name", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            if (File.Exists(filePath))
            {
                MessageBox.Show(
                    $"The playlist '{selectedList.Name}' already exists in your local playlists folder. Please check your playlists folder or delete the existing file to download it again.",
                    "Playlist already exists", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            DownloadPublishedList(selectedList, filePath);
        }

        /// <summary>
        /// Resolves both paths to absolute form and looks at the relative path between them. With
        /// folder C:\Lists, "C:\Lists\Party.pml" gives "Party.pml" and passes, while
        /// "C:\Lists\..\x.pml" gives "..\x.pml" and fails. A rooted result (another drive) or "."
        /// (the folder itself) also fails, and an empty folder means the current directory.
        /// </summary>
        private static bool IsInsideFolder(string folder, string path)
        {
            var baseFull = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder);
            var relative = Path.GetRelativePath(baseFull, Path.GetFullPath(path));
            return relative != "." && relative != ".." && !Path.IsPathRooted(relative) &&
                   !relative.StartsWith(".." + Path.DirectorySeparatorChar) &&
                   !relative.StartsWith(".." + Path.AltDirectorySeparatorChar);
        }

        /// <summary>
        /// Fetches the songs of a list and writes it as JSON to the given path. The
        /// PublishedSongList object is the one selected in the list view, so the changes made here
        /// also apply to that item.
        /// </summary>
        private async void DownloadPublishedList(PublishedSongList list, string path)
        {
            string jsonContent = "{" + SharedData.ApiJsonPayload + "," +
                                 "\"function\":\"get_list_songs\"," + "\"playlist_id\":" + list.Id + "}";
            try
            {
                using (var httpClient = new HttpClient())
                {
                    httpClient.DefaultRequestHeaders.Add("Authorization", SharedData.ApiToken);
                    var content = new StringContent(jsonContent, Encoding.UTF8, "application/json");
                    var response = await httpClient.PostAsync(SharedData.ApiURL, content);
                    if (response.IsSuccessStatusCode)
                    {
                        string result = await response.Content.ReadAsStringAsync();
                        JsonElement jsonObj = JsonSerializer.Deserialize<JsonElement>(result);
                        if (jsonObj.GetProperty("status").GetBoolean())
                        {
                            List<Song> songs = JsonSerializer.Deserialize<List<Song>>(jsonObj.GetProperty("songs")
                                .ToString());
                            // The id is copied first because Consumer lists have their Id and Code
                            // cleared before saving, and the original id is still needed for the
                            // server-side delete below.
                            var publishedListId = list.Id;
                            if(list.Credentials == PublishedSongList.Credential.Consumer)
                            {
                                list.Id = string.Empty;
                                list.Code = string.Empty;
                            }
                            list.FullPath = path;
                            list.Songs = new ObservableCollection<Song>(songs);
                            list.Status = BaseSongList.ListStatus.Saved;
                            // Only songs whose Code is exactly 11 characters get a FilePath built
                            // from SharedData.YoutubeVideoURL plus the code; the rest keep the
                            // FilePath from the server.
                            foreach (Song selectedSong in list.Songs)
                            {
                                if (selectedSong.Code.Length==11)
                                {
                                    selectedSong.FilePath = SharedData.YoutubeVideoURL + selectedSong.Code;
                                }
                            }
                            // Serialized with SongList as the type argument and written over the
                            // path checked by btnDownloadPublishedList_Click.
                            var json = JsonSerializer.Serialize<SongList>(list);
                            File.WriteAllText(list.FullPath, json);
                            // The server copy of a Consumer list is deleted only after the local
                            // file has been written; the delete is not awaited, so the success
                            // message can appear before it finishes.
                            if (list.Credentials == PublishedSongList.Credential.Consumer)
                            {
                                DeletePublishedList(publishedListId); // Delete the list from the API after downloading
                            }
                            MessageBox.Show("Playlist downloaded successfully!", "Success",
                                MessageBoxButton.OK, MessageBoxImage.Information);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error downloading the playlist. Error: {ex.Message}", "Error", MessageBoxButton.OK,
                    MessageBoxImage.Error);
            }
        }

        private bool IsValidEmail(string email)
        {
            try
            {
                var addr = new MailAddress(email);
                return addr.Address == email;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Lists with Consumer credentials cannot be shared. A cancelled input box returns an empty
        /// string, and both that and an invalid address end the click without a message.
        /// </summary>
        private void btnSharePublishedList_Click(object sender, RoutedEventArgs e)
        {
            var selectedList = (PublishedSongList)lvwPublishedLists.SelectedItem;
            if (selectedList == null)
            {
                return;
            }

            if (selectedList.Credentials == PublishedSongList.Credential.Consumer)
            {
                MessageBox.Show($"You cannot share a playlist you don't own.", "Action not allowed", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            var email = Microsoft.VisualBasic.Interaction.InputBox("User email:",
                "Share your list with another registered user", string.Empty);
            if (email != string.Empty && IsValidEmail(email))
            {
                SharePublishedList(selectedList, email);
            }
        }

        /// <summary>
        /// The email is placed between quotes while the id stays a bare number. Unlike the other
        /// API calls, a false status is reported to the user instead of being ignored.
        /// </summary>
        private async void SharePublishedList(PublishedSongList list, string email)
        {
            string jsonContent = "{" + SharedData.ApiJsonPayload + "," +
                                 "\"function\":\"share_published_list\"," + "\"playlist_id\":" + list.Id + "," +
                                 "\"email\":\"" + email + "\"}";
            try
            {
                using (var httpClient = new HttpClient())
                {
                    httpClient.DefaultRequestHeaders.Add("Authorization", SharedData.ApiToken);
                    var content = new StringContent(jsonContent, Encoding.UTF8, "application/json");
                    var response = await httpClient.PostAsync(SharedData.ApiURL, content);
                    if (response.IsSuccessStatusCode)
                    {
                        string result = await response.Content.ReadAsStringAsync();
                        JsonElement jsonObj = JsonSerializer.Deserialize<JsonElement>(result);
                        if (jsonObj.GetProperty("status").GetBoolean())
                        {
                            MessageBox.Show($"Playlist {list.Name} shared successfully with {email}!", "Success",
                                MessageBoxButton.OK, MessageBoxImage.Information);
                        }
                        else
                        {
                            MessageBox.Show($"Failed to share playlist {list.Name} with {email}. Please check email.",
                                "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error sharing the playlist. Error: {ex.Message}", "Error", MessageBoxButton.OK,
                    MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Goes through slots 1 to 9 in order, downloading jingleN.mp3 into
        /// SharedData.JinglesFolder only when the file is missing. Each slot's property is set by
        /// name through reflection so PropertyChanged fires; a failed download stops the loop,
        /// while slots already done keep their new paths.
        /// </summary>
        private async Task GetDemoJingles()
        {
            for (int i = 1; i <= 9; i++)
            {
                string fileName = $"jingle{i}.mp3";
                string demoJinglePath = Path.Combine(SharedData.JinglesFolder, fileName);
                if (!File.Exists(demoJinglePath))
                {
                    var url = $"{SharedData.JinglesURL}/{fileName}";
                    await DownloadFileAsync(url, demoJinglePath);
                }
                var property = GetType().GetProperty($"Jingle{i}Path");
                if (property != null && property.CanWrite)
                {
                    property.SetValue(this, demoJinglePath);
                }
            }
        }

        /// <summary>
        /// ResponseHeadersRead lets the body be copied to disk as a stream instead of being
        /// buffered first. EnsureSuccessStatusCode throws on a non-success status, and
        /// FileMode.Create overwrites any file already at the destination.
        /// </summary>
        private async Task DownloadFileAsync(string url, string destinationPath)
        {
            try
            {
                using (var httpClient = new HttpClient())
                using (var response = await httpClient.GetAsync(url, HttpCompletionOption.ResponseHeadersRead))
                {
                    response.EnsureSuccessStatusCode();
                    using (var stream = await response.Content.ReadAsStreamAsync())
                    using (var fileStream = new FileStream(destinationPath, FileMode.Create, FileAccess.Write,
                               FileShare.None))
                    {
                        await stream.CopyToAsync(fileStream);
                    }
                }
            }
            catch
            {
                // A download that failed partway leaves no partial file behind.
                File.Delete(destinationPath);
                // Rethrows so GetDemoJingles stops and btnGetDemoJingles_Click can show the error.
                throw;
            }
        }


        /// <summary>
        /// Being async void, the handler catches everything itself, since an exception escaping it
        /// could not be caught by any caller.
        /// </summary>
        private async void btnGetDemoJingles_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                await GetDemoJingles();
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error downloading demo jingles. Error: {ex.Message}", "Error", MessageBoxButton.OK,
                    MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Enter in the password box does the same as the reload button: rebuild the payload from
        /// the typed credentials, then fetch the lists.
        /// </summary>
        private void tbPassword_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                CorrectPayloadWithSettingsData();
                GetPublishedLists();
            }
        }

        /// <summary>
        /// The dialog opens at the current folder; an empty result leaves the path unchanged, and a
        /// new path is stored only when OK is clicked.
        /// </summary>
        private void btnDownloadFolderPath_Click(object sender, RoutedEventArgs e)
        {
            var folderDialog = new OpenFolderDialog();
            folderDialog.InitialDirectory = _downloadFolderPath;
            if (folderDialog.ShowDialog() == true)
            {
                if (!string.IsNullOrEmpty(folderDialog.FolderName))
                {
                    DownloadFolderPath = folderDialog.FolderName;
                }
            }
        }
    }
}
