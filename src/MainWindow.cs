using FFMpegCore;
using FFMpegCore.Arguments;
using FFMpegCore.Enums;
using HtmlAgilityPack;
using Microsoft.VisualBasic;
using NAudio.CoreAudioApi;
using NAudio.Wave;
using PartyMix.Audio;
using PartyMix.Controls;
using PartyMix.Model;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Net.Http;
using System.Net.Mail;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using TagLib;
using TagLib.Ape;
using TagLib.Id3v2;
using YoutubeExplode;
using YoutubeExplode.Videos;
using YoutubeExplode.Videos.Streams;
using Brushes = System.Windows.Media.Brushes;
using File = System.IO.File;
using SysDebug = System.Diagnostics.Debug;

namespace PartyMix
{
    public partial class MainWindow : Window, INotifyPropertyChanged
    {
        private void ReportProgress(double p) => ProgressValue = (int)(p * 100);
    }
}
