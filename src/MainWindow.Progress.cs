/*
 * Scales a 0–1 fraction to a truncated percent: 0.425 becomes 42.
 */
using System.ComponentModel;
using System.Windows;

namespace PartyMix
{
    public partial class MainWindow : Window, INotifyPropertyChanged
    {
        private void ReportProgress(double p) => ProgressValue = (int)(p * 100);
    }
}
