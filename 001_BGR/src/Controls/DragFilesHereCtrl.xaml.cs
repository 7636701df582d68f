using System;
using System.Windows;
using System.Windows.Controls;

namespace BGR.Controls
{
    /// <summary>
    /// The start screen over the picture: a "drag files here" text and an add-file button. It is
    /// shown while no image is loaded.
    /// </summary>
    public partial class DragFilesHereCtrl : UserControl
    {
        public event EventHandler AddFileButtonClick;

        public DragFilesHereCtrl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Binds the visibility to the main window's start-screen flag, so MainWindow.Instance must
        /// exist.
        /// </summary>
        public void Init()
        {
            var binding = MainWindow.Instance.GetStartScreenVisibilityBinding();
            binding.Converter = new BooleanToVisibilityConverter();
            SetBinding(VisibilityProperty, binding);
        }

        private void AddFileButton_Click(object sender, RoutedEventArgs e)
        {
            if (AddFileButtonClick != null)
            {
                AddFileButtonClick(this, e);
            }
        }
    }
}
