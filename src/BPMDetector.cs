/*
 * Estimates a track's tempo from its audio. It runs an FFT over fixed-size blocks, sums the
 * magnitudes in a band of frequencies, and picks the blocks whose energy spikes. The spacing
 * between those spikes becomes a median beat interval, which is turned into BPM.
 */
using NAudio.Wave;
using NAudio.Dsp;

namespace PartyMix {
    public static class BPMDetector {
        public static double DetectBpm(string filePath) {
            using var reader = new AudioFileReader(filePath);
            int sampleRate = reader.WaveFormat.SampleRate;
            int channels = reader.WaveFormat.Channels;
            int fftSize = 1024;

            Complex[] fftBuffer = new Complex[fftSize];
            // Each read takes enough interleaved samples for 1024 frames, but only the first
            // channel of each frame goes into the FFT.
            float[] buffer = new float[fftSize * channels];
            List<double> energyValues = new();

            int read;

            while ((read = reader.Read(buffer, 0, buffer.Length)) > 0) {
                for (int i = 0; i < fftSize; i++) {
                    fftBuffer[i].X = (i * channels < read) ? buffer[i * channels] : 0;
                    fftBuffer[i].Y = 0;
                }

                FastFourierTransform.FFT(true, (int)Math.Log(fftSize, 2.0), fftBuffer);

                // Only consider half the spectrum
                double energy = 0;
                for (int i = 0; i < fftSize / 2; i++) {
                    double magnitude = Math.Sqrt(fftBuffer[i].X * fftBuffer[i].X + fftBuffer[i].Y * fftBuffer[i].Y);

                    // Only bins 21 to 79 count. At 44100 Hz each bin spans about 43 Hz, so this is
                    // roughly 900 to 3400 Hz.
                    if (i > 20 && i < 80)
                        energy += magnitude;
                }

                energyValues.Add(energy);
            }

            // Compute average & detect peaks
            double avgEnergy = energyValues.DefaultIfEmpty(0).Average();
            var peaks = new List<int>();

            for (int i = 1; i < energyValues.Count - 1; i++) {
                // A peak must be over 1.5 times the mean energy and higher than both neighbouring
                // blocks; the first and last blocks can never be peaks.
                if (energyValues[i] > avgEnergy * 1.5 && energyValues[i] > energyValues[i - 1] && energyValues[i] > energyValues[i + 1])
                    peaks.Add(i);
            }

            // Measure time intervals between beats
            List<double> beatIntervals = new();
            for (int i = 1; i < peaks.Count; i++) {
                // Each block lasts fftSize / sampleRate seconds. For example, peaks 25 blocks
                // apart at 44100 Hz give 25 × 1024 / 44100 ≈ 0.58 s, which is about 103 BPM.
                double t = (peaks[i] - peaks[i - 1]) * (fftSize / (double)sampleRate);
                if (t > 0.4 && t < 1.0)  // Corresponds to 150-60 BPM
                    beatIntervals.Add(t);
            }

            // Determine median beat time between peaks
            if (beatIntervals.Count == 0) return 0;
            // For an even count this takes the upper of the two middle values.
            double medianInterval = beatIntervals.OrderBy(x => x).ElementAt(beatIntervals.Count / 2);

            // Calculate final BPM and constrain ranges
            double bpm = 60.0 / medianInterval;

            // Intervals give 60 to 150 BPM; doubling those under 90 keeps the result between 90
            // and 180.
            if (bpm < 90) bpm *= 2;
            if (bpm > 180) bpm /= 2;

            return bpm;
        }
    }
}
