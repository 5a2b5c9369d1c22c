/*
 * Holds the NAudio playback state: one WaveOutEvent output, the AudioFileReader it plays, and
 * bindable song and position values that raise PropertyChanged on every set, even when the value
 * is unchanged. SwitchOutputDevice swaps in a device with a new number and keeps the loaded file.
 * The 100 ms DispatcherTimer is only created here, and nothing in this class starts it or handles
 * its ticks.
 */
using NAudio.Wave;
using System.ComponentModel;
using System.Windows.Threading;

namespace PartyMix.Model
{
    public class Player : INotifyPropertyChanged
    {
        public DispatcherTimer PlayTimer { get; } = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(100) };

        public AudioFileReader AudioFile { get; set; }

        public WaveOutEvent OutputDevice { get; private set; } = new WaveOutEvent();

        private Song _currentSong;
        public Song CurrentSong
        {
            get { return _currentSong; }
            set { _currentSong = value; OnPropertyChanged("CurrentSong"); }
        }

        private double _currentPosition;
        public double CurrentPosition
        {
            get { return _currentPosition; }
            set { _currentPosition = value; OnPropertyChanged("CurrentPosition"); }
        }

        private double _maxPosition;
        public double MaxPosition
        {
            get { return _maxPosition; }
            set { _maxPosition = value; OnPropertyChanged("MaxPosition"); }
        }

        public void SwitchOutputDevice(int deviceNumber)
        {
            // The state is read before Dispose because the replacement device starts stopped, and
            // a playing song would otherwise fall silent after the switch.
            bool wasPlaying = OutputDevice.PlaybackState == PlaybackState.Playing;
            OutputDevice.Dispose();
            OutputDevice = new WaveOutEvent { DeviceNumber = deviceNumber };
            if (AudioFile != null)
            {
                OutputDevice.Init(AudioFile);
                if (wasPlaying)
                    OutputDevice.Play();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
