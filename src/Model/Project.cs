/*
 * Models a project of song lists with its file path, a name derived from that path and an edit
 * status, each raising PropertyChanged for binding. Clone gives a copy with cloned lists, and
 * Equals compares path, name and list contents.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace PartyMix.Model
{
    public class Project : INotifyPropertyChanged, IEquatable<Project>
    {
        public enum ProjectStatus { New, Edited, Saved }

        private ObservableCollection<ProjectSongList> _projectSongList = [];
        public ObservableCollection<ProjectSongList> ProjectSongList
        {
            get { return _projectSongList; }
            set { _projectSongList = value; OnPropertyChanged("ProjectSongList"); }
        }

        private string _fullPath = string.Empty;
        public string FullPath
        {
            get { return _fullPath; }
            set
            {
                _fullPath = value;
                OnPropertyChanged("FullPath");
                // A path ending in Party.pmx gives Party, and an empty path gives an empty name.
                // Setting Name afterwards overrides this until FullPath is set again.
                this.Name = (FullPath == string.Empty ? "" : Path.GetFileNameWithoutExtension(FullPath));
            }
        }

        private string _name = string.Empty;
        public string Name
        {
            get { return _name; }
            set { _name = value; OnPropertyChanged("Name"); }
        }

        private ProjectStatus _status;
        public ProjectStatus Status
        {
            get { return _status; }
            set { _status = value; OnPropertyChanged("Status"); }
        }

        // Clone method to create a copy of the Project object
        public Project Clone()
        {
            // FullPath is assigned before Name, so the copied Name overwrites the one derived from
            // the path, and a hand-set name survives cloning.
            return new Project()
            {
                FullPath = this.FullPath,
                Name = this.Name,
                Status = this.Status,
                ProjectSongList = new ObservableCollection<ProjectSongList>(this.ProjectSongList.Select(list => list.Clone()))
            };
        }

        // Equals method to compare two Project objects for equality
        public bool Equals(Project? other)
        {
            if (other is null)
                return false;

            // Status is not compared, so an Edited project equals its Saved clone. The lists match
            // element by element, in order, under the default equality of ProjectSongList.
            return FullPath == other.FullPath &&
                   Name == other.Name &&
                   ProjectSongList.SequenceEqual(other.ProjectSongList);
        }

        public event PropertyChangedEventHandler? PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
