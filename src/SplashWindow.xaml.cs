/*
 * Holds the splash window, which only loads its markup when constructed.
 */
namespace PartyMix
{
    /// <summary>
    /// Interaction logic for SplashWindow.xaml
    /// </summary>
    public partial class SplashWindow : System.Windows.Window
    {
        public SplashWindow()
        {
            InitializeComponent();
        }
    }
}
