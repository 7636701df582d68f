// Replacement of the maker's WPF library (Common), which can't be had: the start-up splash window, which
// fades in and shows the program's name.
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Common
{
    public class SplashDialog : Window
    {
        #region Members

        public delegate void FadeInCompleteHandler(SplashDialog sender);

        /// <summary>
        /// Raised once the splash is fully shown.
        /// </summary>
        public event FadeInCompleteHandler OnFadeInComplete;

        private static readonly Duration FadeInDuration = new Duration(TimeSpan.FromMilliseconds(500));

        #endregion Members

        public SplashDialog(bool bTopmost, bool bShowInTaskbar)
        {
            WindowStyle = WindowStyle.None;
            AllowsTransparency = true;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            Topmost = bTopmost;
            ShowInTaskbar = bShowInTaskbar;
            Background = SystemColors.WindowBrush;
            BorderBrush = SystemColors.ActiveBorderBrush;
            BorderThickness = new Thickness(1);

            TextBlock nameText = new TextBlock();
            nameText.Text = Assembly.GetEntryAssembly().GetName().Name;
            nameText.FontSize = 28;
            nameText.HorizontalAlignment = HorizontalAlignment.Center;
            nameText.VerticalAlignment = VerticalAlignment.Center;
            Content = nameText;

            // The splash is not the program's main window.
            if (Application.Current != null && Application.Current.MainWindow == this)
            {
                Application.Current.MainWindow = null;
            }
        }

        #region API

        /// <summary>
        /// Shows the splash, fades it in and then raises OnFadeInComplete.
        /// </summary>
        public void ShowSplash()
        {
            Opacity = 0;
            Show();

            DoubleAnimation fadeIn = new DoubleAnimation(0, 1, FadeInDuration);
            fadeIn.Completed += delegate (object sender, EventArgs e)
            {
                if (OnFadeInComplete != null)
                {
                    OnFadeInComplete(this);
                }
            };
            BeginAnimation(OpacityProperty, fadeIn);
        }

        public void HideSplash()
        {
            Hide();
        }

        #endregion API
    }
}
