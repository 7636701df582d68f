using System.Windows.Controls;

namespace BGR.Controls
{
    /// <summary>
    /// Header of the about and language dialogs: the product's name.
    /// </summary>
    public partial class HeaderUserControl : UserControl
    {
        public HeaderUserControl()
        {
            InitializeComponent();
            productNameText.Text = BGRemover.Codeman.ApplicationName;
        }
    }
}
