using System.Windows.Controls;
using BGR.classes;

namespace BGR.ToolMenuPanels
{
    // i.e. EditorPanel or WizardPanel
    // depending on choosen ImageEditor (automatically selected by user action)
    public interface IImageEditorPanel
    {
        void ClosePanel();
        /// <summary>
        /// Counterpart of IBaseImageEditor.Init, which links the editor to this panel.
        /// </summary>
        void setActionHandler(IBaseImageEditor imageEditor, bool bReloadOldSettings);
        void sendUserCommand(Globals.EditorMessage message);
    }
}
