/*
 * Shared base for song lists, holding a file path, display name, status and privacy flag. It
 * raises PropertyChanged for Name, Status and IsPrivate so bound views refresh.
 */
using System.ComponentModel;
using System.Text.Json.Serialization;

namespace PartyMix.Model
{
    public class BaseSongList : INotifyPropertyChanged
    {
        public enum ListStatus { New, Edited, Saved, Published }

        private string _fullPath = string.Empty;
        public string FullPath
        {
            get { return _fullPath; }
            set
            {
                _fullPath = value;
                // Name follows the file name without extension, so lists/party.json gives party.
                // The path raises no change event itself; only the Name setter does.
                this.Name = (FullPath == string.Empty ? "" : Path.GetFileNameWithoutExtension(FullPath));
            }
        }

        private string _name = string.Empty;
        public string Name
        {
            get { return _name; }
            set { _name = value; OnPropertyChanged("Name"); }
        }

        /// <summary>
        /// True only when both path and name are empty, and it is left out of JSON.
        /// </summary>
        [JsonIgnore]
        public bool IsClear => _fullPath == string.Empty && _name == string.Empty;

        private ListStatus _status;
        public ListStatus Status
        {
            get { return _status; }
            set { _status = value; OnPropertyChanged("Status"); }
        }

        private bool _isPrivate;
        public bool IsPrivate
        {
            get { return _isPrivate; }
            set { _isPrivate = value; OnPropertyChanged("IsPrivate"); }
        }

        public event PropertyChangedEventHandler? PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
