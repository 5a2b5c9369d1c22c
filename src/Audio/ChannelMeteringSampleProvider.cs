/*
 * Passes a source's audio through unchanged while measuring it. Each Read pulls samples from the
 * source, scans the interleaved block for per-channel peak and RMS levels, and raises
 * VolumeCalculated with left and right values. It then returns the source's count. Handlers run
 * synchronously on whichever thread calls Read, before Read returns.
 */
using NAudio.Wave;

namespace PartyMix.Audio
{
    /// <summary>
    /// Values are linear amplitudes for a single Read block: peak is the largest absolute sample,
    /// RMS the root mean square.
    /// </summary>
    public class ChannelVolumeEventArgs : EventArgs
    {
        public float LeftPeak { get; set; }
        public float RightPeak { get; set; }
        public float LeftRms { get; set; }
        public float RightRms { get; set; }
    }

    public class ChannelMeteringSampleProvider : ISampleProvider
    {
        private readonly ISampleProvider source;
        private readonly int channels;

        public ChannelMeteringSampleProvider(ISampleProvider source)
        {
            this.source = source ?? throw new ArgumentNullException(nameof(source));
            // Read relies on this count to step through interleaved frames.
            this.channels = source.WaveFormat.Channels;
        }

        public event EventHandler<ChannelVolumeEventArgs>? VolumeCalculated;

        public WaveFormat WaveFormat => source.WaveFormat;

        public int Read(float[] buffer, int offset, int count)
        {
            int samplesRead = source.Read(buffer, offset, count);
            if (samplesRead <= 0) return samplesRead;

            // Per-channel levels
            float[] peaks = new float[channels];
            double[] sumSquares = new double[channels];
            // Samples are interleaved frame by frame, so 8 stereo samples give 4 frames, and a
            // sample sits at index i*channels+ch.
            int frames = samplesRead / channels;

            for (int i = 0; i < frames; i++)
            {
                for (int ch = 0; ch < channels; ch++)
                {
                    float sample = buffer[offset + (i * channels) + ch];
                    float absSample = Math.Abs(sample);
                    if (absSample > peaks[ch])
                        peaks[ch] = absSample;

                    // Example: left samples 0.5 and -0.5 give sumSquares 0.5, so RMS is
                    // sqrt(0.5/2) = 0.5.
                    sumSquares[ch] += sample * sample;
                }
            }

            float leftPeak = 0f, rightPeak = 0f, leftRms = 0f, rightRms = 0f;
            // Mono reports its single level on both sides; with more than two channels only the
            // first two are reported.
            if (channels == 1)
            {
                leftPeak = peaks[0];
                leftRms = (float)Math.Sqrt(sumSquares[0] / frames);
                rightPeak = leftPeak;
                rightRms = leftRms;
            }
            else
            {
                leftPeak = peaks[0];
                rightPeak = peaks[1];
                leftRms = (float)Math.Sqrt(sumSquares[0] / frames);
                rightRms = (float)Math.Sqrt(sumSquares[1] / frames);
            }

            VolumeCalculated?.Invoke(this, new ChannelVolumeEventArgs
            {
                LeftPeak = leftPeak,
                RightPeak = rightPeak,
                LeftRms = leftRms,
                RightRms = rightRms
            });

            return samplesRead;
        }
    }
}
