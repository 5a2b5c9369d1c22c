/*
 * A WPF user control for a busy overlay whose state lives entirely in dependency properties: the
 * visibility of the whole overlay and of its title, progress, text and cancel parts, a background
 * opacity, an animation style from the nested Mode enum, font sizes, strings and progress
 * settings. Each property has a registered default and a plain CLR wrapper over GetValue and
 * SetValue, so callers can set or bind it. The only behaviour in code is the cancel click, which
 * runs whatever Action the host put in CancelCommand.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace PartyMix.Controls
{
    /// <summary>
    /// Interaction logic for BusyIndicator.xaml
    /// </summary>
    public partial class BusyIndicator : UserControl
    {
        #region Public Properties

        #region Background dependency

        /// <summary>
        /// Starts Hidden, so the overlay is not shown until a host sets it; Hidden, unlike
        /// Collapsed, still keeps the element's layout space.
        /// </summary>
        public static readonly DependencyProperty IsBusyVisibleProperty =
            DependencyProperty.Register("IsBusyVisible", typeof(Visibility), typeof(BusyIndicator),
            new PropertyMetadata(Visibility.Hidden));
        [Bindable(true)]
        [Localizability(LocalizationCategory.NeverLocalize)]
        public Visibility IsBusyVisible
        {
            // WPF bindings and XAML call SetValue on the registered property directly, so logic
            // added to these wrappers would not run for them; put such logic in a
            // PropertyChangedCallback in the metadata instead.
            get { return (Visibility)GetValue(IsBusyVisibleProperty); }
            set { SetValue(IsBusyVisibleProperty, value); }
        }

        /// <summary>
        /// The default 0.7 is a double literal because a registered default must match the property
        /// type exactly; an int here would make registration throw when the class is first used.
        /// </summary>
        public static readonly DependencyProperty BackgroundOpacityProperty =
            DependencyProperty.Register("BackgroundOpacity", typeof(double), typeof(BusyIndicator),
                new PropertyMetadata(0.7));
        [Bindable(true)]
        [Localizability(LocalizationCategory.NeverLocalize)]
        public double BackgroundOpacity
        {
            get { return (double)GetValue(BackgroundOpacityProperty); }
            set { SetValue(BackgroundOpacityProperty, value); }
        }
        #endregion

        #region Indicator type

        /// <summary>
        /// Nested in the control, so code and bindings refer to it as BusyIndicator.Mode.
        /// </summary>
        public enum Mode
        {
            ProgressBar,
            ArcsRing,
            MotionRing,
            Swirl,
            Blocks,
            Grid,
            Cupertino,
            Pulse,
            Wave
        }
        /// <summary>
        /// Defaults to ArcsRing, not to ProgressBar, which is the first member and the value a zero
        /// enum would give.
        /// </summary>
        public static readonly DependencyProperty IndicatorTypeProperty =
            DependencyProperty.Register("IndicatorType", typeof(Mode), typeof(BusyIndicator),
                new PropertyMetadata(Mode.ArcsRing));
        [Bindable(true)]
        [Localizability(LocalizationCategory.NeverLocalize)]
        public Mode IndicatorType
        {
            get { return (Mode)GetValue(IndicatorTypeProperty); }
            set { SetValue(IndicatorTypeProperty, value); }
        }
        #endregion

        #region Title
        /// <summary>
        /// Title and text both default to size 24 and to the same string, but the title starts
        /// Hidden, so only the text shows unless a host turns the title on.
        /// </summary>
        public static readonly DependencyProperty TitleFontSizeProperty =
            DependencyProperty.Register("TitleFontSize", typeof(double), typeof(BusyIndicator),
                new PropertyMetadata(24.0));
        [Bindable(true)]
        [Localizability(LocalizationCategory.NeverLocalize)]
        public double TitleFontSize
        {
            get { return (double)GetValue(TitleFontSizeProperty); }
            set { SetValue(TitleFontSizeProperty, value); }
        }

        public static readonly DependencyProperty TitleContentProperty =
            DependencyProperty.Register("TitleContent", typeof(string), typeof(BusyIndicator),
            new PropertyMetadata("Please wait..."));
        [Bindable(true)]
        [Localizability(LocalizationCategory.NeverLocalize)]
        public string TitleContent
        {
            get { return (string)GetValue(TitleContentProperty); }
            set { SetValue(TitleContentProperty, value); }
        }

        public static readonly DependencyProperty TitleVisibilityProperty =
        DependencyProperty.Register("TitleVisibility", typeof(Visibility), typeof(BusyIndicator),
            new PropertyMetadata(Visibility.Hidden));
        [Bindable(true)]
        [Localizability(LocalizationCategory.NeverLocalize)]
        public Visibility TitleVisibility
        {
            get { return (Visibility)GetValue(TitleVisibilityProperty); }
            set { SetValue(TitleVisibilityProperty, value); }
        }
        #endregion

        #region Progressbar
        /// <summary>
        /// ProgressSize is the only int among the sizing properties, so its default is the int
        /// literal 100 while the font sizes use double literals.
        /// </summary>
        public static readonly DependencyProperty ProgressSizeProperty =
            DependencyProperty.Register("ProgressSize", typeof(int), typeof(BusyIndicator),
                new PropertyMetadata(100));
        [Bindable(true)]
        [Localizability(LocalizationCategory.NeverLocalize)]
        public int ProgressSize
        {
            get { return (int)GetValue(ProgressSizeProperty); }
            set { SetValue(ProgressSizeProperty, value); }
        }

        /// <summary>
        /// With defaults of true here and 0.0 for ProgressValue, a new control reports
        /// indeterminate progress with no value until a host changes them.
        /// </summary>
        public static readonly DependencyProperty IsIndeterminateProgressProperty =
            DependencyProperty.Register("IsIndeterminateProgress", typeof(bool), typeof(BusyIndicator),
                new PropertyMetadata(true));
        [Bindable(true)]
        [Localizability(LocalizationCategory.NeverLocalize)]
        public bool IsIndeterminateProgress
        {
            get { return (bool)GetValue(IsIndeterminateProgressProperty); }
            set { SetValue(IsIndeterminateProgressProperty, value); }
        }

        public static readonly DependencyProperty ProgressValueProperty =
            DependencyProperty.Register("ProgressValue", typeof(double), typeof(BusyIndicator),
                new PropertyMetadata(0.0));
        [Bindable(true)]
        [Localizability(LocalizationCategory.NeverLocalize)]
        public double ProgressValue
        {
            get { return (double)GetValue(ProgressValueProperty); }
            set { SetValue(ProgressValueProperty, value); }
        }

        /// <summary>
        /// Unlike the title and cancel parts, progress and text start Visible.
        /// </summary>
        public static readonly DependencyProperty ProgressVisibilityProperty =
        DependencyProperty.Register("ProgressVisibility", typeof(Visibility), typeof(BusyIndicator),
            new PropertyMetadata(Visibility.Visible));
        [Bindable(true)]
        [Localizability(LocalizationCategory.NeverLocalize)]
        public Visibility ProgressVisibility
        {
            get { return (Visibility)GetValue(ProgressVisibilityProperty); }
            set { SetValue(ProgressVisibilityProperty, value); }
        }
        #endregion

        #region Text
        public static readonly DependencyProperty TextFontSizeProperty =
            DependencyProperty.Register("TextFontSize", typeof(double), typeof(BusyIndicator),
                new PropertyMetadata(24.0));
        [Bindable(true)]
        [Localizability(LocalizationCategory.NeverLocalize)]
        public double TextFontSize
        {
            get { return (double)GetValue(TextFontSizeProperty); }
            set { SetValue(TextFontSizeProperty, value); }
        }

        public static readonly DependencyProperty TextContentProperty =
            DependencyProperty.Register("TextContent", typeof(string), typeof(BusyIndicator),
            new PropertyMetadata("Please wait..."));
        [Bindable(true)]
        [Localizability(LocalizationCategory.NeverLocalize)]
        public string TextContent
        {
            get { return (string)GetValue(TextContentProperty); }
            set { SetValue(TextContentProperty, value); }
        }

        public static readonly DependencyProperty TextVisibilityProperty =
        DependencyProperty.Register("TextVisibility", typeof(Visibility), typeof(BusyIndicator),
            new PropertyMetadata(Visibility.Visible));
        [Bindable(true)]
        [Localizability(LocalizationCategory.NeverLocalize)]
        public Visibility TextVisibility
        {
            get { return (Visibility)GetValue(TextVisibilityProperty); }
            set { SetValue(TextVisibilityProperty, value); }
        }
        #endregion

        #region Cancel
        /// <summary>
        /// Registered with no metadata, so its default is null; it holds a plain Action rather than
        /// an ICommand, so there is no CanExecute and the cancel part's visibility is set
        /// separately through CancelVisibility.
        /// </summary>
        public static readonly DependencyProperty CancelCommandProperty =
            DependencyProperty.Register("CancelCommand", typeof(System.Action), typeof(BusyIndicator));
        [Bindable(true)]
        [Localizability(LocalizationCategory.NeverLocalize)]
        public System.Action CancelCommand
        {
            get { return (System.Action)GetValue(CancelCommandProperty); }
            set { SetValue(CancelCommandProperty, value); }
        }

        /// <summary>
        /// Starts Hidden independently of CancelCommand; assigning the command does not make this
        /// visible.
        /// </summary>
        public static readonly DependencyProperty CancelVisibilityProperty =
        DependencyProperty.Register("CancelVisibility", typeof(Visibility), typeof(BusyIndicator),
            new PropertyMetadata(Visibility.Hidden));
        [Bindable(true)]
        [Localizability(LocalizationCategory.NeverLocalize)]
        public Visibility CancelVisibility
        {
            get { return (Visibility)GetValue(CancelVisibilityProperty); }
            set { SetValue(CancelVisibilityProperty, value); }
        }
        #endregion
        #endregion

        /// <summary>
        /// The registered property defaults already apply before InitializeComponent loads the
        /// control's markup.
        /// </summary>
        public BusyIndicator()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Click is raised on the UI thread, so the host's Action runs there; with no command set,
        /// the null-conditional call does nothing, and hiding the indicator is left to the host.
        /// </summary>
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            CancelCommand?.Invoke();
        }
    }
}
