// Replacement of the maker's WPF library (Common), which can't be had: the types the program only names,
// an image control, a background worker and the tree view item of the file-system tree.
using System.ComponentModel;
using System.Windows.Controls;

namespace Common
{
    /// <summary>
    /// An image control, set up in XAML like a plain Image.
    /// </summary>
    public class NinePatchImage : Image
    {
    }

    public class AshBackgroundWorker : BackgroundWorker
    {
    }
}

namespace Common.FilesystemTreeview
{
    public class TreeViewItemEx : TreeViewItem
    {
    }
}
