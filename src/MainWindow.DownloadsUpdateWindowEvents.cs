using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using FFMpegCore;
using PartyMix.Model;
using PartyMix.Properties;
using static PartyMix.Common.SharedData;
using File = System.IO.File;
using Path = System.IO.Path;

namespace PartyMix;

public partial class MainWindow : INotifyPropertyChanged
{
    #region Private members

    #region Private helper methods

    /// <summary>
    /// Returns a two-element array of URLs, video first and audio second, or two empty strings on
    /// any failure. It sorts ascending and takes the first stream, so it picks the lowest video
    /// height and the lowest audio bitrate rather than the best.
    /// </summary>
    private async Task<string[]> GetStreamUrlFromVideoId(string videoId)
    {
        try
        {
            // The manifest request is cancelled after five seconds, and the
            // OperationCanceledException catch below turns that timeout into its own status
            // message.
            using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(5));
            var streamManifest = await youtubeClient.Videos.Streams.GetManifestAsync(videoId, cts.Token);
            var videoOnlyStreamInfo = streamManifest.GetVideoOnlyStreams().OrderBy(s => s.VideoQuality.MaxHeight).FirstOrDefault();
            var audioOnlyStreamInfo = streamManifest.GetAudioOnlyStreams().OrderBy(s => s.Bitrate).FirstOrDefault();
            if (videoOnlyStreamInfo == null || audioOnlyStreamInfo == null)
            {
                // A missing video-only or audio-only stream gives the same empty result as an
                // error, but no status message is shown.
                return [string.Empty, string.Empty];
            }
            return [videoOnlyStreamInfo.Url, audioOnlyStreamInfo.Url];
        }
        catch (OperationCanceledException)
        {
            ShowStatus(Icons.ErrorIcon, "Timeout getting video. Try again later...");
            return [string.Empty, string.Empty];
        }
        catch (Exception)
        {
            ShowStatus(Icons.ErrorIcon, "Video currently not available. Please check again later...");
            return [string.Empty, string.Empty];
        }
    }

    private void UpdateMP3tags(Song song, string copyright = "", uint bpm = 0)
    {
        try
        {
            var file = TagLib.File.Create(song.FilePath);
            file.Tag.Performers = [song.Artist];
            file.Tag.Title = song.Title;
            if (!string.IsNullOrEmpty(copyright))
            {
                file.Tag.Copyright = copyright;
            }
            if (bpm > 0)
            {
                file.Tag.BeatsPerMinute = bpm;
            }
            file.Save();
        }
        catch (Exception)
        {
            // Ignore errors
        }
    }

    /// <summary>
    /// Downloads the highest-resolution video-only stream and the highest-bitrate audio stream to
    /// temporary files, merges them into "&lt;Artist&gt; - &lt;Title&gt;.mkv" in VideosFolder,
    /// deletes the temporaries and tags the result. It returns true only when the merged file
    /// exists; every exception, including cancellation, ends in false.
    /// </summary>
    private async Task<bool> DownloadBestVideoAsync(Song song, CancellationToken cancellationToken)
    {
        try
        {
            var streamManifest = await youtubeClient.Videos.Streams.GetManifestAsync(song.Code);
            var bestVideo = streamManifest.GetVideoOnlyStreams().OrderByDescending(s => s.VideoQuality.MaxHeight).FirstOrDefault();
            var bestAudio = streamManifest.GetAudioOnlyStreams().OrderByDescending(s => s.Bitrate).FirstOrDefault();
            if (bestVideo == null || bestAudio == null)
            {
                return false;
            }

            // Temporary names use the song code and the stream container. For example, code "abc"
            // with a webm video gives "v-abc.webm", and an audio stream gives "a-abc.<container>".
            string tempVideo = Path.Combine(Settings.Default.DownloadFolderPath, "v-" + song.Code + "." + bestVideo.Container.Name);
            string tempAudio = Path.Combine(Settings.Default.DownloadFolderPath, "a-" + song.Code + "." + bestAudio.Container.Name);

            // Each handler scales the 0..1 download fraction to a percentage, so 0.42 becomes 42.
            // Progress<T> runs the callback on the context it was created on, here the caller's.
            var progressHandler = new Progress<double>(p => ProgressValue = (int)(p * 100));
            var audioProgressHandler = new Progress<double>(p => ProgressValue = (int)(p * 100));

            // The token is checked only here and passed to the two downloads. The manifest and
            // video-info requests do not take it.
            cancellationToken.ThrowIfCancellationRequested();
            ProgressText = $"Downloading video: {song.Artist} - {song.Title}...";
            ProgressValue = 0;
            await youtubeClient.Videos.Streams.DownloadAsync(bestVideo, tempVideo, progressHandler, cancellationToken);
            ProgressText = $"Downloading audio: {song.Artist} - {song.Title}...";
            ProgressValue = 0;
            await youtubeClient.Videos.Streams.DownloadAsync(bestAudio, tempAudio, audioProgressHandler, cancellationToken);

            if (File.Exists(tempAudio) && File.Exists(tempVideo))
            {
                var finalVideo = Path.Combine(VideosFolder, song.Artist + " - " + song.Title + ".mkv");
                // The video is re-encoded to H.264/AAC only when auto-convert is on and the stream
                // is not already MP4 with h264. Otherwise both streams are copied into the
                // container unchanged.
                if (Settings.Default.AutoConvertDownloadedVideo &&
                    (bestVideo.Container != YoutubeExplode.Videos.Streams.Container.Mp4 ||
                     bestVideo.VideoCodec != "h264"))
                {
                    ProgressText = $"Merging video with audio, converting video: {song.Title}...";
                    var video = await youtubeClient.Videos.GetAsync(song.Code);
                    var totalDuration = video.Duration ?? TimeSpan.Zero;
                    await FFMpegArguments
                        .FromFileInput(tempVideo)
                        .OutputToFile(finalVideo, true, options => options
                            .WithCustomArgument("-i \"" + tempAudio + "\"")
                            .WithVideoCodec("libx264")
                            .WithAudioCodec("aac")
                            .WithCustomArgument("-preset fast")
                            .WithCustomArgument("-crf 23"))
                        .NotifyOnProgress(p =>
                        {
                            // Percent is processed time over the video duration. For example, 90 s
                            // into a 180 s video gives 50.
                            var percent = (p.TotalSeconds / totalDuration.TotalSeconds) * 100;
                            ProgressValue = (int)percent;
                        })
                        .ProcessAsynchronously();
                }
                else
                {
                    ProgressText = $"Merging video with audio: {song.Title}...";
                    await FFMpegArguments
                        .FromFileInput(tempVideo)
                        .OutputToFile(finalVideo, true, options => options
                            .WithCustomArgument("-i \"" + tempAudio + "\"")
                            .WithCustomArgument("-c:v copy")
                            .WithCustomArgument("-c:a copy"))
                        .ProcessAsynchronously();
                }
                // If either delete throws, the method returns false even though the merged file
                // may already exist.
                try
                {
                    File.Delete(tempAudio);
                    File.Delete(tempVideo);
                }
                catch (Exception)
                {
                    return false;
                }

                if (File.Exists(finalVideo))
                {
                    // FilePath must point at the new file before UpdateVideoTags, because that
                    // method opens song.FilePath.
                    song.FilePath = finalVideo;
                    UpdateVideoTags(song, "Downloaded from YouTube");
                    return true;
                }
                return false;

            }
            return false;
        }
        catch (Exception)
        {
            return false;
        }
    }

    private void UpdateVideoTags(Song song, string copyright = "")
    {
        try
        {
            var file = TagLib.File.Create(song.FilePath);
            file.Tag.Title = song.Artist + " - " + song.Title;
            if (!string.IsNullOrEmpty(copyright))
            {
                file.Tag.Copyright = copyright;
            }
            file.Save();
        }
        catch (Exception)
        {
            // Ignore errors
        }
    }

    /// <summary>
    /// Saves English captions as "&lt;Artist&gt; - &lt;Title&gt;-cc.srt" in LyricsFolder. It does
    /// nothing when that file already exists or when no English track is found.
    /// </summary>
    private async Task DownloadCaptionAsync(Song song)
    {
        string captionFile = Path.Combine(LyricsFolder, song.Artist + " - " + song.Title + "-cc.srt");
        if (File.Exists(captionFile))
        {
            return;
        }
        try
        {
            var manifest = await youtubeClient.Videos.ClosedCaptions.GetManifestAsync(song.Code);
            // Languages are tried in order: "en" first, then "en-US", then "en-GB"; the first
            // match wins.
            var trackInfo = manifest.GetByLanguage("en")
                            ?? manifest.GetByLanguage("en-US")
                            ?? manifest.GetByLanguage("en-GB");
            if (trackInfo == null)
            {
                return;
            }
            await youtubeClient.Videos.ClosedCaptions.DownloadAsync(trackInfo, captionFile);
            ShowStatus(Icons.InfoIcon, $"Video captions for '{song.Title}' downloaded successfully.");
        }
        catch (Exception)
        {
            // Ignore errors
        }
    }

    /// <summary>
    /// Compares the running assembly version with the text of version.txt at UpdateURL. If the
    /// remote version is higher and the user agrees, it downloads AutoUpdate.exe, starts it and
    /// shuts the application down.
    /// </summary>
    private async Task CheckForUpdateAsync()
    {
        try
        {
            var currentVersion = Assembly.GetExecutingAssembly().GetName().Version;
            using var client = new HttpClient();
            var latestVersion = new Version(await client.GetStringAsync($"{UpdateURL}/version.txt"));
            if (latestVersion > currentVersion)
            {
                if (MessageBox.Show("A new version is available. Do you want to update?", "Update Available",
                        MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes)
                {
                    var filename = "AutoUpdate.exe";
                    await DownloadAutoUpdateAsync(filename);
                    Process.Start(new ProcessStartInfo
                    {
                        FileName = Path.GetFullPath(Path.Combine(DownloadFolder, filename)),
                        UseShellExecute = true
                    });
                    // Shutdown goes through the dispatcher so it runs on the UI thread after the
                    // updater process has been started.
                    Application.Current.Dispatcher.Invoke(() => Application.Current.Shutdown());
                }
            }
        }
        catch (Exception)
        {
            // Ignore any errors during update check
        }
    }

    /// <summary>
    /// Writes the downloaded bytes to DownloadFolder, replacing any existing file with the same
    /// name. Network or IO errors propagate to CheckForUpdateAsync.
    /// </summary>
    private async Task DownloadAutoUpdateAsync(string filename)
    {
        var url = $"{UpdateURL}/{filename}";
        var filePath = Path.Combine(DownloadFolder, filename);
        using var client = new HttpClient();
        var data = await client.GetByteArrayAsync(url);
        await File.WriteAllBytesAsync(filePath, data);
    }

    private void Window_Closing(object? sender, CancelEventArgs e)
    {
        _device?.Dispose();
        // The notification callback is unregistered before the enumerator is disposed, because
        // unregistering needs a live enumerator.
        deviceEnumerator.UnregisterEndpointNotificationCallback(deviceNotificationClient);
        deviceEnumerator.Dispose();
        deviceNotificationClient.DevicesChanged -= OnAudioDevicesChanged;
        projectTimer.Stop();
        autoMixerTimer.Stop();
        fadeTimer!.Stop();
        _lyrics.Dispose();
        lyricsWindow.Close();
        youtubeClient.Dispose();
        PlaylistSongList.Songs.CollectionChanged -= PlaylistSongListSongs_CollectionChanged;
    }

    /// <summary>
    /// The event args are not read, so the column sort can call this with null to force one status
    /// recomputation. While autoPlaylistChange is set, the status comparison is skipped. If the
    /// playlist is published and syncing, the change is flagged, and a playing video is told which
    /// song comes next.
    /// </summary>
    private void PlaylistSongListSongs_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        if (!autoPlaylistChange)
        {
            // If the list equals its snapshot again, for example after a song is added and then
            // removed, the snapshot's status is restored instead of Edited.
            PlaylistSongList.Status = initialPlaylistSongList.Equals(PlaylistSongList)
                ? initialPlaylistSongList.Status
                : SongList.ListStatus.Edited;
        }
        var nowPlayingSong = PlaylistSongList.Songs.FirstOrDefault(s => s.Status == Song.SongStatus.Playing);
        if (_syncData && PlaylistSongList.Status == SongList.ListStatus.Published)
        {
            publishedPlaylistCollectionChanged = true;
            if (nowPlayingSong != null && nowPlayingSong.Type == Song.MediaType.Video)
            {
                var nextSong = GetNextSong(nowPlayingSong);
                videoPlayer.NextSong = videoPlayer.GetNextSongString(nextSong);
            }
        }
    }

    private void CurrentProject_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        // Same rule as for the playlist: matching the snapshot restores its status, and any other
        // change marks the project Edited.
        CurrentProject.Status = initialCurrentProject.Equals(CurrentProject) ? initialCurrentProject.Status : Project.ProjectStatus.Edited;
    }

    private void ImageQRcode_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
        // The opened link is PlaylistURL plus the file name of the QR code URL path without its
        // extension. For example, a path "/qr/abc123.png" contributes "abc123".
        Process.Start(new ProcessStartInfo
        {
            FileName = PlaylistURL + Path.GetFileNameWithoutExtension(new Uri(QRcodeURL).AbsolutePath),
            UseShellExecute = true
        });
    }

    private void Window_StateChanged(object? sender, EventArgs e)
    {
        // The state is stored as an int and saved on every change, so it persists even if the app
        // later exits abnormally.
        Settings.Default.WindowState = (int)Application.Current.MainWindow!.WindowState;
        Settings.Default.Save();
    }

    #endregion

    #endregion
}
