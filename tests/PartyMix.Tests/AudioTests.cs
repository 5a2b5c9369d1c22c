/*
 * Checks the audio helpers against generated sample data. WriteWav stores float samples as a mono
 * 44.1 kHz temporary WAV for the BPM detector to read back. Meter wraps a sample block in a
 * source, reads it through the channel meter and returns the levels the meter reports.
 */
using NAudio.Wave;
using PartyMix.Audio;
using Xunit;

namespace PartyMix.Tests;

public class AudioTests
{
    /// <summary>
    /// The GUID in the name keeps parallel tests from sharing a file; the caller deletes it.
    /// </summary>
    private static string WriteWav(float[] samples)
    {
        string path = Path.Combine(Path.GetTempPath(), $"partymix-{Guid.NewGuid():N}.wav");
        using var writer = new WaveFileWriter(path, WaveFormat.CreateIeeeFloatWaveFormat(44100, 1));
        writer.WriteSamples(samples, 0, samples.Length);
        return path;
    }

    [Fact]
    public void DetectBpmFindsClicksAt120BpmAndNothingInSilence()
    {
        // Ten seconds of mono audio with a click every 22050 samples (half a second), which gives
        // 120 beats a minute.
        var samples = new float[44100 * 10];
        for (int beat = 0; beat < 20; beat++)
        {
            // The last click starts at 19 * 22050 + 300 = 419250 and ends well before the buffer's
            // end at 441000.
            int start = beat * 22050 + 300;
            for (int i = 0; i < 40; i++)
                samples[start + i] = 0.9f * MathF.Sin(2 * MathF.PI * 2000 * i / 44100f);
        }
        string clicks = WriteWav(samples);
        string silence = WriteWav(new float[44100 * 5]);

        Assert.InRange(BPMDetector.DetectBpm(clicks), 115, 125);
        // Silence has no beats, so the detector is expected to report 0 rather than a guessed
        // tempo.
        Assert.Equal(0, BPMDetector.DetectBpm(silence));
        File.Delete(clicks);
        File.Delete(silence);
    }

    // Serves a fixed block of samples once, as a decoder would.
    private sealed class BlockSource(float[] samples, int channels) : ISampleProvider
    {
        public WaveFormat WaveFormat { get; } = WaveFormat.CreateIeeeFloatWaveFormat(44100, channels);

        /// <summary>
        /// Each call copies the block from its start, so the meter sees it only once because the
        /// test reads once.
        /// </summary>
        public int Read(float[] buffer, int offset, int count)
        {
            int n = Math.Min(count, samples.Length);
            Array.Copy(samples, 0, buffer, offset, n);
            return n;
        }
    }

    private static ChannelVolumeEventArgs Meter(float[] samples, int channels)
    {
        var meter = new ChannelMeteringSampleProvider(new BlockSource(samples, channels));
        ChannelVolumeEventArgs? levels = null;
        meter.VolumeCalculated += (_, e) => levels = e;
        // The three leading slots are filled with 1.0, which is above every test sample; if the
        // meter read from index 0, they would push the peak to 1.
        var buffer = new float[samples.Length + 3];
        Array.Fill(buffer, 1f);

        Assert.Equal(samples.Length, meter.Read(buffer, 3, samples.Length));
        // The levels come from the event raised during Read, so the event must fire before Read
        // returns.
        return levels!;
    }

    [Fact]
    public void MeteringReportsPeakAndRmsPerChannel()
    {
        // Stereo samples are interleaved: left is 0.6 and -0.8, giving RMS sqrt((0.36 + 0.64) /
        // 2); right is 0.3 and -0.4, giving sqrt((0.09 + 0.16) / 2).
        var stereo = Meter([0.6f, 0.3f, -0.8f, -0.4f], 2);
        Assert.Equal(0.8f, stereo.LeftPeak, 5);
        Assert.Equal(0.4f, stereo.RightPeak, 5);
        Assert.Equal(MathF.Sqrt(0.5f), stereo.LeftRms, 5);
        Assert.Equal(MathF.Sqrt(0.125f), stereo.RightRms, 5);

        // With one channel, the meter is expected to report the same values on both sides.
        var mono = Meter([0.6f, -0.8f], 1);
        Assert.Equal(0.8f, mono.LeftPeak, 5);
        Assert.Equal(0.8f, mono.RightPeak, 5);
        Assert.Equal(MathF.Sqrt(0.5f), mono.LeftRms, 5);
        Assert.Equal(MathF.Sqrt(0.5f), mono.RightRms, 5);
    }
}
