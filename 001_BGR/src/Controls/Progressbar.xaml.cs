/*
 * Shows a fraction from 0 to 1 by splitting a grid between two star-sized columns whose widths
 * follow the stored progress.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace BGR.Controls
{
    /// <summary>
    /// Interaction logic for Progressbar.xaml
    /// </summary>
    public partial class Progressbar : UserControl
    {
        private double m_fProgress;

        public Progressbar()
        {
            InitializeComponent();
            m_fProgress = 0;
        }

        public double Progress
        {
            get { return m_fProgress; }
            set 
            {
                // Clamps the input, so 1.4 becomes 1 and -0.2 becomes 0, and neither column width
                // goes negative.
                m_fProgress = Math.Max(0, Math.Min(1, value));

                // With p = 0.25 the columns get 0.25* and 0.75*, so the first takes a quarter of
                // the row.
                thumbColumn1.Width = new GridLength(m_fProgress, GridUnitType.Star);
                thumbColumn2.Width = new GridLength(1 - m_fProgress, GridUnitType.Star);                
            }
        }
    }
}
