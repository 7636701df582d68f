/*
 * Builds a chromeless dialog that is owned by and centered on the main window and shows the
 * caller's title and message text; the constructor only fills in content, and showing it is left
 * to the caller.
 */
using Common;

using System.Windows;
using System.Windows.Controls;

namespace BGR.Dialogs
{
    /// <summary>
    /// Interaktionslogik für BGR_InstallDependenciesDialog.xaml
    /// </summary>
    public partial class BGR_InstallDependenciesDialog : ChromelessWindow
    {
        public BGR_InstallDependenciesDialog(string sTitle, string sMessage)
        {
            InitializeComponent();
            Init();

            Owner = MainWindow.Instance;
            CenterOnParent(MainWindow.Instance);

            CaptionLabel.Content = sTitle;
            MessageTextBlock.Text = sMessage;

            UpdateLayout();
        }
    }
}
