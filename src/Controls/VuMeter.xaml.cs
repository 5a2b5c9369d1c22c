/*
 * Draws a two-channel level meter whose LeftLevel and RightLevel take linear amplitudes, clamped
 * to 0..1 after Gain is applied. Any change to a level, MinDb or Gain re-renders through
 * UpdateVisuals, which maps the value onto a decibel scale between MinDb and 0 dB, sizes the PART_
 * fill bars and places the peak-hold markers. Peaks fall only while the DispatcherTimer runs, so
 * Start must be called for them to decay. Stop halts the timer and returns everything to the
 * bottom.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace PartyMix.Controls
{
    public partial class VuMeter : UserControl
    {
        public static readonly DependencyProperty LeftLevelProperty =
            DependencyProperty.Register(nameof(LeftLevel), typeof(double), typeof(VuMeter), new PropertyMetadata(0.0, OnLevelChanged));

        public static readonly DependencyProperty RightLevelProperty =
            DependencyProperty.Register(nameof(RightLevel), typeof(double), typeof(VuMeter), new PropertyMetadata(0.0, OnLevelChanged));

        /// <summary>
        /// Lower end of the displayed range in dB; a level at or below it shows as an empty bar.
        /// </summary>
        public static readonly DependencyProperty MinDbProperty =
            DependencyProperty.Register(nameof(MinDb), typeof(double), typeof(VuMeter), new PropertyMetadata(-60.0, OnMinDbChanged));

        public static readonly DependencyProperty GainProperty =
            DependencyProperty.Register(nameof(Gain), typeof(double), typeof(VuMeter), new PropertyMetadata(1.0, OnGainChanged));

        public double MinDb
        {
            get => (double)GetValue(MinDbProperty);
            set => SetValue(MinDbProperty, value);
        }

        public double Gain
        {
            get => (double)GetValue(GainProperty);
            set => SetValue(GainProperty, value);
        }

        // Color theme constants
        private static readonly Brush PeakRedBrush = new SolidColorBrush(Color.FromRgb(244, 67, 54));
        private static readonly Brush PeakAmberBrush = new SolidColorBrush(Color.FromRgb(255, 193, 7));
        private static readonly Brush PeakGreenBrush = new SolidColorBrush(Color.FromRgb(76, 175, 80));

        // Level and peak-hold state
        private double smLeft = 0.0;
        private double smRight = 0.0;
        private double peakLeft = 0.0;
        private double peakRight = 0.0;
        private const double SmoothingFactor = 1.0;
        /// <summary>
        /// At 0.95 per 40 ms tick, a peak keeps about 28% of its height after one second (0.95^25 ≈
        /// 0.277).
        /// </summary>
        private const double PeakDecayRate = 0.95;

        // Timer for peak decay
        private readonly DispatcherTimer decayTimer;

        static VuMeter()
        {
            // Freeze brushes so they can be shared
            if (PeakRedBrush is SolidColorBrush redBrush && redBrush.CanFreeze)
                redBrush.Freeze();
            if (PeakAmberBrush is SolidColorBrush amberBrush && amberBrush.CanFreeze)
                amberBrush.Freeze();
            if (PeakGreenBrush is SolidColorBrush greenBrush && greenBrush.CanFreeze)
                greenBrush.Freeze();
        }

        public VuMeter()
        {
            InitializeComponent();

            // 40ms interval = 25 FPS refresh rate (smooth)
            decayTimer = new DispatcherTimer
            {
                Interval = TimeSpan.FromMilliseconds(40)
            };
            decayTimer.Tick += DecayTimer_Tick;
        }

        public void Start() => decayTimer.Start();
        
        /// <summary>
        /// Setting the levels triggers UpdateVisuals through OnLevelChanged. The explicit resets
        /// that follow clear the bars and markers even when UpdateVisuals returns early because
        /// ActualHeight is 0.
        /// </summary>
        public void Stop()
        {
            decayTimer.Stop();
            LeftLevel = 0;
            RightLevel = 0;
            PART_LeftFill.Height = 0;
            PART_RightFill.Height = 0;
            PART_LeftPeak.Margin = new Thickness(0, 0, 0, 0);
            PART_RightPeak.Margin = new Thickness(0, 0, 0, 0);
        }

        public double LeftLevel
        {
            get => (double)GetValue(LeftLevelProperty);
            set => SetValue(LeftLevelProperty, value);
        }

        public double RightLevel
        {
            get => (double)GetValue(RightLevelProperty);
            set => SetValue(RightLevelProperty, value);
        }

        private static void OnLevelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is VuMeter vu)
                vu.UpdateVisuals();
        }

        private static void OnMinDbChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is VuMeter vu)
                vu.UpdateVisuals();
        }

        private static void OnGainChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is VuMeter vu)
                vu.UpdateVisuals();
        }

        private double LinearToDisplay(double linear)
        {
            double minDb = this.MinDb;

            // Convert linear amplitude to decibels:
            // Limit values that are too small
            linear = Math.Max(linear, 0.000001);

            // Formula: dB = 20 * log10(linear_value)
            double db = 20.0 * Math.Log10(linear);

            // Clip
            double output = (db - minDb) / (0 - minDb);

            return Math.Clamp(output, 0.0, 1.0);
        }

        private void UpdateVisuals()
        {
            // Before layout ActualHeight is 0, so nothing is drawn and the state fields stay
            // unchanged.
            if (ActualHeight == 0) return;

            // Handle gain (dampening/boosting)
            double targetL = Math.Clamp(LeftLevel * Gain, 0.0, 1.0);
            double targetR = Math.Clamp(RightLevel * Gain, 0.0, 1.0);

            // Convert to display dB
            double targetLDisp = LinearToDisplay(targetL);
            double targetRDisp = LinearToDisplay(targetR);

            // Smoothing
            if (targetLDisp > smLeft)
                smLeft = (smLeft * (1 - SmoothingFactor)) + (targetLDisp * SmoothingFactor);
            else
                smLeft = (smLeft * (1 - SmoothingFactor)) + (targetLDisp * SmoothingFactor);

            if (targetRDisp > smRight)
                smRight = (smRight * (1 - SmoothingFactor)) + (targetRDisp * SmoothingFactor);
            else
                smRight = (smRight * (1 - SmoothingFactor)) + (targetRDisp * SmoothingFactor);

            // Peak Hold tracking
            if (smLeft > peakLeft) peakLeft = smLeft;
            if (smRight > peakRight) peakRight = smRight;

            // Update drawing metrics
            double maxHeight = ActualHeight - 4; // 2px padding top/bottom
            double leftHeight = smLeft * maxHeight;
            double rightHeight = smRight * maxHeight;

            PART_LeftFill.Height = leftHeight;
            PART_RightFill.Height = rightHeight;

            // Position peaks (bottom offset is peak * maxHeight)
            PART_LeftPeak.Margin = new Thickness(0, 0, 0, Math.Max(0, (peakLeft * maxHeight) - 1));
            PART_RightPeak.Margin = new Thickness(0, 0, 0, Math.Max(0, (peakRight * maxHeight) - 1));

            // Color both peaks by their current level
            PART_LeftPeak.Background = GetPeakBrushForLevel(peakLeft);
            PART_RightPeak.Background = GetPeakBrushForLevel(peakRight);
        }

        /// <summary>
        /// Thresholds are display fractions, not amplitudes: with MinDb -60, above 0.85 means above
        /// -9 dB (red) and above 0.6 means above -24 dB (amber).
        /// </summary>
        private static Brush GetPeakBrushForLevel(double level)
        {
            if (level > 0.85) return PeakRedBrush;
            if (level > 0.6) return PeakAmberBrush;
            return PeakGreenBrush;
        }

        /// <summary>
        /// Runs on the UI thread through the DispatcherTimer; re-rendering here lets peaks fall
        /// even when no new levels arrive.
        /// </summary>
        private void DecayTimer_Tick(object? sender, EventArgs e)
        {
            // Peak falloff
            peakLeft *= PeakDecayRate;
            peakRight *= PeakDecayRate;

            // Update visual state
            UpdateVisuals();
        }
    }
}
