/*
 * Tests the lyrics clients against a fake HTTP handler, with no network access. Each client gets
 * an HttpClient built on FakeHandler. The handler chooses a reply from the request URL and keeps
 * every request, so the tests can check which calls were made, in what order and with which query
 * or header.
 */
using System.Net;
using System.Text;
using PartyMix.Lyrics;
using Xunit;

namespace PartyMix.Tests;

public class LyricsTests
{
    // Answers each request by its URL, as the lyrics services would, and records what was asked.
    private sealed class FakeHandler(Func<HttpRequestMessage, (HttpStatusCode Status, string Body)> answer) : HttpMessageHandler
    {
        public List<HttpRequestMessage> Requests { get; } = [];

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            Requests.Add(request);
            var (status, body) = answer(request);
            // Every reply is labelled JSON, even the HTML page in the Genius test, so the clients
            // are tested on the body text alone.
            return Task.FromResult(new HttpResponseMessage(status) { Content = new StringContent(body, Encoding.UTF8, "application/json") });
        }
    }

    [Fact]
    public async Task LrcLibExactMatchGivesTrimmedPlainLyrics()
    {
        // Any path other than /api/get fails with 500, so a fallback search would not return
        // lyrics.
        var handler = new FakeHandler(request => request.RequestUri!.AbsolutePath == "/api/get"
            ? (HttpStatusCode.OK, """{"plainLyrics":"  First line\nSecond line \n"}""")
            : (HttpStatusCode.InternalServerError, ""));
        using var client = new LrcLibClient(new HttpClient(handler));

        string? lyrics = await client.GetLyricsAsync("Abba", "SOS");

        // The leading spaces, the space before the last newline and the final newline are all
        // removed, so trimming applies to the whole text.
        Assert.Equal("First line\nSecond line", lyrics);
        // Exactly one request shows that a hit on the exact-match endpoint stops the client from
        // searching.
        Assert.Contains("artist_name=Abba&track_name=SOS", handler.Requests.Single().RequestUri!.Query);
    }

    [Fact]
    public async Task LrcLibFallsBackToSearchAndStripsSyncedStamps()
    {
        // The exact lookup returns 404, so the lyrics can only come from the search results.
        var handler = new FakeHandler(request => request.RequestUri!.AbsolutePath switch
        {
            "/api/get" => (HttpStatusCode.NotFound, """{"message":"not found"}"""),
            "/api/search" => (HttpStatusCode.OK, """[{"plainLyrics":null,"syncedLyrics":"[00:01.50] Hello\n[00:03.00] World"},{"plainLyrics":"Other"}]"""),
            _ => (HttpStatusCode.InternalServerError, "")
        });
        using var client = new LrcLibClient(new HttpClient(handler));

        // The first result has no plain lyrics, so its synced text is used with the "[mm:ss.xx] "
        // stamps removed; the second result's "Other" is ignored.
        Assert.Equal("Hello\nWorld", await client.GetLyricsAsync("Abba", "SOS"));
        Assert.Equal("/api/search", handler.Requests.Last().RequestUri!.AbsolutePath);
        // A blank artist is rejected with an exception rather than returning null.
        await Assert.ThrowsAsync<ArgumentException>(() => client.GetLyricsAsync(" ", "SOS"));
    }

    [Fact]
    public async Task GeniusSearchesWithTokenAndScrapesTheFirstHitsPage()
    {
        // The expected text shows how the page is scraped: only the data-lyrics-container divs are
        // used, joined by newlines. The contributor count, the title line and the empty break are
        // dropped, &amp; is decoded, the <i> tags are removed and the ad div is skipped.
        const string page = """
            <html><body>
            <div data-lyrics-container="true">12 Contributors<br>SOS Lyrics<br><br>Where are those happy days &amp; nights<br><i>They seem</i> so hard to find</div>
            <div class="ad">Buy tickets</div>
            <div data-lyrics-container="true">I tried to reach for you</div>
            </body></html>
            """;
        // API calls are matched by host and the page fetch by path, so only the first hit's URL
        // returns the page.
        var handler = new FakeHandler(request => request.RequestUri!.Host switch
        {
            "api.genius.com" => (HttpStatusCode.OK, """{"response":{"hits":[{"result":{"url":"https://genius.com/abba-sos-lyrics"}},{"result":{"url":"https://genius.com/other"}}]}}"""),
            _ when request.RequestUri.AbsolutePath == "/abba-sos-lyrics" => (HttpStatusCode.OK, page),
            _ => (HttpStatusCode.NotFound, "")
        });
        using var client = new GeniusLyricsClient("secret-token", new HttpClient(handler));

        string? lyrics = await client.GetLyricsAsync("Abba", "SOS");

        Assert.Equal("Where are those happy days & nights\nThey seem so hard to find\nI tried to reach for you", lyrics);
        // The search request carries the token as a Bearer authorization header, and the page
        // request follows it.
        Assert.Equal("Bearer secret-token", handler.Requests[0].Headers.Authorization!.ToString());
        Assert.Equal("https://genius.com/abba-sos-lyrics", handler.Requests[1].RequestUri!.ToString());
    }

    [Fact]
    public async Task GeniusWithoutHitsGivesNull()
    {
        // Every URL gets the empty hit list, which would not parse as a page if one were fetched.
        var handler = new FakeHandler(_ => (HttpStatusCode.OK, """{"response":{"hits":[]}}"""));
        using var client = new GeniusLyricsClient("secret-token", new HttpClient(handler));

        Assert.Null(await client.GetLyricsAsync("Nobody", "Nothing"));
        // A single request means no page is fetched when the search finds nothing.
        Assert.Single(handler.Requests);
    }
}
