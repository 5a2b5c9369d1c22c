/*
 * Adds an optional start and end time and an editing flag to the base song list. It also adds a
 * copy method and a value comparison over the stored fields.
 */
using System.Text.Json.Serialization;

namespace PartyMix.Model
{
    public class ProjectSongList : BaseSongList, IEquatable<ProjectSongList>
    {
        private DateTime? _start;
        public DateTime? Start
        {
            get { return _start; }
            set { _start = value; OnPropertyChanged("Start"); }
        }
        private DateTime? _end;
        public DateTime? End
        {
            get { return _end; }
            set { _end = value; OnPropertyChanged("End"); }
        }

        private bool _isEditing;
        [JsonIgnore]
        public bool IsEditing
        {
            get { return _isEditing; }
            set { _isEditing = value; OnPropertyChanged("IsEditing"); }
        }

        public ProjectSongList Clone()
        {
            // FullPath is assigned before Name in this initializer, so the copied Name overwrites
            // the one derived from the path.
            return new ProjectSongList()
            {
                Start = this.Start,
                End = this.End,
                FullPath = this.FullPath,
                Name = this.Name,
                IsPrivate = this.IsPrivate,
                Status = this.Status,
                IsEditing = this.IsEditing
            };
        }

        public bool Equals(ProjectSongList? other)
        {
            if (other is null)
                return false;

            // Status and IsEditing are not compared, so a copy that differs only in those still
            // counts as equal.
            return Start == other.Start &&
                   End == other.End &&
                   FullPath == other.FullPath &&
                   Name == other.Name &&
                   IsPrivate == other.IsPrivate;
        }
    }
}
