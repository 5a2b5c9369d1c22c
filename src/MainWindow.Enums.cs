/*
 * Private enums for MainWindow: player commands, status icon kinds, which song the auto mixer
 * starts from, song play events and sync-data states.
 */
using System.ComponentModel;
using System.Windows;

namespace PartyMix
{
    public partial class MainWindow : Window, INotifyPropertyChanged
    {
        private enum Command
        {
            StartAutoMixer,
            StopAutoMixer,
            SkipSong,
            StopSong,
            PauseSong,
            ContinuePlaySong,
            ReplaySong,
            MasterVolume
        }

        private enum Icons
        {
            InfoIcon,
            WarningIcon,
            ErrorIcon
        }

        private enum StartingSongWhenAutoMixerStart
        {
            SelectedSong,
            FirstSong
        }

        private enum SongPlayedAction
        {
            /// <summary>
            /// Numbering starts at 1, so Stopped is 2 and the default value 0 matches no named
            /// member.
            /// </summary>
            Started = 1,
            Stopped
        }

        private enum SyncDataStatus
        {
            SyncDataOn,
            SyncDataOff,
            SyncDataAlert
        }
    }
}
