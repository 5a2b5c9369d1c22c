/*
 * Runs at application startup. It makes the current culture the default for all threads and for
 * the Language of every WPF element, shows a splash window while the main window is built, and
 * opens a playlist or project file passed on the command line.
 */
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;

namespace PartyMix
{
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            RenderOptions.ProcessRenderMode = RenderMode.Default;

            // Global Forced Culture Hack (Affects ALL WPF sub-controls, TextBoxes, SaveFileDialogs, DatePickers etc.)
            var culture = System.Globalization.CultureInfo.CurrentCulture;
            System.Globalization.CultureInfo.DefaultThreadCurrentCulture = culture;
            System.Globalization.CultureInfo.DefaultThreadCurrentUICulture = culture;
            // WPF elements otherwise take en-US as their Language, so number and date formatting
            // in bindings would ignore the user's culture.
            FrameworkElement.LanguageProperty.OverrideMetadata(typeof(FrameworkElement),
                new FrameworkPropertyMetadata(System.Windows.Markup.XmlLanguage.GetLanguage(System.Globalization.CultureInfo.CurrentCulture.IetfLanguageTag)));

            SplashWindow splash = new SplashWindow();
            splash.Show();

            MainWindow main = new MainWindow();
            // WPF makes the first Window created, here the splash, the MainWindow, so the real
            // main window is assigned explicitly.
            Application.Current.MainWindow = main;
            // Only the first argument is used, and only if it names an existing file; a file with
            // any other extension is ignored.
            if (e.Args.Length > 0 && File.Exists(e.Args[0]))
            {
                if (e.Args[0].EndsWith(".pml", StringComparison.OrdinalIgnoreCase))
                {
                    main.OpenPlaylist(e.Args[0]);
                }
                else if (e.Args[0].EndsWith(".pmp", StringComparison.OrdinalIgnoreCase))
                {
                    main.OpenProject(e.Args[0]);
                }
            }
            main.Show();
            // The splash closes only after the main window is shown, so a window stays open the
            // whole time.
            splash.Close();
        }
    }
}
