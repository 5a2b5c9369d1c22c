/*
 * Turns Windows audio endpoint notifications into one DevicesChanged event. Added, removed,
 * state-change and default-device notifications all raise it with empty arguments, so subscribers
 * must re-read the device list themselves.
 */
using NAudio.CoreAudioApi;
using NAudio.CoreAudioApi.Interfaces;

namespace PartyMix.Audio
{
    public class DeviceNotificationClient : IMMNotificationClient
    {
        public event EventHandler DevicesChanged;

        public void OnDeviceStateChanged(string deviceId, DeviceState newState) => DevicesChanged?.Invoke(this, EventArgs.Empty);

        public void OnDeviceAdded(string pwstrDeviceId) => DevicesChanged?.Invoke(this, EventArgs.Empty);

        public void OnDeviceRemoved(string deviceId) => DevicesChanged?.Invoke(this, EventArgs.Empty);

        public void OnDefaultDeviceChanged(DataFlow flow, Role role, string defaultDeviceId) => DevicesChanged?.Invoke(this, EventArgs.Empty);

        /// <summary>
        /// Property value changes are ignored, so a renamed or reconfigured device does not raise
        /// DevicesChanged.
        /// </summary>
        public void OnPropertyValueChanged(string pwstrDeviceId, PropertyKey key) { }
    }
}
