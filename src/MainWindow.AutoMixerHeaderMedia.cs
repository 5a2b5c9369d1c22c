/*
 * Drives the timer-based auto mixer and the supporting media features of the main window. A timer
 * tick starts playback on the left player, then crossfades to the idle player once the current
 * song passes a configured position. A second timer swaps in the playlist scheduled for the
 * current time. The shared playlist, both players and the status bar tie these paths together.
 * Lyrics, cover art, waveform drawing, VU meter levels and YouTube search results are fetched or
 * computed on demand and cached as files under the shared data folders where that applies. All UI
 * updates from background work go through the dispatcher.
 */
using NAudio.Wave;
using PartyMix.Audio;
using PartyMix.Common;
using PartyMix.Helper;
using PartyMix.Model;
using PartyMix.Properties;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using YoutubeExplode;
using YoutubeExplode.Common;

namespace PartyMix
{
    public partial class MainWindow : Window, INotifyPropertyChanged
    {
        #region Private Methods

        /// <summary>
        /// Returns cached lyrics when a file exists, otherwise asks the lyrics service and caches a
        /// non-empty answer. An empty answer shows a warning and returns an empty string without
        /// writing a file, so later calls query the service again.
        /// </summary>
        private async Task<string> GetLyrics(string artist, string title)
        {
            // The cache name goes through CleanFileName, so "AC/DC" and "Back In Black" become "AC
            // DC-Back In Black.txt", because the slash is replaced by a space.
            string lyricsPath = Path.Combine(SharedData.LyricsFolder, CleanFileName($"{artist}-{title}") + ".txt");

            if (File.Exists(lyricsPath))
            {
                return File.ReadAllText(lyricsPath);
            }

            string lyrics = await _lyrics.GetLyricsAsync(artist, title);
            if (String.IsNullOrEmpty(lyrics))
            {
                ShowStatus(Icons.WarningIcon, $"Lyrics '{artist} - {title}' not found.");
                return string.Empty;

            }
            await File.WriteAllTextAsync(lyricsPath, lyrics);

            return lyrics;
        }

        /// <summary>
        /// On each tick the checks run in a fixed order: a due alarm, then a fresh start when both
        /// players are idle, then the crossfade check on whichever player is playing. The first
        /// branch that acts returns.
        /// </summary>
        private void AutoMixerTimer_Tick(object? sender, EventArgs e)
        {
            // Find the first song that has Alarm set and time is reached
            var alarmedSong = PlaylistSongList.Songs
                .FirstOrDefault(s => s.Alarmed && s.PlayTime != DateTime.MinValue
                                     && s.PlayTime <= DateTime.Now);

            // The alarm flag is cleared before skipping, so a song whose time has passed triggers
            // only one skip rather than one on every tick.
            if (alarmedSong != null)
            {
                alarmedSong.Alarmed = false;
                AutoMixerSkipNext();
                return;
            }

            // Start autoMixer to play songs from list
            if (lvwPlaylistSongs.Items.Count > 0 && PlayerLeft.OutputDevice.PlaybackState != PlaybackState.Playing
                                                 && PlayerRight.OutputDevice.PlaybackState != PlaybackState.Playing)
            {
                // Reached only when the playlist has items and neither player is playing. The
                // starting song comes from the settings, and the first item is used when nothing
                // is selected or the setting has an unknown value.
                Song song;
                switch (Settings.Default.StartingSongWhenAutoMixerStart)
                {
                    case (int)StartingSongWhenAutoMixerStart.SelectedSong:
                        song = lvwPlaylistSongs.SelectedIndex > -1 ? (Song)lvwPlaylistSongs.SelectedItem : (Song)lvwPlaylistSongs.Items[0];
                        break;
                    case (int)StartingSongWhenAutoMixerStart.FirstSong:
                        song = (Song)lvwPlaylistSongs.Items[0];
                        break;
                    default:
                        song = (Song)lvwPlaylistSongs.Items[0];
                        break;
                }

                // A paused player is resumed instead of starting the chosen song, so pausing while
                // the mixer runs does not restart the list.
                if (PlayerLeft.OutputDevice.PlaybackState == PlaybackState.Paused ||
                    PlayerRight.OutputDevice.PlaybackState == PlaybackState.Paused)
                {
                    ContinuePlaySong();
                    return;
                }
                sliderVolumeMixer.Value = 100.0;
                LoadSong(song, PlayerLeft);
                PlaySong(PlayerLeft);
                SetPlayedSong(song.Code, SongPlayedAction.Started);
                return;
            }

            // Check every player on current song playing to play next song over fade transition
            if (PlayerLeft.CurrentSong?.Status == Song.SongStatus.Playing)
            {
                // A positive period means "seconds into the song": with 60, the next song starts
                // on the other player once the current one reaches 60 seconds.
                if (Settings.Default.AutoMixerPeriodInSeconds > 0)
                {
                    if (PlayerLeft.CurrentPosition >= Settings.Default.AutoMixerPeriodInSeconds &&
                        PlayerRight.OutputDevice.PlaybackState != PlaybackState.Playing)
                            AutoPlayNextSong(PlayerLeft.CurrentSong, PlayerRight, false, true);
                }
                else
                {
                    // A zero or negative period counts back from the end: with MaxPosition 240 and
                    // a period of -10, the crossfade starts at 230, and with 0 it starts at the
                    // very end.
                    if (PlayerLeft.CurrentPosition >= (PlayerLeft.MaxPosition + Settings.Default.AutoMixerPeriodInSeconds) &&
                        PlayerRight.OutputDevice.PlaybackState != PlaybackState.Playing)
                            AutoPlayNextSong(PlayerLeft.CurrentSong, PlayerRight, false, true);
                }
            }
            else if (PlayerRight.CurrentSong?.Status == Song.SongStatus.Playing)
            {
                // Mirrors the left-player branch with the players swapped and the fade direction
                // reversed.
                if (Settings.Default.AutoMixerPeriodInSeconds > 0)
                {
                    if (PlayerRight.CurrentPosition >= Settings.Default.AutoMixerPeriodInSeconds &&
                        PlayerLeft.OutputDevice.PlaybackState != PlaybackState.Playing)
                        AutoPlayNextSong(PlayerRight.CurrentSong, PlayerLeft, true, true);
                }
                else
                {
                    if (PlayerRight.CurrentPosition >= (PlayerRight.MaxPosition + Settings.Default.AutoMixerPeriodInSeconds) &&
                        PlayerLeft.OutputDevice.PlaybackState != PlaybackState.Playing)
                        AutoPlayNextSong(PlayerRight.CurrentSong, PlayerLeft, true, true);
                }
            }
        }

        private void btnAutoMixerSkipNext_Click(object sender, RoutedEventArgs e)
        {
            AutoMixerSkipNext();
            ShowStatus(Icons.InfoIcon, "Skipping this song...");
        }

        /// <summary>
        /// Does nothing unless the auto mixer is on. A skip is the same crossfade the timer would
        /// trigger, started immediately from whichever player is playing.
        /// </summary>
        private void AutoMixerSkipNext()
        {
            if (_autoMixer)
            {
                if (PlayerLeft.CurrentSong?.Status == Song.SongStatus.Playing)
                {
                    AutoPlayNextSong(PlayerLeft.CurrentSong, PlayerRight, false, true);
                    return;
                }
                else if (PlayerRight.CurrentSong?.Status == Song.SongStatus.Playing)
                {
                    AutoPlayNextSong(PlayerRight.CurrentSong, PlayerLeft, true, true);
                    return;
                }
            }
        }

        /// <summary>
        /// Loads the next song on the idle player and starts it, records the stop and start, then
        /// starts the fade timer. The direction and the stop flag go into fields rather than
        /// arguments to the timer.
        /// </summary>
        private void AutoPlayNextSong(Song currentSong, Player player, bool fadeRight, bool stopSong)
        {
            var nextSong = GetNextSong(currentSong);
            // A null next song, or the same song again, ends the mix: the auto mixer is switched
            // off and the playlist is cleared.
            if (nextSong != null && nextSong != currentSong)
            {
                LoadSong(nextSong, player);
                PlaySong(player);
                if (currentSong.Alarmed)
                    currentSong.Alarmed = false;
                SetPlayedSong(currentSong.Code, SongPlayedAction.Stopped);
                SetPlayedSong(nextSong.Code, SongPlayedAction.Started);

                fadeToRight = fadeRight;
                StopSongOnAutoFade = stopSong;
                fadeTimer.Start();
            }
            else
            {
                AutoMixer = false;
                PlaylistSongList.Clear();
            }
        }

        /// <summary>
        /// Steps back one place with wrap-around. For index 0 in a list of 5, (0 - 1 + 5) % 5 = 4
        /// gives the last song.
        /// </summary>
        private Song GetPreviousSong(Song currentSong)
        {
            var idx = PlaylistSongList.Songs.IndexOf(currentSong);
            if (idx > -1)
            {
                var pidx = (idx - 1 + PlaylistSongList.Songs.Count) % PlaylistSongList.Songs.Count;
                return PlaylistSongList.Songs[pidx];
            }
            else
            {
                // A song not in the list falls back to the first song, or to the song itself when
                // the list is empty.
                return PlaylistSongList.Songs.Count > 0 ? PlaylistSongList.Songs[0] : currentSong;
            }
        }

        /// <summary>
        /// Among playlists whose start and end bracket the current time, the latest start wins.
        /// With entries for 18:00–23:00 and 20:00–21:00, the 20:00 one is chosen at 20:30.
        /// </summary>
        private void ProjectTimer_Tick(object? sender, EventArgs e)
        {
            DateTime now = DateTime.Now;

            var scheduledPlaylist = CurrentProject.ProjectSongList
                .Where(pl => pl.Start.HasValue && pl.End.HasValue && pl.Start.Value <= now && pl.End.Value >= now)
                .OrderByDescending(pl => pl.Start!.Value)
                .FirstOrDefault();

            if (scheduledPlaylist != null && File.Exists(scheduledPlaylist.FullPath))
            {
                // The list is reloaded only when the path changes, so repeated ticks inside the
                // same window keep the current list and its edits.
                if (PlaylistSongList.FullPath != scheduledPlaylist.FullPath)
                {
                    PlaylistSongList = ReadListFromJson(scheduledPlaylist.FullPath);
                    GetQRcode();
                    // The clone taken right after loading is kept as initialPlaylistSongList.
                    initialPlaylistSongList = PlaylistSongList.Clone();
                    ShowStatus(Icons.InfoIcon, $"Playlist '{scheduledPlaylist.Name}' loaded for scheduled time.");
                }
            }
            else if (!PlaylistSongList.IsClear)
            {
                // With no active schedule, or a scheduled file that is missing, the playlist is
                // cleared once and then left clear.
                PlaylistSongList.Clear();
            }
        }

        /// <summary>
        /// Can be called from any thread because the work runs on the dispatcher. Invoke returns
        /// once the lambda reaches its delay, so callers are not held for the five seconds.
        /// </summary>
        void ShowStatus(Icons icon, string status)
        {
            Application.Current.Dispatcher.Invoke(async () =>
            {
                // When maximized, the status border gets a 5-pixel bottom margin.
                if (Application.Current.MainWindow.WindowState == WindowState.Maximized)
                    borderStatus.Margin = new Thickness(0, 0, 0, 5);
                else
                    borderStatus.Margin = new Thickness(0);

                StatusIcon = icon.ToString();
                StatusText = status;

                ((Storyboard)FindResource("ShowStatus")).Begin(borderStatus);

                // Each new message cancels the previous pending hide. Without this, an older
                // five-second delay could hide a message that has just appeared.
                cts?.Cancel();
                cts = new CancellationTokenSource();

                try
                {
                    // Cancellation surfaces as TaskCanceledException, which is caught so that a
                    // replaced message ends quietly.
                    await Task.Delay(5000, cts.Token);
                    ((Storyboard)FindResource("HideStatus")).Begin(borderStatus);
                }
                catch (TaskCanceledException) { }

            });
        }

        private void ClockTimer_Tick(object? sender, EventArgs e)
        {
            Clock.Text = DateTime.Now.ToString("dd.MM.yyyy. HH:mm:ss");
        }

        #endregion

        #region Header Events

        private void btnMinimize_Click(object sender, RoutedEventArgs e)
        {
            Application.Current.MainWindow.WindowState = WindowState.Minimized;
        }

        private void btnMaximize_Click(object sender, RoutedEventArgs e)
        {
            Application.Current.MainWindow.WindowState = Application.Current.MainWindow.WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized;
        }

        private void TitleBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 2)
            {
                Application.Current.MainWindow.WindowState = Application.Current.MainWindow.WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized;
                e.Handled = true;
            }
            // DragMove is still called after a double-click has toggled the window state.
            Window.GetWindow((DependencyObject)sender).DragMove();
        }

        private void btnSettings_Click(object sender, RoutedEventArgs e)
        {
            var settingsWindow = new SettingsWindow(_myAudioDevices, _mmDevices) { Owner = this };
            var dr = settingsWindow.ShowDialog();
            if (dr == true)
            {
                // Only a confirmed dialog reloads the stored settings and re-applies them.
                // GetQRcode runs whatever the dialog result.
                Settings.Default.Reload();
                LoadSettingsData();
                ShowStatus(Icons.InfoIcon, "Settings updated & reloaded.");
            }
            GetQRcode();
        }

        /// <summary>
        /// Re-applies the stored settings to the running window: the API credentials payload, the
        /// tooltip style, and the waveform, cover art and VU meter displays.
        /// </summary>
        private void LoadSettingsData()
        {
            // API username & password from user settings
            SharedData.ApiJsonPayload = @"""username"":""###USER###"",""password"":""###PASS###""";
            // The placeholders in the key/value fragment are replaced with JSON-escaped values, so
            // a quote or backslash in the username or decrypted password stays inside its string.
            SharedData.ApiJsonPayload = SharedData.ApiJsonPayload.Replace("###USER###", JsonEncodedText.Encode(Settings.Default.LoginUsername).ToString());
            SharedData.ApiJsonPayload = SharedData.ApiJsonPayload.Replace("###PASS###", JsonEncodedText.Encode(Cryptor.Decrypt(Settings.Default.LoginPassword)).ToString());

            // Tooltip
            Application.Current.Resources[typeof(ToolTip)] = Settings.Default.ShowToolTip ? Application.Current.Resources["EnabledToolTipStyle"] : Application.Current.Resources["DisabledToolTipStyle"];

            // Waveform timeline display
            if (!Settings.Default.ShowWaveformTimeline)
            {
                timelineCanvasLeft.Children.Clear();
                timelineCanvasRight.Children.Clear();
            }

            // Cover art song image display
            if (!Settings.Default.ShowCoverArt)
            {
                if (PlayerLeft.CurrentSong != null)
                    PlayerLeft.CurrentSong.CoverArtImage = null;
                if (PlayerRight.CurrentSong != null)
                    PlayerRight.CurrentSong.CoverArtImage = null;
            }

            // Volume meter display and events
            if (!Settings.Default.ShowVuMeter)
            {
                // The meters are stopped and their handlers removed before the fields are nulled,
                // so no further level events reach this window.
                vuMeterLeft.Stop();
                if (leftChMeter != null)
                {
                    leftChMeter.VolumeCalculated -= LeftChMeter_VolumeCalculated;
                    leftChMeter = null;
                }

                vuMeterRight.Stop();
                if (rightChMeter != null)
                { 
                    rightChMeter.VolumeCalculated -= RightChMeter_VolumeCalculated;
                    rightChMeter = null;
                }
            }

            CreateFolderStructure();
        }

        private void btnExit_Click(object sender, RoutedEventArgs e)
        {
            // Any one of the three edited states triggers the prompt. Both No and Cancel keep the
            // application open.
            if (AvailableSongList.Status == SongList.ListStatus.Edited || PlaylistSongList.Status == SongList.ListStatus.Edited || CurrentProject.Status == Project.ProjectStatus.Edited)
            {
                if (MessageBox.Show("You have unsaved changes. Still want to exit?", "Unsaved Changes", MessageBoxButton.YesNoCancel, MessageBoxImage.Warning) != MessageBoxResult.Yes)
                    return;
            }
            Application.Current.Shutdown();
        }

        private async void btnSongLyrics_Click(object sender, RoutedEventArgs e)
        {
            if (lvwPlaylistSongs.SelectedItem != null)
            {
                if (lvwPlaylistSongs.SelectedItems.Count > 1)
                {
                    // For several selected songs, each lookup is started without being awaited.
                    // Results are only written to the lyrics cache and no window is shown.
                    foreach (Song song in lvwPlaylistSongs.SelectedItems)
                    {
                        GetLyrics(song.Artist, song.Title);
                    }
                }
                else
                {
                    var selectedSong = (Song)lvwPlaylistSongs.SelectedItem;
                    var lyricsText = await GetLyrics(selectedSong.Artist, selectedSong.Title);
                    if (lyricsText != String.Empty)
                    {
                        // A closed window is no longer loaded, so a new one is created. An open
                        // window is reused and brought to the front.
                        if (lyricsWindow == null || !lyricsWindow.IsLoaded)
                            lyricsWindow = new LyricsWindow();

                        lyricsWindow.LyricsTitle = $"{selectedSong.Artist} - {selectedSong.Title}";
                        lyricsWindow.LyricsText = lyricsText;
                        lyricsWindow.Show();
                        lyricsWindow.Activate();
                    }
                }
            }
            else
            {
                ShowStatus(Icons.WarningIcon, "No song selected to search for lyrics.");
            }
        }

        #endregion

        /// <summary>
        /// Sends a HEAD request with a two-second limit and reports true only for a success status.
        /// Timeouts and connection errors give false. Exceptions of other types are not caught and
        /// reach the caller.
        /// </summary>
        public async Task<bool> IsServiceAvailableAsync(string url)
        {
            using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(2));

            try
            {
                using var client = new HttpClient();
                using var request = new HttpRequestMessage(HttpMethod.Head, url);
                // ResponseHeadersRead completes as soon as the headers arrive, without waiting for
                // a body.
                using var response = await client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cts.Token);
                return response.IsSuccessStatusCode;
            }
            catch (OperationCanceledException)
            {
                return false; // Timed out
            }
            catch (HttpRequestException)
            {
                return false; // Connection refused, DNS fail, etc.
            }
        }

        /// <summary>
        /// The path must be absolute, because the Uri is built with UriKind.Absolute.
        /// </summary>
        private BitmapImage LoadBitmap(string path)
        {
            var bmp = new BitmapImage();
            bmp.BeginInit();
                // With OnLoad the whole file is decoded during EndInit, so the file is not held
                // open afterwards and can be replaced or deleted.
                bmp.CacheOption = BitmapCacheOption.OnLoad; // loads once and caches
                bmp.UriSource = new Uri(path, UriKind.Absolute);
            bmp.EndInit();

            return bmp;
        }

        private void ShowCoverArt(Song song)
        {
            // The cache file name replaces spaces with underscores: "Daft Punk" and "One More
            // Time" give "Daft_Punk-One_More_Time.jpg".
            var artworkPath = Path.Combine(SharedData.ArtworksFolder, $"{song.Artist}-{song.Title}.jpg".Replace(" ", "_"));

            if (File.Exists(artworkPath))
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    song.CoverArtImage = LoadBitmap(artworkPath);
                });
                return;
            }

            // The lookup runs on the thread pool. The first result's album cover URL is used for
            // display and then downloaded again for the cache.
            Task.Run(async () =>
            {
                var uri = new Uri($"{SharedData.DeezerApiUrl}artist:\"{song.Artist}\" track:\"{song.Title}\"");
                var client = new HttpClient();

                var response = await client.GetAsync(uri);
                if (!response.IsSuccessStatusCode) { return; }
                var content = await response.Content.ReadAsStreamAsync();

                using var data = await JsonDocument.ParseAsync(content);
                // When the search returns no items, the [0] index throws inside the task and
                // nothing is shown or saved.
                var cover = data.RootElement.GetProperty("data")[0].GetProperty("album").GetProperty("cover").GetString();

                uri = new Uri(cover);
                client = new HttpClient();

                response = await client.GetAsync(uri);
                if (!response.IsSuccessStatusCode) { return; }
                content = await response.Content.ReadAsStreamAsync();

                // The bitmap is built from the remote URL on the UI thread. The stream read just
                // before is not used to build it.
                Application.Current.Dispatcher.BeginInvoke(async () =>
                {
                    var bimg = new BitmapImage();
                    bimg.BeginInit();
                    bimg.UriSource = new Uri(cover, UriKind.Absolute);
                    bimg.EndInit();
                    song.CoverArtImage = bimg;

                    // The second download goes through ImageEx and is saved under the
                    // underscore-style cache name, so the next call finds it locally.
                    var image = ImageEx.ImageFromWeb(new Uri(cover));
                    image.Save(artworkPath);
                });
            });
        }

        #region Waveform Generation

        /// <summary>
        /// Produces one min/max pair per block of samplesPerPixel float samples. Channels are
        /// interleaved, so a 3-minute 44.1 kHz stereo file with 1000 samples per pixel gives 44100
        /// × 2 × 180 / 1000 = 15,876 pairs.
        /// </summary>
        private List<(float Min, float Max)> GetWaveformData(string filePath, int samplesPerPixel)
        {
            var waveformData = new List<(float Min, float Max)>();
            using (var reader = new AudioFileReader(filePath))
            {
                var buffer = new float[samplesPerPixel];
                int read;
                while ((read = reader.Read(buffer, 0, samplesPerPixel)) > 0)
                {
                    // Only the first read values are used, so a short final block ignores leftover
                    // samples from the previous read.
                    float min = buffer.Take(read).Min();
                    float max = buffer.Take(read).Max();
                    waveformData.Add((min, max));
                }
            }
            return waveformData;
        }

        private void DrawWaveform(Canvas canvas, List<(float Min, float Max)> waveformData)
        {
            // Empty data returns before Clear, so the previous drawing stays visible.
            if (waveformData == null || waveformData.Count == 0) return;
            canvas.Children.Clear();

            double centerY = canvas.ActualHeight / 2;
            // The pairs are spread evenly across the canvas width. A canvas that has not been laid
            // out yet has zero width and draws everything at x = 0.
            double xStep = canvas.ActualWidth / waveformData.Count;

            // First build point lists
            var upperPoints = new List<Point>();
            var lowerPoints = new List<Point>();

            for (int i = 0; i < waveformData.Count; i++)
            {
                var (min, max) = waveformData[i];
                double x = i * xStep;
                // Sample values map linearly: 1 goes to ActualHeight, 0 to the centre and -1 to
                // the top. On a 100-pixel canvas, a max of 0.5 lands at y = 75.
                double yMax = centerY + (max * centerY);
                double yMin = centerY + (min * centerY);

                upperPoints.Add(new Point(x, yMax));
                lowerPoints.Add(new Point(x, yMin));
            }

            // Build the reversed lower path
            var lowerReversed = lowerPoints.AsEnumerable().Reverse();

            // Combine both for the full outline
            var path = new PathFigure
            {
                StartPoint = upperPoints[0],
                IsClosed = true
            };
            // The closed outline runs forward along the max points and back along the min points,
            // so the filled area is the band between them.
            path.Segments.Add(new PolyLineSegment(upperPoints.Skip(1), true)); // top curve
            path.Segments.Add(new PolyLineSegment(lowerReversed, true));       // bottom curve reversed

            var geom = new PathGeometry();
            geom.Figures.Add(path);

            var fillBrush = new SolidColorBrush(Colors.LightGreen) { Opacity = 0.1 }; // transparent fill
            var waveformShape = new System.Windows.Shapes.Path
            {
                Data = geom,
                Fill = Brushes.LimeGreen,
                Stroke = fillBrush,
                StrokeThickness = 0.1
            };
            canvas.Children.Add(waveformShape);
        }
        #endregion Waveform Generation

        #region Vu Meter Metering

        /// <summary>
        /// Any player other than PlayerLeft drives the right meter. Nothing happens while the meter
        /// setting is off.
        /// </summary>
        private void StartVuMeter(Player player)
        {
            if (Settings.Default.ShowVuMeter)
            {
                if (player == PlayerLeft)
                    vuMeterLeft.Start();
                else
                    vuMeterRight.Start();
            }
        }

        private void StopVuMeter(Player player)
        {
            if (Settings.Default.ShowVuMeter)
            {
                if (player == PlayerLeft)
                    vuMeterLeft.Stop();
                else
                    vuMeterRight.Stop();
            }
        }

        /// <summary>
        /// RMS levels are clamped to 0–1 and posted at Render priority with BeginInvoke, so the
        /// audio callback never waits on the UI thread.
        /// </summary>
        private void LeftChMeter_VolumeCalculated(object sender, ChannelVolumeEventArgs e)
        {
            double l = Math.Clamp(e.LeftRms, 0f, 1f);
            double r = Math.Clamp(e.RightRms, 0f, 1f);

            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (vuMeterLeft != null)
                {
                    vuMeterLeft.LeftLevel = l;
                    vuMeterLeft.RightLevel = r;
                }
            }), DispatcherPriority.Render);
        }

        private void RightChMeter_VolumeCalculated(object sender, ChannelVolumeEventArgs e)
        {
            double l = Math.Clamp(e.LeftRms, 0f, 1f);
            double r = Math.Clamp(e.RightRms, 0f, 1f);

            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (vuMeterRight != null)
                {
                    vuMeterRight.LeftLevel = l;
                    vuMeterRight.RightLevel = r;
                }
            }), DispatcherPriority.Render);
        }
        #endregion

        #region Youtube downloader

        /// <summary>
        /// Without cookies a default client is returned. With cookies, the HttpClient sends a fixed
        /// Cookie header on every request.
        /// </summary>
        private YoutubeClient GetYouTubeClient(bool useCookies = false)
        {
            if (!useCookies)
                return new YoutubeClient();

            string cookies = @"VISITOR_INFO1_LIVE=YOUR_VISITOR_ID; YSC=YOUR_YSC_VALUE; PREF=YOUR_PREF_VALUE";
            // UseCookies is false so that the handler does not manage cookies itself and the
            // manually set header is sent as it is.
            var handler = new HttpClientHandler { UseCookies = false };
            var http = new HttpClient(handler);
            http.DefaultRequestHeaders.Add("Cookie", cookies);

            return new YoutubeClient(http);
        }

        /// <summary>
        /// Reads search results until MaxSearchResults songs are collected. An error shows a status
        /// message and returns whatever was collected up to that point.
        /// </summary>
        private async Task<ObservableCollection<Song>> GetVideosFromWebAsync(string query, CancellationToken cancellationToken)
        {
            ObservableCollection<Song> songList = new ObservableCollection<Song>();
            try
            {
                var searchResults = youtubeClient.Search.GetVideosAsync(query, cancellationToken);
                int count = 0;
                await foreach (var video in searchResults.WithCancellation(cancellationToken))
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    count++;

                    Song song = new Song()
                    {
                        Code = $"{video.Id}",
                        Artist = $"{video.Author}",
                        Title = CleanTitle($"{video.Title}"),
                        FilePath = $@"{SharedData.YoutubeVideoURL}{video.Id}",
                        Duration = video.Duration ?? TimeSpan.Zero
                    };

                    // The title is split at its first hyphen only: "Queen - Bohemian Rhapsody"
                    // gives artist "Queen" and title "Bohemian Rhapsody".
                    if (song.Title.Contains('-'))
                    {
                        var artist_title = song.Title.Split('-', 2);
                        song.Artist = artist_title[0].Trim();
                        song.Title = artist_title[1].Trim();
                    }

                    // A matching local .mkv in the videos folder replaces the YouTube URL as the
                    // song's path.
                    var filePath = Path.Combine(SharedData.VideosFolder, $"{song.Artist} - {song.Title}.mkv");
                    if (File.Exists(filePath))
                    {
                        song.FilePath = filePath;
                    }

                    songList.Add(song);
                    // Progress is a percentage of the result limit: 5 of 20 results gives 25.
                    ProgressValue = (int)(((double)count / Settings.Default.MaxSearchResults) * 100);
                    if (count >= Settings.Default.MaxSearchResults)
                        break;
                }
            }
            catch (Exception ex) when (ex is not OperationCanceledException || !cancellationToken.IsCancellationRequested)
            {
                ShowStatus(Icons.ErrorIcon, $"Search failed because of an error: {ex.Message}.");
            }

            // Cancellation requested through the token escapes the filter and reaches the caller.
            // Other errors, including cancellations from elsewhere, are reported and the partial
            // list is returned.
            return songList;
        }

        /// <summary>
        /// Reads the whole playlist batch by batch with no count limit and no local-file lookup.
        /// </summary>
        private async Task<ObservableCollection<Song>> GetVideosFromListAsync(string playlistUrl, CancellationToken cancellationToken)
        {
            ObservableCollection<Song> songList = new ObservableCollection<Song>();
            try
            {
                var videoBatchStream = youtubeClient.Playlists.GetVideoBatchesAsync(playlistUrl, cancellationToken);
                int count = 0;

                await foreach (var batch in videoBatchStream.WithCancellation(cancellationToken))
                {
                    foreach (var video in batch.Items)
                    {
                        cancellationToken.ThrowIfCancellationRequested();
                        count++;

                        Song song = new Song()
                        {
                            Code = $"{video.Id}",
                            Artist = $"{video.Author}",
                            Title = CleanTitle($"{video.Title}"),
                            FilePath = $@"{SharedData.YoutubeVideoURL}{video.Id}",
                            Duration = video.Duration ?? TimeSpan.Zero
                        };

                        if (song.Title.Contains('-'))
                        {
                            var artist_title = song.Title.Split('-', 2);
                            song.Artist = artist_title[0].Trim();
                            song.Title = artist_title[1].Trim();
                        }
                        songList.Add(song);
                        // Progress here is the raw running count, not a percentage.
                        ProgressValue = count;
                    }
                }
            }
            catch (Exception ex) when (ex is not OperationCanceledException || !cancellationToken.IsCancellationRequested)
            {
                ShowStatus(Icons.ErrorIcon, $"Playlist not loaded because of an error: {ex.Message}.");
            }

            return songList;
        }

        /// <summary>
        /// Strips common video-title noise, then title-cases the result. "QUEEN - Bohemian Rhapsody
        /// (Remastered 2011) [HD]" loses the parenthesised year group and the bracket and becomes
        /// "Queen - Bohemian Rhapsody".
        /// </summary>
        private string CleanTitle(string rawTitle)
        {
            if (String.IsNullOrWhiteSpace(rawTitle))
                return string.Empty;

            // The bracket rule is greedy, so with several bracket groups everything from the first
            // "[" to the last "]" is removed when "hd" appears between them.
            string cleaned = rawTitle;

            // Remove anything in parentheses that contains four digits (e.g. a year)
            cleaned = Regex.Replace(cleaned, @"\([^)]*\d{4}[^)]*\)", "", RegexOptions.IgnoreCase);

            // Remove anything in parentheses that contains keywords
            cleaned = Regex.Replace(cleaned, @"\([^)]*(official|audio|video|lyrics|remastered)[^)]*\)", "", RegexOptions.IgnoreCase);

            // Remove anything in square brackets containing "HD"
            cleaned = Regex.Replace(cleaned, @"\[.*hd.*\]", "", RegexOptions.IgnoreCase);

            // Remove standalone "HD"
            cleaned = Regex.Replace(cleaned, @"\bHD\b", "", RegexOptions.IgnoreCase);

            // Remove extra spaces
            cleaned = Regex.Replace(cleaned, @"\s+", " ").Trim();

            // Remove leading/trailing junk (like "-" or spaces)
            cleaned = cleaned.Trim('-', ' ');

            // Characters not allowed in file names become spaces, since titles are later used to
            // build file paths.
            cleaned = CleanFileName(cleaned);

            // Capitalize words properly
            cleaned = CultureInfo.CurrentCulture.TextInfo.ToTitleCase(cleaned.ToLower());

            // Lower-casing before ToTitleCase matters because ToTitleCase leaves all-uppercase
            // words unchanged.
            return cleaned;
        }

        /// <summary>
        /// Replaces characters invalid in file names on the current OS with spaces, collapses runs
        /// of spaces and drops trailing dots. "AC/DC: Live?" becomes "AC DC Live".
        /// </summary>
        private string CleanFileName(string title)
        {
            // Get OS-invalid filename characters
            char[] invalidChars = Path.GetInvalidFileNameChars();

            // Replace invalid characters with a space
            var safe = new string(title.Select(ch => invalidChars.Contains(ch) ? ' ' : ch).ToArray());

            // Remove double spaces from replacements
            safe = Regex.Replace(safe, @"\s{2,}", " ").Trim();

            // Extra cleanup: avoid trailing periods on Windows
            safe = safe.TrimEnd('.');

            return safe;
        }
        #endregion
    }
}
