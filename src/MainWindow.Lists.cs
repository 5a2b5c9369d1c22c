/*
 * Handles the toolbar and list actions for the three collections the window edits: the Available
 * list, the Playlist and the Project. Songs reach the Available list from a folder, from picked
 * files, from a web search or playlist link, or by download, and selected songs are then copied
 * into the Playlist. Playlist edits (lock, alarm, group, edit, renumber, shuffle) compare the live
 * list with the `initialPlaylistSongList` snapshot to decide whether it is still unedited. That
 * snapshot is retaken after every new, open and save. Long operations share the `InProgress`,
 * `ProgressText`, `ProgressValue` and `BusyIndicator` state, and each one creates its own
 * cancellation source that the busy indicator's cancel button triggers.
 */
using Microsoft.VisualBasic;
using Microsoft.Win32;
using PartyMix.Common;
using PartyMix.Model;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows;

namespace PartyMix
{
    public partial class MainWindow
    {
        #region AVAILABLE

        private void btnSaveAvailableList_Click(object sender, RoutedEventArgs e)
        {
            // An empty `FullPath` means the list has never been saved, so it goes through the
            // export dialog. Only the branch that overwrites a known path stores that path as the
            // list to load on startup.
            if (AvailableSongList.FullPath == string.Empty)
            {
                // The third argument is false here and true in Save As; whichever dialog it opens,
                // the chosen path is only adopted when the export reports success.
                if (ExportListToJson(AvailableSongList, out string filePath, false))
                {
                    AvailableSongList.FullPath = filePath;
                    ShowStatus(Icons.InfoIcon, "Available list saved to " + AvailableSongList.FullPath + ".");
                }
            }
            else
            {
                if (SaveList(AvailableSongList, AvailableSongList.FullPath))
                {
                    Properties.Settings.Default.AvailableListOnStartup = AvailableSongList.FullPath;
                    Properties.Settings.Default.Save();
                    ShowStatus(Icons.InfoIcon, "Available list saved to " + AvailableSongList.FullPath + ".");
                }
            }
        }

        private void btnSaveAsAvailableList_Click(object sender, RoutedEventArgs e)
        {
            if (ExportListToJson(AvailableSongList, out string filePath, true))
            {
                AvailableSongList.FullPath = filePath;
                ShowStatus(Icons.InfoIcon, "Available list saved to " + AvailableSongList.FullPath + ".");
            }
        }

        private async void btnLoadFromLocalFolder_Click(object sender, RoutedEventArgs e)
        {
            using (System.Windows.Forms.FolderBrowserDialog dialog = new())
            {
                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK &&
                    !string.IsNullOrWhiteSpace(dialog.SelectedPath))
                {
                    // With the setting on, the folder's songs replace the current list instead of
                    // being appended to it, and the list counts as edited even if nothing is
                    // found.
                    if (Properties.Settings.Default.ClearAvailableListOnLoadFromLocalFolder)
                    {
                        AvailableSongList.Songs.Clear();
                        AvailableSongList.Status = BaseSongList.ListStatus.Edited;
                    }
                    // Returns how many songs were actually added; zero leaves the name and status
                    // untouched.
                    int totalAdded = await LoadSongsIntoList(AvailableSongList.Songs, lvwAvailableSongs, dialog.SelectedPath);
                    if (totalAdded > 0)
                    {
                        // An unnamed list takes the folder's last path segment as its name:
                        // picking C:\Songs\Party names it "Party".
                        if (string.IsNullOrEmpty(AvailableSongList.Name))
                        {
                            AvailableSongList.Name = System.IO.Path.GetFileName(dialog.SelectedPath);
                        }
                        AvailableSongList.Status = BaseSongList.ListStatus.Edited;
                        ShowStatus(Icons.InfoIcon, $"{totalAdded} songs loaded into Available list.");
                    }
                }
            }
        }

        private void btnLoadLocalSong_Click(object sender, RoutedEventArgs e)
        {
            // The filter string is built from the shared extension lists: each extension gets a
            // "*" prefix and they are joined with ";", giving three choices: audio, video and all
            // files.
            var dlg = new OpenFileDialog
            {
                Title = "Select song",
                Filter = "Audio files|" + string.Join(";", SharedData.SupportedAudioFiles.Select(ext => "*" + ext)) +
                         "|Video files|" + string.Join(";", SharedData.SupportedVideoFiles.Select(ext => "*" + ext)) + "|All Files|*.*",
                Multiselect = true
            };
            if (dlg.ShowDialog() == true)
            {
                // Files are added one by one, and a status line is shown for each file that
                // `AddSongIntoList` accepts; rejected files are skipped silently.
                foreach (var file in dlg.FileNames)
                {
                    if (AddSongIntoList(AvailableSongList.Songs, lvwAvailableSongs, file))
                    {
                        AvailableSongList.Status = BaseSongList.ListStatus.Edited;
                        ShowStatus(Icons.InfoIcon, "New song added into Available list.");
                    }
                }
            }
        }

        private void btnRemoveLocalSong_Click(object sender, RoutedEventArgs e)
        {
            int removedCount = 0;

            // The selection is copied with `ToList` because removing songs from the bound
            // collection changes `SelectedItems` while it is being walked.
            foreach (var song in lvwAvailableSongs.SelectedItems.Cast<Song>().ToList())
            {
                // Locked and grouped songs are protected: they stay in the list and are not
                // counted in the removal message.
                if (!song.Locked && !song.Grouped)
                {
                    AvailableSongList.Songs.Remove(song);
                    removedCount++;
                }
            }
            if (removedCount > 0)
            {
                AvailableSongList.Status = BaseSongList.ListStatus.Edited;
                ShowStatus(Icons.InfoIcon, $"{removedCount} song(s) removed from Available list.");
            }
        }

        private async void btnSearchWeb_Click(object sender, RoutedEventArgs e)
        {
            SearchWeb();
        }

        private void SearchWebText_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Enter)
            {
                SearchWeb();
            }
        }

        /// <summary>
        /// Runs a web search or, when the text holds a "playlist?list=" query, loads that playlist,
        /// then appends the results to the Available list. An empty search box does nothing.
        /// </summary>
        private async void SearchWeb()
        {
            if (txtSearchWebText.Text == string.Empty)
            {
                return;
            }
            // The Available list is cleared before the search starts, so a canceled or empty
            // search leaves it empty.
            AvailableSongList.Clear();
            ProgressText = "Searching...";
            ProgressValue = 0;
            InProgress = true;

            // A fresh token source per search; the busy indicator's cancel button both cancels it
            // and hides the indicator straight away, without waiting for the search to stop.
            var _ctsBusyCancel = new CancellationTokenSource();

            BusyIndicator.CancelVisibility = Visibility.Visible;
            BusyIndicator.CancelCommand = () =>
            {
                _ctsBusyCancel.Cancel();
                BusyIndicator.IsBusyVisible = Visibility.Hidden;
            };
            BusyIndicator.IsBusyVisible = Visibility.Visible;

            try
            {
                ObservableCollection<Song> videos;
                if (txtSearchWebText.Text.Contains("playlist?list="))
                {
                    videos = await GetVideosFromListAsync(txtSearchWebText.Text, _ctsBusyCancel.Token);
                }
                else
                {
                    videos = await GetVideosFromWebAsync(txtSearchWebText.Text, _ctsBusyCancel.Token);
                }
                // Results are merged on the list view's dispatcher. A video whose `Code` is
                // already in the list is skipped, so repeated results appear once, and each new
                // video is numbered one past the list view's current item count.
                lvwAvailableSongs.Dispatcher.Invoke(() =>
                {
                    foreach (var video in videos)
                    {
                        if (!AvailableSongList.Songs.Any(s => s.Code == video.Code))
                        {
                            video.No = lvwAvailableSongs.Items.Count + 1;
                            AvailableSongList.Songs.Add(video);
                        }
                    }
                    // The status is set to Edited even when every result was a duplicate.
                    AvailableSongList.Status = BaseSongList.ListStatus.Edited;
                });
            }
            catch (OperationCanceledException)
            {
                ProgressText = "Search canceled.";
            }
            finally
            {
                InProgress = false;
                BusyIndicator.IsBusyVisible = Visibility.Hidden;
                _ctsBusyCancel.Dispose();
            }
        }

        /// <summary>
        /// Downloads the audio of every selected song in turn, sharing one cancellation source
        /// across the whole batch.
        /// </summary>
        private async void btnDownloadSong_Click(object sender, RoutedEventArgs e)
        {
            InProgress = true;
            var _ctsBusyCancel = new CancellationTokenSource();
            BusyIndicator.CancelVisibility = Visibility.Visible;
            BusyIndicator.CancelCommand = () =>
            {
                _ctsBusyCancel.Cancel();
                BusyIndicator.IsBusyVisible = Visibility.Hidden;
            };

            BusyIndicator.IsBusyVisible = Visibility.Visible;
            int totalDownloaded = 0;
            // Cancellation is checked between songs, and the token is also passed to the download
            // so a running transfer can react to it; songs after the cancel point are not
            // attempted.
            foreach (var currentSong in lvwAvailableSongs.SelectedItems.Cast<Song>().ToList())
            {
                if (_ctsBusyCancel.IsCancellationRequested)
                {
                    break;
                }
                ProgressText = $"Downloading: {currentSong.Artist} - {currentSong.Title}...";
                // Progress restarts at zero for each song, so the bar shows the current song's
                // progress, not the batch's.
                ProgressValue = 0;
                if (await DownloadAudioAsync(currentSong, _ctsBusyCancel.Token))
                {
                    totalDownloaded++;
                }
            }

            // Only successful downloads are counted; the list is marked edited only if at least
            // one succeeded, otherwise a warning is shown.
            if (totalDownloaded > 0)
            {
                ShowStatus(Icons.InfoIcon, $"{totalDownloaded} song(s) downloaded.");
                AvailableSongList.Status = BaseSongList.ListStatus.Edited;
            }
            else
            {
                ShowStatus(Icons.WarningIcon, "No new songs downloaded.");
            }
            InProgress = false;
            BusyIndicator.IsBusyVisible = Visibility.Hidden;
            _ctsBusyCancel.Dispose();
        }

        /// <summary>
        /// Same flow as the audio download, but fetches video through `DownloadBestVideoAsync` for
        /// each selected song.
        /// </summary>
        private async void btnDownloadVideo_Click(object sender, RoutedEventArgs e)
        {
            InProgress = true;
            var _ctsBusyCancel = new CancellationTokenSource();
            BusyIndicator.CancelVisibility = Visibility.Visible;
            BusyIndicator.CancelCommand = () =>
            {
                _ctsBusyCancel.Cancel();
                BusyIndicator.IsBusyVisible = Visibility.Hidden;
            };

            BusyIndicator.IsBusyVisible = Visibility.Visible;
            int totalDownloaded = 0;
            foreach (var currentSong in lvwAvailableSongs.SelectedItems.Cast<Song>().ToList())
            {
                if (_ctsBusyCancel.IsCancellationRequested)
                {
                    break;
                }
                ProgressText = $"Downloading video: {currentSong.Artist} - {currentSong.Title}...";
                ProgressValue = 0;
                if (await DownloadBestVideoAsync(currentSong, _ctsBusyCancel.Token))
                {
                    totalDownloaded++;
                }
            }

            if (totalDownloaded > 0)
            {
                ShowStatus(Icons.InfoIcon, $"{totalDownloaded} video(s) downloaded.");
                AvailableSongList.Status = BaseSongList.ListStatus.Edited;
            }
            else
            {
                ShowStatus(Icons.WarningIcon, "No new videos downloaded.");
            }
            InProgress = false;
            BusyIndicator.IsBusyVisible = Visibility.Hidden;
            _ctsBusyCancel.Dispose();
        }

        private void btnUnselectAvailableListItems_Click(object sender, RoutedEventArgs e)
        {
            lvwAvailableSongs.UnselectAll();
        }
        #endregion

        #region PLAYLIST

        private void btnNewPlaylist_Click(object sender, RoutedEventArgs e)
        {
            // Anything other than Yes (No, Cancel or closing the box) keeps the unsaved playlist
            // and aborts.
            if (PlaylistSongList.Status == BaseSongList.ListStatus.Edited &&
                MessageBox.Show("You have unsaved changes. Still want to create new list?",
                "Unsaved Changes",
                MessageBoxButton.YesNoCancel, MessageBoxImage.Warning) != MessageBoxResult.Yes)
            {
                return;
            }
            PlaylistSongList.Clear();
            // A new playlist has no file, so the startup setting is cleared to stop the old
            // playlist from reopening.
            Properties.Settings.Default.PlaylistOnStartup = string.Empty;
            Properties.Settings.Default.Save();
            // The snapshot is what later status checks compare against; taking it here makes the
            // empty list the unedited baseline.
            initialPlaylistSongList = PlaylistSongList.Clone();
        }

        private async void btnOpenPlaylist_Click(object sender, RoutedEventArgs e)
        {
            if (PlaylistSongList.Status == BaseSongList.ListStatus.Edited &&
                MessageBox.Show("You have unsaved changes. Still want to open list?",
                "Unsaved Changes",
                MessageBoxButton.YesNoCancel, MessageBoxImage.Warning) != MessageBoxResult.Yes)
            {
                return;
            }
            // On success `filePath` is where the file was actually read from, while `FullPath` is
            // the path stored inside the list.
            if (ImportListFromJson(out string filePath, out SongList _openedSongList))
            {
                PlaylistSongList = _openedSongList;
                // A mismatch between these paths, or a list that already reports itself edited,
                // triggers a search for missing song files next to the playlist file. The returned
                // text is "fixed/broken", so the message reads for example "Fixed broken links for
                // 3/5 songs".
                if (filePath != _openedSongList.FullPath || _openedSongList.Status == BaseSongList.ListStatus.Edited) // The list was loaded, but it was moved to a different path. We should update songs paths.
                {
                    var loaded = await FixBrokenLinks(filePath);
                    ShowStatus(Icons.WarningIcon, $"Playlist loaded. Total songs into list: {PlaylistSongList.Songs.Count}. Fixed broken links for {loaded} songs.");
                }
                else
                {
                    ShowStatus(Icons.InfoIcon, $"Playlist loaded. Total songs into list: {PlaylistSongList.Songs.Count}.");
                }
                Properties.Settings.Default.PlaylistOnStartup = filePath;
                Properties.Settings.Default.Save();
                // The QR code is regenerated for the newly loaded playlist.
                GetQRcode();
                // The snapshot is taken after the link repair, so a repaired list keeps Edited as
                // its baseline status until it is saved.
                initialPlaylistSongList = PlaylistSongList.Clone();
                if (AutoMixer)
                {
                    RecalculatePlayTimes(true, true);
                }
            }
        }

        /// <summary>
        /// Looks up each song whose file no longer exists under the same file name in the playlist
        /// file's folder. With 5 missing files of which 3 are found there, it returns "3/5". Songs
        /// are re-pointed in place on a worker thread.
        /// </summary>
        private async Task<string> FixBrokenLinks(string correctListPath)
        {
            int brokenLinks = 0;
            int fixedLinks = 0;
            await Task.Run(() =>
            {
                string songsListRootDir = Path.GetDirectoryName(correctListPath);
                foreach (var song in PlaylistSongList.Songs.ToList())
                {
                    if (!File.Exists(song.FilePath))
                    {
                        brokenLinks++;
                        // Only the file name is kept, so files that lived in subfolders are looked
                        // for directly in the playlist's folder.
                        string correctedFilePath = Path.Combine(songsListRootDir, Path.GetFileName(song.FilePath));
                        if (!(string.IsNullOrEmpty(correctedFilePath)) && File.Exists(correctedFilePath))
                        {
                            song.FilePath = correctedFilePath;
                            fixedLinks++;
                        }
                    }
                }
                // The list is re-pointed to its new location and marked edited only when something
                // was actually repaired, so the corrected paths can be saved.
                if (fixedLinks > 0)
                {
                    PlaylistSongList.FullPath = correctListPath;
                    PlaylistSongList.Status = BaseSongList.ListStatus.Edited;
                }
            });
            return $"{fixedLinks}/{brokenLinks}";
        }

        private void btnSavePlaylist_Click(object sender, RoutedEventArgs e)
        {
            // A never-saved playlist goes through the export dialog, and the startup setting and
            // project playlist are left unchanged on that branch.
            if (PlaylistSongList.FullPath == string.Empty)
            {
                if (ExportListToJson(PlaylistSongList, out string filePath, false))
                {
                    PlaylistSongList.FullPath = filePath;
                    initialPlaylistSongList = PlaylistSongList.Clone();
                    ShowStatus(Icons.InfoIcon, "Playlist saved to " + PlaylistSongList.FullPath + ".");
                }
            }
            else
            {
                // Saving over the known path also makes it the startup playlist, retakes the
                // snapshot so the list counts as unedited again, and pushes the saved list into
                // the project.
                if (SaveList(PlaylistSongList, PlaylistSongList.FullPath))
                {
                    Properties.Settings.Default.PlaylistOnStartup = PlaylistSongList.FullPath;
                    Properties.Settings.Default.Save();
                    initialPlaylistSongList = PlaylistSongList.Clone();
                    ShowStatus(Icons.InfoIcon, "Playlist saved to " + PlaylistSongList.FullPath + ".");
                    UpdateProjectPlaylist(PlaylistSongList);
                }
            }
        }

        private void btnSaveAsPlaylist_Click(object sender, RoutedEventArgs e)
        {
            if (ExportListToJson(PlaylistSongList, out string filePath, true))
            {
                PlaylistSongList.FullPath = filePath;
                initialPlaylistSongList = PlaylistSongList.Clone();
                ShowStatus(Icons.InfoIcon, "Playlist saved to " + PlaylistSongList.FullPath + ".");
            }
        }

        private async void btnExportPlaylistData_Click(object sender, RoutedEventArgs e)
        {
            // The export runs only for an existing folder; errors from copying or saving are
            // reported in the status bar instead of propagating.
            using (System.Windows.Forms.FolderBrowserDialog dialog = new())
            {
                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK &&
                    !string.IsNullOrWhiteSpace(dialog.SelectedPath))
                {
                    string exportPath = dialog.SelectedPath;
                    if (Directory.Exists(exportPath))
                    {
                        try
                        {
                            if (await ExportPlaylistData(exportPath))
                                ShowStatus(Icons.InfoIcon, "Playlist data exported to " + exportPath + ".");
                        }
                        catch (Exception ex)
                        {
                            // `ExportPlaylistData` sets `InProgress` to true inside its task, so a
                            // failure mid-export must clear it here.
                            InProgress = false;
                            ShowStatus(Icons.ErrorIcon, $"Playlist data not exported because of an error: {ex.Message}.");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Copies every playlist song file that exists on disk into `exportPath` and writes a new
        /// list named "&lt;name&gt;_exported.pml" that points at the copies. The result is whatever
        /// `SaveList` returns for that list.
        /// </summary>
        private Task<bool> ExportPlaylistData(string exportPath)
        {
            return Task.Run(() =>
            {
                SongList exportSongList = new()
                {
                    Name = PlaylistSongList.Name,
                    FullPath = Path.Combine(exportPath, PlaylistSongList.Name + "_exported.pml"),
                    Status = BaseSongList.ListStatus.Saved
                };
                int exportedSoFar = 0;
                ProgressText = $"Export Playlist data in progress...";
                InProgress = true;
                foreach (var song in PlaylistSongList.Songs)
                {
                    // Songs whose files are missing are left out of both the copy and the exported
                    // list, so the progress bar may end below 100.
                    if (File.Exists(song.FilePath))
                    {
                        string exportedFileName = Path.Combine(exportPath, Path.GetFileName(song.FilePath));
                        // Files are copied flat by file name with overwrite on, so two songs with
                        // the same file name from different folders end up as one file, the later
                        // copy winning.
                        File.Copy(song.FilePath, exportedFileName, overwrite: true);
                        exportedSoFar++;
                        // Percent of the whole playlist done so far: 3 copied of 4 songs gives (3
                        // / 4) * 100 = 75.
                        ProgressValue = (int)((float)exportedSoFar / (float)PlaylistSongList.Songs.Count * 100f);

                        // Only the listed fields are carried over; the rest of each new `Song`,
                        // such as lock, alarm and grouping state, takes its defaults.
                        exportSongList.Songs.Add(new Song()
                        {
                            Code = song.Code,
                            Title = song.Title,
                            Artist = song.Artist,
                            Album = song.Album,
                            Year = song.Year,
                            FilePath = exportedFileName,
                            Duration = song.Duration,
                            No = song.No,
                            Rating = song.Rating
                        });
                    }
                }
                InProgress = false;
                return SaveList(exportSongList, exportSongList.FullPath);
            });
        }

        /// <summary>
        /// Finds the "OverflowGrid" part in the toolbar's template and collapses it, which hides
        /// the overflow button.
        /// </summary>
        private void ToolBar_Loaded(object sender, RoutedEventArgs e)
        {
            if (sender is System.Windows.Controls.ToolBar toolBar)
            {
                if (toolBar.Template.FindName("OverflowGrid", toolBar) is FrameworkElement overflowGrid)
                {
                    overflowGrid.Visibility = Visibility.Collapsed;
                }
            }
        }

        private void btnAddSong_Click(object sender, RoutedEventArgs e)
        {
            // Selected Available songs are passed to an overload that copies them into the
            // Playlist and returns how many were new; zero is reported as a duplicate.
            var items = lvwAvailableSongs.SelectedItems.Cast<Song>().ToList();
            int totalAdded = LoadSongsIntoList(items, PlaylistSongList.Songs, lvwPlaylistSongs);
            if (totalAdded > 0)
            {
                // Play times are recalculated whenever the playlist grew.
                RecalculatePlayTimes(true, true); // just in case...
            }
            if (totalAdded > 0)
            {
                ShowStatus(Icons.InfoIcon, $"{totalAdded} song(s) added into Playlist.");
            }
            else
            {
                ShowStatus(Icons.WarningIcon, "Song already exists.");
            }
        }

        private void btnRemoveSong_Click(object sender, RoutedEventArgs e)
        {
            int removedCount = 0;

            // Works on a copy of the selection, and skips locked and grouped songs just as the
            // Available list removal does.
            foreach (var song in lvwPlaylistSongs.SelectedItems.Cast<Song>().ToList())
            {
                if (!song.Locked && !song.Grouped)
                {
                    PlaylistSongList.Songs.Remove(song);
                    removedCount++;
                }
            }
            if (removedCount > 0)
            {
                RecalculatePlayTimes(true, true);
                ShowStatus(Icons.InfoIcon, $"{removedCount} song(s) removed from Playlist.");
            }
        }

        private void btnEditSong_Click(object sender, RoutedEventArgs e)
        {
            // Toggles edit mode on every selected row, so selecting a mix of editing and
            // non-editing rows flips each of them.
            foreach (var song in lvwPlaylistSongs.SelectedItems.Cast<Song>().ToList())
            {
                song.IsEditing = !song.IsEditing;
            }
            // The live playlist is compared with the snapshot taken at the last new, open or save:
            // if they are equal again, the snapshot's status is restored, otherwise the list is
            // Edited. This lets undoing a change clear the Edited flag, and the same check follows
            // every playlist edit below.
            PlaylistSongList.Status = initialPlaylistSongList.Equals(PlaylistSongList) ? initialPlaylistSongList.Status : BaseSongList.ListStatus.Edited;
        }

        private void SongEdit_LostFocus(object sender, RoutedEventArgs e)
        {

        }

        private void SongEdit_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (sender is System.Windows.Controls.TextBox textBox)
            {
                if (textBox.DataContext is Song song)
                {
                    // Both Escape and Enter leave edit mode, and the key is marked handled so it
                    // does not also reach the list view.
                    if (e.Key == System.Windows.Input.Key.Escape || e.Key == System.Windows.Input.Key.Enter)
                    {
                        song.IsEditing = false;
                        e.Handled = true;
                        PlaylistSongList.Status = initialPlaylistSongList.Equals(PlaylistSongList) ? initialPlaylistSongList.Status : BaseSongList.ListStatus.Edited;
                    }
                }
            }
        }

        private void btnLockSongs_Click(object sender, RoutedEventArgs e)
        {
            foreach (var song in lvwPlaylistSongs.SelectedItems.Cast<Song>().ToList())
            {
                // Each selected song's lock is flipped on its own, so a mixed selection swaps its
                // locked and unlocked songs.
                song.Locked = !song.Locked;
            }
            // Clearing and restoring `SelectedItem` makes the list view change selection again
            // with the same item; with several rows selected only that one stays selected
            // afterwards.
            var selectedItem = lvwPlaylistSongs.SelectedItem;
            lvwPlaylistSongs.SelectedItem = null;
            lvwPlaylistSongs.SelectedItem = selectedItem;
            PlaylistSongList.Status = initialPlaylistSongList.Equals(PlaylistSongList) ? initialPlaylistSongList.Status : BaseSongList.ListStatus.Edited;
        }

        private void btnAlarmSong_Click(object sender, RoutedEventArgs e)
        {
            // Works only on the primary selected song; nothing happens with no selection.
            if (lvwPlaylistSongs.SelectedItem is not Song alarmedSong)
                return;
            if (!alarmedSong.Alarmed)
            {
                // The input box offers the current time as a default; an empty result, such as
                // from Cancel, leaves the song as it was.
                string inputText = Interaction.InputBox("Insert date/time [dd.MM.YYYY HH:mm]:", "Set alarm for selected song", DateTime.Now.ToString("dd.MM.yyyy HH:mm"));
                if (inputText != string.Empty)
                {
                    // The text must match "dd.MM.yyyy HH:mm" exactly under the current culture;
                    // anything else shows an error and sets no alarm.
                    if (DateTime.TryParseExact(inputText, "dd.MM.yyyy HH:mm", CultureInfo.CurrentCulture, DateTimeStyles.None, out DateTime result))
                    {
                        alarmedSong.PlayTime = result;
                        alarmedSong.Alarmed = true;
                    }
                    else
                    {
                        MessageBox.Show("Wrong date/time format!", "Error");
                    }
                }
            }
            else
            {
                // A second click on an alarmed song removes the alarm and resets its play time to
                // `DateTime.MinValue`.
                alarmedSong.PlayTime = DateTime.MinValue;
                alarmedSong.Alarmed = false;
            }
            var selectedItem = lvwPlaylistSongs.SelectedItem;
            lvwPlaylistSongs.SelectedItem = null;
            lvwPlaylistSongs.SelectedItem = selectedItem;
            PlaylistSongList.Status = initialPlaylistSongList.Equals(PlaylistSongList) ? initialPlaylistSongList.Status : BaseSongList.ListStatus.Edited;
        }

        private void btnGroupSongs_Click(object sender, RoutedEventArgs e)
        {
            // Whether this click groups or ungroups is decided by the first selected song alone,
            // so a mixed selection follows whatever the first song's state is.
            var selectedSongs = lvwPlaylistSongs.SelectedItems.Cast<Song>();
            var selectedCodeValues = selectedSongs.Select(s => s.Code).ToHashSet();
            if (selectedSongs.FirstOrDefault()?.Grouped == true) // must be just ungroup...
            {
                foreach (var song in selectedSongs.ToList())
                {
                    song.GroupedCodes = [];
                }
            }
            else // must be group...
            {
                foreach (var song in selectedSongs.ToList())
                {
                    // Each selected song receives the full set of selected codes: selecting songs
                    // A, B and C gives each of them [A, B, C]. Codes are de-duplicated by the hash
                    // set.
                    song.GroupedCodes = [.. selectedCodeValues];
                }
            }
            PlaylistSongList.Status = initialPlaylistSongList.Equals(PlaylistSongList) ? initialPlaylistSongList.Status : BaseSongList.ListStatus.Edited;
        }

        private void btnUnselectPlaylistItems_Click(object sender, RoutedEventArgs e)
        {
            lvwPlaylistSongs.UnselectAll();
        }

        private void btnResetRatings_Click(object sender, RoutedEventArgs e)
        {
            // Local ratings are zeroed before the question is asked, so answering No still keeps
            // that reset; Yes also resets the published ratings.
            PlaylistSongList.Songs.ToList().ForEach(item => item.Rating = 0);
            var confirmResultResetOnlineRatings = MessageBox.Show("Your local songs ratings are reset.\nDo you want to reset published songs ratings as well?", "Confirm Reset", MessageBoxButton.YesNo, MessageBoxImage.Warning);
            if (confirmResultResetOnlineRatings == MessageBoxResult.Yes)
            {
                ResetPlaylistRating();
            }
        }

        private void btnResetNumbers_Click(object sender, RoutedEventArgs e)
        {
            // `Select` is used only for its side effect, and `ToList` forces it to run, numbering
            // the songs 1..n in their current order.
            PlaylistSongList.Songs.Select((item, index) => { item.No = index + 1; return item; }).ToList();
            PlaylistSongList.Status = initialPlaylistSongList.Equals(PlaylistSongList) ? initialPlaylistSongList.Status : BaseSongList.ListStatus.Edited;
            ShowStatus(Icons.InfoIcon, "Songs numbers reset.");
        }

        private void btnRecalcPlayTimes_Click(object sender, RoutedEventArgs e)
        {
            RecalculatePlayTimes(true);
        }

        private void btnShuffleSongs_Click(object sender, RoutedEventArgs e)
        {
            // Shuffling is refused whenever any song is grouped.
            if (PlaylistSongList.Songs.Any(song => song.Grouped))
            {
                ShowStatus(Icons.WarningIcon, "There are grouped songs, so can not shuffle.");
            }
            else
            {
                // Each song is sorted by a random key from a new `Random` instance.
                List<Song> shuffledSongs = PlaylistSongList.Songs.OrderBy(song => new Random().Next()).ToList();
                // The same collection is cleared and refilled instead of being replaced, so the
                // list view's binding to it keeps working.
                PlaylistSongList.Songs.Clear();
                foreach (var song in shuffledSongs)
                {
                    PlaylistSongList.Songs.Add(song);
                }
                RecalculatePlayTimes(true, true);
                PlaylistSongList.Status = BaseSongList.ListStatus.Edited;
                ShowStatus(Icons.InfoIcon, "Songs shuffled.");
            }
        }

        private void chkPlaylistVisibility_Click(object sender, RoutedEventArgs e)
        {
            // Changing the playlist's visibility checkbox re-runs the snapshot comparison to
            // decide whether the playlist now counts as edited.
            PlaylistSongList.Status = initialPlaylistSongList.Equals(PlaylistSongList) ? initialPlaylistSongList.Status : BaseSongList.ListStatus.Edited;
        }
        #endregion

        #region PROJECT
        private void btnNewProject_Click(object sender, RoutedEventArgs e)
        {
            // As with playlists, anything other than Yes keeps the unsaved project.
            if (CurrentProject.Status == Project.ProjectStatus.Edited &&
                MessageBox.Show("You have unsaved changes. Still want to create new project?",
                "Unsaved Changes",
                MessageBoxButton.YesNoCancel, MessageBoxImage.Warning) != MessageBoxResult.Yes)
            {
                return;
            }
            // The project is reset in place: no path, an empty song list and status New. Then the
            // startup setting is cleared and a new baseline snapshot is taken.
            CurrentProject.FullPath = string.Empty;
            CurrentProject.ProjectSongList.Clear();
            CurrentProject.Status = Project.ProjectStatus.New;
            Properties.Settings.Default.ProjectOnStartup = string.Empty;
            Properties.Settings.Default.Save();
            initialCurrentProject = CurrentProject.Clone();
        }

        private void btnOpenProject_Click(object sender, RoutedEventArgs e)
        {
            if (CurrentProject.Status == Project.ProjectStatus.Edited &&
                MessageBox.Show("You have unsaved changes. Still want to open project?",
                "Unsaved Changes",
                MessageBoxButton.YesNoCancel, MessageBoxImage.Warning) != MessageBoxResult.Yes)
            {
                return;
            }
            // The loaded project replaces the current one and becomes the startup project and the
            // new snapshot baseline; if the import fails, nothing changes and no message is shown.
            if (ImportProjectFromJson(out string filePath, out Project _openedProject))
            {
                CurrentProject = _openedProject;
                Properties.Settings.Default.ProjectOnStartup = filePath;
                Properties.Settings.Default.Save();
                initialCurrentProject = CurrentProject.Clone();
                ShowStatus(Icons.InfoIcon, "Project loaded.");
            }
        }

        #endregion
    }
}
