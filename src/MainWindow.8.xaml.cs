using NAudio.CoreAudioApi;
using NAudio.Wave;
using System.ComponentModel;
using System.IO;
using System.Net.WebSockets;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using Application = System.Windows.Application;
using Button = System.Windows.Controls.Button;
using DataFormats = System.Windows.DataFormats;
using DragDropEffects = System.Windows.DragDropEffects;
using ListBox = System.Windows.Controls.ListBox;
using MessageBox = System.Windows.MessageBox;
using Path = System.IO.Path;
using PlaybackState = NAudio.Wave.PlaybackState;
using ProgressBar = System.Windows.Controls.ProgressBar;
using TextBox = System.Windows.Controls.TextBox;
using Timer = System.Timers.Timer;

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
