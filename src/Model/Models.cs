/*
 * Plain settings and lookup types shared by the app. String constants give fixed status and
 * player-location texts. AppSettings groups the saved preferences with their defaults and nests a
 * VisualizerSettings. SubtitleEntry holds one parsed caption cue with its start, end and text.
 */
namespace PartyMix.Model
{
    public static class ConnectionStatus
    {
        public const string ToPartyDJ = "Connected to PartyDJ";
        public const string Disconected = "Not running";
        public const string Connecting = "Connecting...";
    }
    /// <summary>
    /// Options lists exactly the same texts as Local and LocalStream, so a choice made from the
    /// list matches the constants that AppSettings.PlayerLocation is compared against; change both
    /// together.
    /// </summary>
    public static class PlayerLocation
    {
        public static readonly string[] Options =
        {
            "Local player",
            "Stream and Local player"
        };

        public const string Local = "Local player";
        public const string LocalStream = "Stream and Local player";
    }
    public enum WindowScreen
    {
        Primary,
        Secondary
    }

    public class VisualizerSettings
    {
        public string Style { get; set; } = "Bars";
        public bool UseColors { get; set; } = true;
        public bool AverageColor { get; set; } = false;
        public bool UseMainColor { get; set; } = true;
        /// <summary>
        /// Color1 and Color2 start with the same RGB value, so a two-color style shows a single
        /// color until one of them is changed.
        /// </summary>
        public System.Windows.Media.Color Color1 { get; set; } = System.Windows.Media.Color.FromRgb(0x00, 0x99, 0xCC);
        public System.Windows.Media.Color Color2 { get; set; } = System.Windows.Media.Color.FromRgb(0x00, 0x99, 0xCC);
    }

    /// <summary>
    /// Every property has a default, so a new instance is usable without loading anything;
    /// PlayerLocation starts as the Local constant.
    /// </summary>
    public class AppSettings
    {
        public WindowScreen window { get; set; } = WindowScreen.Primary;
        /// <summary>
        /// Declared non-null but holds null until a queue file is assigned, so readers must check
        /// for null.
        /// </summary>
        public string LastPlayedQueue { get; set; } = null!; // Holds the last played queue file

        public VisualizerSettings Visualizer { get; set; } = new VisualizerSettings();
        
        public string PlayerLocation { get; set; } = PartyMix.Model.PlayerLocation.Local;

        public string CameraDeviceName { get; set; } = string.Empty;
        public bool CameraWhileVideoPlaying { get; set; } = false;

        public bool WindowStayOnTop { get; set; } = false;

        public bool ShowHiddenSongsInBrowseFolders { get; set; } = false;
    }

    

    /// <summary>
    /// LoadSubtitle in the video window creates one of these per SRT block; Text joins multi-line
    /// captions with Environment.NewLine.
    /// </summary>
    public class SubtitleEntry
    {
        public TimeSpan Start { get; set; }
        public TimeSpan End { get; set; }
        public string Text { get; set; } = string.Empty;
    }
}
