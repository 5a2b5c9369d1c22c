/*
 * Holds an observable collection of songs with an id, and PublishedSongList extends it with a
 * code, a database status and a credential role. Clear resets a list in place, Clone copies it
 * with each song cloned, and Equals compares metadata and songs in order.
 */
using System.Collections.ObjectModel;
using System.Text.Json.Serialization;

namespace PartyMix.Model
{
    public class SongList : BaseSongList, IEquatable<SongList>
    {
        private ObservableCollection<Song> _songs = [];
        public ObservableCollection<Song> Songs
        {
            get { return _songs; }
            set { _songs = value; OnPropertyChanged("Songs"); }
        }

        private string _id = string.Empty;
        public string Id
        {
            get { return _id; }
            set { _id = value; OnPropertyChanged("Id"); }
        }

        private bool _isPlaytimeVisible = true;
        [JsonIgnore]
        public bool IsPlaytimeVisible
        {
            get { return _isPlaytimeVisible; }
            set { _isPlaytimeVisible = value; OnPropertyChanged("IsPlaytimeVisible"); }
        }

        public void Clear()
        {
            // Empties the existing collection rather than replacing it, so bindings to Songs stay
            // attached. Setting FullPath to empty below also clears Name.
            Songs.Clear();

            //Do not reset IsPlaytimeVisible
            FullPath = string.Empty;
            Id = string.Empty;
            Name = string.Empty;
            IsPrivate = false;
            Status = ListStatus.New;
        }

        // Clone method to create a copy of the SongList object
        public SongList Clone()
        {
            // IsPlaytimeVisible is not copied and returns to true. Songs are cloned one by one, so
            // edits to the copy leave the original songs untouched. Cloning a PublishedSongList
            // this way yields a plain SongList without Code, DBstatus or Credentials.
            var songList = new SongList()
            {
                Id = this.Id,
                FullPath = this.FullPath,
                Name = this.Name,

                IsPrivate = this.IsPrivate,
                Status = this.Status
            };

            foreach (var song in this.Songs)
            {
                songList.Songs.Add(song.Clone());
            }
            return songList;
        }

        // Equals method to compare two SongList objects for equality
        public bool Equals(SongList? other)
        {
            if (other is null)
                return false;

            // Status is not compared. SequenceEqual applies Song.Equals pair by pair, so the same
            // songs in a different order are unequal.
            return Id == other.Id &&
                   FullPath == other.FullPath &&
                   Name == other.Name &&
                   IsPrivate == other.IsPrivate &&
                   Songs.SequenceEqual(other.Songs);
        }
    }

    public class PublishedSongList : SongList
    {
        public enum Credential { Creator, Consumer }
        public enum DBStatus { Inactive, Active, Ignored = 999 }

        private string _code = string.Empty;
        public string Code
        {
            get { return _code; }
            set { _code = value; OnPropertyChanged("Code"); }
        }

        /// <summary>
        /// New published lists start as Ignored, whose value is 999, rather than Inactive or
        /// Active.
        /// </summary>
        private DBStatus _dbStatus = DBStatus.Ignored;
        public DBStatus DBstatus
        {
            get { return _dbStatus; }
            set { _dbStatus = value; OnPropertyChanged("DBstatus"); }
        }

        private Credential _credentials;
        public Credential Credentials
        {
            get { return _credentials; }
            set { _credentials = value; OnPropertyChanged("Credentials"); }
        }
    }
}
