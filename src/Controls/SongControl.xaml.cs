using System.Windows.Controls;

namespace PartyMix.Controls
{
    /// <summary>
    /// Interaction logic for SongControl.xaml
    /// </summary>
    public partial class SongControl : UserControl
    {
        public SongControl()
        {
            InitializeComponent();
        }
    }
}
