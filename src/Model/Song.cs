/*
 * Models one playable song with tags, rating, play state and file location, raising
 * PropertyChanged for most properties. Setting FilePath starts a background task that checks the
 * file and derives FileExists, Source and Type. Those values therefore lag behind the path, and
 * their change events arrive on a thread-pool thread. Locked and Alarmed block each other, and
 * GroupedCodes drives the derived Grouped flag. Clone and Equals give a copy and a comparison over
 * selected fields.
 */
using PartyMix.Common;
using System.ComponentModel;
using System.Text.Json.Serialization;
using System.Windows.Media.Imaging;

namespace PartyMix.Model
{
    public class Song : INotifyPropertyChanged, IEquatable<Song>
    {
        public enum SongSource { Local, YouTube }
        public enum SongStatus { Idle, Loaded, Playing, Paused, Stopped }
        public enum MediaType { Undefined, Audio, Video }

        public string Code { get; set; } = string.Empty;
        private int _no;
        public int No
        {
            get { return _no; }
            set { _no = value; OnPropertyChanged("No"); }
        }
        private string _artist = string.Empty;
        public string Artist
        {
            get { return _artist; }
            set { _artist = value; OnPropertyChanged("Artist"); }
        }
        private string _title = string.Empty;
        public string Title
        {
            get { return _title; }
            set { _title = value; OnPropertyChanged("Title"); }
        }
        private string _year = string.Empty;
        public string Year
        {
            get { return _year; }
            // A year of "0" is stored as empty, so an unknown year shows blank.
            set { _year = value == "0" ? string.Empty : value; OnPropertyChanged("Year"); }
        }
        private string _album = string.Empty;
        public string Album
        {
            get { return _album; }
            set { _album = value; OnPropertyChanged("Album"); }
        }

        public TimeSpan Duration { get; set; }

        private DateTime _playTime;
        public DateTime PlayTime
        {
            get { return _playTime; }
            set { _playTime = value; OnPropertyChanged("PlayTime"); }
        }

        private BitmapImage? _coverArtImage;
        [JsonIgnore]
        public BitmapImage? CoverArtImage
        {
            get { return _coverArtImage; }
            set { _coverArtImage = value; OnPropertyChanged("CoverArtImage"); }
        }
        private string _filePath = string.Empty;
        public string FilePath
        {
            get { return _filePath; }
            set
            {
                _filePath = value;
                OnPropertyChanged("FilePath");
                // Runs off the calling thread, so FileExists, Source and Type still hold their old
                // values right after the setter returns. It reads _filePath when it runs rather
                // than a captured value, so after a quick second assignment both tasks see the
                // newer path.
                Task.Run(() =>
                {
                    bool fileExists = File.Exists(_filePath);
                    this.FileExists = fileExists;
                    OnPropertyChanged("FileExists");

                    // Any absolute http or https address counts as YouTube, whatever the host.
                    this.Source = IsWebContent(_filePath) ? SongSource.YouTube : SongSource.Local;

                    // Web content or a video extension gives Video, an audio extension gives
                    // Audio, and anything else gives Undefined. For example, an http address is
                    // Video even with no extension. Extension matching ignores case and uses the
                    // lists in SharedData.
                    this.Type = SharedData.SupportedVideoFiles.Any(ext => _filePath.EndsWith(ext, StringComparison.OrdinalIgnoreCase)) || this.Source == SongSource.YouTube ? MediaType.Video :
                    SharedData.SupportedAudioFiles.Any(ext => _filePath.EndsWith(ext, StringComparison.OrdinalIgnoreCase)) ? MediaType.Audio : MediaType.Undefined;
                });
            }
        }

        private SongSource _source;
        [JsonIgnore]
        public SongSource Source
        {
            get { return _source; }
            private set { _source = value; OnPropertyChanged("Source"); }
        }
        [JsonIgnore]
        public bool FileExists { get; private set; } = true;
        private MediaType _type = MediaType.Audio;
        [JsonIgnore]
        public MediaType Type
        {
            get { return _type; }
            private set { _type = value; OnPropertyChanged("Type"); }
        }

        private SongStatus _status;
        [JsonIgnore]
        public SongStatus Status
        {
            get { return _status; }
            set { _status = value; OnPropertyChanged("Status"); }
        }

        private int _rating;
        public int Rating
        {
            get { return _rating; }
            set { _rating = value; OnPropertyChanged("Rating"); }
        }

        private bool _isEditing;
        [JsonIgnore]
        public bool IsEditing
        {
            get { return _isEditing; }
            set { _isEditing = value; OnPropertyChanged("IsEditing"); }
        }

        private bool _locked;
        public bool Locked
        {
            get => _locked;
            set
            {
                // Locked and Alarmed exclude each other: while Alarmed is true, setting Locked is
                // ignored with no event, and the Alarmed setter does the same while Locked is
                // true. Clear one before setting the other.
                if (_alarmed) return;
                _locked = value;
                OnPropertyChanged("Locked");
            }
        }
        private bool _alarmed;
        public bool Alarmed
        {
            get => _alarmed;
            set
            {
                if (_locked) return;
                _alarmed = value;
                OnPropertyChanged("Alarmed");
            }
        }


        /// <summary>
        /// Derived from the list, so adding codes to GroupedCodes in place raises no change. Only
        /// replacing the list through the setter notifies Grouped.
        /// </summary>
        [JsonIgnore]
        public bool Grouped => _groupedCodes.Count() > 0;

        private List<string> _groupedCodes = [];
        public List<string> GroupedCodes
        {
            get => _groupedCodes;
            set { _groupedCodes = value; OnPropertyChanged("GroupedCodes"); OnPropertyChanged("Grouped"); }
        }

        public Song() { }

        // Clone method to create a shallow copy of the Song object
        public Song Clone()
        {
            // Assigning FilePath queues a fresh background check, which may overwrite the copied
            // Source, Type and FileExists once it runs. GroupedCodes gets a new list so the copy
            // does not share it with the original, and CoverArtImage is not copied.
            return new Song
            {
                Code = this.Code,
                No = this.No,
                Artist = this.Artist,
                Title = this.Title,
                Year = this.Year,
                Album = this.Album,
                Duration = this.Duration,
                PlayTime = this.PlayTime,
                FilePath = this.FilePath,
                Source = this.Source,
                Type = this.Type,
                Status = this.Status,
                Rating = this.Rating,
                IsEditing = this.IsEditing,
                Locked = this.Locked,
                Alarmed = this.Alarmed,
                GroupedCodes = [.. this.GroupedCodes]
            };
        }

        // Equals method to compare two Song objects for equality
        public bool Equals(Song? other)
        {
            if (other is null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            // Year, Album, Rating, Status, Source and Type are left out, so songs that differ only
            // in those compare equal. GroupedCodes must match in the same order.
            return Code == other.Code &&
                   No == other.No &&
                   Artist == other.Artist &&
                   Title == other.Title &&
                   Duration == other.Duration &&
                   PlayTime == other.PlayTime &&
                   FilePath == other.FilePath &&
                   Locked == other.Locked &&
                   Alarmed == other.Alarmed &&
                   GroupedCodes.SequenceEqual(other.GroupedCodes);
        }

        public override bool Equals(object? obj)
        {
            return Equals(obj as Song);
        }

        public bool IsWebContent(string path)
        {
            // Relative paths and schemes other than http and https return false.
            return Uri.TryCreate(path, UriKind.Absolute, out Uri? uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
        }

        public event PropertyChangedEventHandler? PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
