/*
 * Lists the wave-out devices that NAudio's WaveInterop reports as number and product-name pairs in
 * an observable collection, filled on construction and refilled by LoadDevices.
 */
using NAudio.Wave;
using System.Collections.ObjectModel;
using System.Runtime.InteropServices;

namespace PartyMix.Model
{
    public class AudioDevice
    {
        public int DeviceNumber { get; set; }
        public string Name { get; set; } = string.Empty;
    }

    public class AudioDevices
    {
        public ObservableCollection<AudioDevice> Devices { get; } = [];

        public AudioDevices()
        {
            LoadDevices();
        }

        public void LoadDevices()
        {
            // Clearing first means a second LoadDevices call replaces the list instead of
            // appending duplicates.
            Devices.Clear();
            for (int deviceNumber = 0; deviceNumber < WaveInterop.waveOutGetNumDevs(); deviceNumber++)
            {
                WaveInterop.waveOutGetDevCaps(deviceNumber, out WaveOutCapabilities capabilities, Marshal.SizeOf<WaveOutCapabilities>());
                Devices.Add(new AudioDevice { DeviceNumber = deviceNumber, Name = capabilities.ProductName });
            }
        }
    }
}
