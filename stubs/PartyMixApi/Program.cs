/*
 * Stand-in for the PartyMix web service, which publishes playlists, collects the guests' ratings
 * and passes remote commands to the program. It is not the real service: it keeps everything in
 * memory, accepts any user name and password, and gives each playlist to the user who published
 * it. Under /public it answers the program's POST /api functions, draws the QR code of a playlist,
 * shows the guests' page with a +1 link per song, and serves the files put in its wwwroot folder.
 */
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.Extensions.FileProviders;
using QRCoder;

var builder = WebApplication.CreateBuilder(args);
// The program reads the answers case-sensitively (Code, Rating, Id...), so names stay as written.
builder.Services.ConfigureHttpJsonOptions(options => options.SerializerOptions.PropertyNamingPolicy = null);
var app = builder.Build();

var files = Path.Combine(builder.Environment.ContentRootPath, "wwwroot");
Directory.CreateDirectory(files);
app.UseStaticFiles(new StaticFileOptions { FileProvider = new PhysicalFileProvider(files), RequestPath = "/public" });

var playlists = new List<Playlist>();
var gate = new object();
int lastId = 0;

string BaseUrl(HttpRequest request) => $"{request.Scheme}://{request.Host}{request.PathBase}/public";
IResult Fail(string error) => Results.Json(new { status = false, error });
IResult Done() => Results.Json(new { status = true });

app.MapPost("/public/api", async (HttpRequest request) =>
{
    JsonElement body;
    try { body = (await JsonDocument.ParseAsync(request.Body)).RootElement; }
    catch (JsonException) { return Fail("The request is not valid JSON."); }

    string user = Text(body, "username");
    string function = Text(body, "function");
    lock (gate)
    {
        Playlist? Find(bool ownerOnly)
        {
            if (!body.TryGetProperty("playlist_id", out var id) || !int.TryParse(id.ToString(), out int number))
                return null;
            var playlist = playlists.FirstOrDefault(p => p.Id == number);
            return playlist != null && (playlist.Owner == user || !ownerOnly && playlist.SharedWith.Contains(user)) ? playlist : null;
        }

        switch (function)
        {
            case "publish_playlist":
            case "update_playlist":
            {
                var sent = JsonNode.Parse(body.GetProperty("playlist").GetRawText())!.AsObject();
                var playlist = int.TryParse((string?)sent["Id"], out int id) ? playlists.FirstOrDefault(p => p.Id == id && p.Owner == user) : null;
                if (playlist == null)
                {
                    if (function == "update_playlist")
                        return Fail("Playlist not found.");
                    playlist = new Playlist { Id = ++lastId, Code = NewCode(), Owner = user };
                    playlists.Add(playlist);
                }
                playlist.Name = (string?)sent["Name"] ?? string.Empty;
                playlist.Songs = sent["Songs"]?.AsArray().Select(song => song!.DeepClone().AsObject()).ToList() ?? [];
                return Results.Json(new { status = true, playlist_id = playlist.Id });
            }
            case "publish_playlist_song_positions":
            {
                var playlist = Find(ownerOnly: true);
                if (playlist == null)
                    return Fail("Playlist not found.");
                var codes = Text(body, "song_list").Split(',').ToList();
                playlist.Songs = playlist.Songs.OrderBy(song => codes.IndexOf(Code(song)) is int i and >= 0 ? i : int.MaxValue).ToList();
                return Done();
            }
            case "get_rating":
            {
                var playlist = Find(ownerOnly: true);
                return playlist == null ? Fail("Playlist not found.")
                    : Results.Json(new { status = true, ratings = playlist.Songs.Select(song => new { Code = Code(song), Rating = playlist.Rating(Code(song)) }).ToList() });
            }
            case "reset_song_rating":
            case "reset_playlist_rating":
            {
                var playlist = Find(ownerOnly: true);
                if (playlist == null)
                    return Fail("Playlist not found.");
                if (function == "reset_song_rating")
                    playlist.Ratings.Remove(Text(body, "song_code"));
                else
                    playlist.Ratings.Clear();
                return Done();
            }
            case "set_played_song":
            {
                var playlist = Find(ownerOnly: true);
                if (playlist == null)
                    return Fail("Playlist not found.");
                string code = Text(body, "song_code");
                if (body.GetProperty("played_action").GetInt32() == 1)
                    playlist.Playing = code;
                else if (playlist.Playing == code)
                    playlist.Playing = null;
                return Done();
            }
            case "get_commands":
            {
                var playlist = Find(ownerOnly: true);
                if (playlist == null)
                    return Fail("Playlist not found.");
                var commands = playlist.Commands.ToList();
                playlist.Commands.Clear();
                return Results.Json(new { status = true, commands });
            }
            case "send_command":
            {
                var playlist = playlists.FirstOrDefault(p => p.Id.ToString() == body.GetProperty("playlist_id").ToString());
                if (playlist == null || !playlist.Active)
                    return Fail("Playlist not found.");
                playlist.Commands.Add(new Command(body.GetProperty("command").GetInt32(), Text(body, "command_info")));
                return Done();
            }
            case "get_qr_code":
            {
                var playlist = Find(ownerOnly: false);
                return playlist == null ? Fail("Playlist not found.") : Results.Json(new { status = true, qr_code = $"{BaseUrl(request)}/qr/{playlist.Code}.png" });
            }
            case "get_published_lists":
                return Results.Json(new
                {
                    status = true,
                    lists = playlists.Where(p => p.Owner == user || p.SharedWith.Contains(user)).Select(p => new
                    {
                        Id = p.Id.ToString(), p.Name, p.Code, DBstatus = p.Active ? 1 : 0, Credentials = p.Owner == user ? 0 : 1
                    }).ToList()
                });
            case "change_status_published_list":
            {
                var playlist = Find(ownerOnly: true);
                if (playlist == null)
                    return Fail("Playlist not found.");
                playlist.Active = body.GetProperty("status").GetInt32() == 1;
                return Done();
            }
            case "delete_published_list":
            {
                var playlist = Find(ownerOnly: false);
                if (playlist == null)
                    return Fail("Playlist not found.");
                // The owner deletes the playlist; a user it was shared with only drops the share.
                if (playlist.Owner == user)
                    playlists.Remove(playlist);
                else
                    playlist.SharedWith.Remove(user);
                return Done();
            }
            case "get_list_songs":
            {
                var playlist = Find(ownerOnly: false);
                return playlist == null ? Fail("Playlist not found.") : Results.Json(new
                {
                    status = true,
                    songs = playlist.Songs.Select(song =>
                    {
                        var copy = song.DeepClone().AsObject();
                        copy["Rating"] = playlist.Rating(Code(song));
                        return copy;
                    }).ToList()
                });
            }
            case "share_published_list":
            {
                var playlist = Find(ownerOnly: true);
                string email = Text(body, "email");
                if (playlist == null || email.Length == 0)
                    return Fail("Playlist not found.");
                playlist.SharedWith.Add(email);
                return Done();
            }
            default:
                return Fail($"Unknown function '{function}'.");
        }
    }
});

app.MapGet("/public/qr/{code}.png", (string code, HttpRequest request) =>
{
    using var generator = new QRCodeGenerator();
    using var data = generator.CreateQrCode($"{BaseUrl(request)}/playlist?code={code}", QRCodeGenerator.ECCLevel.Q);
    return Results.File(new PngByteQRCode(data).GetGraphic(10), "image/png");
});

app.MapGet("/public/playlist", (string code) =>
{
    lock (gate)
    {
        var playlist = playlists.FirstOrDefault(p => p.Code == code && p.Active);
        if (playlist == null)
            return Results.NotFound("This playlist is not published.");
        var page = new StringBuilder($"<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>{Html(playlist.Name)}</title></head><body><h1>{Html(playlist.Name)}</h1><ol>");
        foreach (var song in playlist.Songs)
        {
            string songCode = Code(song);
            page.Append($"<li>{(songCode == playlist.Playing ? "&#9654; " : "")}{Html((string?)song["Artist"])} - {Html((string?)song["Title"])} " +
                        $"({playlist.Rating(songCode)}) <a href=\"rate?code={WebUtility.UrlEncode(code)}&amp;song={WebUtility.UrlEncode(songCode)}\">+1</a></li>");
        }
        return Results.Content(page.Append("</ol></body></html>").ToString(), "text/html; charset=utf-8");
    }
});

app.MapGet("/public/rate", (string code, string song) =>
{
    lock (gate)
    {
        var playlist = playlists.FirstOrDefault(p => p.Code == code && p.Active);
        if (playlist == null || !playlist.Songs.Any(s => Code(s) == song))
            return Results.NotFound("This song is not in a published playlist.");
        playlist.Ratings[song] = playlist.Rating(song) + 1;
        return Results.Redirect($"playlist?code={WebUtility.UrlEncode(code)}");
    }
});

app.Run();

static string Text(JsonElement body, string name) => body.TryGetProperty(name, out var value) ? value.ToString() : string.Empty;
static string Code(JsonObject song) => (string?)song["Code"] ?? string.Empty;
static string Html(string? text) => WebUtility.HtmlEncode(text ?? string.Empty);
static string NewCode() => Convert.ToHexString(Guid.NewGuid().ToByteArray(), 0, 4);

record Command(int command, string command_info);

sealed class Playlist
{
    public int Id { get; init; }
    public string Code { get; init; } = string.Empty;
    public string Owner { get; init; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public List<JsonObject> Songs { get; set; } = [];
    public bool Active { get; set; } = true;
    public HashSet<string> SharedWith { get; } = [];
    public Dictionary<string, int> Ratings { get; } = [];
    public string? Playing { get; set; }
    public List<Command> Commands { get; } = [];

    public int Rating(string code) => Ratings.GetValueOrDefault(code);
}

