/*
 * Edits two persisted settings, the mouse wheel inversion flag and the JPEG quality, through the
 * main window's load and store helpers. HandleShowModal loads the stored values into the controls,
 * shows the dialog modally, and writes them back only when OK was accepted, returning 1 for OK and
 * 0 otherwise. OK first runs a quality check that can keep the dialog open, and every store ends
 * by logging the settings.
 */
using System;
using System.Linq;

using System.Windows.Input;


using Common;

using Ash_Lang2.Interop;

using BGR.classes;
namespace BGR.Dialogs
{
    public partial class BGR_SettingsDialog : ChromelessWindow
    {
        private Common.Logging.Interfaces.ILog log = Common.Logging.Classes.LogfileManager.Instance.GetCurrentClassLogger();

        private bool m_bOk = false;

        public BGR_SettingsDialog()
        {
            m_bOk = false;
            InitializeComponent();
            Owner = MainWindow.Instance;
            Init();

            base.ResizeBorderSize = 17;
            base.Resizable = false;

            if (!System.ComponentModel.DesignerProperties.GetIsInDesignMode(this))
            {
                HelpIcon.ToolTip = Lang._to("BGR.wizard.NavigationControl.Help", "Help", HelpIcon, System.Windows.FrameworkElement.ToolTipProperty);
            }
        }

        public int HandleShowModal()
        {
            Lang._("BGR.SettingsDlg.AutoRotateAndMirrorOnExif", "Automatically rotate and mirror images based on EXIF data");

            // Reset on every call so that an OK from an earlier showing cannot cause settings to
            // be stored when this one is closed another way.
            m_bOk = false;

            LoadSettings();
            this.ShowDialog();
            if (m_bOk)
                StoreSettings();
            return m_bOk ? 1 : 0;
        }

        private bool CheckValues()
        {
            // A quality below 70 asks for confirmation, and answering No returns false, which
            // makes OK leave the dialog open.
            if (qualitySlider.Value < 70)
            {
                string sWarnMsg = Lang._("BGR.SettingsDialog.QualityWarning.Text", "You have selected a setting that may cause noticeable quality degradation in JPEG images.\nWould you like to proceed?");
                BGR_Messagebox msgBox = new BGR_Messagebox(Lang._("BGR.SettingsDialog.QualityWarning.Caption", "Quality warning"), sWarnMsg, BGR_Messagebox.MessageImage.Warning, BGR_Messagebox.MessageButton.YesNo);
                if (!msgBox.HandleShowModal())
                    return false;
            }

            return true;
        }

        public static void LogSettings()
        {
            Common.Logging.Interfaces.ILog log = Common.Logging.Classes.LogfileManager.Instance.GetCurrentClassLogger();

            // Reads the values back from storage rather than from the controls, so this static
            // method can run without the dialog.
            log.Info("Settings - JpegQuality: " + MainWindow.Instance.LoadInt(Globals.REG_JPEGQUALITY,95));
            log.Info("Settings - InvertMouseWheel: " + MainWindow.Instance.LoadInt(Globals.REG_INVERTMOUSEWHEEL,0));
        }

        private void LoadSettings()
        {
            invertmousewheel.IsChecked = MainWindow.Instance.LoadBool(Globals.REG_INVERTMOUSEWHEEL, false);
            qualitySlider.Value = MainWindow.Instance.LoadInt(Globals.REG_JPEGQUALITY, 95);
        }

        private void StoreSettings()
        {
            MainWindow.Instance.StoreBool(Globals.REG_INVERTMOUSEWHEEL, invertmousewheel.IsChecked);
            // The slider value is clamped to its Minimum to Maximum range and then truncated by
            // the int cast, so 84.7 is stored as 84.
            MainWindow.Instance.StoreInt(Globals.REG_JPEGQUALITY, (int)Math.Max(qualitySlider.Minimum, Math.Min(qualitySlider.Maximum, qualitySlider.Value)));

            LogSettings();
        }

        private void OKButton_Click(object sender, EventArgs e)
        {
            if (!CheckValues())
                return;

            m_bOk = true;
            Close();
        }

        private void HelpButton_Click(object sender, MouseButtonEventArgs e)
        {
            MainWindow.Instance.ShowHelpByTopic(Globals.HelpIDSettings);
        }

        private void AbortButton_Click(object sender, EventArgs e)
        {
            // Abort closes without storing, so HandleShowModal sees m_bOk as false and returns 0.
            m_bOk = false;
            Close();
        }
    }
}
