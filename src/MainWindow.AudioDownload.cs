/*
 * Downloads song audio and cover art from online services into local folders, and handles
 * double-clicks in the available-songs list. DownloadAudioAsync takes the highest-bitrate
 * audio-only YouTube stream and saves it to a temp file in the configured download folder,
 * reporting progress through ProgressValue. It then converts that file to MP3 with FFmpeg, deletes
 * the temp file and tags the MP3. FetchArtworkFromiTunesAsync saves the first iTunes search
 * result's artwork as a JPEG and sets it on the song on the UI thread. Both methods name files
 * from artist and title, and IsInsideFolder rejects any name that would land outside the target
 * folder.
 */
using FFMpegCore;
using System.ComponentModel;
using PartyMix.Common;
using PartyMix.Model;
using System.Text.Json;
using System.Windows;
using System.Windows.Input;

namespace PartyMix
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, INotifyPropertyChanged
    {
        private enum ButtonIcon
        {
            Play,
            Pause
        }

        // Fetches artwork from iTunes and sets it on the song
        private async Task FetchArtworkFromiTunesAsync(Song song)
        {
            try
            {
                var artworkPath = Path.Combine(SharedData.ArtworksFolder,
                    $"{song.Artist} - {song.Title}.jpg");

                // An artist or title containing ".." or path separators could resolve outside the
                // artworks folder, so the method stops quietly.
                if (!IsInsideFolder(SharedData.ArtworksFolder, artworkPath))
                    return;

                // An existing JPEG skips the network request, and the song's image is not set here
                // in that case.
                if (!File.Exists(artworkPath))
                {
                    using var httpClient = new HttpClient();
                    string searchQuery = Uri.EscapeDataString($"{song.Artist} {song.Title}");
                    string url = $"https://itunes.apple.com/search?term={searchQuery}&entity=song&limit=1";

                    var response = await httpClient.GetStringAsync(url);
                    var jsonObj = JsonDocument.Parse(response);

                    // With zero results nothing is downloaded or written.
                    if (jsonObj.RootElement.GetProperty("resultCount").GetInt32() > 0)
                    {
                        var firstResult = jsonObj.RootElement.GetProperty("results")[0];
                        string imageUrl = firstResult.GetProperty("artworkUrl100").GetString();

                        byte[] imageBytes = await httpClient.GetByteArrayAsync(imageUrl);
                        await File.WriteAllBytesAsync(artworkPath, imageBytes);

                        // The code after the awaits may run off the UI thread, so the bitmap is
                        // loaded and assigned through the dispatcher.
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            song.CoverArtImage = LoadBitmap(artworkPath);
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                // Any HTTP, JSON or file error is only logged, so the caller's task still
                // completes normally.
                Console.WriteLine($"Artwork fetch failed: {ex.Message}");
            }
        }

        // Downloads audio from YouTube and converts it to MP3
        private async Task<bool> DownloadAudioAsync(Song song, CancellationToken cancellationToken = default)
        {
            try
            {
                var outputPath = Path.Combine(SharedData.SongsFolder, $"{song.Artist} - {song.Title}.mp3");

                if (!IsInsideFolder(SharedData.SongsFolder, outputPath))
                    return false;

                // This returns false even though FilePath now points to a usable file, so false
                // does not by itself mean the song is unavailable.
                if (File.Exists(outputPath))
                {
                    song.FilePath = outputPath;
                    return false;
                }
                var streamManifest = await youtubeClient.Videos.Streams.GetManifestAsync(song.Code);
                // Streams are ranked by bitrate, so a 160 kbps stream is chosen over a 128 kbps
                // one.
                var bestAudioStream = streamManifest.GetAudioOnlyStreams().OrderByDescending(s => s.Bitrate).FirstOrDefault();

                if (bestAudioStream == null)
                    return false;

                // Download raw stream to temp file
                var tempPath = Path.Combine(Properties.Settings.Default.DownloadFolderPath, $"{song.Code}.{bestAudioStream.Container.Name}");
                // The downloader reports a fraction from 0 to 1, so 0.42 becomes ProgressValue 42.
                var progress = new Progress<double>(p => { ProgressValue = (int)(p * 100); });

                cancellationToken.ThrowIfCancellationRequested();
                await youtubeClient.Videos.Streams.DownloadAsync(bestAudioStream, tempPath, progress, cancellationToken);

                // FFmpeg: convert to MP3 while preserving source bitrate, strip silence
                var sourceBitrate = bestAudioStream?.Bitrate.BitsPerSecond ?? 192000;

                // The MP3 is encoded with libmp3lame at the source bitrate in bits per second,
                // such as 160000. The filter strips silence quieter than -50 dB lasting at least
                // one second.
                await FFMpegArguments
                    .FromFileInput(tempPath)
                    .OutputToFile(outputPath, overwrite: true, options => options
                        .WithAudioCodec("libmp3lame")
                        .WithCustomArgument($"-b:a {sourceBitrate} -af silenceremove=start_periods=1:start_threshold=-50dB:start_silence=1:stop_periods=-1:stop_threshold=-50dB:stop_silence=1"))
                    .ProcessAsynchronously();

                // Clean up temp file
                if (File.Exists(tempPath))
                {
                    // A failed delete is ignored so that a leftover temp file does not turn a good
                    // conversion into a failure.
                    try { File.Delete(tempPath); } catch { }
                }

                // Success is judged by the MP3 existing, and only then is the song tagged.
                if (File.Exists(outputPath))
                {
                    song.FilePath = outputPath;
                    UpdateMP3tags(song, "Downloaded from YouTube");
                    return true;
                }
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        // Checks that a path built from song metadata stays within the given folder
        private static bool IsInsideFolder(string baseFolder, string path)
        {
            // An empty base folder is treated as the current directory.
            var root = Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? "." : baseFolder);
            // The trailing separator stops a sibling such as "C:\Songs2\a.mp3" from matching the
            // root "C:\Songs".
            root = Path.TrimEndingDirectorySeparator(root) + Path.DirectorySeparatorChar;
            // The comparison ignores case, matching case-insensitive file systems.
            return Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        private async void lvwAvailableSongs_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Double-clicks do nothing while AutoMixer is on.
            if (AutoMixer)
                return;

            var song = (e.OriginalSource as FrameworkElement)?.DataContext as Song;
            if (song == null)
            {
                ShowStatus(Icons.WarningIcon, "Selected song do not exist.");
                return;
            }

            if (e.ChangedButton == MouseButton.Left)
            {
                var selectedSong = (Song)lvwAvailableSongs.SelectedItem;
                // The status message appears only when CopySong reports that the song was added.
                if (CopySong(AvailableSongList.Songs, PlaylistSongList.Songs, selectedSong))
                    ShowStatus(Icons.InfoIcon, "1 song added into Playlist.");
            }
            else if (e.ChangedButton == MouseButton.Right)
            {
                // A right double-click previews the song: local audio plays in the left player,
                // local video opens in the preview, and YouTube songs open in the browser.
                if (song.Source == Song.SongSource.Local)
                {
                    if (!song.FileExists)
                    {
                        ShowStatus(Icons.ErrorIcon, "Song not found.");
                        return;
                    }

                    if (song.Type == Song.MediaType.Audio)
                    {
                        LoadSong(song, PlayerLeft);
                        PlaySong(PlayerLeft);
                    }
                    else
                    {
                        PreviewVideo(song);
                    }
                }
                else if (song.Source == Song.SongSource.YouTube)
                {
                    PlayVideoInBrowser(song);
                }
            }
        }
    }
}
