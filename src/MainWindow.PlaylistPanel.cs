/*
 * Handles the playlist panel of a two-deck player: drag-and-drop reordering and copying of songs
 * into the playlist, loading a saved project playlist, and loading, ejecting, playing, pausing and
 * stepping songs on PlayerLeft and PlayerRight. A drop that moves songs reorders PlaylistSongList
 * in place, checking the songs' grouping, while a drop that copies appends new Song copies and
 * then calls RecalculatePlayTimes. LoadSong and EjectSong share per-deck state with the play
 * handlers: the player's AudioFile reader and output device, the leftChMeter/rightChMeter level
 * meters, the timeline canvases and the video window. Each deck's timer tick copies the reader's
 * position into the player and notices when playback has stopped. RecalculatePlayTimes walks the
 * playlist in order and gives each song a scheduled PlayTime based on the active deck's position
 * and the auto-mixer period setting.
 */
using NAudio.Wave;
using PartyMix.Audio;
using PartyMix.Model;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace PartyMix;

public partial class MainWindow : Window, INotifyPropertyChanged
{
    /// <summary>
    /// Three drop cases: a Move carrying "myFormat" reorders a multi-song selection and checks
    /// grouping; any other Move moves a single Song through MoveSong; a Copy appends songs that are
    /// not already in the playlist.
    /// </summary>
    private void lvwPlaylistSongs_Drop(object sender, DragEventArgs e)
    {
        // Check for allowed effects first
        if (e.AllowedEffects == DragDropEffects.Move)
        {
            // The "myFormat" payload is expected to be the dragged List<Song>; any other payload
            // type makes listSongToMove null and the drop does nothing.
            if (e.Data.GetDataPresent("myFormat"))
            {
                List<Song> listSongToMove = e.Data.GetData("myFormat") as List<Song>;

                ListView listView = sender as ListView;

                // Null when the drop lands on empty space below the rows, in which case nothing is
                // moved.
                Song targetSong = GetItemUnderMouse(listView, e.GetPosition(listView));

                if (targetSong != null && listSongToMove != null)
                {
                    var items = (ObservableCollection<Song>)lvwPlaylistSongs.ItemsSource;
                    // Sorting by current index keeps the dragged songs in their on-screen order
                    // when they are reinserted as a block, whatever order the selection was made
                    // in.
                    var itemList = listSongToMove.OrderBy(song => items.IndexOf(song)).ToList();

                    // Dropping a selection onto one of its own songs is a no-op.
                    if (itemList.Contains(targetSong))
                        return;

                    // Onto a grouped target, every dragged song must carry the same group as the
                    // target. For example, target codes [A,B] accept a song with [B,A], but reject
                    // one with [A] or [A,C].
                    if (targetSong.Grouped)
                    {
                        // A grouped target with null codes is treated as an empty group, so only
                        // dragged songs with empty, non-null code lists pass.
                        var targetGroup = targetSong.GroupedCodes ?? new List<string>();
                        if (!itemList.All(song => song.Grouped && song.GroupedCodes != null && song.GroupedCodes.Count == targetGroup.Count &&
                                                  song.GroupedCodes.All(code => targetGroup.Contains(code))))
                        {
                            ShowStatus(Icons.WarningIcon, "Not able to move song to that position, because target song is part of a different group.");
                            return;
                        }
                    }
                    else
                    {
                        // Onto an ungrouped target, the selection must either have no grouping at
                        // all or form exactly one complete group.
                        if (!AreSongsFullyMutuallyGroupedOrEmpty(itemList))
                        {
                            ShowStatus(Icons.WarningIcon, "Not all selected songs belong to same group.");
                            return;
                        }
                    }

                    // The songs are removed before the insert index is computed, so the index
                    // refers to the shortened collection. The target is never among them, because
                    // of the check above.
                    foreach (var item in itemList)
                        items.Remove(item);

                    int insertionIndex = GetDropInsertIndex(listView, e.GetPosition(listView));
                    // insertionIndex++ places the songs one after another, keeping the sorted
                    // order.
                    if (insertionIndex >= 0 && insertionIndex <= items.Count)
                    {
                        foreach (var song in itemList)
                            items.Insert(insertionIndex++, song);
                    }
                }
            }
            else
            {
                // Get the ListViewItem where the drop happened
                ListViewItem targetItem = VisualTreeHelper.GetParent((DependencyObject)e.OriginalSource) as ListViewItem;

                // The single-song path only works when the element under the pointer sits directly
                // inside a ListViewItem; otherwise the drop is ignored.
                if (targetItem != null)
                {
                    // Both songs are located by IndexOf in PlaylistSongList.Songs, and MoveSong
                    // receives both positions.
                    Song sourceSong = e.Data.GetData(typeof(Song)) as Song;
                    Song targetSong = targetItem.DataContext as Song;

                    // Get the index of the source and target items
                    int sourceIndex = PlaylistSongList.Songs.IndexOf(sourceSong!);
                    int targetIndex = PlaylistSongList.Songs.IndexOf(targetSong!);

                    // Move the song within the ObservableCollection
                    MoveSong(PlaylistSongList.Songs, sourceSong!, sourceIndex, targetIndex);
                }
            }
        }
        else if (e.AllowedEffects == DragDropEffects.Copy)
        {
            // Retrieve the songs from the drag data
            var songsToCopy = e.Data.GetData(typeof(List<Song>)) as List<Song>;

            // Null when the payload is not a List<Song>; nothing is added then.
            if (songsToCopy != null)
            {
                // Counts only songs actually added, so skipped duplicates are excluded from the
                // status message.
                int count = 0;
                // Copy and add songs to the end of the PlaylistSongList
                foreach (var song in songsToCopy)
                {
                    // Ensure duplicates are not added
                    if (!PlaylistSongList.Songs.Any(s => s.FilePath == song.FilePath))
                    {
                        // Duplicates are detected by FilePath alone, and the playlist receives a
                        // copy rather than the dragged instance.
                        PlaylistSongList.Songs.Add(CopySongByVal(song));
                        count++;
                    }
                }

                // Provide status update
                if (count > 0)
                {
                    // Play times are recalculated and a status is shown only when at least one
                    // song was added.
                    RecalculatePlayTimes();
                    ShowStatus(Icons.InfoIcon, $"{count} songs added into Playlist.");
                }
            }
        }
    }

    /// <summary>
    /// Builds a new Song from exactly the eight listed properties. Grouping, lock, alarm, status
    /// and PlayTime are not carried over, so the copy starts with whatever a new Song has.
    /// </summary>
    private Song CopySongByVal(Song sourceSong)
    {
        return new Song
        {
            No = sourceSong.No,
            Code = sourceSong.Code,
            Artist = sourceSong.Artist,
            Album = sourceSong.Album,
            Year = sourceSong.Year,
            Title = sourceSong.Title,
            Duration = sourceSong.Duration,
            FilePath = sourceSong.FilePath
        };
    }

    /// <summary>
    /// Returns where a drop should insert: Items.Count when no row is under the pointer, and the
    /// row's index when its container is not realized. Otherwise it returns the index, or index+1
    /// when the pointer is in the lower half of the row. For example, with a row top at y=100, a
    /// height of 20 and a drop at y=112, 12 &gt;= 10 gives the lower half, so index+1.
    /// </summary>
    private int GetDropInsertIndex(ListView listView, Point dropPosition)
    {
        // Get the item under the mouse cursor
        Song itemUnderMouse = GetItemUnderMouse(listView, dropPosition);

        if (itemUnderMouse == null)
        {
            // If no item is under the mouse, insert at the end of the collection
            return listView.Items.Count;
        }

        // Get the index of the item under the mouse
        ListViewItem listViewItem = listView.ItemContainerGenerator.ContainerFromItem(itemUnderMouse) as ListViewItem;

        if (listViewItem == null)
        {
            // If the item container is not found, fallback to the index of the item
            return listView.Items.IndexOf(itemUnderMouse);
        }

        // Determine the relative position of the drop
        bool isLowerHalf = (dropPosition.Y - listViewItem.TranslatePoint(new Point(0, 0), listView).Y) >= (listViewItem.ActualHeight / 2);

        // Calculate the insertion index
        int targetIndex = listView.Items.IndexOf(itemUnderMouse);
        return isLowerHalf ? targetIndex + 1 : targetIndex;
    }

    /// <summary>
    /// True when no selected song has group codes, or when each selected song's codes name every
    /// other selected song and nothing outside the selection. For example, A:[B] and B:[A] pass;
    /// A:[B,C] and B:[A] fail because C is not selected.
    /// </summary>
    private bool AreSongsFullyMutuallyGroupedOrEmpty(List<Song> selectedSongs)
    {
        // Duplicate codes in the selection collapse into one entry.
        var selectedCodes = selectedSongs.Select(song => song.Code).ToHashSet();

        if (selectedSongs.All(song => song.GroupedCodes == null || !song.GroupedCodes.Any()))
            return true;

        foreach (var song in selectedSongs)
        {
            // A song's own code is excluded here, so it need not list itself. It may still list
            // itself, because the check below tests against selectedCodes, which contains it.
            var otherCodes = selectedCodes.Where(code => code != song.Code).ToHashSet();

            // Once some song has codes, a song with null codes breaks the group. A song with an
            // empty list also fails whenever other songs are selected.
            if (song.GroupedCodes == null) // If any song has no grouping, return false
                return false;

            var groupedSet = song.GroupedCodes.ToHashSet();

            if (!otherCodes.All(code => groupedSet.Contains(code)))
                return false;

            if (groupedSet.Any(code => !selectedCodes.Contains(code)))
                return false;
        }

        return true;
    }

    /// <summary>
    /// Walks up from the hit-tested element to the first ListViewItem and maps that container back
    /// to its data item. Returns null when the point is over no row.
    /// </summary>
    Song? GetItemUnderMouse(ListView listView, Point position)
    {
        // Perform hit test at the specified position
        DependencyObject visual = listView.InputHitTest(position) as DependencyObject;
        while (visual != null && !(visual is ListViewItem))
        {
            visual = VisualTreeHelper.GetParent(visual);
        }

        // If the visual is a ListViewItem, get its DataContext
        if (visual is ListViewItem listViewItem)
        {
            return (Song)listView.ItemContainerGenerator.ItemFromContainer(listViewItem);
        }

        return null;
    }
    /// <summary>
    /// Returns source itself if it is a T, otherwise the nearest visual ancestor of type T, or
    /// null.
    /// </summary>
    private static T VisualUpwardSearch<T>(DependencyObject source) where T : DependencyObject
    {
        while (source != null && !(source is T))
            source = VisualTreeHelper.GetParent(source);

        return source as T;
    }
    /// <summary>
    /// Unlike VisualUpwardSearch, starts at the parent, so child itself is never returned. Recurses
    /// until a T is found or the root is passed.
    /// </summary>
    T FindVisualParent<T>(DependencyObject child) where T : DependencyObject
    {
        DependencyObject parent = VisualTreeHelper.GetParent(child);

        if (parent == null)
            return null;
        if (parent is T t)
            return t;

        return FindVisualParent<T>(parent);
    }
    /// <summary>
    /// Depth-first search of the descendants: each child is tested before its own subtree, and the
    /// first T found is returned, or null.
    /// </summary>
    private static T FindVisualChild<T>(DependencyObject obj) where T : DependencyObject
    {
        for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
        {
            DependencyObject child = VisualTreeHelper.GetChild(obj, i);
            if (child is T t)
                return t;

            T found = FindVisualChild<T>(child);
            if (found != null)
                return found;
        }
        return null;
    }
    private void lvwProjectPlaylists_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
        // Reacts only when the double-click came from an element bound to a ProjectSongList, not
        // from headers or empty space.
        if ((e.OriginalSource as FrameworkElement)?.DataContext is ProjectSongList)
        {
            // An edited playlist is replaced only after the user confirms with Yes.
            if (PlaylistSongList.Status == BaseSongList.ListStatus.Edited)
                if (MessageBox.Show("You have unsaved changes. Still want to open Playlist?", "Unsaved Changes", MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes)
                    return;
            // The list to load is taken from SelectedItem, not from the clicked element's
            // DataContext.
            var projectList = ((ProjectSongList)lvwProjectPlaylists.SelectedItem);
            if (projectList != null && File.Exists(projectList.FullPath))
            {
                // After loading, a clone of the new list is kept in initialPlaylistSongList. Its
                // path is saved as PlaylistOnStartup and written to the settings immediately.
                PlaylistSongList = ReadListFromJson(projectList.FullPath);
                GetQRcode();
                initialPlaylistSongList = PlaylistSongList.Clone();
                Properties.Settings.Default.PlaylistOnStartup = projectList.FullPath;
                Properties.Settings.Default.Save();
                ShowStatus(Icons.InfoIcon, $"Playlist '{projectList.Name}' loaded into Playlist.");
            }
            else
                ShowStatus(Icons.WarningIcon, "Selected Playlist do not exists.");
        }
    }

    private void btnPlayerLeftLoad_Click(object sender, RoutedEventArgs e)
    {
        // Loads the selected playlist song into the left deck, or warns when nothing is selected.
        if (lvwPlaylistSongs.SelectedItem != null)
            LoadSong((Song)lvwPlaylistSongs.SelectedItem, PlayerLeft);
        else
        {
            ShowStatus(Icons.WarningIcon, "No song selected to load into Player Left.");
        }
    }

    private void btnPlayerLeftEject_Click(object sender, RoutedEventArgs e) { EjectSong(PlayerLeft, timelineCanvasLeft); }

    private void btnPlayerRightLoad_Click(object sender, RoutedEventArgs e)
    {
        // Same as the left load button, for the right deck.
        if (lvwPlaylistSongs.SelectedItem != null)
            LoadSong((Song)lvwPlaylistSongs.SelectedItem, PlayerRight);
        else
        {
            ShowStatus(Icons.WarningIcon, "No song selected to load into Player Right.");
        }
    }

    private void btnPlayerRightEject_Click(object sender, RoutedEventArgs e) { EjectSong(PlayerRight, timelineCanvasRight); }

    /// <summary>
    /// Loads a song into a deck in this order: validate the file, stop current playback and that
    /// deck's video, set the old song to Idle, start background waveform and cover art work, and
    /// swap in the new song. It then replaces the reader, applies the deck's volume slider,
    /// initializes the output chain and resets the positions. Any exception is reported in the
    /// status bar.
    /// </summary>
    private void LoadSong(Song song, Player player)
    {
        try
        {
            // A null song or a missing file is rejected before any player state changes.
            if (song == null || !File.Exists(song.FilePath))
            {
                ShowStatus(Icons.ErrorIcon, $"Song not found.");
                return;
            }

            // Stop any currently playing track
            if (player.OutputDevice.PlaybackState == PlaybackState.Playing || player.OutputDevice.PlaybackState == PlaybackState.Paused)
            {
                // CurrentSong still refers to the previous song here, so its media type decides
                // whether the deck's side of the video window is stopped.
                if (player.CurrentSong.Type == Song.MediaType.Video)
                {
                    if ((player == PlayerLeft))
                    {
                        if (videoPlayer != null && videoPlayer.IsLoaded)
                            videoPlayer.StopVideo(VideoPlayerWindow.VideoPlayerActive.Left, closeIfNotUsed: true);
                    }
                    else
                    {
                        if (videoPlayer != null && videoPlayer.IsLoaded)
                            videoPlayer.StopVideo(VideoPlayerWindow.VideoPlayerActive.Right, closeIfNotUsed: true);
                    }
                }
                player.OutputDevice.Stop();
            }
            if (player.CurrentSong != null)
                player.CurrentSong.Status = Song.SongStatus.Idle;

            if (Properties.Settings.Default.ShowWaveformTimeline)
            {
                // The waveform is computed off the UI thread at 2000 samples per pixel. Drawing is
                // sent back through Dispatcher.Invoke because the canvas belongs to the UI thread.
                Task.Run(() =>
                {
                    var waveformData = GetWaveformData(song.FilePath, samplesPerPixel: 2000); // Detailed waveform

                    var canvas = (player == PlayerLeft) ? timelineCanvasLeft : timelineCanvasRight;
                    Application.Current.Dispatcher.Invoke(() => DrawWaveform(canvas, waveformData));
                });
            }

            if (Properties.Settings.Default.ShowCoverArt)
                Task.Run(() => ShowCoverArt(song));

            player.CurrentSong = song;

            // Load audio file
            player.AudioFile?.Dispose();
            // The old reader is disposed before the new one is opened, so the deck never holds two
            // open files.
            player.AudioFile = new AudioFileReader(player.CurrentSong.FilePath);
            var slider = (player == PlayerLeft) ? sliderVolumePlayerLeft : sliderVolumePlayerRight;
            // The slider range 0–100 maps to reader volume 0–1; for example, 75 gives 0.75f.
            player.AudioFile.Volume = ((float)slider.Value) / 100.0f;

            if (Properties.Settings.Default.ShowVuMeter)
            {
                // The meter wraps the reader's samples so level events fire as audio is pulled
                // through it. Any previous meter on this deck is unsubscribed first, so stale
                // meters stop updating the display.
                var meter = new ChannelMeteringSampleProvider(player.AudioFile.ToSampleProvider());
                if (player == PlayerLeft)
                {
                    if (leftChMeter != null)
                    {
                        leftChMeter.VolumeCalculated -= LeftChMeter_VolumeCalculated;
                        leftChMeter = null;
                    }
                    leftChMeter = meter;
                    leftChMeter.VolumeCalculated += LeftChMeter_VolumeCalculated;
                }
                else
                {
                    if (rightChMeter != null)
                    {
                        rightChMeter.VolumeCalculated -= RightChMeter_VolumeCalculated;
                        rightChMeter = null;
                    }
                    rightChMeter = meter;
                    rightChMeter.VolumeCalculated += RightChMeter_VolumeCalculated;
                }
                // The metered chain is converted back to 16-bit wave data for the output device;
                // without the meter, the reader is played directly.
                player.OutputDevice.Init(meter.ToWaveProvider16());
            }
            else
                player.OutputDevice.Init(player.AudioFile);
            player.CurrentPosition = 0;
            // MaxPosition is the file's total length in seconds, and CurrentPosition starts at 0.
            player.MaxPosition = player.AudioFile.TotalTime.TotalSeconds;

            player.CurrentSong.Status = Song.SongStatus.Loaded;
        }
        catch (Exception ex)
        {
            ShowStatus(Icons.ErrorIcon, $"Song not loaded because of an error: {ex.Message}.");
        }
    }
    /// <summary>
    /// Unloads a deck: it returns at once if nothing is loaded, otherwise it stops audio, video and
    /// the timer, and resets the play button icon. It then detaches and stops that deck's meter
    /// when metering is enabled, disposes the reader, zeroes the positions, sets the song to Idle
    /// and clears the timeline canvas.
    /// </summary>
    private void EjectSong(Player player, System.Windows.Controls.Canvas canvas)
    {
        try
        {
            // Stop any currently playing track
            if (player.CurrentSong == null)
                return;
            if (player.OutputDevice.PlaybackState == PlaybackState.Playing || player.OutputDevice.PlaybackState == PlaybackState.Paused)
            {
                if (player.CurrentSong.Type == Song.MediaType.Video)
                {
                    if (videoPlayer != null && videoPlayer.IsLoaded)
                        videoPlayer.StopVideo(player == PlayerLeft ? VideoPlayerWindow.VideoPlayerActive.Left : VideoPlayerWindow.VideoPlayerActive.Right, closeIfNotUsed: true);
                }
                player.OutputDevice.Stop();
                player.PlayTimer.Stop();
                if (player == PlayerLeft)
                    btnPlayerLeftPlay.Tag = ButtonIcon.Play.ToString();
                else
                    btnPlayerRightPlay.Tag = ButtonIcon.Play.ToString();
            }
            if (Properties.Settings.Default.ShowVuMeter)
            {
                if (player == PlayerLeft)
                {
                    if (leftChMeter != null)
                    {
                        leftChMeter.VolumeCalculated -= LeftChMeter_VolumeCalculated;
                        leftChMeter = null;
                    }
                    vuMeterLeft.Stop();
                }
                else
                {
                    if (rightChMeter != null)
                    {
                        rightChMeter.VolumeCalculated -= RightChMeter_VolumeCalculated;
                        rightChMeter = null;
                    }
                    vuMeterRight.Stop();
                }
            }

            player.AudioFile?.Dispose();
            player.AudioFile = null;
            player.CurrentPosition = 0;
            player.MaxPosition = 0;
            if (player.CurrentSong != null)
            {
                player.CurrentSong.Status = Song.SongStatus.Idle;
                player.CurrentSong = null;
            }
            canvas.Children.Clear(); // Clear the timeline
        }
        catch (Exception ex)
        {
            ShowStatus(Icons.ErrorIcon, $"Song not unloaded because of an error: {ex.Message}.");
        }
    }

    private void btnPlayerLeftPlay_Click(object sender, RoutedEventArgs e) { PlaySong(PlayerLeft); }

    private void btnPlayerRightPlay_Click(object sender, RoutedEventArgs e) { PlaySong(PlayerRight); }

    /// <summary>
    /// Toggles a deck: Playing becomes Paused; Stopped or Paused becomes Playing. The button's Tag
    /// carries the icon name to show, the timer and VU meter follow the audio state, and nothing
    /// happens without a loaded reader and device.
    /// </summary>
    private void PlaySong(Player player)
    {
        if (player.AudioFile != null && player.OutputDevice != null)
        {
            var playerButton = (player == PlayerLeft) ? btnPlayerLeftPlay : btnPlayerRightPlay;

            switch (player.OutputDevice.PlaybackState)
            {
                case PlaybackState.Playing:
                    PauseVideo(player);
                    player.OutputDevice.Pause();
                    player.PlayTimer.Stop();
                    playerButton.Tag = ButtonIcon.Play.ToString();
                    StopVuMeter(player);
                    player.CurrentSong.Status = Song.SongStatus.Paused;
                    break;
                case PlaybackState.Stopped:
                case PlaybackState.Paused:
                    PlayVideo(player);
                    player.OutputDevice.Play();
                    player.PlayTimer.Start();
                    playerButton.Tag = ButtonIcon.Pause.ToString();
                    StartVuMeter(player);
                    player.CurrentSong.Status = Song.SongStatus.Playing;
                    break;
            }

            // Runs after either branch, so pausing triggers it too. With the auto-mixer and data
            // sync on, every playlist song whose codes list the current song is locked and has its
            // group cleared.
            if (_autoMixer && _syncData && player.CurrentSong.Grouped)
            {
                // Lock the other members of the group
                var songsToModify = PlaylistSongList.Songs
                            .Where(song => song.GroupedCodes != null && song.GroupedCodes.Contains(player.CurrentSong.Code)).ToList();

                foreach (var songOther in songsToModify)
                {
                    songOther.Locked = true;
                    // Once the lists are cleared, later calls find no song naming this code. The
                    // current song's own GroupedCodes is left unchanged.
                    songOther.GroupedCodes = new List<string>(); // Reset other group members
                }
            }
        }
    }

    /// <summary>
    /// Acts on one deck per call: the left deck if it is playing, otherwise the right deck if it is
    /// playing.
    /// </summary>
    private void StopSong()
    {
        // Stop any currently playing track
        if (PlayerLeft.OutputDevice.PlaybackState == PlaybackState.Playing)
        {
            StopVideo(PlayerLeft);
            PlayerLeft.OutputDevice.Stop();
            PlayerLeft.PlayTimer.Stop();
            btnPlayerLeftPlay.Tag = ButtonIcon.Play.ToString();
            StopVuMeter(PlayerLeft);
            PlayerLeft.CurrentSong.Status = Song.SongStatus.Stopped;
        }
        else
        if (PlayerRight.OutputDevice.PlaybackState == PlaybackState.Playing)
        {
            StopVideo(PlayerRight);
            PlayerRight.OutputDevice.Stop();
            PlayerRight.PlayTimer.Stop();
            btnPlayerRightPlay.Tag = ButtonIcon.Play.ToString();
            StopVuMeter(PlayerRight);
            PlayerRight.CurrentSong.Status = Song.SongStatus.Stopped;
        }
    }
    /// <summary>
    /// Same left-first, single-deck rule as StopSong, but pauses instead of stopping.
    /// </summary>
    private void PauseSong()
    {
        if (PlayerLeft.OutputDevice.PlaybackState == PlaybackState.Playing)
        {
            PauseVideo(PlayerLeft);
            PlayerLeft.OutputDevice.Pause();
            PlayerLeft.PlayTimer.Stop();
            btnPlayerLeftPlay.Tag = ButtonIcon.Play.ToString();
            StopVuMeter(PlayerLeft);
            PlayerLeft.CurrentSong.Status = Song.SongStatus.Paused;
        }
        else
        if (PlayerRight.OutputDevice.PlaybackState == PlaybackState.Playing)
        {
            PauseVideo(PlayerRight);
            PlayerRight.OutputDevice.Pause();
            PlayerRight.PlayTimer.Stop();
            btnPlayerRightPlay.Tag = ButtonIcon.Play.ToString();
            StopVuMeter(PlayerRight);
            PlayerRight.CurrentSong.Status = Song.SongStatus.Paused;
        }
    }
    /// <summary>
    /// Resumes the first paused deck, left before right.
    /// </summary>
    private void ContinuePlaySong()
    {
        if (PlayerLeft.OutputDevice.PlaybackState == PlaybackState.Paused)
        {
            ContinuePlayVideo(PlayerLeft);
            PlayerLeft.OutputDevice.Play();
            PlayerLeft.PlayTimer.Start();
            btnPlayerLeftPlay.Tag = ButtonIcon.Pause.ToString();
            StartVuMeter(PlayerLeft);
            PlayerLeft.CurrentSong.Status = Song.SongStatus.Playing;
        }
        else
        if (PlayerRight.OutputDevice.PlaybackState == PlaybackState.Paused)
        {
            ContinuePlayVideo(PlayerRight);
            PlayerRight.OutputDevice.Play();
            PlayerRight.PlayTimer.Start();
            btnPlayerRightPlay.Tag = ButtonIcon.Pause.ToString();
            StartVuMeter(PlayerRight);
            PlayerRight.CurrentSong.Status = Song.SongStatus.Playing;
        }
    }
    /// <summary>
    /// Rewinds the first playing deck by setting its CurrentPosition to 0 after restarting its
    /// video.
    /// </summary>
    private void ReplaySong()
    {
        if (PlayerLeft.OutputDevice.PlaybackState == PlaybackState.Playing)
        {
            ReplayVideo(PlayerLeft);
            PlayerLeft.CurrentPosition = 0;
        }
        else
        if (PlayerRight.OutputDevice.PlaybackState == PlaybackState.Playing)
        {
            ReplayVideo(PlayerRight);
            PlayerRight.CurrentPosition = 0;
        }
    }
    /// <summary>
    /// Copies the reader's time into CurrentPosition on each tick. When the output device reports
    /// Stopped, the song is marked Stopped, the timer ends, the button shows Play and the video
    /// stops.
    /// </summary>
    private void playerLeftTimer_Tick(object sender, EventArgs e)
    {
        if (PlayerLeft.AudioFile != null)
        {
            PlayerLeft.CurrentPosition = PlayerLeft.AudioFile.CurrentTime.TotalSeconds;

            if (PlayerLeft.OutputDevice.PlaybackState == PlaybackState.Stopped)
            {
                PlayerLeft.CurrentSong.Status = Song.SongStatus.Stopped;
                PlayerLeft.PlayTimer.Stop();
                btnPlayerLeftPlay.Tag = ButtonIcon.Play.ToString();
                StopVideo(PlayerLeft);
            }
        }
    }
    /// <summary>
    /// Mirror of the left timer tick, for the right deck.
    /// </summary>
    private void playerRightTimer_Tick(object sender, EventArgs e)
    {
        if (PlayerRight.AudioFile != null)
        {
            PlayerRight.CurrentPosition = PlayerRight.AudioFile.CurrentTime.TotalSeconds;

            if (PlayerRight.OutputDevice.PlaybackState == PlaybackState.Stopped)
            {
                PlayerRight.CurrentSong.Status = Song.SongStatus.Stopped;
                PlayerRight.PlayTimer.Stop();
                btnPlayerRightPlay.Tag = ButtonIcon.Play.ToString();
                StopVideo(PlayerRight);
            }
        }
    }

    private void btnPlayerLeftNext_Click(object sender, RoutedEventArgs e)
    {
        // The next song is loaded and started only when GetNextSong returns one.
        Song songNext = GetNextSong(PlayerLeft.CurrentSong);
        if (songNext != null)
        {
            LoadSong(songNext, PlayerLeft);
            PlaySong(PlayerLeft);
        }
    }
    private void btnPlayerLeftPrevious_Click(object sender, RoutedEventArgs e)
    {
        // Loads the previous song, then calls PlaySong, which starts it from the Stopped state
        // left by LoadSong.
        Song songPrevious = GetPreviousSong(PlayerLeft.CurrentSong);
        LoadSong(songPrevious, PlayerLeft);
        PlaySong(PlayerLeft);
    }
    private void btnPlayerRightNext_Click(object sender, RoutedEventArgs e)
    {
        // Same as the left next button, for the right deck.
        Song songNext = GetNextSong(PlayerRight.CurrentSong);
        if (songNext != null)
        {
            LoadSong(songNext, PlayerRight);
            PlaySong(PlayerRight);
        }
    }
    private void btnPlayerRightPrevious_Click(object sender, RoutedEventArgs e)
    {
        // Same as the left previous button, for the right deck.
        Song songPrevious = GetPreviousSong(PlayerRight.CurrentSong);
        LoadSong(songPrevious, PlayerRight);
        PlaySong(PlayerRight);
    }
    /// <summary>
    /// Assigns a scheduled PlayTime to each playlist song, in order. Recalculation happens when
    /// AutoMixer is on, or whenever autoMixerRequired is false. The running offset starts at minus
    /// the elapsed time of a playing or paused deck, so the first song's time is when the current
    /// track began.
    /// </summary>
    private void RecalculatePlayTimes(bool skipAlarmed = true, bool autoMixerRequired = true)
    {
        if (AutoMixer || (!AutoMixer && !autoMixerRequired))
        {
            TimeSpan secondsNext = TimeSpan.Zero;
            // The left deck is checked first; the right deck's position is used only when the left
            // deck is neither playing nor paused.
            if (PlayerLeft.CurrentSong?.Status == Song.SongStatus.Playing || PlayerLeft.CurrentSong?.Status == Song.SongStatus.Paused)
                secondsNext = TimeSpan.FromSeconds(PlayerLeft.CurrentPosition).Negate();
            else if (PlayerRight.CurrentSong?.Status == Song.SongStatus.Playing || PlayerRight.CurrentSong?.Status == Song.SongStatus.Paused)
                secondsNext = TimeSpan.FromSeconds(PlayerRight.CurrentPosition).Negate();

            DateTime now = DateTime.Now;
            foreach (Song song in PlaylistSongList.Songs)
            {
                // Non-alarmed songs get now plus the offset, while alarmed songs keep their
                // PlayTime. With skipAlarmed, alarmed songs are skipped entirely and do not
                // advance the offset.
                if (!song.Alarmed)
                    song.PlayTime = now.Add(secondsNext);
                else if (skipAlarmed)
                    continue;
                // A positive period spaces songs a fixed interval apart regardless of duration.
                // For example, with a period of 10 and a start of 19:59:30, the next song gets
                // 19:59:40.
                if (Properties.Settings.Default.AutoMixerPeriodInSeconds > 0)
                    secondsNext = secondsNext.Add(TimeSpan.FromSeconds(Properties.Settings.Default.AutoMixerPeriodInSeconds));
                else
                {
                    if (song.Alarmed)
                    {
                        // Aligns the offset to the alarm time before its duration is added. For
                        // example, an offset of 5 min and an alarm at now+7 min give diff = -2
                        // min, so the offset becomes 7 min.
                        TimeSpan diff = DateTime.Now.AddSeconds(secondsNext.TotalSeconds) - song.PlayTime;
                        secondsNext = secondsNext.Subtract(diff);
                    }
                    // With no positive period, each song advances the offset by its duration plus
                    // the period. For example, at 20:00 with the left deck 30 s in, a 3:00 song
                    // gets 19:59:30 and the next one 20:02:30.
                    secondsNext = secondsNext.Add(song.Duration).Add(TimeSpan.FromSeconds(Properties.Settings.Default.AutoMixerPeriodInSeconds));
                }
            }
            // Notifies listeners with the name "Songs" once all times are set, so views bound to
            // it can re-read the new PlayTime values.
            OnPropertyChanged("Songs");
        }
    }
}
