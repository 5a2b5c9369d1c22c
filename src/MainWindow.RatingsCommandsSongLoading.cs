/*
 * Reorders the playlist by ratings and user constraints, applies the new order to the bound
 * collection, talks to a remote JSON API and loads songs from disk or other lists.
 * BuildFinalSortedList uses BuildGroupedClusters to form units, ranks them, places alarmed songs
 * by PlayTime, puts locked songs back at their old indices and moves the playing song to the top.
 * UpdatePlaylistUI then edits PlaylistSongList.Songs in place while autoPlaylistChange is set.
 * Each API method posts a hand-built payload that starts with SharedData.ApiJsonPayload,
 * authorized by SharedData.ApiToken. Folder loading reads tags on a worker thread and adds each
 * song through the dispatcher.
 */
using PartyMix.Common;
using PartyMix.Model;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.Text;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;

namespace PartyMix
{
    public partial class MainWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Takes the Rating of the first entry in ratings whose Code matches; songs with no match
        /// keep their current rating. Each song scans the whole ratings list.
        /// </summary>
        private void ApplyRatingsToPlaylist(
            ObservableCollection<Song> songs,
            List<Song> ratings)
        {
            foreach (var song in songs)
            {
                var rating = ratings.FirstOrDefault(r => r.Code == song.Code);
                if (rating != null)
                {
                    song.Rating = rating.Rating;
                }
            }
        }
        /// <summary>
        /// Builds a new ordered list without changing allSongs' order: ranked units first, then
        /// alarmed songs by time, then locked songs at their old positions, with the playing song
        /// always moved last to index 0.
        /// </summary>
        private List<Song> BuildFinalSortedList(ObservableCollection<Song> allSongs)
        {
            // 1. Lock songs
            var lockedFixed = allSongs
                .Select((s, i) => new { Song = s, Index = i })
                .Where(x => x.Song.Locked)
                .ToList();

            // 2. Unlocked songs
            var unlockedSongs = allSongs
                .Where(s => !s.Locked)
                .ToList();

            // 3. Grouped units
            var groupedUnits = BuildGroupedClusters(unlockedSongs);

            var staticUnits = unlockedSongs
                .Where(s => !s.Grouped || s.GroupedCodes == null || !s.GroupedCodes.Any())
                .Except(groupedUnits.SelectMany(c => c))
                .Select(s => new List<Song> { s })
                .ToList();

            // Example: a unit rated 4 and 2 gets AvgRating 3; IsZeroRated needs every song at 0;
            // FirstIndex is the position of the unit's earliest song in allSongs.
            var allUnits = groupedUnits
                .Concat(staticUnits)
                .Select(unit => new
                {
                    Songs = unit,
                    AvgRating = unit.Average(s => s.Rating),
                    IsZeroRated = unit.All(s => s.Rating == 0),
                    FirstIndex = allSongs.IndexOf(unit.First())
                })
                .ToList();

            // Rated units come first, best average first; the stable sort keeps ties in cluster
            // creation order. Zero-rated units follow in original order. Averages 3, 0, 5 give 5,
            // 3, then the 0 unit.
            var sortedUnits = allUnits
                .Where(u => !u.IsZeroRated)
                .OrderByDescending(u => u.AvgRating)
                .Concat(
                    allUnits
                        .Where(u => u.IsZeroRated)
                        .OrderBy(u => u.FirstIndex)
                )
                .ToList();

            var result = new List<Song>();

            foreach (var unit in sortedUnits)
            {
                // Inside a unit songs are re-sorted by their own rating, so a group A:2, B:5 plays
                // B then A.
                var ordered = unit.Songs
                    .OrderByDescending(s => s.Rating)
                    .ToList();

                result.AddRange(ordered);
            }

            // Alarmed songs are taken out of the ranked order and reinserted by the time they are
            // due to play.
            var alarmedSongs = result.Where(s => s.Alarmed).ToList();
            if (alarmedSongs.Any())
            {
                RecalculatePlayTimes(true, true);
                var remaining = result.Except(alarmedSongs).ToList();

                foreach (var alarmSong in alarmedSongs)
                {
                    // A missing time (MinValue) is treated as MaxValue, so an alarmed song without
                    // a time lands at the end.
                    var alarmTime = alarmSong.PlayTime == DateTime.MinValue ? DateTime.MaxValue : alarmSong.PlayTime;

                    // The insert index is how many remaining songs play at or before the alarm
                    // time. Remaining times 20:00, 20:05 and none, with an alarm at 20:03, give
                    // index 1. Alarmed songs already inserted count too.
                    var insertIndex = remaining.Count(b =>
                        (b.PlayTime == DateTime.MinValue ? DateTime.MaxValue : b.PlayTime) <= alarmTime
                    );

                    insertIndex = Math.Min(insertIndex, remaining.Count);
                    remaining.Insert(insertIndex, alarmSong);
                }

                result = remaining;
            }

            // Locked songs go back in ascending original index, so each earlier insert restores
            // the shifts later indices expect; locked songs at 0 and 3 return to 0 and 3. An index
            // past the end appends.
            foreach (var lockedSongInfo in lockedFixed)
            {
                result.Insert(Math.Min(lockedSongInfo.Index, result.Count), lockedSongInfo.Song);
            }

            // The playing song is looked up in the bound collection and found in result by
            // reference; if it is absent, IndexOf gives -1 and nothing moves. This runs after
            // locking, so it can displace a locked song from index 0.
            var playingSong = PlaylistSongList.Songs.FirstOrDefault(s => s.Status == Song.SongStatus.Playing);
            if (playingSong != null)
            {                
                int playingIndex = result.IndexOf(playingSong);
                if (playingIndex > 0) // Only move if it's not already at the top
                {
                    var song = result[playingIndex];
                    result.RemoveAt(playingIndex);
                    result.Insert(0, song);
                }
            }

            return result;
        }
        /// <summary>
        /// Applies newList to the bound collection with as few change notifications as possible. It
        /// does nothing when the codes already appear in the same order.
        /// </summary>
        private void UpdatePlaylistUI(List<Song> newList)
        {
            if (PlaylistSongList.Songs.Select(s => s.Code).SequenceEqual(newList.Select(s => s.Code)))
                return;

            // Set for the duration of these edits so code that reads the flag can tell them apart
            // from user changes.
            autoPlaylistChange = true;

            // Captured first because replacing or removing items in the bound collection can drop
            // them from the ListView selection; they are re-added below.
            var selectedSongs = lvwPlaylistSongs.SelectedItems.Cast<object>().ToList();

            // Only positions holding a different object are replaced, and extra entries are
            // appended, so unchanged rows raise no events.
            for (int i = 0; i < newList.Count; i++)
            {
                if (i >= PlaylistSongList.Songs.Count)
                {
                    PlaylistSongList.Songs.Add(newList[i]);
                }
                else if (!ReferenceEquals(PlaylistSongList.Songs[i], newList[i]))
                {
                    PlaylistSongList.Songs[i] = newList[i];
                }
            }

            // Trims the tail when the new list is shorter.
            while (PlaylistSongList.Songs.Count > newList.Count)
            {
                PlaylistSongList.Songs.RemoveAt(PlaylistSongList.Songs.Count - 1);
            }

            var playingSong = PlaylistSongList.Songs.FirstOrDefault(s => s.Status == Song.SongStatus.Playing);
            if (playingSong != null)
            {
                int currentIndex = PlaylistSongList.Songs.IndexOf(playingSong);
                if (currentIndex > 0) // Only move if it's not already at the top
                {
                    // Move raises a single move notification instead of a remove and an insert.
                    PlaylistSongList.Songs.Move(currentIndex, 0);
                }
            }

            foreach (var item in selectedSongs)
            {
                lvwPlaylistSongs.SelectedItems.Add(item);
            }

            // Play times are recomputed for the new order before the flag is cleared.
            RecalculatePlayTimes(true, true);
            autoPlaylistChange = false;
        }
        /// <summary>
        /// Groups songs into connected units by following GroupedCodes breadth-first. Links only
        /// reach unlocked songs in the given list, and a link is followed only from the song that
        /// lists it. If A comes first and only B lists A, the result is {A} and {B}; if A lists B,
        /// it is {A, B}. Every unlocked song ends up in exactly one cluster, and unlinked songs
        /// form one-song clusters.
        /// </summary>
        private List<List<Song>> BuildGroupedClusters(List<Song> songs)
        {
            var songMap = songs.ToDictionary(s => s.Code);
            var visited = new HashSet<string>();
            var clusters = new List<List<Song>>();

            foreach (var song in songs)
            {
                if (visited.Contains(song.Code) || song.Locked)
                    continue;

                var cluster = new List<Song>();
                var queue = new Queue<Song>();
                queue.Enqueue(song);

                while (queue.Count > 0)
                {
                    var current = queue.Dequeue();
                    // A song can be queued twice when two partners both list it; the visited check
                    // on dequeue adds it only once.
                    if (!visited.Add(current.Code)) continue;

                    cluster.Add(current);

                    if (current.GroupedCodes != null)
                    {
                        foreach (var code in current.GroupedCodes)
                        {
                            if (songMap.TryGetValue(code, out var partner)
                                && !visited.Contains(code)
                                && !partner.Locked)
                            {
                                queue.Enqueue(partner);
                            }
                        }
                    }
                }

                if (cluster.Count > 0)
                {
                    // Songs in a cluster keep their order from the input list, so the first member
                    // is also the earliest.
                    clusters.Add(
                        cluster.OrderBy(s => songs.IndexOf(s)).ToList()
                    );
                }
            }

            return clusters;
        }
        /// <summary>
        /// Fetches pending remote commands for this playlist and runs them. A non-success HTTP
        /// status shows a message and returns; status false or an empty commands value returns
        /// without a message. There is no catch, so network, timeout and JSON errors reach the
        /// caller.
        /// </summary>
        private async Task GetCommands()
        {
            // The payload is built by interpolation: ApiJsonPayload must be JSON members without
            // braces, and playlist_id is inserted unquoted, so Id must already be a valid JSON
            // literal.
            string jsonPayload = @$"{{
                {SharedData.ApiJsonPayload},
                ""function"":""get_commands"",
                ""playlist_id"":{this.PlaylistSongList.Id}
            }}";

            using HttpClient client = new();

            try
            {
                // After 10 seconds the request is cancelled and PostAsync throws.
                client.Timeout = TimeSpan.FromSeconds(10);
                client.DefaultRequestHeaders.Add("Authorization", SharedData.ApiToken);
                var content = new StringContent(jsonPayload, Encoding.UTF8, "application/json");
                HttpResponseMessage response = await client.PostAsync(SharedData.ApiURL, content);

                if (!response.IsSuccessStatusCode)
                {
                    ShowStatus(Icons.InfoIcon, $"Command not received due to an error: {response.StatusCode}.");
                    return;
                }

                var jsonResult = JsonSerializer.Deserialize<JsonElement>(await response.Content.ReadAsStringAsync());

                if (!jsonResult.GetProperty("status").GetBoolean())
                {
                    return;
                }

                // ToString gives the text of a JSON string or the raw JSON of an array. Parsing it
                // again therefore accepts commands sent either as an array or as a string holding
                // one.
                string commandsString = jsonResult.GetProperty("commands").ToString();

                if (string.IsNullOrEmpty(commandsString))
                {
                    return;
                }

                var commands = JsonSerializer.Deserialize<JsonElement>(commandsString);
                // Actions are collected while parsing and run later in one dispatcher call, so a
                // parse error stops the batch before any of them runs and they run in received
                // order.
                var commandsToRun = new List<Action>(); // store commands first

                foreach (var commandObj in commands.EnumerateArray())
                {
                    // The numeric command is cast to the enum. Values with no matching case add no
                    // action but still show a status line.
                    Command command = (Command)commandObj.GetProperty("command").GetInt16();

                    switch (command)
                    {
                        // Start and stop only act on a state change, so repeated commands have no
                        // effect; stopping also pauses playback.
                        case Command.StartAutoMixer:
                            commandsToRun.Add(() =>
                            {
                                if (!AutoMixer)
                                    AutoMixer = true;
                            });
                            break;

                        case Command.StopAutoMixer:
                            commandsToRun.Add(() =>
                            {
                                if (AutoMixer)
                                {
                                    AutoMixer = false;
                                    PauseSong();
                                }
                            });
                            break;

                        // Skip works only while the auto mixer is on.
                        case Command.SkipSong:
                            commandsToRun.Add(() =>
                            {
                                if (AutoMixer)
                                    AutoMixerSkipNext();
                            });
                            break;

                        case Command.StopSong:
                            commandsToRun.Add(StopSong);
                            break;

                        case Command.PauseSong:
                            commandsToRun.Add(PauseSong);
                            break;

                        case Command.ContinuePlaySong:
                            commandsToRun.Add(ContinuePlaySong);
                            break;

                        case Command.ReplaySong:
                            commandsToRun.Add(ReplaySong);
                            break;

                        case Command.MasterVolume:
                            // Invariant culture makes "0.75" parse regardless of the machine's
                            // locale. An unparsable value drops the command. GetString throws if
                            // command_info is not a JSON string.
                            if (float.TryParse(commandObj.GetProperty("command_info").GetString(), NumberStyles.Float, CultureInfo.InvariantCulture, out float masterVolume))
                            {
                                commandsToRun.Add(() => MasterVolume = masterVolume);
                            }
                            break;
                    }

                    ShowStatus(Icons.InfoIcon, $"Commands received: {command}");
                }

                // Only Invoke if there are any actions
                if (commandsToRun.Count > 0)
                {
                    await Application.Current.Dispatcher.InvokeAsync(() =>
                    {
                        foreach (var action in commandsToRun)
                            action.Invoke();
                    });
                }
            }
            finally
            {
                client.Dispose();
            }
        }
        /// <summary>
        /// Refreshes QRcodeURL. It is cleared first, so an empty Id, a failed request or any
        /// swallowed exception leaves it empty.
        /// </summary>
        private async void GetQRcode()
        {
            try
            {
                QRcodeURL = string.Empty;
                if (this.PlaylistSongList.Id != string.Empty)
                {
                    string jsonPayload = @$"{{
                        {SharedData.ApiJsonPayload},
                        ""function"":""get_qr_code"",
                        ""playlist_id"":{this.PlaylistSongList.Id}
                    }}";

                    using (HttpClient client = new HttpClient())
                    {
                        client.Timeout = TimeSpan.FromSeconds(10);
                        client.DefaultRequestHeaders.Add("Authorization", SharedData.ApiToken);
                        var content = new StringContent(jsonPayload, Encoding.UTF8, "application/json");
                        HttpResponseMessage response = await client.PostAsync(SharedData.ApiURL, content);

                        if (response.IsSuccessStatusCode)
                        {
                            string responseContent = await response.Content.ReadAsStringAsync();
                            JsonElement jsonResult = JsonSerializer.Deserialize<JsonElement>(responseContent);
                            bool status = jsonResult.GetProperty("status").GetBoolean();

                            if (status)
                            {
                                QRcodeURL = jsonResult.GetProperty("qr_code").ToString();
                            }                            
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Fire-and-forget request to clear one song's rating on the server. Errors are swallowed
        /// and nothing is shown. songCode is placed inside quotes unescaped, so it must not contain
        /// characters that need JSON escaping.
        /// </summary>
        private async void ResetSongRating(string songCode)
        {
            try
            {
                string jsonPayload = @$"{{
                    {SharedData.ApiJsonPayload},
                    ""function"":""reset_song_rating"",
                    ""playlist_id"":{this.PlaylistSongList.Id},
                    ""song_code"":""{songCode}""                    
                }}";

                using (HttpClient client = new HttpClient())
                {
                    client.Timeout = TimeSpan.FromSeconds(10);
                    client.DefaultRequestHeaders.Add("Authorization", SharedData.ApiToken);
                    var content = new StringContent(jsonPayload, Encoding.UTF8, "application/json");
                    HttpResponseMessage response = await client.PostAsync(SharedData.ApiURL, content);

                    if (response.IsSuccessStatusCode)
                    {
                        string responseContent = await response.Content.ReadAsStringAsync();
                        JsonElement jsonResult = JsonSerializer.Deserialize<JsonElement>(responseContent);
                        bool status = jsonResult.GetProperty("status").GetBoolean();
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Asks the server to clear all ratings for the playlist. Success is shown only when status
        /// is true. A non-success HTTP status or status false shows nothing, and exceptions show an
        /// error.
        /// </summary>
        private async void ResetPlaylistRating()
        {
            try
            {
                string jsonPayload = @$"{{
                    {SharedData.ApiJsonPayload},
                    ""function"":""reset_playlist_rating"",
                    ""playlist_id"":{this.PlaylistSongList.Id}
                }}";

                using (HttpClient client = new HttpClient())
                {
                    client.Timeout = TimeSpan.FromSeconds(10);
                    client.DefaultRequestHeaders.Add("Authorization", SharedData.ApiToken);
                    var content = new StringContent(jsonPayload, Encoding.UTF8, "application/json");
                    HttpResponseMessage response = await client.PostAsync(SharedData.ApiURL, content);

                    if (response.IsSuccessStatusCode)
                    {
                        string responseContent = await response.Content.ReadAsStringAsync();
                        JsonElement jsonResult = JsonSerializer.Deserialize<JsonElement>(responseContent);
                        bool status = jsonResult.GetProperty("status").GetBoolean();
                        if (status)
                        {
                            ShowStatus(Icons.InfoIcon, "Playlist rating reset!");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ShowStatus(Icons.ErrorIcon, $"Playlist rating not reset due to an error: {ex.Message}");
            }
        }
        /// <summary>
        /// Reports a played song to the server only when SyncData is on. The action is sent as its
        /// integer value, and failures are swallowed.
        /// </summary>
        private async void SetPlayedSong(string songCode, SongPlayedAction playedAction)
        {
            if(!SyncData)
            {
                return;
            }

            try
            {
                string jsonPayload = @$"{{
                                        {SharedData.ApiJsonPayload},
                                        ""function"":""set_played_song"",
                                        ""playlist_id"":{this.PlaylistSongList.Id},
                                        ""song_code"":""{songCode}"",
                                        ""played_action"":{((int)playedAction).ToString()}
                                        }}";

                using (HttpClient client = new HttpClient())
                {
                    client.Timeout = TimeSpan.FromSeconds(10);
                    client.DefaultRequestHeaders.Add("Authorization", SharedData.ApiToken);
                    var content = new StringContent(jsonPayload, Encoding.UTF8, "application/json");
                    HttpResponseMessage response = await client.PostAsync(SharedData.ApiURL, content);

                    if (response.IsSuccessStatusCode)
                    {
                        string responseContent = await response.Content.ReadAsStringAsync();
                        JsonElement jsonResult = JsonSerializer.Deserialize<JsonElement>(responseContent);
                        bool status = jsonResult.GetProperty("status").GetBoolean();
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Scans the folder and its subfolders on a thread-pool thread and adds supported audio or
        /// video files not already present by path. Extensions are lowercased before lookup, so
        /// ".MP3" matches ".mp3". A missing folder makes Directory.GetFiles throw, which faults the
        /// returned task.
        /// </summary>
        private Task<int> LoadSongsIntoList(ObservableCollection<Song> songs, ListView listView, string songsPath)
        {
            return Task.Run(() =>
            {
                int songCount = 0;
                int tracksOverall = 0;
                var filteredFiles = Directory.GetFiles(songsPath, "*.*", SearchOption.AllDirectories)
                                                .Where(e => SharedData.SupportedAudioFiles.Contains(Path.GetExtension(e).ToLower()) ||
                                                            SharedData.SupportedVideoFiles.Contains(Path.GetExtension(e).ToLower()));

                ProgressText = "Loading songs into list...";
                ProgressValue = 0;
                InProgress = true;

                foreach (var file in filteredFiles)
                {
                    if (!songs.Any(s => s.FilePath == file))
                    {
                        AddSongIntoList(songs, listView, file);
                        songCount++;
                    }

                    tracksOverall++;
                    // Percent of files visited so far: 3 of 8 gives 37.
                    ProgressValue = (int)(((float)tracksOverall / (float)filteredFiles.Count()) * 100);
                }

                InProgress = false;
                return songCount;
            });
        }
        /// <summary>
        /// Adds CopySongByVal results for source songs whose FilePath is not already in the
        /// destination and returns how many were added.
        /// </summary>
        private int LoadSongsIntoList(List<Song> sourceList, ObservableCollection<Song> destinationList, ListView listView)
        {
            var songCount = 0;

            foreach (var song in sourceList)
            {
                if (!destinationList.Any(s => s.FilePath == song.FilePath))
                {
                    destinationList.Add(CopySongByVal(song));
                    songCount++;
                }
            }

            return songCount;
        }
        /// <summary>
        /// Reads tags with TagLib and adds a Song on the list view's dispatcher thread, because the
        /// collection is bound to the UI. Returns true only when a song was added; returns false
        /// for an existing path or any exception, such as an unreadable file.
        /// </summary>
        private bool AddSongIntoList(ObservableCollection<Song> songs, ListView listView, string songPath)
        {
            try
            {
                if (!songs.Any(s => s.FilePath == songPath))
                {
                    var tagFile = TagLib.File.Create(songPath);
                    var duration = tagFile.Properties.Duration;
                    // The fallback splits at the first dash: "Band - Song-Name" gives artist
                    // "Band" and title "Song-Name". A name with no dash uses the whole name as the
                    // artist and "Unknown" as the title.
                    var fallbackParts = (Path.GetFileNameWithoutExtension(songPath) ?? string.Empty).Split('-', 2);
                    var artistFallback = fallbackParts.Length > 0 && !string.IsNullOrWhiteSpace(fallbackParts[0]) ? fallbackParts[0].Trim() : "Unknown";
                    var titleFallback = fallbackParts.Length > 1 && !string.IsNullOrWhiteSpace(fallbackParts[1]) ? fallbackParts[1].Trim() : "Unknown";

                    // More performant if we use Dispatcher.Invoke
                    listView.Dispatcher.Invoke(() =>
                    {
                        // No is the item count at insert time plus one. A Year of 0 becomes an
                        // empty string, and every new song starts unrated and idle.
                        songs.Add(new Song
                        {
                            Code = GenerateUniqueId(),
                            No = listView.Items.Count + 1,
                            Artist = !string.IsNullOrWhiteSpace(tagFile.Tag.FirstPerformer) ? tagFile.Tag.FirstPerformer : artistFallback,
                            Title = !string.IsNullOrWhiteSpace(tagFile.Tag.Title) ? tagFile.Tag.Title : titleFallback,
                            Album = tagFile.Tag.Album ?? string.Empty,
                            Year = tagFile.Tag.Year == 0 ? string.Empty : tagFile.Tag.Year.ToString(),
                            Duration = duration,
                            Rating = 0,
                            FilePath = songPath,
                            Status = Song.SongStatus.Idle
                        });
                    });

                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }

            return false;
        }
        /// <summary>
        /// Adds a copy only when no song in the destination has the same path, then recomputes play
        /// times; otherwise it shows a warning and returns false.
        /// </summary>
        private bool CopySong(ObservableCollection<Song> sourceList, ObservableCollection<Song> destinationList, Song song)
        {
            if (!destinationList.Any(s => s.FilePath == song.FilePath))
            {
                destinationList.Add(CopySongByVal(song));
                RecalculatePlayTimes(true, true);
                return true;
            }
            else
            {
                ShowStatus(Icons.WarningIcon, "Song already exists.");
            }

            return false;
        }
        /// <summary>
        /// Inserts the song first and then removes the old entry, adjusting for the index shift.
        /// Moving from 1 to 3 in A,B,C,D,E inserts at 4 and removes at 1, giving A,C,D,B,E. Moving
        /// from 3 to 1 inserts at 1 and removes at 4, giving A,D,B,C,E. Equal indices leave the
        /// list unchanged.
        /// </summary>
        private void MoveSong(ObservableCollection<Song> songs, Song source, int sourceIndex, int targetIndex)
        {
            if (sourceIndex < targetIndex)
            {
                songs.Insert(targetIndex + 1, source);
                songs.RemoveAt(sourceIndex);
            }
            else
            {
                var removeIndex = sourceIndex + 1;
                // This holds only when sourceIndex is inside the list; otherwise nothing moves.
                if (songs.Count + 1 > removeIndex)
                {
                    songs.Insert(targetIndex, source);
                    songs.RemoveAt(removeIndex);
                }
            }

            RecalculatePlayTimes(true, true);
        }
        /// <summary>
        /// Returns the song after currentSong, wrapping from the last to the first (index 4 of 5
        /// gives 0). A song not in the list yields the first song, and an empty list yields null.
        /// </summary>
        private Song? GetNextSong(Song currentSong)
        {
            var songIndex = PlaylistSongList.Songs.IndexOf(currentSong);

            if (songIndex > -1)
            {
                var index = (songIndex + 1) % PlaylistSongList.Songs.Count;
                return PlaylistSongList.Songs[index];
            }
            else if (PlaylistSongList.Songs.Count > 0)
            {
                return PlaylistSongList.Songs[0];
            }

            return null;
        }
    }
}
