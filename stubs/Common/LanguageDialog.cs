// Replacement of the maker's WPF library (Common), which can't be had: the dialog that lists an application's
// languages by their native names and makes the one chosen with OK the current language.
using Ash_Lang2;
using Ash_Lang2.Interop;
using LangID2.Interop;
using System.Windows;
using System.Windows.Controls;

namespace Common
{
    public class LanguageDialog : ChromelessWindow
    {
        #region Members

        private readonly string m_sAppID;
        private readonly ContentControl m_HeaderPresenter = new ContentControl();
        private readonly ListBox m_LanguageList = new ListBox();
        private bool m_bOk = false;

        #endregion Members

        /// <summary>
        /// Lists the languages of sAppID. An empty sTitle or sInfoText takes the default text.
        /// </summary>
        public LanguageDialog(string sAppID, string sTitle, string sInfoText)
        {
            m_sAppID = sAppID;
            Init();
            Width = 360;
            SizeToContent = SizeToContent.Height;
            Title = sTitle.Length > 0 ? sTitle : Lang._("Common.LanguageDialog.Title", "Language");

            TextBlock infoText = new TextBlock();
            infoText.Text = sInfoText.Length > 0 ? sInfoText : Lang._("Common.LanguageDialog.Info", "Please choose the language of the program:");
            infoText.TextWrapping = TextWrapping.Wrap;
            infoText.Margin = new Thickness(8);

            m_LanguageList.Height = 240;
            m_LanguageList.Margin = new Thickness(8, 0, 8, 0);

            Button okButton = new Button();
            okButton.Content = Lang._("Common.LanguageDialog.OK", "OK");
            okButton.IsDefault = true;
            okButton.Click += delegate (object sender, RoutedEventArgs e)
            {
                m_bOk = true;
                Close();
            };

            Button cancelButton = new Button();
            cancelButton.Content = Lang._("Common.LanguageDialog.Cancel", "Cancel");
            cancelButton.IsCancel = true;

            StackPanel buttonPanel = new StackPanel();
            buttonPanel.Orientation = Orientation.Horizontal;
            buttonPanel.HorizontalAlignment = HorizontalAlignment.Right;
            buttonPanel.Margin = new Thickness(8);
            foreach (Button button in new Button[] { okButton, cancelButton })
            {
                button.MinWidth = 80;
                button.Margin = new Thickness(5, 0, 0, 0);
                buttonPanel.Children.Add(button);
            }

            StackPanel rootPanel = new StackPanel();
            rootPanel.Children.Add(m_HeaderPresenter);
            rootPanel.Children.Add(infoText);
            rootPanel.Children.Add(m_LanguageList);
            rootPanel.Children.Add(buttonPanel);
            Content = rootPanel;
        }

        #region API

        /// <summary>
        /// Shown above everything else.
        /// </summary>
        public object Header
        {
            get { return m_HeaderPresenter.Content; }
            set { m_HeaderPresenter.Content = value; }
        }

        /// <summary>
        /// Lists the languages with the current one marked, shows the dialog and, on OK, makes the chosen
        /// language the current one.
        /// </summary>
        public void HandleShowModal()
        {
            LanguageID currentLanguage = AshLangManager.CurrentLanguage;
            m_LanguageList.Items.Clear();
            int nCount = AshLangManager.GetLanguageCount(m_sAppID);
            for (int nIndex = 0; nIndex < nCount; nIndex++)
            {
                ListBoxItem item = new ListBoxItem();
                item.Tag = AshLangManager.GetLanguage(m_sAppID, nIndex);
                using (LanguageFile languageFile = AshLangManager.GetLanguageFile(m_sAppID, nIndex))
                {
                    item.Content = languageFile.NativeName;
                }
                m_LanguageList.Items.Add(item);
                if (currentLanguage.Equals(item.Tag))
                {
                    m_LanguageList.SelectedItem = item;
                }
            }

            m_bOk = false;
            ShowDialog();

            ListBoxItem selectedItem = m_LanguageList.SelectedItem as ListBoxItem;
            if (m_bOk && selectedItem != null && !currentLanguage.Equals(selectedItem.Tag))
            {
                AshLangManager.CurrentLanguage = (LanguageID)selectedItem.Tag;
            }
        }

        #endregion API
    }
}
