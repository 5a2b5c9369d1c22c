/*
 * Plays one of nine preset jingle files through its own audio output, chosen once at construction
 * from a saved device name. Each button handler reads its path from application settings and
 * passes it to PlayJingle, which replaces whatever the shared player was playing.
 */
using PartyMix.Model;
using PartyMix.Properties;
using System.Windows;
using System.Windows.Controls;

namespace PartyMix.Controls
{
    /// <summary>
    /// Interaction logic for JinglesControl.xaml
    /// </summary>
    public partial class JinglesControl : UserControl
    {
        /// <summary>
        /// One player serves all nine buttons, so starting a jingle cuts off the one already
        /// playing.
        /// </summary>
        private Player JinglePlayer = new Player();

        public JinglesControl()
        {
            InitializeComponent();

            AudioDevices audioDevices = new AudioDevices();
            // Matches the saved JinglesAudioDevice name exactly; on no match it falls back to the
            // first device, and if the list is empty the forced access throws while the control is
            // being built.
            int outputDeviceNumber = audioDevices.Devices.FirstOrDefault(d => d.Name == Settings.Default.JinglesAudioDevice)?.DeviceNumber ?? audioDevices.Devices.FirstOrDefault()!.DeviceNumber;
            JinglePlayer.SwitchOutputDevice(outputDeviceNumber);
        }

        private void JingleButton1_Click(object sender, RoutedEventArgs e)
        {
            PlayJingle(Properties.Settings.Default.Jingle1Path);
        }

        private void JingleButton2_Click(object sender, RoutedEventArgs e)
        {
            PlayJingle(Properties.Settings.Default.Jingle2Path);
        }

        private void JingleButton3_Click(object sender, RoutedEventArgs e)
        {
            PlayJingle(Properties.Settings.Default.Jingle3Path);
        }

        private void JingleButton4_Click(object sender, RoutedEventArgs e)
        {
            PlayJingle(Properties.Settings.Default.Jingle4Path);
        }

        private void JingleButton5_Click(object sender, RoutedEventArgs e)
        {
            PlayJingle(Properties.Settings.Default.Jingle5Path);
        }

        private void JingleButton6_Click(object sender, RoutedEventArgs e)
        {
            PlayJingle(Properties.Settings.Default.Jingle6Path);
        }

        private void JingleButton7_Click(object sender, RoutedEventArgs e)
        {
            PlayJingle(Properties.Settings.Default.Jingle7Path);
        }

        private void JingleButton8_Click(object sender, RoutedEventArgs e)
        {
            PlayJingle(Properties.Settings.Default.Jingle8Path);
        }

        private void JingleButton9_Click(object sender, RoutedEventArgs e)
        {
            PlayJingle(Properties.Settings.Default.Jingle9Path);
        }

        private void PlayJingle(string filePath)
        {
            // File.Exists is false for a null, empty or missing path, so such a click is ignored
            // and the current jingle keeps playing.
            if (File.Exists(filePath))
            {
                // Stop comes before Dispose so the device is no longer reading from the old
                // reader; on the first play AudioFile is null and the ?. skips disposal.
                JinglePlayer.OutputDevice.Stop();
                JinglePlayer.AudioFile?.Dispose();
                JinglePlayer.AudioFile = new NAudio.Wave.AudioFileReader(filePath);
                JinglePlayer.AudioFile.Volume = 1f;
                // The device must be initialised with the new reader before Play, because any
                // earlier Init bound it to the reader just disposed.
                JinglePlayer.OutputDevice.Init(JinglePlayer.AudioFile);
                JinglePlayer.CurrentPosition = 0;
                JinglePlayer.OutputDevice.Play();
            }
        }
    }
}
