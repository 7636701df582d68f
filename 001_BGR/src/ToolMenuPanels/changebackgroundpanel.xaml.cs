/*
 * Runs a side panel that replaces an image's background. Radio buttons choose the background mode,
 * the own-image button picks a file, and two bound sliders set transparency and blur on a
 * ChangeBackgroundWindowData object. setActionHandler must run first: it builds and binds that
 * data object, resets the defaults while updates are blocked, creates the delay timer and sends
 * one forced update. After that, each change restarts the timer, and its tick sends one unforced
 * update to the live change-background handler. ClosePanel drops the timer and the handler so that
 * later changes send nothing, and the remaining buttons forward commands to MainWindow.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using System.ComponentModel;

using Common.Logging.Interfaces;
using Common.Logging.Classes;

using BGR.classes;
using BGR.Dialogs;
using Ash_Lang2.Interop;
using Peru;

namespace BGR.ToolMenuPanels
{
    /// <summary>
    /// Interaction logic for ChangeBackroundPanel.xaml
    /// </summary>
    public partial class ChangeBackroundPanel : UserControl, IImageEditorPanel
    {
        private ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        /// <summary>
        /// Null when the editor is not in change-background mode or does not implement the
        /// interface; every update path then returns early.
        /// </summary>
        private ILiveChangebackgroundActionHandler m_LiveChangebackgroundActionHandler = null;
        private System.Windows.Threading.DispatcherTimer m_Timer = null;

        /// <summary>
        /// Stays 0 until initControls sets it to 250 ms, so the timer interval must be built after
        /// initControls.
        /// </summary>
        private int m_nUpdateIntervall = 0;
        private int m_nTransparencyDefaultValue = 0;
        /// <summary>
        /// Default blur of 7, within the 0..15 range the blur slider gets in initControls.
        /// </summary>
        private int m_nBlurStrengthDefaultValue = 7;

        /// <summary>
        /// While true, UpdatebackgroundAction and tool-button clicks do nothing, so the resets
        /// during setup send no updates.
        /// </summary>
        private bool m_bBlocked = false;

        private string m_sBackgroundImagePath = "";
        private Globals.bgMode m_BackgroundMode = Globals.bgMode.Transparent;
        private ChangeBackgroundWindowData m_data = null;

        public ChangeBackroundPanel()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Configures both sliders for whole-number steps (transparency 0..100, blur 0..15) and
        /// resets the data and mode to the defaults. It needs m_data to exist already, and any
        /// exception is logged rather than rethrown.
        /// </summary>
        private void initControls()
        {
            BlurContentGrid.IsEnabled = false;
            m_nUpdateIntervall = 250;

            try
            {
                TransparencySlider.Minimum = 0;
                TransparencySlider.Maximum = 100;
                TransparencySlider.SmallChange = 1;
                TransparencySlider.LargeChange = 1;
                TransparencySlider.TickFrequency = 1;
                TransparencySlider.IsSnapToTickEnabled = true;

                BlurSlider.Minimum = 0;
                BlurSlider.Maximum = 15;
                BlurSlider.SmallChange = 1;
                BlurSlider.LargeChange = 1;
                BlurSlider.TickFrequency = 1;
                BlurSlider.IsSnapToTickEnabled = true;

                m_data.Transparency = m_nTransparencyDefaultValue;
                m_data.Blur = m_nBlurStrengthDefaultValue;
                m_BackgroundMode = Globals.bgMode.Transparent;
                m_sBackgroundImagePath = "";
            }
            catch (Exception ex)
            {
                log.Exception(ex);
            }
        }

        /// <summary>
        /// Entry point that must run before the panel is used. The defaults are applied again after
        /// the handler is taken, and the final call forces a background update so the preview
        /// matches the reset state.
        /// </summary>
        public void setActionHandler(IBaseImageEditor imageEditor, bool bReloadOldSettings)
        {
            InitializeComponent();

            m_data = new ChangeBackgroundWindowData();
            m_data.PropertyChanged += new PropertyChangedEventHandler(dataPropertyChanged);

            // Must be done after InitializeComponent ...
            this.DataContext = m_data;
            this.UpdateLayout();

            m_bBlocked = true;
            initControls();

            // The "as" cast gives null when the editor does not implement the live interface,
            // which leaves updates disabled.
            if ((imageEditor != null) && (imageEditor.EditorMode == Globals.editorMode.em_ChangeBackground))
            {
                m_LiveChangebackgroundActionHandler = imageEditor as ILiveChangebackgroundActionHandler;
            }

            m_data.Transparency = m_nTransparencyDefaultValue;
            m_data.Blur = m_nBlurStrengthDefaultValue;
            m_BackgroundMode = Globals.bgMode.Transparent;
            m_sBackgroundImagePath = "";

            RadioButtonOriginal.IsChecked = false;
            RadioButtonTransparent.IsChecked = true;
            RadioButtonBlur.IsChecked = false;
            RadioButtonOwnImage.IsChecked = false;

            BlurContentGrid.IsEnabled = false;

            // Creates a new timer on every call; its Tick handler applies pending changes after
            // the interval has passed with no further input.
            m_Timer = new System.Windows.Threading.DispatcherTimer();
            m_Timer.Interval = new TimeSpan(0, 0, 0, 0, m_nUpdateIntervall);
            m_Timer.Tick += new EventHandler(dispatcherTimer_Tick);

            m_bBlocked = false;
            UpdatebackgroundAction(true);
        }

        /// <summary>
        /// Sends the current mode, image path, rounded transparency and blur to the handler. The
        /// forced flag is true only for the initial update from setActionHandler.
        /// </summary>
        private void UpdatebackgroundAction(bool bForceBGUpdate)
        {
            if ((m_bBlocked == true) || (m_LiveChangebackgroundActionHandler == null))
            {
                return;
            }

            int nRes = m_LiveChangebackgroundActionHandler.UpdatebackgroundAction(m_BackgroundMode, m_sBackgroundImagePath, classes.utils.common.roundToInt(m_data.Transparency), m_data.Blur, true, bForceBGUpdate);

            handleShowError(nRes);
        }

        private void handleShowError(int nResult)
        {
            // Only negative results count as failure; they show a modal "could not load the image"
            // message, and zero or positive results are ignored.
            if (nResult < 0)
            {
                string strTitle = Lang._("BGR.Information.Title", "Information");
                string strLoadError = Lang._("BGR.loadImageError", "Could not load the image. It is possible that the file format is not supported.");
                BGR_Messagebox mb = new BGR_Messagebox(strTitle, strLoadError, BGR_Messagebox.MessageImage.Information, BGR_Messagebox.MessageButton.OK);
                mb.HandleShowModal();
            }
        }

        /// <summary>
        /// Stops the timer first so one burst of changes gives exactly one unforced update.
        /// </summary>
        private void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            if (m_Timer != null)
            {
                m_Timer.Stop();
            }

            UpdatebackgroundAction(false);
        }

        /// <summary>
        /// Debounces slider changes by restarting the timer on every property change. For example,
        /// five changes 50 ms apart lead to one update 250 ms after the last one. Before the timer
        /// exists, changes are ignored.
        /// </summary>
        private void dataPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (m_Timer != null)
            {
                m_Timer.Stop();
                m_Timer.Start();
            }
        }

        /// <summary>
        /// After this, the timer checks and the null-handler check turn every later change into a
        /// no-op.
        /// </summary>
        public void ClosePanel()
        {
            if (m_Timer != null)
            {
                m_Timer.Stop();
                m_Timer = null;
            }

            m_LiveChangebackgroundActionHandler = null;
        }

        /// <summary>
        /// Maps the radio button's numeric Tag to a mode, clamping anything outside 0..2 to 0, so a
        /// Tag of 5 becomes 0. Int32.Parse throws if the Tag is not numeric.
        /// </summary>
        private void RadioButtonBackground_Click(object sender, RoutedEventArgs e)
        {
            int nMode = Int32.Parse((sender as RadioButton).Tag.ToString());
            if (nMode > 2)
            {
                nMode = 0;
            }

            if (nMode < 0)
            {
                nMode = 0;
            }

            Globals.bgMode newBGMode = (Globals.bgMode)nMode;

            // Clicking the mode that is already active causes no update.
            if (newBGMode == m_BackgroundMode)
            {
                return;
            }

            m_BackgroundMode = newBGMode;
            // The blur slider is usable only in blur mode.
            BlurContentGrid.IsEnabled = (m_BackgroundMode == Globals.bgMode.Blur);

            // The radio states are set by hand so that exactly one matches m_BackgroundMode,
            // including unchecking the own-image button.
            RadioButtonOwnImage.IsChecked = false;
            RadioButtonOriginal.IsChecked = (m_BackgroundMode == Globals.bgMode.Original);
            RadioButtonBlur.IsChecked = (m_BackgroundMode == Globals.bgMode.Blur);
            RadioButtonTransparent.IsChecked = (m_BackgroundMode == Globals.bgMode.Transparent);

            if (m_Timer != null)
            {
                m_Timer.Stop();
                m_Timer.Start();
            }
        }

        private void OVL_ToolButton_Click(object sender, RoutedEventArgs e)
        {
            if ((m_bBlocked == true) || (m_LiveChangebackgroundActionHandler == null))
            {
                return;
            }

            MainCommands command = (sender as Controls.MainCommandsButton).MainCommand;
            MainWindow.Instance.HandleMainCommands(command);
        }

        /// <summary>
        /// Opens a file dialog each time, even when own-image is already active. If the dialog is
        /// cancelled, the previous mode returns, except that own-image falls back to transparent
        /// when its stored file is gone.
        /// </summary>
        private void RadioButtonOwnImage_Click(object sender, RoutedEventArgs e)
        {
            Globals.bgMode oldMode = m_BackgroundMode;

            if (oldMode == Globals.bgMode.OwnImage)
            {
                oldMode = Globals.bgMode.Transparent;
                if ((m_sBackgroundImagePath.Length > 0) && (Peru.System.FileExists(Peru.Pathes.NativePathToUri(m_sBackgroundImagePath))))
                {
                    oldMode = Globals.bgMode.OwnImage;
                }
            }

            System.Windows.Forms.OpenFileDialog ofd = new System.Windows.Forms.OpenFileDialog();
            ofd.CheckFileExists = true;
            ofd.CheckPathExists = true;
            ofd.InitialDirectory = MainWindow.Instance.LoadString(Globals.REG_CHANGEBACKGROUND_LASTFOLDER, "");
            ofd.Multiselect = false;
            ofd.ShowHelp = false;
            ofd.Filter = MainWindow.Instance.GetSupportedFileExtensionsLoad();

            if (ofd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                m_sBackgroundImagePath = ofd.FileName;
                // Remembers the folder by cutting the file name off the full path. For example,
                // "D:\x\y.png" minus "y.png" leaves "D:\x\".
                MainWindow.Instance.StoreString(Globals.REG_CHANGEBACKGROUND_LASTFOLDER, m_sBackgroundImagePath.Substring(0, m_sBackgroundImagePath.Length - ofd.SafeFileName.Length));
                m_BackgroundMode = Globals.bgMode.OwnImage;
            }
            else
            {
                m_BackgroundMode = oldMode;
            }

            // Runs on both OK and cancel, so the radios and the blur grid always reflect the
            // resulting mode.
            BlurContentGrid.IsEnabled = (m_BackgroundMode == Globals.bgMode.Blur);

            RadioButtonOwnImage.IsChecked = (m_BackgroundMode == Globals.bgMode.OwnImage);
            RadioButtonOriginal.IsChecked = (m_BackgroundMode == Globals.bgMode.Original);
            RadioButtonBlur.IsChecked = (m_BackgroundMode == Globals.bgMode.Blur);
            RadioButtonTransparent.IsChecked = (m_BackgroundMode == Globals.bgMode.Transparent);

            if (m_Timer != null)
            {
                m_Timer.Stop();
                m_Timer.Start();
            }
        }

        public void sendUserCommand(Globals.EditorMessage message)
        {
        }

        private void ButtonSaveImage_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.Instance.HandleMainCommands(MainCommands.exportas);
        }

        /// <summary>
        /// Builds a new menu on each click with save and copy-to-clipboard entries. Both are routed
        /// through MainWindow's context-menu handler, and the menu opens anchored to the save
        /// button.
        /// </summary>
        private void ButtonDropDown_Click(object sender, RoutedEventArgs e)
        {
            ContextMenu defaultMenu = new ContextMenu();
            {
                Controls.MainCommandsMenuItem menuItem = new Controls.MainCommandsMenuItem();
                menuItem.Header = Lang._("BGR.SaveImage", "Save image...");
                menuItem.MainCommand = MainCommands.exportas;
                menuItem.Click += new RoutedEventHandler(MainWindow.Instance.ContextMenuItem_Click);

                defaultMenu.Items.Add(menuItem);
            }
            {
                Controls.MainCommandsMenuItem menuItem = new Controls.MainCommandsMenuItem();
                menuItem.Header = Lang._("BGR.ExportToClipboard", "Copy image to clipboard");
                menuItem.MainCommand = MainCommands.clipboard;
                menuItem.Click += new RoutedEventHandler(MainWindow.Instance.ContextMenuItem_Click);

                defaultMenu.Items.Add(menuItem);
            }

            defaultMenu.PlacementTarget = ExportAsButton;
            ExportAsButton.ContextMenu = defaultMenu;
            defaultMenu.IsOpen = true;
        }

        /// <summary>
        /// Hands navigation back to MainWindow.
        /// </summary>
        private void Button_Back_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.Instance.HandleMainCommands(MainCommands.wizard_back);
        }
    }
}
