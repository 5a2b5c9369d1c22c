/*
 * Serves a remuxed stream over local HTTP. Start opens a listener on localhost port 8080 and
 * launches ffmpeg to merge a video input and an audio input into MPEG-TS on its standard output.
 * Each incoming request is answered by copying that output into the response. Stop ends both.
 */
using System.Diagnostics;
using System.Net;

public class FfmpegProxy {
    private Process _ffmpegProcess;
    private HttpListener _listener;

    public void Start(string videoUrl, string audioUrl) {
        _listener = new HttpListener();
        _listener.Prefixes.Add("http://localhost:8080/");
        _listener.Start();
        _listener.BeginGetContext(OnContext, null);

        // A null URL becomes an empty argument rather than being dropped, so the "-i" pairs keep
        // their positions.
        string[] ffArgs = { "-i", videoUrl ?? "", "-i", audioUrl ?? "", "-c", "copy", "-f", "mpegts", "pipe:1" };
        _ffmpegProcess = new Process {
            StartInfo = new ProcessStartInfo {
                FileName = "ffmpeg",
                RedirectStandardOutput = true,
                UseShellExecute = false,
                CreateNoWindow = true
            }
        };
        foreach (string arg in ffArgs)
            _ffmpegProcess.StartInfo.ArgumentList.Add(arg);
        _ffmpegProcess.Start();
    }

    private async void OnContext(IAsyncResult ar) {
        if (!_listener.IsListening) return;
        HttpListenerContext context;
        try {
            context = _listener.EndGetContext(ar);
        } catch (ObjectDisposedException) {
            return;
        }
        // Accepting the next request again happens before streaming, but every response reads the
        // same single ffmpeg output.
        _listener.BeginGetContext(OnContext, null);

        context.Response.ContentType = "video/mp2t";

        byte[] buffer = new byte[8192];
        int bytesRead;
        // Copies until ffmpeg closes its output or the client disconnects, then kills the process.
        while ((bytesRead = _ffmpegProcess!.StandardOutput.BaseStream.Read(buffer, 0, buffer.Length)) > 0) {
            try {
                await context.Response.OutputStream.WriteAsync(buffer, 0, bytesRead);
            } catch (HttpListenerException) {
                break;
            }
        }
        _ffmpegProcess?.Kill();
        context.Response.OutputStream.Close();
    }

    public void Stop() {
        _ffmpegProcess?.Kill();
        _listener?.Stop();
    }
}
