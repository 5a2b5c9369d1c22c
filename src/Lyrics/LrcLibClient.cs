using System.Net;
using System.Net.Http.Json;
using System.Text.RegularExpressions;

namespace PartyMix.Lyrics
{
    /// <summary>
    /// Looks up lyrics on LRCLIB (https://lrclib.net), an open, key-less database of synced and
    /// plain lyrics. It is the first provider probed by <see cref="LyricsProvider"/> since it
    /// requires no authentication and returns already-stripped plain text.
    /// </summary>
    public sealed class LrcLibClient : IDisposable
    {
        private readonly HttpClient _httpClient;
        private bool _disposed;

        public LrcLibClient(HttpClient? httpClient = null)
        {
            _httpClient = httpClient ?? new HttpClient();
            _httpClient.DefaultRequestHeaders.UserAgent.TryParseAdd("LyricsTest/1.0 (personal use)");
        }

        /// <summary>
        /// Returns the lyrics for the given artist/title, or <c>null</c> if nothing was found.
        /// </summary>
        public async Task<string?> GetLyricsAsync(string artist, string title, CancellationToken cancellationToken = default)
        {
            if (string.IsNullOrWhiteSpace(artist))
            {
                throw new ArgumentException("Artist must not be empty.", nameof(artist));
            }

            if (string.IsNullOrWhiteSpace(title))
            {
                throw new ArgumentException("Title must not be empty.", nameof(title));
            }

            // The exact-match endpoint first, since caller artist/title strings are usually clean.
            string exactUrl =
                "https://lrclib.net/api/get" +
                "?artist_name=" + Uri.EscapeDataString(artist.Trim()) +
                "&track_name=" + Uri.EscapeDataString(title.Trim());

            LrcLibRecord? record = await TryGetAsync(exactUrl, cancellationToken).ConfigureAwait(false);
            if (record is not null)
            {
                return NormalizeLyrics(record);
            }

            //Fall back to the fuzzy search endpoint and take the highest-ranked result.
            string searchUrl =
                "https://lrclib.net/api/search" +
                "?q=" + Uri.EscapeDataString(artist.Trim() + " " + title.Trim());

            using HttpResponseMessage response = await _httpClient.GetAsync(searchUrl, cancellationToken).ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
            {
                return null;
            }

            LrcLibRecord[]? results = await response.Content.ReadFromJsonAsync<LrcLibRecord[]>(cancellationToken).ConfigureAwait(false);
            if (results is null || results.Length == 0)
            {
                return null;
            }

            return NormalizeLyrics(results[0]);
        }

        private async Task<LrcLibRecord?> TryGetAsync(string url, CancellationToken cancellationToken)
        {
            using HttpResponseMessage response = await _httpClient.GetAsync(url, cancellationToken).ConfigureAwait(false);

            // The exact-match endpoint answers 404 when there is no record, which is not an error.
            if (response.StatusCode == HttpStatusCode.NotFound || !response.IsSuccessStatusCode)
            {
                return null;
            }

            return await response.Content.ReadFromJsonAsync<LrcLibRecord>(cancellationToken).ConfigureAwait(false);
        }

        private static string? NormalizeLyrics(LrcLibRecord record)
        {
            if (record is null)
            {
                return null;
            }

            if (!string.IsNullOrWhiteSpace(record.PlainLyrics))
            {
                return record.PlainLyrics.Trim();
            }

            // A record may exist without plain lyrics but carry the synced (lrc) variant instead.
            if (!string.IsNullOrWhiteSpace(record.SyncedLyrics))
            {
                return Regex.Replace(record.SyncedLyrics, @"^\[\d+:\d+(\.\d+)?\]\s*", string.Empty, RegexOptions.Multiline).Trim();
            }

            return null;
        }

        public void Dispose()
        {
            if (_disposed)
                return;

            _httpClient.Dispose();
            _disposed = true;
        }

        private sealed class LrcLibRecord
        {
            public string? PlainLyrics { get; set; }
            public string? SyncedLyrics { get; set; }
        }
    }
}
