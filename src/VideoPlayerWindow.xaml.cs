/*
 * Drives a video window that holds two MediaElement players, Left and Right, stacked in one grid
 * cell so a caller can cross-fade between them. Callers start a song on one side with PlaySong,
 * then steer that side through position, opacity, volume, pause, resync and stop calls. A per-side
 * PlayerState is kept next to every player call. Bound properties feed the song title, next-song
 * text, QR image, captions and control bar through INotifyPropertyChanged. A half-second timer
 * mirrors the Left player's position into the slider. Double-click toggles full screen, and
 * LoadSubtitle parses a matching SRT file into cues.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using PartyMix.Common;
using PartyMix.Model;

namespace PartyMix
{
    public partial class VideoPlayerWindow : System.Windows.Window, INotifyPropertyChanged
    {
        public enum PlayerState
        {
            Stopped,
            Playing,
            Paused
        }
        /// <summary>
        /// Names which of the two overlaid players a call targets; every public playback method
        /// branches on it.
        /// </summary>
        public enum VideoPlayerActive
        {
            Left,
            Right
        }
        private DispatcherTimer _timer;
        /// <summary>
        /// Set while the slider thumb is held, so the timer does not move the thumb under the
        /// user's drag.
        /// </summary>
        private bool _isDragging = false;
        /// <summary>
        /// The per-side states are the only record of whether each player was told to play, pause
        /// or stop; CheckVideo and PlayPause_Click decide their actions from them.
        /// </summary>
        private PlayerState _playerLeftState = PlayerState.Stopped;
        private PlayerState _playerRightState = PlayerState.Stopped;
        private bool _isFullScreen = false;
        /// <summary>
        /// Saved just before entering full screen and restored on leaving it. Before the first save
        /// they hold Normal and SingleBorderWindow.
        /// </summary>
        private WindowState _previousWindowState;
        private WindowStyle _previousWindowStyle = WindowStyle.SingleBorderWindow;
        private bool _showControls = true;
        private bool _additionalInfoVisible = true;
        private Song? _currentSong;
        private string _nextSong;
        private string _qRcodeURL = string.Empty;
        private string _captions = string.Empty;


        public VideoPlayerWindow(bool startExternalScreen = false)
        {
            InitializeComponent();
            // Polls twice a second, so the slider lags the video by up to half a second.
            _timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(0.5) };
            _timer.Tick += UpdateSlider;
            // Binding to the window itself lets the XAML read CurrentSong, NextSong, QRcodeURL,
            // Captions and the visibility flags directly.
            DataContext = this;
        }

        // NOVÁ VLASTNOST: pro vazbu v XAMLu
        public bool ShowControls
        {
            get => _showControls;
            set
            {
                _showControls = value;
                OnPropertyChanged(nameof(ShowControls));
            }
        }

        public Song? CurrentSong
        {
            get => _currentSong;
            set
            {
                _currentSong = value;
                OnPropertyChanged(nameof(CurrentSong));
            }
        }

        public string NextSong
        {
            get => _nextSong;
            set
            {
                _nextSong = value;
                OnPropertyChanged(nameof(NextSong));
            }
        }

        public bool AdditionalInfoVisible
        {
            get => _additionalInfoVisible;
            set
            {
                _additionalInfoVisible = value;
                OnPropertyChanged(nameof(AdditionalInfoVisible));
            }
        }

        public string QRcodeURL
        {
            get => _qRcodeURL;
            private set
            {
                // Raises PropertyChanged only on a real change, so passing the same URL again does
                // not make the bound QR image reload.
                if (_qRcodeURL != value)
                {
                    _qRcodeURL = value;
                    OnPropertyChanged(nameof(QRcodeURL));
                }
            }
        }

        public string Captions
        {
            get => _captions;
            set
            {
                _captions = value;
                OnPropertyChanged(nameof(Captions));
            }
        }

        /// <summary>
        /// Plays a song in the VideoPlayerWindow, handling both YouTube and local songs
        /// </summary>
        public void PlaySong(Song song, VideoPlayerActive playerActive, string streamUrl, Song? nextSong, string qRcodeURL)
        {
            // U YouTube písničky nastavíme CurrentSong až tady, protože tady jsme dostali streamUrl
            if (_currentSong == null || song.Source == Song.SongSource.YouTube)
                CurrentSong = song;

            // Další písnička, nastavíme hned
            if (nextSong == null)
            {
                // NextSong keeps its previous text here; only the panel holding it and the QR code
                // is hidden.
                AdditionalInfoVisible = false;
            }
            else
            {
                NextSong = GetNextSongString(nextSong);

                AdditionalInfoVisible = true;
            }

            QRcodeURL = qRcodeURL;

            // Only YouTube songs get the control bar and the slider timer. Other sources hide the
            // controls, and the timer is left as it was.
            if (song.Source == Song.SongSource.YouTube)
            {
                _timer.Start();
                ShowControls = true;
            }
            else
            {
                ShowControls = false;
            }


            if (playerActive == VideoPlayerActive.Left)
            {
                // new Uri needs an absolute URI or rooted file path; a relative string throws
                // UriFormatException before the player changes.
                PlayerLeft.Source = new Uri(streamUrl);
                PlayerLeft.Play();
                _playerLeftState = PlayerState.Playing;
            }
            else
            {
                PlayerRight.Source = new Uri(streamUrl);
                PlayerRight.Play();
                _playerRightState = PlayerState.Playing;
            }
        }

        /// <summary>
        /// Gives "Artist - Title", for example "Abba - SOS"; a null song gives "-".
        /// </summary>
        public string GetNextSongString(Song? nextSong)
        {
            if (nextSong != null)
                return nextSong.Artist + " - " + nextSong.Title;
            else
                return "-";
        }

        private void UpdateSlider(object? sender, EventArgs e)
        {
            // NaturalDuration has no TimeSpan until the media has opened, so the slider is only
            // updated once the length is known. Only the Left player is tracked.
            if (!_isDragging && PlayerLeft.NaturalDuration.HasTimeSpan)
            {
                positionSlider.Maximum = PlayerLeft.NaturalDuration.TimeSpan.TotalSeconds;
                positionSlider.Value = PlayerLeft.Position.TotalSeconds;
            }
        }

        private void PositionSlider_DragStarted(object sender, DragStartedEventArgs? e)
        {
            _isDragging = true;
        }

        private void PositionSlider_DragCompleted(object sender, DragCompletedEventArgs? e)
        {
            _isDragging = false;
            // Seeking on release rather than during the drag makes a single jump; with no known
            // duration, the drop is ignored.
            if (PlayerLeft.NaturalDuration.HasTimeSpan)
                PlayerLeft.Position = TimeSpan.FromSeconds(positionSlider.Value);
        }

        /// <summary>
        /// Toggles only the Left player. The Tag text also becomes the button's label through its
        /// binding, so it shows "Play" while paused.
        /// </summary>
        private void PlayPause_Click(object sender, RoutedEventArgs? e)
        {
            if (_playerLeftState == PlayerState.Playing)
            {
                PlayerLeft.Pause();
                PlayPauseButton.Tag = "Play";
                _playerLeftState = PlayerState.Paused;
            }
            else
            {
                PlayerLeft.Play();
                PlayPauseButton.Tag = "Pause";
                _playerLeftState = PlayerState.Playing;
            }
        }

        public PlayerState PlayerLeftState
        {
            get { return _playerLeftState; }
        }

        public PlayerState PlayerRightState
        {
            get { return _playerRightState; }
        }

        /// <summary>
        /// value is in seconds, for example 83.5 seeks to 1:23.5.
        /// </summary>
        public void SetPosition(VideoPlayerActive videoPlayer, double value)
        {
            if (videoPlayer == VideoPlayerActive.Left)
                PlayerLeft.Position = TimeSpan.FromSeconds(value);
            else
                PlayerRight.Position = TimeSpan.FromSeconds(value);
        }

        public void SetOpacity(VideoPlayerActive videoPlayer, double value)
        {
            // Opacity and volume move together, so one call per side fades picture and sound at
            // once. A value of 0.25 leaves the player a quarter visible at volume 0.25.
            if (videoPlayer == VideoPlayerActive.Left)
                PlayerLeft.Opacity = PlayerLeft.Volume = value;
            else
                PlayerRight.Opacity = PlayerRight.Volume = value;
        }

        /// <summary>
        /// Applies one level to both sides, replacing any fade level SetOpacity had set.
        /// </summary>
        public void SetVolume(double volume)
        {
            PlayerLeft.Volume = volume;
            PlayerRight.Volume = volume;
        }

        public void ContinuePlayVideo(VideoPlayerActive videoPlayer, double position = 0)
        {
            if (videoPlayer == VideoPlayerActive.Left)
            {
                PlayerLeft.Play();
                _playerLeftState = PlayerState.Playing;
            }
            else
            {
                PlayerRight.Play();
                _playerRightState = PlayerState.Playing;
            }
        }

        /// <summary>
        /// Rewinds to the start and marks the side Playing without calling Play, so it restarts
        /// only a player that is still running.
        /// </summary>
        public void ReplayVideo(VideoPlayerActive videoPlayer)
        {
            if (videoPlayer == VideoPlayerActive.Left)
            {
                PlayerLeft.Position = TimeSpan.Zero;
                _playerLeftState = PlayerState.Playing;
            }
            else
            {
                PlayerRight.Position = TimeSpan.Zero;
                _playerRightState = PlayerState.Playing;
            }
        }

        /// <summary>
        /// Resyncs a playing side to the caller's position in seconds when it has drifted more than
        /// two seconds. At 10.5 s with position 13 the gap is 2.5, so it jumps to 13; at 12 s the
        /// gap is 1, so nothing happens. Paused or stopped sides are never moved.
        /// </summary>
        public void CheckVideo(VideoPlayerActive videoPlayer, double position)
        {
            if (videoPlayer == VideoPlayerActive.Left)
            {
                if (_playerLeftState == PlayerState.Playing)
                    if (Math.Abs(PlayerLeft.Position.TotalSeconds - position) > 2.0)//2.0 sekundy rozdíl = problém s HLS streamem
                    {
                        PlayerLeft.Position = TimeSpan.FromSeconds(position);
                        _playerLeftState = PlayerState.Playing;
                    }
            }
            else
            {
                if (_playerRightState == PlayerState.Playing)
                    if (Math.Abs(PlayerRight.Position.TotalSeconds - position) > 2.0)//2.0 sekundy rozdíl = problém s HLS streamem
                    {
                        PlayerRight.Position = TimeSpan.FromSeconds(position);
                        _playerRightState = PlayerState.Playing;
                    }
            }
        }

        public void PauseVideo(VideoPlayerActive videoPlayer)
        {
            if (videoPlayer == VideoPlayerActive.Left)
            {
                PlayerLeft.Pause();
                _playerLeftState = PlayerState.Paused;
            }
            else
            {
                PlayerRight.Pause();
                _playerRightState = PlayerState.Paused;
            }
        }

        /// <summary>
        /// Stopping, clearing Source and calling Close releases the media on that side. The window
        /// closes itself once both sides have no source, unless closeIfNotUsed is false.
        /// </summary>
        public void StopVideo(VideoPlayerActive videoPlayer, bool closeIfNotUsed = true)
        {
            if (videoPlayer == VideoPlayerActive.Left)
            {
                PlayerLeft.Stop();
                PlayerLeft.Source = null;
                PlayerLeft.Close();
                _playerLeftState = PlayerState.Stopped;
            }
            else
            {
                PlayerRight.Stop();
                PlayerRight.Source = null;
                PlayerRight.Close();
                _playerRightState = PlayerState.Stopped;
            }

            if (PlayerLeft.Source == null && PlayerRight.Source == null && closeIfNotUsed == true)
                this.Close(); // Zavře okno, pokud jsou obě playery prázdné
        }

        /// <summary>
        /// Both players share this handler, so a double-click on either one toggles full screen.
        /// Leaving full screen restores the saved style and state and drops Topmost.
        /// </summary>
        private void Video_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 2)
            {
                if (!_isFullScreen)
                {
                    _previousWindowState = this.WindowState;
                    _previousWindowStyle = this.WindowStyle;
                    FullScreen();
                }
                else
                {
                    this.WindowStyle = _previousWindowStyle;
                    this.WindowState = _previousWindowState;
                    this.Topmost = false;
                    _isFullScreen = false;
                }
            }
        }

        /// <summary>
        /// Does not save the current style or state, so a direct call followed by a double-click
        /// restores whatever was saved last.
        /// </summary>
        public void FullScreen()
        {
            this.WindowStyle = WindowStyle.None;
            this.WindowState = WindowState.Maximized;
            this.Topmost = true;
            _isFullScreen = true;
        }

        /// <summary>
        /// Loads subtitles for a song, it must have the same name as the song and end with "-cc.srt"
        /// </summary>
        public List<SubtitleEntry> LoadSubtitle(Song song)
        {
            var subtitles = new List<SubtitleEntry>();

            // The file must be named "Artist - Title-cc.srt" in the lyrics folder, for example
            // "Abba - SOS-cc.srt"; with no such file an empty list is returned.
            string filePath = Path.Combine(SharedData.LyricsFolder, song.Artist + " - " + song.Title + "-cc.srt");

            if (File.Exists(filePath))
            {
                var lines = File.ReadAllLines(filePath);
                int index = 0;

                while (index < lines.Length)
                {
                    // Blank or whitespace-only lines between blocks are skipped, so extra empty
                    // lines do not break the parse.
                    if (string.IsNullOrWhiteSpace(lines[index])) { index++; continue; };

                    // Číslo bloku (můžeme ignorovat)
                    index++;

                    // Časové značky
                    var timeLine = lines[index++];
                    //00:01:03,920 --> 00:01:08,580
                    var times = timeLine.Split("-->");
                    // SRT writes milliseconds after a comma. Swapping it for a period turns
                    // "00:01:03,920" into 1 min 3.92 s. A block without "-->" or without a time
                    // line after its number throws instead of being skipped.
                    var start = TimeSpan.Parse(times[0].Trim().Replace(',', '.'));
                    var end = TimeSpan.Parse(times[1].Trim().Replace(',', '.'));

                    // Text titulku (může být více řádků)
                    var textLines = new List<string>();
                    // Collects text lines until the next blank line or the end of file, so a cue
                    // may span several lines.
                    while (index < lines.Length && !string.IsNullOrWhiteSpace(lines[index]))
                    {
                        textLines.Add(lines[index]);
                        index++;
                    }

                    var text = string.Join(Environment.NewLine, textLines);
                    subtitles.Add(new SubtitleEntry { Start = start, End = end, Text = text });

                    // Přeskočit prázdný řádek
                    index++;
                }
            }

            return subtitles;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Every bound property setter calls this with its own name so the XAML bindings refresh.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Passing false stops each side without StopVideo calling Close again on a window that
            // is already closing.
            _timer.Stop();
            this.StopVideo(VideoPlayerActive.Left, false);
            this.StopVideo(VideoPlayerActive.Right, false);
        }

    }

}
