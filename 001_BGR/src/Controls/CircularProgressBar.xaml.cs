/*
 * Animates a circular progress display toward a target fraction. Callers set a target with
 * setNewProgress, and a DispatcherTimer then moves the shown Percentage by a fixed step on each
 * tick until it reaches that target. Completed and the abort button both lead into
 * ProcessingFeedback, which stops the timer, plays the end storyboards and collapses the control.
 * Each Percentage change is turned into the percent text, and each size change recomputes the
 * radius of the inner progressCircle.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

namespace BGR.Controls
{
    /// <summary>
    /// Interaction logic for CircularProgressBar.xaml
    /// </summary>
    public partial class CircularProgressBar : UserControl
    {
        public CircularProgressBar()
        {
            InitializeComponent();
            
            m_fNewProgress = 0;
            m_fCurrentProgress = 0;

            // Assigning 0 equals the property default, so OnPercentageChanged does not fire here
            // and PercentageText keeps its default "0%".
            Percentage = 0;
            m_compleded = false;
            SizeChanged += new SizeChangedEventHandler(CircularProgressBar_SizeChanged);

            // The localization lookup only runs outside the designer, so design mode never calls
            // into the language library.
            if (!System.ComponentModel.DesignerProperties.GetIsInDesignMode(this))
            {
                bgAbort.ToolTip = Ash_Lang2.Interop.Lang._to("BGR.MainWindow.ClickToAbort", "Click here to abort", bgAbort, FrameworkElement.ToolTipProperty);
            }
        }

        /// <summary>
        /// Stops the timer if one was ever created; setNewProgress is the only place that creates
        /// it.
        /// </summary>
        ~CircularProgressBar()
        {
            if (m_CirclProgressBarTimer != null)
                m_CirclProgressBarTimer.Stop();

            m_CirclProgressBarTimer = null;
        }

        private void setFinishImage()
        {
            BeginStoryboard(this.Resources["hideImage"] as Storyboard);
            {
                string strFinishImage = "/Resources/circle_progress_done_bg.png";
                imageBG.Source = new BitmapImage(new Uri(strFinishImage, UriKind.Relative));
            }
            BeginStoryboard(this.Resources["showImage"] as Storyboard);
        }

        public void setNewProgress(double fProgress)
        {
            // The target is rounded to two decimals, so 0.004 becomes 0 and is treated as a
            // restart below.
            m_fNewProgress = System.Math.Round(fProgress, 2);
            // A zero target restarts the display: the abort flag and shown progress are cleared
            // and the start storyboard plays. Execution then continues, so the timer is restarted
            // as well.
            if (m_fNewProgress == 0)
            {
                m_bIsAbort = false;
                m_fCurrentProgress = 0;
                Percentage = m_fCurrentProgress;

                BeginStoryboard(Resources["startProgressIndicator"] as Storyboard);
            }

            // An existing timer is stopped and started again, which resets its countdown but keeps
            // the Interval it was created with. Later changes to m_millisecond therefore do not
            // reach it.
            if (m_CirclProgressBarTimer != null)
            {
                m_CirclProgressBarTimer.Stop();
                m_CirclProgressBarTimer.Start();
                return;
            }

            // The first call creates the timer with the current m_millisecond, so
            // setSelectedImageCount has to run before this to choose the tick rate.
            m_CirclProgressBarTimer = new System.Windows.Threading.DispatcherTimer();
            m_CirclProgressBarTimer.Interval = new TimeSpan(0, 0, 0, 0, m_millisecond);
            m_CirclProgressBarTimer.Tick += new EventHandler(dispatcherTimer_Tick);
            m_CirclProgressBarTimer.Start();
        }

        public void setSelectedImageCount(int count)
        {
            // The two checks are not exclusive. With 10 images or fewer both pass, ending with 45
            // ms and step 0.002. With 11 to 25 the result is 45 ms and 0.001, and above 25 it
            // stays at 50 ms and 0.001.
            m_millisecond = 50;
            m_fStep = 0.001;

            if (count <= 10)
            {
                m_millisecond = 30;
                m_fStep = 0.002;
            }

            if (count <= 25)
            {
                m_millisecond = 45;
            }
        }

        public void Completed(bool isAbort)
        {
            // ProcessingFeedback below runs at once and clears this flag again. The faster step
            // set here stays in effect if the timer is later restarted.
            m_compleded = true;

            m_millisecond = 40;
            m_fStep = 0.005;

            ProcessingFeedback();
        }

        private void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            if (m_compleded && IsProgressAbort)
            {
                ProcessingFeedback();
            }

            if (m_fCurrentProgress >= 1 && m_compleded)
            {
                ProcessingFeedback();
            }

            // Each tick moves the shown value one m_fStep toward the target. With a step of 0.002
            // every 45 ms, going from 0 to a target of 0.5 takes 250 ticks, about 11 seconds. The
            // value can overshoot the target by less than one step.
            if (m_fCurrentProgress < m_fNewProgress && m_fCurrentProgress <= 1)
            {
                m_fCurrentProgress += m_fStep;

                // DispatcherTimer ticks already run on the UI dispatcher, so this Invoke runs the
                // assignment synchronously on the same thread.
                progressCircle.Dispatcher.Invoke(
                   new Action(
                      delegate
                      {
                          Percentage = m_fCurrentProgress;
                      }
                   )
                );

                if (m_fCurrentProgress >= 1 && m_compleded)
                    ProcessingFeedback();
            }
        }

        private void ProcessingFeedback()
        {
            // The timer is only stopped, not discarded, so the next setNewProgress restarts it
            // instead of building another.
            if (m_CirclProgressBarTimer != null)
                m_CirclProgressBarTimer.Stop();

            BeginStoryboard(Resources["endProgressIndicator"] as Storyboard);
            BeginStoryboard(Resources["endAbortIndicator"] as Storyboard);

            // Collapses the whole control and refreshes layout at once. m_compleded is then reset
            // so that later ticks skip the completion branches.
            Visibility = Visibility.Collapsed;
            UpdateLayout();

            m_compleded = false;
        }

        public double Percentage
        {
            get { return (double)GetValue(PercentageProperty); }
            set { SetValue(PercentageProperty, value); }
        }

        /// <summary>
        /// DependencyProperty for Percentage property
        /// </summary>
        public static readonly DependencyProperty PercentageProperty =
            DependencyProperty.Register("Percentage", typeof(double), typeof(CircularProgressBar),
                new UIPropertyMetadata(0.0, new PropertyChangedCallback(OnPercentageChanged)));

        /// <summary>
        /// PercentageProperty property changed handler.
        /// </summary>
        /// <param name="sender">CircularProgressBar that changed its Percentage.</param>
        /// <param name="args">Event arguments.</param>
        private static void OnPercentageChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            CircularProgressBar senderControl = sender as CircularProgressBar;
            // Percentage is a fraction: 0.456 becomes 45.6, rounds to 46 and shows as "46%".
            // Math.Round uses banker's rounding, so 0.125 gives 12.5 and then 12.
            senderControl.PercentageText = ((int)(System.Math.Round(senderControl.Percentage * 100d, 0))).ToString() + "%";
        }

        protected string PercentageText
        {
            get { return (string)GetValue(PercentageTextProperty); }
            set { SetValue(PercentageTextProperty, value); }
        }

        /// <summary>
        /// DependencyProperty for PercentageText property
        /// </summary>
        protected static readonly DependencyProperty PercentageTextProperty =
            DependencyProperty.Register("PercentageText", typeof(string), typeof(CircularProgressBar),
                new UIPropertyMetadata("0%"));

        #region events
        private void CircularProgressBar_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateProgressCircles();
        }

        private void CircularProgressBar_Loaded(object sender, RoutedEventArgs e)
        {
            UpdateProgressCircles();
        }

        private void UpdateProgressCircles()
        {
            // The radius fits the smaller side, inset by the ring thickness. A 100 by 80 control
            // with thickness 5 gives 40 minus 5, so 35. Negative results are clamped to 0 and
            // fractions are truncated by the int cast.
            double dBandwidth = Math.Min(ActualWidth, ActualHeight);

            double dProgressRadius = (dBandwidth / 2);
            dProgressRadius -= progressCircle.StrokeThickness;
            if (dProgressRadius < 0)
                dProgressRadius = 0;

            progressCircle.Radius = (int)dProgressRadius;
        }

        public bool IsProgressAbort
        {
            get { return m_bIsAbort; }
            set { m_bIsAbort = value; }
        }
        private void bgAbort_MouseEnter(object sender, MouseEventArgs e)
        {
            // Hover storyboards for the abort area are skipped once an abort has been requested,
            // so they cannot replace the running abort animation.
            if (!IsProgressAbort)
            {
                BeginStoryboard(Resources["showProgressAbortGB"] as Storyboard);
            }
        }

        private void bgAbort_MouseLeave(object sender, MouseEventArgs e)
        {
            if (!IsProgressAbort)
            {
                BeginStoryboard(Resources["hideProgressAbortGB"] as Storyboard);
            }
        }

        private void bgAbort_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Marks the abort and swaps the animations; the timer is not stopped here, so ticks
            // keep advancing the shown progress.
            IsProgressAbort = true;
            BeginStoryboard(Resources["endProgressIndicator"] as Storyboard);

            BeginStoryboard(Resources["hideProgressAbortGB"] as Storyboard);
            BeginStoryboard(Resources["startAbortIndicator"] as Storyboard);
        }

        #endregion

        private System.Windows.Threading.DispatcherTimer m_CirclProgressBarTimer;

        private double m_fNewProgress;
        private double m_fCurrentProgress;

        private int m_millisecond;
        private double m_fStep;

        private bool m_compleded;
        private bool m_bIsAbort;
    }
}
