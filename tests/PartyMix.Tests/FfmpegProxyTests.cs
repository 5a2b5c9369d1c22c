/*
 * Runs an end-to-end check of FfmpegProxy. Make has the ffmpeg executable on the PATH generate
 * short test clips, and the proxy is then asked over HTTP on localhost port 8080 for the merged
 * stream.
 */
using System.Diagnostics;
using Xunit;

namespace PartyMix.Tests;

public class FfmpegProxyTests
{
    private static string Make(string source, string codec, string extension)
    {
        string path = Path.Combine(Path.GetTempPath(), $"partymix-{Guid.NewGuid():N}.{extension}");
        // The lavfi input lets ffmpeg synthesize the source, so no media files are needed.
        var ffmpeg = Process.Start(new ProcessStartInfo("ffmpeg", $"-v error -y -f lavfi -i {source} -c {codec} {path}") { RedirectStandardError = true })!;
        ffmpeg.WaitForExit();
        Assert.Equal(0, ffmpeg.ExitCode);
        return path;
    }

    [Fact]
    public async Task ServesTheMergedStreamAsMpegTsAndStopsCleanly()
    {
        string video = Make("testsrc=duration=1:size=160x120:rate=25", "mpeg2video", "ts");
        string audio = Make("sine=duration=1", "mp2", "mp2");
        var proxy = new FfmpegProxy();
        proxy.Start(video, audio);

        using var client = new HttpClient { Timeout = TimeSpan.FromSeconds(20) };
        // The request completes only when the proxy ends the response; the 20-second timeout
        // limits how long a stalled stream can hold the test.
        using var response = await client.GetAsync("http://localhost:8080/");
        byte[] body = await response.Content.ReadAsByteArrayAsync();
        proxy.Stop();
        // The pause gives the proxy and its ffmpeg process time to shut down before the temporary
        // files are deleted.
        await Task.Delay(500);

        Assert.Equal("video/mp2t", response.Content.Headers.ContentType!.MediaType);
        // An MPEG-TS packet is 188 bytes and begins with the sync byte 0x47, so the body must be
        // longer than one packet and must open with that byte.
        Assert.True(body.Length > 188);
        Assert.Equal(0x47, body[0]);
        File.Delete(video);
        File.Delete(audio);
    }
}
