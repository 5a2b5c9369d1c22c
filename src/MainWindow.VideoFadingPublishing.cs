/*
 * Keeps a video window in step with two audio decks, turns the crossfader and deck sliders into
 * audio volume or video opacity, runs timed auto-fades, and posts playlist data to a web API while
 * polling it for ratings and commands. Each video helper maps a Player to the Left or Right slot
 * of one shared videoPlayer window, which is created on demand and set to null when it closes;
 * most helpers forward a call only while that window is loaded. The mixer slider moves both deck
 * volume sliders, and their handlers either set audio volume or, while a video window is loaded,
 * mute the deck and set that slot's opacity. The fade timer steps the mixer until it hits an end,
 * then FadeSongStop stops the faded-out deck and rotates the playlist. Each web call wraps
 * SharedData.ApiJsonPayload and a function name in a JSON body, posts it to SharedData.ApiURL with
 * the ApiToken header, and reads a boolean status from the reply.
 */
using PartyMix.Common;
using PartyMix.Model;
using PartyMix.Properties;
using System.Diagnostics;
using System.Text;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using Application = System.Windows.Application;
using BusyIndicator = PartyMix.Controls.BusyIndicator;
using File = System.IO.File;
using System.ComponentModel;


namespace PartyMix;

/// <summary>
/// Interaction logic for MainWindow.xaml
/// </summary>
public partial class MainWindow : Window, INotifyPropertyChanged
{
    /// <summary>
    /// Acts as a play/pause toggle for a video song. YouTube songs always go through
    /// PlayVideoInNewWindow. Local songs are paused if their slot is playing, resumed if paused,
    /// and started fresh if stopped or if no loaded window exists. Audio-only songs are left
    /// untouched.
    /// </summary>
    private void PlayVideo(Player player)
    {
        if (player.CurrentSong.Type == Song.MediaType.Video)
        {
            // The deck's own audio is silenced whenever a video song plays; the slider handlers
            // then express that deck's level as window opacity instead of volume.
            player.AudioFile.Volume = 0f;
            var videoPlayerActive = player == PlayerLeft ? VideoPlayerWindow.VideoPlayerActive.Left : VideoPlayerWindow.VideoPlayerActive.Right;

            // YouTube songs skip the state check, but PlayVideoInNewWindow still does nothing
            // unless song.FilePath exists on disk.
            if (player.CurrentSong.Source == Song.SongSource.YouTube)
            {
                PlayVideoInNewWindow(videoPlayerActive, player.CurrentSong);
            }
            else { 

                if (videoPlayer != null && videoPlayer.IsLoaded)
                {
                    // Only the slot owned by this deck is inspected, so toggling the left deck
                    // never pauses or restarts the right video.
                    switch (videoPlayerActive == VideoPlayerWindow.VideoPlayerActive.Left
                                ? videoPlayer.PlayerLeftState
                                : videoPlayer.PlayerRightState)
                    {
                        case VideoPlayerWindow.PlayerState.Playing:
                            videoPlayer.PauseVideo(videoPlayerActive);
                            break;

                        case VideoPlayerWindow.PlayerState.Paused:
                            videoPlayer.ContinuePlayVideo(videoPlayerActive, 0);
                            break;

                        case VideoPlayerWindow.PlayerState.Stopped:
                            PlayVideoInNewWindow(videoPlayerActive, player.CurrentSong);
                            break;
                    }
                }
                else
                {
                    PlayVideoInNewWindow(videoPlayerActive, player.CurrentSong);
                }
            }
        }
    }

    /// <summary>
    /// Pauses this deck's slot only when a loaded window already exists, so pausing never opens a
    /// window.
    /// </summary>
    private void PauseVideo(Player player)
    {
        if (player.CurrentSong.Type == Song.MediaType.Video)
        {
            var videoPlayerActive = player == PlayerLeft ? VideoPlayerWindow.VideoPlayerActive.Left : VideoPlayerWindow.VideoPlayerActive.Right;

            if (videoPlayer != null && videoPlayer.IsLoaded)
            {
                videoPlayer.PauseVideo(videoPlayerActive);
            }                    
        }
    }

    /// <summary>
    /// The same StopVideo call with true is made by FadeSongStop when a fade finishes on a video
    /// song.
    /// </summary>
    private void StopVideo(Player player)
    {
        if (player.CurrentSong.Type == Song.MediaType.Video)
        {
            var videoPlayerActive = player == PlayerLeft ? VideoPlayerWindow.VideoPlayerActive.Left : VideoPlayerWindow.VideoPlayerActive.Right;

            if (videoPlayer != null && videoPlayer.IsLoaded)
            {
                videoPlayer.StopVideo(videoPlayerActive, true);
            }
        }
    }

    /// <summary>
    /// Resumes the slot without opening a window, unlike PlayVideo, which opens one when the slot
    /// is stopped.
    /// </summary>
    private void ContinuePlayVideo(Player player)
    {
        if (player.CurrentSong.Type == Song.MediaType.Video)
        {
            var videoPlayerActive = player == PlayerLeft ? VideoPlayerWindow.VideoPlayerActive.Left : VideoPlayerWindow.VideoPlayerActive.Right;

            if (videoPlayer != null && videoPlayer.IsLoaded)
            {
                videoPlayer.ContinuePlayVideo(videoPlayerActive, 0);
            }
        }
    }

    /// <summary>
    /// A closed or missing window makes this a no-op, even for a video song.
    /// </summary>
    private void ReplayVideo(Player player)
    {

        if (player.CurrentSong.Type == Song.MediaType.Video)
        {
            var videoPlayerActive = player == PlayerLeft ? VideoPlayerWindow.VideoPlayerActive.Left : VideoPlayerWindow.VideoPlayerActive.Right;

            if (videoPlayer != null && videoPlayer.IsLoaded)
            {
                videoPlayer.ReplayVideo(videoPlayerActive);
            }
        }
    }

    /// <summary>
    /// Hands the audio deck's CurrentPosition to the window's CheckVideo for this deck's slot; the
    /// slot is resolved only after the window is known to be loaded.
    /// </summary>
    private void CheckVideoIsPlaying(Player player)
    {
        if (player.CurrentSong.Type == Song.MediaType.Video)
        {
            if (videoPlayer != null && videoPlayer.IsLoaded)
            {
                var videoPlayerActive = player == PlayerLeft ? VideoPlayerWindow.VideoPlayerActive.Left : VideoPlayerWindow.VideoPlayerActive.Right;
                videoPlayer.CheckVideo(videoPlayerActive, player.CurrentPosition);
            }
        }
    }

    /// <summary>
    /// UseShellExecute makes Process.Start hand the path to the shell, so a file or URL opens in
    /// its default handler instead of being run as a program. A null or empty path is ignored.
    /// </summary>
    private void PlayVideoInBrowser(Song song)
    {                   
        if (!string.IsNullOrEmpty(song.FilePath))
        {
            Process.Start(new ProcessStartInfo(song.FilePath)
            {
                UseShellExecute = true,
            });
        }        
    }

    /// <summary>
    /// Plays the song in the left slot at full volume, with the left slot fully opaque and the
    /// right slot hidden. It passes no next song and an empty string as the last argument, and
    /// reuses an already loaded window.
    /// </summary>
    private void PreviewVideo(Song song)
    {       
        if(videoPlayer == null || !videoPlayer.IsLoaded)
        {
            videoPlayer = new VideoPlayerWindow(_autoMixer);
            // When the window closes, the field is cleared and both decks are stopped and ejected,
            // so neither deck keeps a song that has no window to show it.
            videoPlayer.Closed += (s,e) => { 
                videoPlayer = null;
                StopSong();
                EjectSong(PlayerLeft, timelineCanvasLeft);
                EjectSong(PlayerRight, timelineCanvasRight);
            };           
        }
        
        videoPlayer.SetVolume(1f);
        videoPlayer.SetOpacity(VideoPlayerWindow.VideoPlayerActive.Left, 1f);
        videoPlayer.SetOpacity(VideoPlayerWindow.VideoPlayerActive.Right, 0f);
        videoPlayer.PlaySong(song, VideoPlayerWindow.VideoPlayerActive.Left, song.FilePath, null, string.Empty);       
        videoPlayer.Show();
        videoPlayer.Activate();
    }

    /// <summary>
    /// Opens or reuses the window only if the song file exists; a missing file silently does
    /// nothing. The Closing handler clears the field, stops playback and ejects both decks, and
    /// Closed clears the field again. With auto-mix on, the song returned by GetNextSong is handed
    /// over as well, together with _qRcodeURL.
    /// </summary>
    private async void PlayVideoInNewWindow(VideoPlayerWindow.VideoPlayerActive videoPlayerActive, Song song)
    {
        if (File.Exists(song.FilePath))
        {
            if (videoPlayer == null || !videoPlayer.IsLoaded)
            {
                videoPlayer = new VideoPlayerWindow(_autoMixer);
                videoPlayer.Closing += (s, e) =>
                {
                    videoPlayer = null;
                    StopSong();
                    EjectSong(PlayerLeft, timelineCanvasLeft);
                    EjectSong(PlayerRight, timelineCanvasRight);
                };
                videoPlayer.Closed += (s, e) =>
                {
                    videoPlayer = null;
                };
            }
            videoPlayer.PlaySong(song, videoPlayerActive, song.FilePath, _autoMixer ? GetNextSong(song) : null, _qRcodeURL);                      
            videoPlayer.Show();
            videoPlayer.Activate();

            // Opacity follows each deck's volume slider, e.g. a left slider at 75 gives 0.75. The
            // crossfader position therefore decides how much of each video shows.
            videoPlayer.SetOpacity(VideoPlayerWindow.VideoPlayerActive.Left, (float)sliderVolumePlayerLeft.Value/100f);
            videoPlayer.SetOpacity(VideoPlayerWindow.VideoPlayerActive.Right, (float)sliderVolumePlayerRight.Value / 100f);
        }
    }

    private void sliderPositionPlayerLeft_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
    {
        // Slider values are in seconds. A gap of one second or less is ignored, so a slider that
        // playback nudges from 30.4 to 30.9 does not seek the audio; a jump to 45 does.
        if (PlayerLeft.AudioFile is not null)
        {
            // turns out, changing the CurrentTime is kinda expensive performance wise
            if (Math.Abs(PlayerLeft.AudioFile.CurrentTime.TotalSeconds - e.NewValue) > 1)
                PlayerLeft.AudioFile.CurrentTime = TimeSpan.FromSeconds(e.NewValue);
        }
    }

    /// <summary>
    /// The video seeks only when the drag ends, using the slider's final value, while the audio
    /// follows every value change on the way.
    /// </summary>
    private void sliderPositionPlayerLeft_DragCompleted(object sender, DragCompletedEventArgs e)
    {
        if (videoPlayer != null && videoPlayer.IsLoaded)
        {
            videoPlayer.SetPosition(VideoPlayerWindow.VideoPlayerActive.Left, ((Slider)e.Source).Value);
        }
    }

    /// <summary>
    /// Mirrors the left handler: the audio seeks only when the slider is more than one second away
    /// from CurrentTime.
    /// </summary>
    private void sliderPositionPlayerRight_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
    {
        if (PlayerRight.AudioFile is not null)
        {
            // turns out, changing the CurrentTime is kinda expensive performance wise
            if (Math.Abs(PlayerRight.AudioFile.CurrentTime.TotalSeconds - e.NewValue) > 1)
                PlayerRight.AudioFile.CurrentTime = TimeSpan.FromSeconds(e.NewValue);
        }
    }

    /// <summary>
    /// Seeks the right video slot once, when the drag is released.
    /// </summary>
    private void sliderPositionPlayerRight_DragCompleted(object sender, DragCompletedEventArgs e)
    {
        if (videoPlayer != null && videoPlayer.IsLoaded)
        {
            videoPlayer.SetPosition(VideoPlayerWindow.VideoPlayerActive.Right, ((Slider)e.Source).Value);
        }
    }

    /// <summary>
    /// With a loaded window, the left audio stays muted and the slider sets the left slot's opacity
    /// instead. Without a window, the slider is a plain 0 to 100 volume, e.g. 40 gives 0.4.
    /// </summary>
    private void sliderVolumePlayerLeft_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
    {        
        if (PlayerLeft.AudioFile != null)
        {
            if (videoPlayer != null && videoPlayer.IsLoaded)
            {
                PlayerLeft.AudioFile.Volume = 0f;
                videoPlayer.SetOpacity(VideoPlayerWindow.VideoPlayerActive.Left, (float)sliderVolumePlayerLeft.Value / 100f);
                // A side at 50 or above becomes the window's CurrentSong. Both sides qualify only
                // at exactly 50; the mixer sets the right slider last, so the right song then ends
                // up in CurrentSong.
                if (sliderVolumePlayerLeft.Value >= 50)
                {
                    videoPlayer.CurrentSong = PlayerLeft.CurrentSong;
                }
            }
            else
            {
                PlayerLeft.AudioFile.Volume = (float)sliderVolumePlayerLeft.Value / 100f;
            }
        }       
    }

    /// <summary>
    /// Same rules as the left handler, applied to the right deck and the right video slot.
    /// </summary>
    private void sliderVolumePlayerRight_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
    {
        if (PlayerRight.AudioFile != null)
        {
            if (videoPlayer != null && videoPlayer.IsLoaded)
            {
                PlayerRight.AudioFile.Volume = 0f;
                videoPlayer.SetOpacity(VideoPlayerWindow.VideoPlayerActive.Right, (float)sliderVolumePlayerRight.Value / 100f);
                if (sliderVolumePlayerRight.Value >= 50)
                {
                    videoPlayer.CurrentSong = PlayerRight.CurrentSong;
                }
            }
            else
            {
                PlayerRight.AudioFile.Volume = (float)sliderVolumePlayerRight.Value / 100f;
            }
        }
    }

    /// <summary>
    /// The mixer works as a crossfader. A mixer at 30 sets left to 30 and right to 70, so the two
    /// always add up to 100. The null check skips calls made before both sliders are assigned.
    /// </summary>
    private void sliderVolumeMixer_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
    {
        // change each player's volume according to mixer volume
        if (sliderVolumePlayerLeft != null && sliderVolumePlayerRight != null)
        {
            sliderVolumePlayerLeft.Value = sliderVolumeMixer.Value;
            sliderVolumePlayerRight.Value = 100 - sliderVolumeMixer.Value;
        }
    }

    /// <summary>
    /// A left double-click jumps to Maximum and a right double-click to Minimum; any other button
    /// leaves the slider as it is.
    /// </summary>
    private void sliderVolume_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
        // set the volume to 100% or 0% on mouse double click
        if (sender is Slider slider)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                slider.Value = slider.Maximum;
            }
            else if (e.ChangedButton == MouseButton.Right)
            {
                slider.Value = slider.Minimum;
            }
        }
    }

    private void btnMasterMute_Click(object sender, RoutedEventArgs e)
    {
        MasterMute = !MasterMute;
    }       

    /// <summary>
    /// An empty left deck returns at once. Otherwise the left song is started if it isn't playing,
    /// and a fade starts only when both decks have loaded audio. StopSongOnAutoFade is re-read from
    /// Settings on every click.
    /// </summary>
    private void btnAutoFadePlayerLeft_Click(object sender, RoutedEventArgs e)
    {
        if (PlayerLeft.CurrentSong != null) 
        { 
            if (PlayerLeft.CurrentSong.Status != Song.SongStatus.Playing) 
            { 
                PlaySong(PlayerLeft); 
            }
        }
        else 
        { 
            return; 
        }
        // With fadeToRight set, each tick raises the mixer toward 100, which brings the left
        // slider up and the right slider down.
        if (PlayerLeft.AudioFile != null && PlayerRight.AudioFile != null)
        {
            fadeToRight = true;
            StopSongOnAutoFade = Settings.Default.StopSongOnAutoFadeButtonClick;
            fadeTimer.Start();
        }
    }

    /// <summary>
    /// Mirror of the left button: an empty right deck returns at once, otherwise the right song
    /// starts if needed and the fade lowers the mixer toward 0.
    /// </summary>
    private void btnAutoFadePlayerRight_Click(object sender, RoutedEventArgs e)
    {
        if (PlayerRight.CurrentSong != null) 
        { 
            if (PlayerRight.CurrentSong.Status != Song.SongStatus.Playing) 
            { 
                 PlaySong(PlayerRight); 
            }
        }
        else 
        { 
            return; 
        }
        if (PlayerLeft.AudioFile != null && PlayerRight.AudioFile != null)
        {
            fadeToRight = false;
            StopSongOnAutoFade = Settings.Default.StopSongOnAutoFadeButtonClick;
            fadeTimer.Start();
        }
    }

    /// <summary>
    /// Dispatcher.Invoke runs the tick on the UI thread, because it reads and writes WPF sliders.
    /// When the mixer reaches 100, the right deck is handed to FadeSongStop; when it reaches 0, the
    /// left deck is.
    /// </summary>
    private void FadeTimer_Tick(object sender, EventArgs e, bool stopSong)
    {
        Dispatcher.Invoke(() =>
        {
            if (fadeToRight)
            {
                if (sliderVolumeMixer.Value < 100)
                {
                    // Each tick moves the mixer by fadeStep. With a step of 5 starting from 0, it
                    // takes 20 ticks to reach 100 and one more tick to call FadeSongStop.
                    sliderVolumeMixer.Value += fadeStep;
                }
                else
                {
                    FadeSongStop(stopSong, PlayerRight);
                }
            }
            else
            {
                if (sliderVolumeMixer.Value > 0)
                {
                    sliderVolumeMixer.Value -= fadeStep;
                }
                else
                {
                    FadeSongStop(stopSong, PlayerLeft);
                }
            }
        });
    }

    /// <summary>
    /// The timer always stops here, even when stopSong is false. With stopSong set and a song on
    /// the deck, it stops the video slot, output device and play timer, resets the play button icon
    /// and position, marks the song Stopped, and rotates the playlist.
    /// </summary>
    private void FadeSongStop(bool stopSong, Player player)
    {
        // Stopping the timer first keeps later ticks from calling this method again while the
        // mixer stays at its end value.
        fadeTimer.Stop();
        if (stopSong)
        {                        
            if (player.CurrentSong != null)
            {
                if (player.CurrentSong.Type == Song.MediaType.Video)
                {
                    if (videoPlayer != null && videoPlayer.IsLoaded)
                    { 
                        videoPlayer.StopVideo(player == PlayerLeft ? VideoPlayerWindow.VideoPlayerActive.Left : VideoPlayerWindow.VideoPlayerActive.Right, true);
                    }
                }
                player.OutputDevice.Stop();
                player.PlayTimer.Stop();
                if (player == PlayerLeft)
                {
                    btnPlayerLeftPlay.Tag = ButtonIcon.Play.ToString();
                }
                else
                {
                    btnPlayerRightPlay.Tag = ButtonIcon.Play.ToString();
                }
                player.CurrentSong.Status = Song.SongStatus.Stopped;
                player.CurrentPosition = 0;

                if (PlaylistSongList.Songs.Contains(player.CurrentSong))
                {
                    if (PlaylistSongList.Songs.IndexOf(player.CurrentSong) > -1)
                    {
                        // Collects every song from the top of the playlist down to the finished
                        // one, inclusive. If it sits at index 2, the songs at 0, 1 and 2 are
                        // taken.
                        var toBeRemovedSongs = PlaylistSongList.Songs.Where(song => PlaylistSongList.Songs.IndexOf(song) <= PlaylistSongList.Songs.IndexOf(player.CurrentSong)).ToList();
                        
                        // autoPlaylistChange is held true for the removals, the re-inserts and the
                        // new snapshot, and is reset only after all of them.
                        autoPlaylistChange = true;
                        foreach (var savedSong in toBeRemovedSongs)
                        {
                            PlaylistSongList.Songs.Remove(savedSong);
                        }

                        // stay in playlist
                        if (!Settings.Default.RemoveSongFromPlaylistAfterPlayed)
                        {
                            // Unless the setting says to drop played songs, the collected songs
                            // are unlocked and appended to the end in their original order, so the
                            // playlist rotates.
                            foreach (var savedSong in toBeRemovedSongs)
                            {
                                savedSong.Locked = false;

                                // re-add at the end of playlist
                                int index = PlaylistSongList.Songs.Count;
                                PlaylistSongList.Songs.Insert(index, savedSong);
                            }
                        }
                        // The snapshot is retaken after the rotation, so the rotated order becomes
                        // the new initialPlaylistSongList.
                        initialPlaylistSongList = PlaylistSongList.Clone();
                        autoPlaylistChange = false;

                        if (SyncData)
                        {
                            // With syncing on, the finished song's rating is reset using its Code.
                            ResetSongRating(player.CurrentSong.Code);
                        }
                                                
                        // Play times are recomputed because songs have moved or been removed.
                        RecalculatePlayTimes(true, true);
                    }
                }
            }
        }
    }
    
    /// <summary>
    /// Builds a six-character string, drawing each position independently at random from
    /// Characters, so characters can repeat.
    /// </summary>
    public string GenerateUniqueId()
    {
        return new string(Enumerable.Repeat(Characters, 6).Select(s => s[Random.Next(s.Length)]).ToArray());

    }

    /// <summary>
    /// Downloads audio for each playlist song in turn and counts only the calls that return true.
    /// The cancel button cancels the token, which stops the loop before the next song and is also
    /// passed into the current download.
    /// </summary>
    private async void btnWebSyncSongs_Click(object sender, RoutedEventArgs e)
    {
        ProgressText = "Syncing songs...";
        ProgressValue = 0;
        InProgress = true;

        // A new token source is made for each click and disposed once the loop and status message
        // are done.
        CancellationTokenSource _ctsBusyCancel = new();

        BusyIndicator.CancelVisibility = Visibility.Visible;
        BusyIndicator.CancelCommand = () =>
        {
            _ctsBusyCancel.Cancel();
            BusyIndicator.IsBusyVisible = Visibility.Collapsed;
        };
        BusyIndicator.IsBusyVisible = Visibility.Visible;

        var downloadCount = 0;
        foreach (var song in PlaylistSongList.Songs)
        {
            // Cancellation is checked only between songs; the song in progress relies on
            // DownloadAudioAsync honouring the token.
            if (_ctsBusyCancel.IsCancellationRequested) break;

            ProgressText = $"Downloading: {song.Artist} - {song.Title}...";
            ProgressValue = 0;

            if (await DownloadAudioAsync(song, _ctsBusyCancel.Token))
            {
                downloadCount++;
            }
        }

        // Any successful download marks the playlist Edited. A count of zero, including cancelling
        // on the first song, shows a warning instead.
        if (downloadCount > 0)
        {
            ShowStatus(Icons.InfoIcon, $@"{downloadCount} song(s) downloaded.");
            PlaylistSongList.Status = SongList.ListStatus.Edited;
        }
        else
        {
            ShowStatus(Icons.WarningIcon, $@"No new songs downloaded.");
        }

        InProgress = false;
        BusyIndicator.IsBusyVisible = Visibility.Collapsed;
        _ctsBusyCancel.Dispose();
    }

    /// <summary>
    /// Same flow as the audio sync, but it calls DownloadBestVideoAsync and reports videos.
    /// </summary>
    private async void btnWebSyncVideos_Click(object sender, RoutedEventArgs e)
    {
        ProgressText = "Syncing videos...";
        ProgressValue = 0;
        InProgress = true;

        CancellationTokenSource _ctsBusyCancel = new();

        BusyIndicator.CancelVisibility = Visibility.Visible;
        BusyIndicator.CancelCommand = () =>
        {
            _ctsBusyCancel.Cancel();
            BusyIndicator.IsBusyVisible = Visibility.Collapsed;
        };
        BusyIndicator.IsBusyVisible = Visibility.Visible;

        var downloadCount = 0;
        foreach (var song in PlaylistSongList.Songs)
        {
            if (_ctsBusyCancel.IsCancellationRequested) break;

            ProgressText = $"Downloading: {song.Artist} - {song.Title}...";
            ProgressValue = 0;

            if (await DownloadBestVideoAsync(song, _ctsBusyCancel.Token))
            {
                downloadCount++;
            }
        }

        if (downloadCount > 0)
        {
            ShowStatus(Icons.InfoIcon, $@"{downloadCount} video(s) downloaded.");
            PlaylistSongList.Status = SongList.ListStatus.Edited;
        }
        else
        {
            ShowStatus(Icons.WarningIcon, $@"No new videos downloaded.");
        }

        InProgress = false;
        BusyIndicator.IsBusyVisible = Visibility.Collapsed;
        _ctsBusyCancel.Dispose();
    }

    private async void btnPublishPlaylist_Click(object sender, RoutedEventArgs e)
    {
        PublishPlaylist();
    }

    /// <summary>
    /// The reply must hold a boolean status, or GetProperty or GetBoolean throws and the catch
    /// reports the message. A non-success HTTP code reports only the code.
    /// </summary>
    private async void PublishPlaylist()
    {
        try
        {
            // The serialized playlist is spliced in as raw JSON. SharedData.ApiJsonPayload sits
            // between the braces followed by a comma, so it must be JSON members without braces of
            // its own.
            var serializedPlaylistSongList = JsonSerializer.Serialize(PlaylistSongList);

            var payload = $@"{{" +
                          $@"{SharedData.ApiJsonPayload}," +
                          $@"""function"":""publish_playlist"",""playlist"":{serializedPlaylistSongList}" +
                          $@"}}";

            using var client = new HttpClient();
            {
                client.Timeout = TimeSpan.FromSeconds(15);
                client.DefaultRequestHeaders.Add("Authorization", SharedData.ApiToken);
                var content = new StringContent(payload, Encoding.UTF8, "application/json");

                // The post is awaited on the calling thread's context, so the UI updates
                // afterwards run where the click came from.
                var response = await client.PostAsync(SharedData.ApiURL, content);
                if (response.IsSuccessStatusCode)
                {
                    var jsonResponse = await response.Content.ReadAsStringAsync();
                    var jsonDoc = JsonSerializer.Deserialize<JsonElement>(jsonResponse);
                    var status = jsonDoc.GetProperty("status").GetBoolean();
                    if (status)
                    {
                        JsonElement? playlistId = null;
                        if (jsonDoc.TryGetProperty("playlist_id", out var playlistIdProp))
                        {
                            playlistId = playlistIdProp;
                        }
                        if (playlistId.HasValue)
                        {
                            // The returned playlist_id replaces the local Id when it differs, and
                            // only then is a new QR code requested. ToString on the element gives
                            // the raw text for a number, so 42 becomes "42".
                            if(PlaylistSongList.Id == string.Empty || PlaylistSongList.Id != playlistId.ToString())
                            {
                                PlaylistSongList.Id = playlistId.ToString();
                                GetQRcode();
                            }
                        }

                        // On success the list is saved as Published, the snapshot is retaken, and
                        // the matching project entry takes the new status.
                        PlaylistSongList.Status = SongList.ListStatus.Published;
                        SaveList(PlaylistSongList, PlaylistSongList.FullPath);

                        initialPlaylistSongList = PlaylistSongList.Clone();
                        ShowStatus(Icons.InfoIcon, "Playlist successfully published!");
                        
                        UpdateProjectPlaylist(PlaylistSongList);
                    }
                    else
                    {
                        ShowStatus(Icons.ErrorIcon, $"Playlist not published due to an error: {jsonDoc.GetProperty("error")}");
                    }
                }
                else
                {
                    ShowStatus(Icons.ErrorIcon, $"Playlist not published due to an error: {response.StatusCode}");
                }
            }
        }
        catch (Exception ex)
        {
            ShowStatus(Icons.ErrorIcon, $"Playlist not published due to an error: {ex.Message}");
        }
    }

    /// <summary>
    /// Uses the same request shape as publishing, with function update_playlist. The reply only
    /// drives a status message; the Id, list status and saved file stay as they are.
    /// </summary>
    private async void UpdatePlaylist()
    {
        try
        {
            var serializedPlaylistSongList = JsonSerializer.Serialize(PlaylistSongList);

            var payload = $@"{{" +
                          $@"{SharedData.ApiJsonPayload}," +
                          $@"""function"":""update_playlist"",""playlist"":{serializedPlaylistSongList}" +
                          $@"}}";

            using var client = new HttpClient();
            {
                client.Timeout = TimeSpan.FromSeconds(15);
                client.DefaultRequestHeaders.Add("Authorization", SharedData.ApiToken);
                var content = new StringContent(payload, Encoding.UTF8, "application/json");

                var response = await client.PostAsync(SharedData.ApiURL, content);
                if (response.IsSuccessStatusCode)
                {
                    var jsonResponse = await response.Content.ReadAsStringAsync();
                    var jsonDoc = JsonSerializer.Deserialize<JsonElement>(jsonResponse);
                    var status = jsonDoc.GetProperty("status").GetBoolean();
                    if (status == true)
                    {
                        ShowStatus(Icons.InfoIcon, "Playlist successfully updated!");
                    }
                    else
                    {
                        ShowStatus(Icons.ErrorIcon, $"Playlist not updated due to an error: {jsonDoc.GetProperty("error")}");
                    }
                }
                else
                {
                    ShowStatus(Icons.ErrorIcon, $"Playlist not updated due to an error: {response.StatusCode}");
                }
            }
        }
        catch (Exception ex)
        {
            ShowStatus(Icons.ErrorIcon, $"Playlist not updated due to an error: {ex.Message}");
        }
    }
    
    /// <summary>
    /// Matches the project entry by FullPath and copies the status onto it. No match changes
    /// nothing, and only the first match is updated.
    /// </summary>
    private void UpdateProjectPlaylist(SongList list)
    {
        var projectSongList = CurrentProject.ProjectSongList.FirstOrDefault(psl => psl.FullPath == list.FullPath);
        if (projectSongList != null)
        {
            projectSongList.Status = list.Status;
        }        
    }
    
    /// <summary>
    /// Starts GetRating on the thread pool without waiting. updateSyncDataContent stays false, so
    /// ratings are applied but the playlist UI is not rebuilt.
    /// </summary>
    private void btnRetrieveRating_Click(object sender, RoutedEventArgs e)
    {
        Task.Run(async () => await GetRating());
    }

    /// <summary>
    /// Starts two background polling loops that share one token: one for ratings and playlist
    /// order, one for commands. While the current source is live and not cancelled, another call
    /// returns at once, so the loops are never doubled. Cancelling _ctsSyncData lets the next call
    /// start fresh loops.
    /// </summary>
    private void DoSyncData()
    {
        if (_ctsSyncData != null && !_ctsSyncData.IsCancellationRequested)
            return;

        _ctsSyncData = new CancellationTokenSource();
        var token = _ctsSyncData.Token;

        // Task for GetRating
        Task.Run(async () =>
        {
            while (!token.IsCancellationRequested)
            {
                try
                {
                    // Passing true makes GetRating rebuild the playlist UI from the new ratings.
                    await GetRating(true);
                }
                catch (HttpRequestException)
                {
                    ShowStatus(Icons.WarningIcon, $"Rating sync failed. No internet?");
                    // Network errors show a warning and back off 3 seconds before the regular
                    // wait. Other errors back off silently. A cancellation during either delay
                    // throws out of the loop and ends the task.
                    await Task.Delay(3000, token);
                }
                catch (TaskCanceledException)
                {
                }
                catch (Exception)
                {
                    await Task.Delay(3000, token);
                }
                
                // The flag is cleared before publishing and set again if publishing fails, so a
                // failed push is retried on the next pass. A change that arrives while publishing
                // leaves the flag set as well.
                if (publishedPlaylistCollectionChanged)
                {
                    publishedPlaylistCollectionChanged = false;
                    if (!await PublishPlaylistSongPositions())
                        publishedPlaylistCollectionChanged = true;
                }

                // Each pass waits SyncDataPeriod from Settings, read anew every time, so a changed
                // setting takes effect on the next pass.
                await Task.Delay(Settings.Default.SyncDataPeriod, token);
            }
        }, token);

        // Task for GetCommands
        Task.Run(async () =>
        {
            // Polls GetCommands at the same period and with the same error handling as the rating
            // loop, but independently of it.
            while (!token.IsCancellationRequested)
            {
                try
                {
                    await GetCommands();
                }
                catch (HttpRequestException)
                {
                    ShowStatus(Icons.WarningIcon, $"Command sync failed. No internet?");
                    await Task.Delay(3000, token);
                }
                catch (TaskCanceledException)
                {
                }
                catch (Exception)
                {
                    await Task.Delay(3000, token);
                }

                await Task.Delay(Settings.Default.SyncDataPeriod, token);
            }
        }, token);
    }

    /// <summary>
    /// Returns false when building, sending or reading throws, e.g. after the 10-second timeout or
    /// when a reply has no boolean status. DoSyncData then retries on its next pass.
    /// </summary>
    private async Task<bool> PublishPlaylistSongPositions()
    {
        try
        {
            // The playlist order is sent as song Codes joined by commas, e.g. codes A, B and C
            // give "A,B,C".
            var songCodes = string.Join(",", PlaylistSongList.Songs.Select(s => s.Code));

            var payload = $@"{{" +
                          $@"{SharedData.ApiJsonPayload}," +
                          $@"""function"":""publish_playlist_song_positions""," +
                          $@"""playlist_id"":{PlaylistSongList.Id}," +
                          $@"""song_list"":""{songCodes}""" +
                          $@"}}";

            using var client = new HttpClient();
            {
                client.Timeout = TimeSpan.FromSeconds(10);
                client.DefaultRequestHeaders.Add("Authorization", SharedData.ApiToken);
                var content = new StringContent(payload, Encoding.UTF8, "application/json");
                // The playlist Id goes into the payload without quotes, so it must already be
                // valid JSON as written, such as a number.
                var response = await client.PostAsync(SharedData.ApiURL, content);
                if (response.IsSuccessStatusCode)
                {
                    var jsonResponse = await response.Content.ReadAsStringAsync();
                    var jsonDoc = JsonSerializer.Deserialize<JsonElement>(jsonResponse);
                    var status = jsonDoc.GetProperty("status").GetBoolean();
                }
            }            
        }
        catch (Exception)
        {
            return false;
        }        
        return true;
    }

    /// <summary>
    /// Rating requests need an Id, which publishing gives the playlist. Without one the method
    /// returns before any request is made.
    /// </summary>
    private async Task GetRating(bool updateSyncDataContent = false)
    {
        if (string.IsNullOrEmpty(PlaylistSongList?.Id))
        {
            return;
        }

        var payload = $@"{{" +
                      $@"{SharedData.ApiJsonPayload}," +
                      $@"""function"":""get_rating""," +
                      $@"""playlist_id"":{PlaylistSongList.Id}" +
                      $@"}}";

        using var client = new HttpClient();
        {
            client.Timeout = TimeSpan.FromSeconds(10);
            client.DefaultRequestHeaders.Add("Authorization", SharedData.ApiToken);
            var content = new StringContent(payload, Encoding.UTF8, "application/json");

            var response = await client.PostAsync(SharedData.ApiURL, content);
            if (response.IsSuccessStatusCode)
            {
                var jsonResponse = await response.Content.ReadAsStringAsync();
                var jsonDoc = JsonSerializer.Deserialize<JsonElement>(jsonResponse);
                var status = jsonDoc.GetProperty("status").GetBoolean();

                if (status == true)
                {
                    var ratings = jsonDoc.GetProperty("ratings");
                    // The ratings array is read as a list of Song objects, which
                    // ApplyRatingsToPlaylist then matches against the playlist.
                    List<Song> updateSongRatingList = JsonSerializer.Deserialize<List<Song>>(ratings.ToString());

                    // An empty ratings list or an empty playlist leaves the playlist and UI
                    // unchanged.
                    if (updateSongRatingList is null || updateSongRatingList.Count == 0 || 
                        PlaylistSongList?.Songs is null || PlaylistSongList.Songs.Count == 0)
                    {
                        return;  // early exit
                    }

                    ApplyRatingsToPlaylist(PlaylistSongList.Songs, updateSongRatingList);

                    if (updateSyncDataContent)
                    {
                        // The sorted list is built on the calling thread, and only the UI update
                        // is sent to the dispatcher; both shown callers run this method on the
                        // thread pool.
                        var finalSortedList = BuildFinalSortedList(PlaylistSongList.Songs);
                        
                        await Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            UpdatePlaylistUI(finalSortedList);
                        });
                    }
                }
                else
                {
                    // A false status reports the server's error and turns SyncData off, whereas an
                    // HTTP failure only shows a message and leaves syncing on.
                    ShowStatus(Icons.ErrorIcon, $"Rating not received due to an error: {jsonDoc.GetProperty("error")}");
                    SyncData = false;
                }
            }
            else
            {
                ShowStatus(Icons.InfoIcon, $"Rating not received due to an error: {response.StatusCode}.");
            }
        }
    }
}
