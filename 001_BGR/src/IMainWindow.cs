/*
 * Declares the main window's help and resource-lookup calls on top of progress reporting, plus a
 * delegate mapping a command to a Binding.
 */
using System.Windows.Data;
using System.Resources;
using System.Windows;

namespace BGR
{
    public delegate Binding getBindingFromCommand(classes.MainCommands command);

    public interface IMainWindow: Interop.classes.IProgressWindow
    {        
        void ShowHelpAutomatic();
        void ShowHelpByTopic(string sHelpTopic);

        object loadResource(string sResourceName);
    }
}
