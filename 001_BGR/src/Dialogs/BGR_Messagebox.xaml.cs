/*
 * Shows a message dialog with a title, a text, one of five icons loaded from packaged images, and
 * either Yes/No buttons or a single OK button. Callers build it and then call HandleShowModal,
 * which blocks in ShowDialog until the window closes and then returns Result. Only the Yes handler
 * sets Result to true, so No or any other way of closing yields false.
 */
using Common;
using System;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace BGR.Dialogs
{
    public partial class BGR_Messagebox : ChromelessWindow
    {
        // ########################################

        public enum MessageImage
        {
            Information,
            Question,
            Warning,
            Error,
            Delete,
        };

        public enum MessageButton
        {
            YesNo,
            OK,
        };

        // ########################################

        private string m_sHelpID = "";

        public BGR_Messagebox(string sTitle, string sMessage, MessageImage mode, MessageButton buttons)
        {
            InitializeComponent();
            // Result starts false before the window is shown, so a dialog closed without pressing
            // Yes reports false.
            this.Result = false;
            Init();

            Owner = MainWindow.Instance;
            CenterOnParent(MainWindow.Instance);

            CaptionLabel.Content = sTitle;
            MessageTextBlock.Text = sMessage;

            // Each image choice maps to a relative resource path, and the matching if picks the
            // path used for the icon bitmap.
            string sImgFile = "";
            if (mode == MessageImage.Information)
                sImgFile = "/Resources/messageBox_infoPic.png";
            if (mode == MessageImage.Question)
                sImgFile = "/Resources/messageBox_questionPic.png";
            if (mode == MessageImage.Warning)
                sImgFile = "/Resources/messageBox_warnPic.png";
            if (mode == MessageImage.Error)
                sImgFile = "/Resources/messageBox_errorPic.png";
            if (mode == MessageImage.Delete)
                sImgFile = "/Resources/messageBox_deletePic.png";

            this.icon.Source = new BitmapImage(new Uri(sImgFile, UriKind.Relative));

            // YesNo collapses the OK button, and OK collapses both Yes and No, so only one button
            // set is visible.
            if (buttons == MessageButton.YesNo)
            {
                this.OKButton.Visibility = Visibility.Collapsed;
            }
            else
            {
                this.YesButton.Visibility = Visibility.Collapsed;
                this.NoButton.Visibility = Visibility.Collapsed;
            }
            UpdateLayout();
        }

        public bool HandleShowModal()
        {
            this.ShowDialog();
            return this.Result;
        }

        public bool Result
        {
            get;
            protected set;
        }

        private void OnYesButtonClick(object sender, EventArgs e)
        {
            // Setting DialogResult on a window opened with ShowDialog ends its modal loop, and
            // Result mirrors it for HandleShowModal.
            this.DialogResult = true;
            this.Result = true;
            Close();
        }

        private void OnNoButtonClick(object sender, EventArgs e)
        {
            this.DialogResult = false;
            this.Result = false;
            Close();
        }

        private void HelpButton_Click(object sender, MouseButtonEventArgs e)
        {
            MainWindow.Instance.ShowHelpByTopic(m_sHelpID);
        }
    }
}
