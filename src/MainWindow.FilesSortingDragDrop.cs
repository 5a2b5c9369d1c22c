/*
 * Handles the project and song-list files, column sorting, and drag-and-drop for the list views in
 * the main window. Lists (.pml) and projects (.pmp) are written and read as JSON with
 * System.Text.Json. Save helpers set the name, path and a Saved status before writing, and put the
 * old path and status back if writing throws. Loaders relink stored paths that no longer exist,
 * mark the result Edited so the new path gets saved, and refresh initialCurrentProject snapshots
 * after a successful save. Sorting rebuilds the song collections in place, or sorts the project
 * list through its collection view. Drag sources mark internal playlist moves with the "myFormat"
 * data key, and the drop targets use that key to choose Move over Copy.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using PartyMix.Common;
using PartyMix.Model;
using PartyMix.Properties;
using File = System.IO.File;
using OpenFileDialog = Microsoft.Win32.OpenFileDialog;
using SaveFileDialog = Microsoft.Win32.SaveFileDialog;
using TextBox = System.Windows.Controls.TextBox;

namespace PartyMix
{
    public partial class MainWindow : Window
    {
        #region Functions
        #region Control Events
        /// <summary>
        /// A project without a path goes through the Save As dialog. Otherwise it is saved in place
        /// and also stored as the startup project, which the Save As route does not do. After a
        /// successful save, initialCurrentProject is re-cloned so later edits are compared with the
        /// saved state.
        /// </summary>
        private void btnSaveProject_Click(object sender, RoutedEventArgs e)
        {
            if (CurrentProject.FullPath == String.Empty)
            {
                if (ExportProjectToJson(CurrentProject, out string exportPath))
                {
                    CurrentProject.FullPath = exportPath;
                    initialCurrentProject = CurrentProject.Clone();
                    ShowStatus(Icons.InfoIcon, $"Project saved to {CurrentProject.FullPath}.");
                }
            }
            else
            {
                if (SaveProject(CurrentProject, CurrentProject.FullPath))
                {
                    Settings.Default.ProjectOnStartup = CurrentProject.FullPath;
                    Settings.Default.Save();

                    initialCurrentProject = CurrentProject.Clone();
                    ShowStatus(Icons.InfoIcon, $"Project saved to {CurrentProject.FullPath}.");
                }
            }
        }

        /// <summary>
        /// Always asks for a location, even when the project already has a path, and takes the
        /// chosen file as its new path.
        /// </summary>
        private void btnSaveAsProject_Click(object sender, RoutedEventArgs e)
        {
            if (ExportProjectToJson(CurrentProject, out string exportPath))
            {
                CurrentProject.FullPath = exportPath;
                initialCurrentProject = CurrentProject.Clone();
                ShowStatus(Icons.InfoIcon, $"Project saved to {CurrentProject.FullPath}.");
            }
        }

        /// <summary>
        /// Appends every list the dialog returned. The count can be 0 when the dialog succeeds but
        /// no file could be deserialized.
        /// </summary>
        private void btnAddPlaylist_Click(object sender, RoutedEventArgs e)
        {
            if (AddPlaylistFromJson(out List<ProjectSongList> projectSongLists))
            {
                foreach (ProjectSongList projectSongList in projectSongLists)
                {
                    CurrentProject.ProjectSongList.Add(projectSongList);
                }
                ShowStatus(Icons.InfoIcon, $"{projectSongLists.Count} playlist(s) added into Project.");
            }
        }

        private void btnRemovePlaylist_Click(object sender, RoutedEventArgs e)
        {
            int count = 0;
            // The selection is copied with ToList first, because removing items from the bound
            // collection changes SelectedItems during the loop.
            foreach (ProjectSongList projectSongList in lvwProjectPlaylists.SelectedItems.Cast<ProjectSongList>().ToList())
            {
                CurrentProject.ProjectSongList.Remove(projectSongList);
                count++;
            }
            if (count > 0)
            {
                ShowStatus(Icons.InfoIcon, $"{count} Playlist(s) removed from Project.");
            }
        }

        private void btnEditPlaylist_Click(object sender, RoutedEventArgs e)
        {
            foreach (ProjectSongList projectSongList in lvwProjectPlaylists.SelectedItems.Cast<ProjectSongList>().ToList())
            {
                // Toggles each selected playlist independently, so a mixed selection swaps which
                // ones are in edit mode. The project is then marked Edited whatever the toggle
                // did.
                projectSongList.IsEditing = !projectSongList.IsEditing;
            }

            CurrentProject.Status = Project.ProjectStatus.Edited;
        }

        private void ProjectSongListEdit_LostFocus(object sender, RoutedEventArgs e)
        {
        }

        private void ProjectSongListEdit_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (sender is TextBox textBox)
            {
                if (textBox.DataContext is ProjectSongList projectSongList)
                {
                    // Both Escape and Enter end editing and keep the value typed so far. Handled
                    // stops the key from also reaching the list view.
                    if (e.Key == Key.Escape || e.Key == Key.Return)
                    {
                        projectSongList.IsEditing = false;
                        e.Handled = true;
                        CurrentProject.Status = Project.ProjectStatus.Edited;
                    }
                }
            }
        }

        private void btnUnselectProjectItems_Click(object sender, RoutedEventArgs e)
        {
            lvwProjectPlaylists.UnselectAll();
        }

        #endregion Control Events
        #region Json/Files
        /// <summary>
        /// Shows a save dialog and writes the list through SaveList. When newList is true, the Id
        /// is cleared and the status set to New before saving, and SaveList then turns New into
        /// Saved. Returns false with an empty path when the dialog is cancelled or the save fails.
        /// </summary>
        private bool ExportListToJson(SongList list, out string listPath, bool newList = false)
        {
            SaveFileDialog saveFileDialog = new()
            {
                Title = "Choose a location to export the list",
                Filter = "PartyMix list files (*.pml)|*.pml|All Files (*.*)|*.*",
                DefaultDirectory = SharedData.MyListsFolder
            };

            if (saveFileDialog.ShowDialog() == true)
            {
                if (newList)
                {
                    list.Id = String.Empty;
                    list.Status = BaseSongList.ListStatus.New;
                }
                string exportListPath = saveFileDialog.FileName;
                if (SaveList(list, exportListPath))
                {
                    listPath = exportListPath;
                    return true;
                }
            }
            listPath = String.Empty;
            return false;
        }

        /// <summary>
        /// Renames the list after the file name, points it at filePath, turns New or Edited into
        /// Saved, and resets every song to Idle with rating 0 before serializing. Those song resets
        /// and the rename stay in place even when writing throws. Only FullPath and Status are put
        /// back.
        /// </summary>
        private bool SaveList(SongList list, String filePath)
        {
            string previousPath = list.FullPath;
            var previousStatus = list.Status;
            try
            {
                list.Name = Path.GetFileNameWithoutExtension(filePath);
                list.FullPath = filePath;
                if (list.Status == BaseSongList.ListStatus.New || list.Status == BaseSongList.ListStatus.Edited)
                {
                    list.Status = BaseSongList.ListStatus.Saved;
                }

                list.Songs.ToList().ForEach(item => {
                    item.Status = Song.SongStatus.Idle;
                    item.Rating =0;
                    });
                string jsonString = JsonSerializer.Serialize(list);
                File.WriteAllText(filePath, jsonString);
                // Success is judged by the file being present after the write.
                return File.Exists(filePath);
            }
            catch (Exception ex)
            {
                list.FullPath = previousPath;
                list.Status = previousStatus;
                ShowStatus(Icons.ErrorIcon, $"List not saved because of an error: {ex.Message}.");
                return false;
            }
        }

        /// <summary>
        /// Opens a .pml file chosen by the user and deserializes it. If the FullPath stored inside
        /// no longer exists on disk, the list is relinked to the opened file and marked Edited. A
        /// cancelled dialog returns false with an empty path and a new list.
        /// </summary>
        private bool ImportListFromJson(out string listPath, out SongList songList)
        {
            OpenFileDialog openFileDialog = new()
            {
                Title = "Select a song list file to import",
                Filter = "PartyMix list files (*.pml)|*.pml|All Files (*.*)|*.*",
                InitialDirectory = SharedData.MyListsFolder
            };

            if (openFileDialog.ShowDialog() == true)
            {
                string jsonString = File.ReadAllText(openFileDialog.FileName);
                listPath = openFileDialog.FileName;
                songList = JsonSerializer.Deserialize<SongList>(jsonString)!;

                if (!File.Exists(songList.FullPath))
                {
                    songList.FullPath = listPath;
                    songList.Status = BaseSongList.ListStatus.Edited;
                }

                return (true);
            }
            listPath = string.Empty;
            songList = new();
            return (false);
        }

        /// <summary>
        /// Returns the list stored at filePath with FullPath reset to that location. A missing
        /// file, a null result or a list with no songs gives a new empty SongList.
        /// </summary>
        private SongList ReadListFromJson(string filePath)
        {
            if (File.Exists(filePath))
            {
                string jsonString = File.ReadAllText(filePath);
                SongList songList = JsonSerializer.Deserialize<SongList>(jsonString)!;
                if (songList != null)
                {
                    if (songList.Songs.Count > 0)
                    {
                        songList.FullPath = filePath;
                        return songList;
                    }
                }
            }
            return new();
        }

        /// <summary>
        /// Unlike list import, the reading and path relinking happen in ReadProjectFromJson.
        /// </summary>
        private bool ImportProjectFromJson(out string projectPath, out Project project)
        {
            OpenFileDialog openFileDialog = new()
            {
                Title = "Open Project File",
                Filter = "PartyMix project files (*.pmp)|*.pmp|All Files (*.*)|*.*",
                InitialDirectory = SharedData.MyListsFolder
            };

            if (openFileDialog.ShowDialog() == true)
            {
                project = ReadProjectFromJson(openFileDialog.FileName);
                projectPath = openFileDialog.FileName;
                return true;
            }
            projectPath = string.Empty;
            project = new();
            return false;
        }

        /// <summary>
        /// Each playlist whose stored path is missing is looked up as "&lt;Name&gt;.pml" next to
        /// the project file. For example, project C:\P\party.pmp with list Name "Rock" tries
        /// C:\P\Rock.pml. If any list was relinked this way, the project is marked Edited so the
        /// new paths get saved.
        /// </summary>
        private Project ReadProjectFromJson(string projectPath)
        {
            string jsonString = File.ReadAllText(projectPath);
            Project project = JsonSerializer.Deserialize<Project>(jsonString)!;
            if (project != null)
            {
                int foundItems = 0;
                foreach (ProjectSongList projectSongList in project.ProjectSongList)
                {
                    if (!File.Exists(projectSongList.FullPath))
                    {
                        string calculatedPath = Path.Combine(Directory.GetParent(projectPath).FullName, projectSongList.Name) + ".pml";
                        if (File.Exists(calculatedPath))
                        {
                            projectSongList.FullPath = calculatedPath;
                            foundItems++;
                        }
                    }
                    // A list that is currently loaded as the playlist takes its live status, which
                    // may hold unsaved edits. Any other list takes the status read from its file,
                    // or the status of an empty SongList when the file is unusable.
                    if (projectSongList.FullPath == PlaylistSongList.FullPath)
                    {
                        projectSongList.Status = PlaylistSongList.Status;
                    }
                    else
                    {
                        projectSongList.Status = ReadListFromJson(projectSongList.FullPath).Status;
                    }
                }
                if (foundItems > 0)
                {
                    project.Status = Project.ProjectStatus.Edited;
                }
                // When the path stored in the JSON no longer exists, the project adopts the
                // location it was actually read from.
                if (!File.Exists(project.FullPath))
                {
                    project.FullPath = projectPath;
                }
            }

            return project;
        }

        private bool ExportProjectToJson(Project project, out string projectPath)
        {
            SaveFileDialog saveFileDialog = new()
            {
                Title = "Choose a location to save Project",
                Filter = "PartyMix project files (*.pmp)|*.pmp|All Files (*.*)|*.*",
                InitialDirectory = SharedData.MyListsFolder,
                DefaultDirectory = SharedData.MyListsFolder,
                RootDirectory = SharedData.MyListsFolder
            };

            if (saveFileDialog.ShowDialog() == true)
            {
                string exportProjectPath = saveFileDialog.FileName;

                if (SaveProject(project, exportProjectPath))
                {
                    projectPath = exportProjectPath;
                    return true;
                }
            }
            projectPath = string.Empty;
            return false;
        }

        /// <summary>
        /// Mirrors SaveList for projects: it sets name and path, turns New or Edited into Saved,
        /// writes the JSON, and restores path and status if writing throws. The name change is not
        /// undone.
        /// </summary>
        private bool SaveProject(Project project, String projectPath)
        {
            string previousPath = project.FullPath;
            var previousStatus = project.Status;
            try
            {
                project.Name = Path.GetFileNameWithoutExtension(projectPath);
                project.FullPath = projectPath;
                if (project.Status == Project.ProjectStatus.New || project.Status == Project.ProjectStatus.Edited)
                {
                    project.Status = Project.ProjectStatus.Saved;
                }

                string jsonString = JsonSerializer.Serialize(project);
                File.WriteAllText(projectPath, jsonString);
                return File.Exists(projectPath);
            }
            catch (Exception ex)
            {
                project.FullPath = previousPath;
                project.Status = previousStatus;
                ShowStatus(Icons.ErrorIcon, $"Project not saved because of an error: {ex.Message}.");
                return false;
            }
        }

        /// <summary>
        /// Lets the user pick several .pml files and deserializes each one as a ProjectSongList. A
        /// file whose stored path is gone takes the picked file name as its path. Returns true
        /// whenever the dialog is accepted, even if the list stays empty. A file that fails to
        /// parse throws out of the loop.
        /// </summary>
        private bool AddPlaylistFromJson(out List<ProjectSongList> songLists)
        {
            OpenFileDialog openFileDialog = new()
            {
                Title = "Select a Playlist to add to the Project",
                Filter = "PartyMix list files (*.pml)|*.pml|All Files (*.*)|*.*",
                Multiselect = true,
                InitialDirectory = SharedData.MyListsFolder
            };
            List<ProjectSongList> projectSongLists = new();

            if (openFileDialog.ShowDialog() == true)
            {
                foreach (String fileName in openFileDialog.FileNames)
                {
                    string jsonString = File.ReadAllText(fileName);
                    ProjectSongList projectSongList = JsonSerializer.Deserialize<ProjectSongList>(jsonString)!;
                    if (projectSongList != null)
                    {
                        if (!File.Exists(projectSongList.FullPath))
                        {
                            projectSongList.FullPath = fileName;
                        }
                        projectSongLists.Add(projectSongList);
                    }
                }
                songLists = projectSongLists;
                return true;
            }
            songLists = projectSongLists;
            return false;
        }

        #endregion Json/Files

        #region SortColumn
        private void lvwAvailableSongs_ColumnClick(object sender, RoutedEventArgs e)
        {
            if (AvailableSongList.Songs == null)
            {
                return;
            }

            GridViewColumnHeader headerClicked = e.OriginalSource as GridViewColumnHeader;
            if (headerClicked != null && headerClicked.Role != GridViewColumnHeaderRole.Padding)
            {
                // The first click on a new header sorts ascending. Clicking the same header again
                // alternates, so ascending leads to descending and descending leads back to
                // ascending.
                ListSortDirection direction =
                    (headerClicked != _lastHeaderAvailableClicked || _lastDirectionAvailable == ListSortDirection.Descending) ?
                        ListSortDirection.Ascending : ListSortDirection.Descending;

                // The header text is used as the Song property name. A header that is not a
                // property name gives every song a null key, so the stable sort leaves the order
                // unchanged.
                String columnBinding = headerClicked.Column.Header as string;
                Sort(AvailableSongList.Songs, columnBinding, direction);

                _lastHeaderAvailableClicked = headerClicked;
                _lastDirectionAvailable = direction;
            }
        }

        private void lvwPlaylistSongs_ColumnClick(object sender, RoutedEventArgs e)
        {
            if (PlaylistSongList.Songs == null)
            {
                return;
            }

            GridViewColumnHeader headerClicked = e.OriginalSource as GridViewColumnHeader;
            if (headerClicked != null && headerClicked.Role != GridViewColumnHeaderRole.Padding)
            {
                ListSortDirection direction =
                    (headerClicked != _lastHeaderPlaylistClicked || _lastDirectionPlaylist == ListSortDirection.Descending) ?
                        ListSortDirection.Ascending : ListSortDirection.Descending;

                String columnBinding = headerClicked.Column.Header as string;
                Sort(PlaylistSongList.Songs, columnBinding, direction);
                // Sort sets autoPlaylistChange to suppress a status check on each Clear and Add.
                // This single explicit call then recomputes the playlist status once after the
                // whole reorder.
                PlaylistSongListSongs_CollectionChanged(this, null);

                _lastHeaderPlaylistClicked = headerClicked;
                _lastDirectionPlaylist = direction;
            }
        }

        private void lvwProjectPlaylists_ColumnClick(object sender, RoutedEventArgs e)
        {
            if (CurrentProject.ProjectSongList == null)
            {
                return;
            }

            GridViewColumnHeader headerClicked = e.OriginalSource as GridViewColumnHeader;
            if (headerClicked != null && headerClicked.Role != GridViewColumnHeaderRole.Padding)
            {
                // Blank headers are ignored here, because an empty property name would add a
                // meaningless sort description.
                String sortBy = headerClicked.Column.Header as string;
                if (String.IsNullOrWhiteSpace(sortBy))
                {
                    return;
                }

                ListSortDirection direction =
                    (headerClicked != _lastHeaderProjectClicked || _lastDirectionProject == ListSortDirection.Descending) ?
                        ListSortDirection.Ascending : ListSortDirection.Descending;

                SortCollection(sortBy, direction);

                _lastHeaderProjectClicked = headerClicked;
                _lastDirectionProject = direction;
            }
        }

        // Using view collections
        private void SortCollection(string sortBy, ListSortDirection direction)
        {
            ICollectionView dataView = CollectionViewSource.GetDefaultView(CurrentProject.ProjectSongList);

            dataView.SortDescriptions.Clear();
            SortDescription sd = new SortDescription(sortBy, direction);
            dataView.SortDescriptions.Add(sd);
            if (dataView is ICollectionViewLiveShaping liveShapingView)
            {
                liveShapingView.IsLiveSorting = true;
                if (!liveShapingView.LiveSortingProperties.Contains(sortBy))
                {
                    liveShapingView.LiveSortingProperties.Add(sortBy);
                }
            }
            dataView.Refresh();
        }

        /// <summary>
        /// Orders the songs by the reflected property value using the default comparer, which needs
        /// IComparable values and puts nulls first. Descending reverses the ascending result, so
        /// songs with equal keys also come out in reverse. For example, keys B1, A, B2 sort to A,
        /// B1, B2 and descend to B2, B1, A.
        /// </summary>
        private void Sort(ObservableCollection<Song> songs, string sortBy, ListSortDirection direction)
        {
            List<Song> lstsong = songs.OrderBy(song =>
            {
                var propertyInfo = song.GetType()?.GetProperty(sortBy);
                return propertyInfo?.GetValue(song, null);
            }).ToList();

            if (direction == ListSortDirection.Descending)
            {
                lstsong.Reverse();
            }

            // The collection is refilled in place so bindings and the CollectionChanged
            // subscription stay attached to the same object. The flag keeps each Clear and Add
            // from marking the playlist as Edited.
            autoPlaylistChange = true;
            songs.Clear();
            foreach (Song song in lstsong)
            {
                songs.Add(song);
            }
            autoPlaylistChange = false;
        }
        #endregion SortColumn

        #region Drag'n Drop
        /// <summary>
        /// The available list accepts files from the shell and song lists dragged from a list view,
        /// both as Copy. Anything else shows no-drop.
        /// </summary>
        private void lvwAvailableSongs_DragEnter(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop) ||
                e.Data.GetDataPresent(typeof(List<Song>)))
            {
                e.Effects = DragDropEffects.Copy;
                return;
            }
            e.Effects = DragDropEffects.None;
        }

        private void lvwAvailableSongs_DragOver(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop) ||
                e.Data.GetDataPresent(typeof(List<Song>)))
            {
                e.Effects = DragDropEffects.Copy;
                return;
            }
            e.Effects = DragDropEffects.None;
        }

        void lvwPlaylistSongs_DragEnter(object sender, DragEventArgs e)
        {
            // "myFormat" is checked first so a reorder inside the playlist shows the Move cursor.
            if (e.Data.GetDataPresent("myFormat"))
            {
                e.Effects = DragDropEffects.Move;
                return;
            }
            if (e.Data.GetDataPresent(DataFormats.FileDrop) ||
                e.Data.GetDataPresent(typeof(List<Song>)))
            {
                e.Effects = DragDropEffects.Copy;
                return;
            }
            e.Effects = DragDropEffects.None;
        }

        /// <summary>
        /// Sets the effect the same way as DragEnter but tests external data before "myFormat". It
        /// then auto-scrolls: the pointer within 60 pixels of the top or bottom edge moves the view
        /// 10 units on each DragOver event.
        /// </summary>
        private void lvwPlaylistSongs_DragOver(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop) ||
                e.Data.GetDataPresent(typeof(List<Song>)))
            {
                e.Effects = DragDropEffects.Copy;
            }
            else if (e.Data.GetDataPresent("myFormat"))
            {
                e.Effects = DragDropEffects.Move;
            }
            else
            {
                e.Effects = DragDropEffects.None;
            }

            {
                ListView listView = sender as ListView;
                ScrollViewer scrollViewer = FindVisualChild<ScrollViewer>(listView);
                if (scrollViewer == null)
                {
                    return;
                }

                var pos = e.GetPosition(listView);
                if (pos.Y < 60)
                {
                    scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset - 10);
                }
                else if (pos.Y > listView.ActualHeight - 60)
                {
                    scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset + 10);
                }
            }
        }

        /// <summary>
        /// Records the press point and the songs to drag. A single click on an already selected
        /// song is marked handled so a multi-selection survives until the drag starts. Ctrl or Alt
        /// on a selected song deselects it. A plain click on an unselected song selects only that
        /// song, and with Ctrl or Alt the click falls through to the list's own selection handling.
        /// </summary>
        private void lvwAvailableSongs_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ListView listView;
            if ((listView = sender as ListView) != null)
            {
                // Store the mouse position
                dragStartPoint = e.GetPosition(null);

                // Get the item under the cursor
                if ((e.OriginalSource as FrameworkElement)?.DataContext is Song item)
                {
                    // Check if the item is selected
                    if (listView.SelectedItems.Contains(item))
                    {
                        // Prevent changing selection on click for multiple selections
                        if (e.ClickCount == 1)
                        {
                            e.Handled = true; // Prevent changing selection on mouse down
                        }

                        // Clear the selected items by holding ctrl
                        if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl) || Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt))
                        {
                            if (listView.SelectedItems.Contains(item))
                            {
                                listView.SelectedItems.Remove(item);
                            }
                        }
                    }
                    else
                    {
                        // Allow normal selection for unselected items
                        if (!(Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl) || Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt)))
                        {
                            listView.SelectedItems.Clear();
                            listView.SelectedItems.Add(item);
                        }
                    }

                    // Stores the items we want to drag
                    itemsToDrag = listView.SelectedItems.Cast<Song>().ToList();
                }
                else
                {
                    // Pressing outside a song clears any pending drag, so a later mouse move
                    // cannot drag a stale selection.
                    itemsToDrag = null;
                }
            }
        }

        /// <summary>
        /// Starts a Copy drag only after the pointer moves past the system drag threshold while the
        /// button is held. DoDragDrop returns once the drop finishes, and clearing itemsToDrag
        /// afterwards means each press starts at most one drag.
        /// </summary>
        private void lvwAvailableSongs_MouseMove(object sender, MouseEventArgs e)
        {
            if (itemsToDrag != null && itemsToDrag.Count > 0 && e.LeftButton == MouseButtonState.Pressed)
            {
                Point position = e.GetPosition(null);

                if (Math.Abs(position.X - dragStartPoint.X) > SystemParameters.MinimumHorizontalDragDistance ||
                    Math.Abs(position.Y - dragStartPoint.Y) > SystemParameters.MinimumVerticalDragDistance)
                {
                    DragDrop.DoDragDrop(lvwAvailableSongs, itemsToDrag, DragDropEffects.Copy);
                    itemsToDrag = null;
                }
            }
        }

        /// <summary>
        /// Handles shell file drops only. A folder is loaded through LoadSongsIntoList, which
        /// returns its own count, and a single file is added only if its extension is in
        /// SupportedAudioFiles, compared case-insensitively. The list is marked Edited and reported
        /// only when at least one song was added.
        /// </summary>
        private async void lvwAvailableSongs_Drop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {

                string[] sourcePaths = (string[])e.Data.GetData(DataFormats.FileDrop);

                int countFiles = 0;
                foreach(string sourcePath in sourcePaths ) {

                    if (Directory.Exists(sourcePath))
                    {
                        countFiles += await LoadSongsIntoList(AvailableSongList.Songs, lvwAvailableSongs, sourcePath);
                    }
                    else if (File.Exists(sourcePath))
                    {
                        if (SharedData.SupportedAudioFiles.Contains(Path.GetExtension(sourcePath), StringComparer.OrdinalIgnoreCase))
                        {
                            if (AddSongIntoList(AvailableSongList.Songs, lvwAvailableSongs, sourcePath))
                            {
                                countFiles++;
                            }
                        }
                    }
                }

                if (countFiles > 0) {
                    AvailableSongList.Status = BaseSongList.ListStatus.Edited;
                    ShowStatus(Icons.InfoIcon, $"{countFiles} songs added into Available list.");
                }
            }
        }

        /// <summary>
        /// Double-clicking a song that is not being edited loads it into the left player with the
        /// left button or the right player with the right button. If the setting allows, it plays
        /// the song. With AutoMixer on, it then starts a fade toward the other side, left-to-right
        /// after a left load and the reverse after a right load.
        /// </summary>
        private void lvwPlaylistSongs_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if ((e.OriginalSource as FrameworkElement)?.DataContext is Song item && item.IsEditing == false)
            {
                if (e.ChangedButton == MouseButton.Left)
                {
                    LoadSong(item, PlayerLeft);
                    if (Settings.Default.PlaySongOnPlaylistDoubleClick)
                    {
                        PlaySong(PlayerLeft);
                        if (AutoMixer)
                        {
                            fadeToRight = true;
                            StopSongOnAutoFade = Settings.Default.StopSongOnAutoFadePlaylistDoubleClick;
                            fadeTimer.Start();
                        }
                    }
                }
                else if (e.ChangedButton == MouseButton.Right)
                {
                    LoadSong(item, PlayerRight);
                    if (Settings.Default.PlaySongOnPlaylistDoubleClick)
                    {
                        PlaySong(PlayerRight);
                        if (AutoMixer)
                        {
                            fadeToRight = false;
                            StopSongOnAutoFade = Settings.Default.StopSongOnAutoFadePlaylistDoubleClick;
                            fadeTimer.Start();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only presses on an already selected, non-editing song are handled. A single click is
        /// swallowed so the multi-selection survives for a drag. Ctrl or Shift removes that song
        /// from the selection. Presses on unselected songs keep the list's normal selection
        /// behaviour.
        /// </summary>
        private void lvwPlaylistSongs_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var listView = sender as ListView;
            var parentItem = VisualUpwardSearch<ListViewItem>((DependencyObject)e.OriginalSource);
            // Store the mouse position
            dragStartPoint = e.GetPosition(null);

            // if there's more than one item selected, we might be getting ready to drag.
            if (parentItem != null && parentItem.IsSelected)
            {
                if (parentItem.DataContext is Song item)
                {
                    if (item.IsEditing)
                    {
                        return;
                    }

                    // Prevent changing selection on click for multiple selections
                    if (e.ClickCount == 1)
                    {
                        e.Handled = true; // Prevent changing selection on mouse down
                    }

                    // Clear the selected items by holding ctrl
                    if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl) || Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
                    {
                        if (listView.SelectedItems.Contains(item))
                        {
                            listView.SelectedItems.Remove(item);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Once the pointer passes the drag threshold over a non-editing song, all selected songs
        /// are wrapped under the "myFormat" key. The playlist's drag handlers recognize that key as
        /// an internal Move.
        /// </summary>
        void lvwPlaylistSongs_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            Point position = e.GetPosition(null);
            Vector diff = dragStartPoint - position;
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                if (Math.Abs(diff.X) > SystemParameters.MinimumHorizontalDragDistance || Math.Abs(diff.Y) > SystemParameters.MinimumVerticalDragDistance)
                {
                    ListView listView = sender as ListView;
                    ListViewItem listViewItem = this.FindVisualParent<ListViewItem>((DependencyObject)e.OriginalSource);
                    // get the item that is being dragged
                    if (listViewItem != null)
                    {
                        if (listViewItem.DataContext is Song item)
                        {

                            if (item.IsEditing)
                            {
                                return;
                            }

                            // get the selected song that list need to be moved
                            List<Song> list = listView.SelectedItems.Cast<Song>().ToList();
                            if (list.Any())
                            {

                                // drag/move selected song list
                                DataObject data = new DataObject("myFormat", list);
                                DragDrop.DoDragDrop(listView, data, DragDropEffects.Move);
                            }
                        }
                    }
                }
            }
        }



        #endregion Drag'n Drop



        #endregion Functions
    }
}
