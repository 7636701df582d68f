// Replacement of the maker's WPF library (Common), which can't be had: a window without the system frame,
// with a thin border, a resize border of its own and dragging by its background.
using System.Windows;
using System.Windows.Input;
using System.Windows.Shell;

namespace Common
{
    public class ChromelessWindow : Window
    {
        #region Members

        private WindowChrome m_Chrome = null;
        private double m_fResizeBorderSize = 6;
        private bool m_bResizable = true;

        #endregion Members

        #region API

        /// <summary>
        /// Takes away the system frame; ResizeBorderSize and Resizable are in force from here on.
        /// </summary>
        public void Init()
        {
            WindowStyle = WindowStyle.None;
            BorderBrush = SystemColors.ActiveBorderBrush;
            BorderThickness = new Thickness(1);

            m_Chrome = new WindowChrome();
            m_Chrome.CaptionHeight = 0;
            m_Chrome.GlassFrameThickness = new Thickness(0);
            m_Chrome.UseAeroCaptionButtons = false;
            WindowChrome.SetWindowChrome(this, m_Chrome);
            applyResizeBorder();

            MouseLeftButtonDown += ChromelessWindow_MouseLeftButtonDown;
        }

        /// <summary>
        /// Makes parent the owner and opens the window centred on it.
        /// </summary>
        public void CenterOnParent(Window parent)
        {
            Owner = parent;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
        }

        public double ResizeBorderSize
        {
            get { return m_fResizeBorderSize; }
            set
            {
                m_fResizeBorderSize = value;
                applyResizeBorder();
            }
        }

        public bool Resizable
        {
            get { return m_bResizable; }
            set
            {
                m_bResizable = value;
                applyResizeBorder();
            }
        }

        #endregion API

        #region Internal

        private void applyResizeBorder()
        {
            if (m_Chrome == null)
            {
                return;
            }
            ResizeMode = m_bResizable ? ResizeMode.CanResize : ResizeMode.NoResize;
            m_Chrome.ResizeBorderThickness = new Thickness(m_bResizable ? m_fResizeBorderSize : 0);
        }

        private void ChromelessWindow_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ButtonState == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }

        #endregion Internal
    }
}
