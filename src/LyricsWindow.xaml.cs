/*
 * Dialog that shows a title and lyrics text, set through two properties, and closes on its button.
 */
using System.Windows;

namespace PartyMix
{
    public partial class LyricsWindow : Window
    {
        public LyricsWindow()
        {
            InitializeComponent();
        }

        public string LyricsTitle
        {
            // The title is read back as the label content's string form.
            get { return lblTitle.Content.ToString(); }
            set { lblTitle.Content = value; }
        }

        public string LyricsText
        {
            get { return tbLyrics.Text; }
            set { tbLyrics.Text = value; }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
