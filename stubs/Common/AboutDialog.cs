// Replacement of the maker's WPF library (Common), which can't be had: the about dialog with a header, the
// product's name and copyright, lines of text added by the program and the legal and uninstall links.
using Ash_Lang2.Interop;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace Common
{
    public class AboutDialog : ChromelessWindow
    {
        #region Types

        public enum LinkType
        {
            uninstall,
            eula,
            privacy,
            imprint
        }

        public delegate void LinkClickedHandler(LinkType type);

        #endregion Types

        #region Members

        public event LinkClickedHandler OnLinkClicked;

        private readonly ContentControl m_HeaderPresenter = new ContentControl();
        private readonly Grid m_ContentGrid = new Grid();
        private readonly TextBlock m_ProductTextBlock = new TextBlock();
        private readonly TextBlock m_CopyrightTextBlock = new TextBlock();

        #endregion Members

        /// <summary>
        /// The links are the legal ones and, unless bHideUninstallLink, the uninstall instructions.
        /// </summary>
        public AboutDialog(bool bHideUninstallLink)
        {
            Init();
            Width = 520;
            Title = Lang._("Common.AboutDialog.Title", "About");

            m_ProductTextBlock.FontWeight = FontWeights.Bold;
            addContentRow(m_ProductTextBlock);
            addContentRow(m_CopyrightTextBlock);

            WrapPanel linkPanel = new WrapPanel();
            linkPanel.Margin = new Thickness(8);
            addLink(linkPanel, LinkType.eula, Lang._("Common.AboutDialog.Link.Eula", "License agreement"));
            addLink(linkPanel, LinkType.privacy, Lang._("Common.AboutDialog.Link.Privacy", "Privacy policy"));
            addLink(linkPanel, LinkType.imprint, Lang._("Common.AboutDialog.Link.Imprint", "Imprint"));
            if (!bHideUninstallLink)
            {
                addLink(linkPanel, LinkType.uninstall, Lang._("Common.AboutDialog.Link.Uninstall", "Uninstall"));
            }

            Button closeButton = new Button();
            closeButton.Content = Lang._("Common.AboutDialog.Close", "Close");
            closeButton.MinWidth = 80;
            closeButton.Margin = new Thickness(8);
            closeButton.HorizontalAlignment = HorizontalAlignment.Right;
            closeButton.IsDefault = true;
            closeButton.IsCancel = true;

            DockPanel rootPanel = new DockPanel();
            DockPanel.SetDock(m_HeaderPresenter, Dock.Top);
            DockPanel.SetDock(closeButton, Dock.Bottom);
            DockPanel.SetDock(linkPanel, Dock.Bottom);
            rootPanel.Children.Add(m_HeaderPresenter);
            rootPanel.Children.Add(closeButton);
            rootPanel.Children.Add(linkPanel);
            rootPanel.Children.Add(m_ContentGrid);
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
        /// Holds the product's name, its copyright and the added lines, one per row.
        /// </summary>
        public Grid ContentGrid
        {
            get { return m_ContentGrid; }
        }

        public string ProductText
        {
            get { return m_ProductTextBlock.Text; }
            set { m_ProductTextBlock.Text = value; }
        }

        public string ProductCopyright
        {
            get { return m_CopyrightTextBlock.Text; }
            set { m_CopyrightTextBlock.Text = value; }
        }

        /// <summary>
        /// Adds a line of text below the ones already in ContentGrid.
        /// </summary>
        public void addStaticTextBlock(string sText)
        {
            TextBlock textBlock = new TextBlock();
            textBlock.Text = sText;
            textBlock.TextWrapping = TextWrapping.Wrap;
            textBlock.Margin = new Thickness(0, 6, 0, 0);
            addContentRow(textBlock);
        }

        #endregion API

        #region Internal

        private void addContentRow(UIElement element)
        {
            m_ContentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            Grid.SetRow(element, m_ContentGrid.RowDefinitions.Count - 1);
            m_ContentGrid.Children.Add(element);
        }

        private void addLink(Panel panel, LinkType type, string sText)
        {
            Hyperlink link = new Hyperlink(new Run(sText));
            link.Click += delegate (object sender, RoutedEventArgs e)
            {
                if (OnLinkClicked != null)
                {
                    OnLinkClicked(type);
                }
            };

            TextBlock linkText = new TextBlock(link);
            linkText.Margin = new Thickness(0, 0, 16, 0);
            panel.Children.Add(linkText);
        }

        #endregion Internal
    }
}
