using HtmlAgilityPack;
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text;

namespace PartyMix.Lyrics
{
    /// <summary>
    /// Looks up song lyrics on Genius.com. The API is authenticated with an access token, so one
    /// must be supplied by the caller. Genius only exposes song metadata (including the hosted
    /// lyrics URL) through its API - the lyrics text itself lives on the hosted song page and is
    /// therefore parsed out of the page's HTML.
    /// </summary>
    public sealed class GeniusLyricsClient : IDisposable
    {
        private readonly HttpClient _httpClient;
        private readonly string _accessToken;
        private bool _disposed;

        /// <param name="accessToken">Bearer token, e.g. from https://genius.com/api-clients.</param>
        public GeniusLyricsClient(string accessToken, HttpClient? httpClient = null)
        {
            if (string.IsNullOrWhiteSpace(accessToken))
            {
                throw new ArgumentException("A Genius access token is required.", nameof(accessToken));
            }

            _accessToken = accessToken;
            _httpClient = httpClient ?? new HttpClient();

            // Scraping the lyrics page reuses the regular website, which rejects bare HTML clients.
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

            string? songUrl = await FindSongUrlAsync(artist.Trim(), title.Trim(), cancellationToken).ConfigureAwait(false);
            if (songUrl is null)
            {
                return null;
            }

            return await ScrapeLyricsAsync(songUrl, cancellationToken).ConfigureAwait(false);
        }

        private async Task<string?> FindSongUrlAsync(string artist, string title, CancellationToken cancellationToken)
        {
            string searchUrl = "https://api.genius.com/search?q=" + Uri.EscapeDataString(artist + " " + title);

            using var request = new HttpRequestMessage(HttpMethod.Get, searchUrl);
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", _accessToken);

            using HttpResponseMessage response = await _httpClient.SendAsync(request, cancellationToken).ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
            {
                return null;
            }

            GeniusSearchResponse? payload = await response.Content.ReadFromJsonAsync<GeniusSearchResponse>(cancellationToken).ConfigureAwait(false);
            GeniusSearchResponse.Hit[]? hits = payload?.Response?.Hits;
            if (hits is null || hits.Length == 0)
            {
                return null;
            }

            //The first hit is Genius' best guess for the song.
            return hits[0].Result?.Url;
        }

        private async Task<string?> ScrapeLyricsAsync(string pageUrl, CancellationToken cancellationToken)
        {
            using HttpResponseMessage response = await _httpClient.GetAsync(pageUrl, cancellationToken).ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
            {
                return null;
            }

            string html = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            return ExtractLyrics(html);
        }

        /// <summary>
        /// Pulls the lyric text out of a Genius song page. Modern pages render the lyrics inside
        /// elements carrying <c>data-lyrics-container="true"</c> rather than an element with a
        /// class name, which is why the selector deliberately avoids CSS classes.
        /// </summary>
        public static string? ExtractLyrics(string html)
        {
            if (string.IsNullOrEmpty(html))
            {
                return null;
            }

            var document = new HtmlDocument();
            document.LoadHtml(html);

            HtmlNodeCollection? containers = document.DocumentNode.SelectNodes("//div[@data-lyrics-container='true']");
            if (containers is null || containers.Count == 0)
            {
                return null;
            }

            var builder = new StringBuilder();
            foreach (HtmlNode container in containers)
            {
                AppendText(container, builder);
                builder.Append('\n');
            }

            string lyrics = WebUtility.HtmlDecode(builder.ToString()).Trim();
            if (lyrics.Contains("Contributor"))
            {
                int index = lyrics.IndexOf("\n\n", StringComparison.OrdinalIgnoreCase);
                if (index != -1)
                    lyrics = lyrics.Remove(0, index).Trim();
            }

            return lyrics.Length == 0 ? null : lyrics;
        }

        /// <summary>
        /// Walks the node tree keeping text content, converting <c>&lt;br&gt;</c> elements back into
        /// line breaks. The inner html of the container is not used because Genius wraps changed
        /// lines in markup that would otherwise bleed into the output.
        /// </summary>
        private static void AppendText(HtmlNode node, StringBuilder builder)
        {
            foreach (HtmlNode child in node.ChildNodes)
            {
                switch (child.NodeType)
                {
                    case HtmlNodeType.Text:
                        builder.Append(child.InnerText);
                        break;

                    case HtmlNodeType.Element:
                        if (string.Equals(child.Name, "br", StringComparison.OrdinalIgnoreCase))
                        {
                            builder.Append('\n');
                        }
                        else
                        {
                            AppendText(child, builder);
                        }
                        break;
                }
            }
        }

        public void Dispose()
        {
            if (_disposed)
                return;

            _httpClient.Dispose();
            _disposed = true;
        }

        private sealed class GeniusSearchResponse
        {
            public ResponseBody? Response { get; set; }

            public sealed class ResponseBody
            {
                public Hit[]? Hits { get; set; }
            }

            public sealed class Hit
            {
                public SongResult? Result { get; set; }
            }

            public sealed class SongResult
            {
                public string? Url { get; set; }
            }
        }
    }
}
