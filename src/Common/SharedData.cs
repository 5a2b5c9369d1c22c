/*
 * Holds application-wide settings as static members: local folder paths under DownloadFolder, web
 * endpoints built from one base address, and the file extensions treated as audio or video.
 */
namespace PartyMix.Common
{
    public static class SharedData
    {
        /// <summary>
        /// Computed on every access, so assigning DownloadFolder later moves all subfolders with
        /// it.
        /// </summary>
        public static string SongsFolder => Path.Combine(DownloadFolder, "Songs");
        public static string VideosFolder => Path.Combine(DownloadFolder, "Videos");
        public static string LyricsFolder => Path.Combine(DownloadFolder, "Lyrics");
        public static string ArtworksFolder => Path.Combine(DownloadFolder, "Artworks");
        public static string JinglesFolder => Path.Combine(DownloadFolder, "Jingles");
        public static string MyListsFolder => Path.Combine(DownloadFolder, "My Lists");

        /// <summary>
        /// When the environment variable is set, it replaces the built-in base address; it is read
        /// once at type initialization.
        /// </summary>
        private static string webURL = Environment.GetEnvironmentVariable("PARTYMIX_WEB_URL") ?? "https://www.partymix-host.example/public";

        /// <summary>
        /// Static initializers run in declaration order, so webURL must stay above these fields or
        /// they would be built from null; once built they do not follow later changes.
        /// </summary>
        public static string ApiURL = webURL + "/api";

        public static string PlaylistURL = webURL + "/playlist?code=";

        public static string RegisterURL = webURL + "/register?hg";

        public static string UpdateURL = webURL + "/update";

        public static string JinglesURL = webURL + "/files/jingles";

        public static string ApiToken = "some_token";

        public static string ApiJsonPayload = string.Empty;

        public static string DeezerApiUrl = "https://api.deezer.com/search?q=";

        public static string YoutubeVideoURL = "https://www.youtube.com/watch?v=";

        public static string[] SupportedAudioFiles = { ".wav", ".mp3", ".aac", ".flac", ".ogg", ".wma", ".aiff", ".alac" };
        public static string[] SupportedVideoFiles = { ".wmv", ".avi", ".mp4", ".mpeg", ".mpg", ".asf", ".mov", ".mkv" };

        public static string DownloadFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads", "PartyMix");
    }
}
