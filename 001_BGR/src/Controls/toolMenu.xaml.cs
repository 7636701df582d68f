using System.Windows;
using System.Windows.Controls;
using BGR.classes;
using BGR.ToolMenuPanels;

namespace BGR.Controls
{
    /// <summary>
    /// The tool column: one tab per editor and, under them, the panel of the active editor.
    /// </summary>
    public partial class toolMenu : UserControl
    {
        private MainCommands m_ActiveCommand = MainCommands.none;

        public toolMenu()
        {
            InitializeComponent();
            maskEditTab.Content = Globals.GetMainCommandsTranslationObject(MainCommands.editor_maskedit, maskEditTab, ContentControl.ContentProperty);
            changeBackgroundTab.Content = Globals.GetMainCommandsTranslationObject(MainCommands.editor_changeBackground, changeBackgroundTab, ContentControl.ContentProperty);
        }

        #region tabs

        /// <summary>
        /// Checks the tab of the given editor command; any other command unchecks both.
        /// </summary>
        public void switchToToolMenu(MainCommands command)
        {
            m_ActiveCommand = command;
            maskEditTab.IsChecked = (command == MainCommands.editor_maskedit);
            changeBackgroundTab.IsChecked = (command == MainCommands.editor_changeBackground);
        }

        /// <summary>
        /// A declined switch leaves the editor as it was, so the tabs are set back to the active one.
        /// </summary>
        private void Tab_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.Instance.HandleMainCommands((sender as MainCommandsRadioButton).MainCommand);
            switchToToolMenu(m_ActiveCommand);
        }

        #endregion tabs

        #region panels

        /// <summary>
        /// Shows the panel of the given editor command, hides the other one and returns the shown
        /// panel.
        /// </summary>
        public IImageEditorPanel getAndActivateItem(MainCommands command)
        {
            bool bChangeBackground = (command == MainCommands.editor_changeBackground);
            maskEditPanel.Visibility = bChangeBackground ? Visibility.Collapsed : Visibility.Visible;
            changeBackgroundPanel.Visibility = bChangeBackground ? Visibility.Visible : Visibility.Collapsed;
            switchToToolMenu(command);

            if (bChangeBackground)
            {
                return changeBackgroundPanel;
            }
            return maskEditPanel;
        }

        public void closeAllPanels()
        {
            if (maskEditPanel.Visibility == Visibility.Visible)
            {
                maskEditPanel.ClosePanel();
                maskEditPanel.Visibility = Visibility.Collapsed;
            }
            if (changeBackgroundPanel.Visibility == Visibility.Visible)
            {
                changeBackgroundPanel.ClosePanel();
                changeBackgroundPanel.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Next starts the change-background editor and Back the mask editor.
        /// </summary>
        public void DoWizardAction(MainCommands command)
        {
            if (command == MainCommands.wizard_next)
            {
                MainWindow.Instance.HandleMainCommands(MainCommands.editor_changeBackground);
            }
            else if (command == MainCommands.wizard_back)
            {
                MainWindow.Instance.HandleMainCommands(MainCommands.editor_maskedit);
            }
        }

        #endregion panels
    }
}
