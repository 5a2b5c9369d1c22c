namespace PartyMix.Lyrics
{
    /// <summary>
    /// Facade that combines the available lyrics sources. LRCLIB is tried first because it is free
    /// and requires no account; Genius is only consulted when an access token was supplied and
    /// LRCLIB did not know the song.
    /// </summary>
    public sealed class LyricsProvider : IDisposable
    {
        private readonly LrcLibClient _lrcLib;
        private readonly GeniusLyricsClient? _genius;
        private bool _disposed;

        /// <param name="geniusAccessToken">Optional - pass <c>null</c> to use LRCLIB only.</param>
        public LyricsProvider(string? geniusAccessToken = null)
        {
            _lrcLib = new LrcLibClient();
            _genius = string.IsNullOrWhiteSpace(geniusAccessToken) ? null : new GeniusLyricsClient(geniusAccessToken);
        }

        /// <summary>
        /// Returns the lyrics for the given artist/title, or <c>null</c> if no source had them.
        /// </summary>
        public async Task<string?> GetLyricsAsync(string artist, string title, CancellationToken cancellationToken = default)
        {
            string? lyrics = await _lrcLib.GetLyricsAsync(artist, title, cancellationToken).ConfigureAwait(false);
            if (!string.IsNullOrWhiteSpace(lyrics))
            {
                return lyrics;
            }

            if (_genius is not null)
            {
                lyrics = await _genius.GetLyricsAsync(artist, title, cancellationToken).ConfigureAwait(false);
                if (!string.IsNullOrWhiteSpace(lyrics))
                {
                    return lyrics;
                }
            }

            return null;
        }

        public void Dispose()
        {
            if (_disposed)
                return;

            _lrcLib.Dispose();
            _genius?.Dispose();
            _disposed = true;
        }
    }
}
