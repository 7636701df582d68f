using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.ComponentModel;

namespace BGR.Controls
{
    // A Button-Derived-Class with an associated MainCommand
    // It bind it's IsEnabled-Property to the IsEnabled-Property of the associated MainCommand
    // !The association is not bidirectional! (When changing the MainCommand object, the IsEnabled-Binding-Target has to be changed!)
    public class MainCommandsButton : Button
    {
        // member alias
        BGR.classes.MainCommands m_MainCommand;

        public MainCommandsButton()
        {
            m_MainCommand = classes.MainCommands.none;
        }

        public classes.MainCommands MainCommand
        {
            get { return m_MainCommand; }
            set
            {
                // The field is stored even at design time, so the getter returns the assigned
                // command although no binding is made.
                m_MainCommand = value;
                if (!DesignerProperties.GetIsInDesignMode(this)) // at design-time main_window object is null -> don't execute this code at design-time
                {
                    ToolTip = classes.Globals.GetMainCommandsTranslationObject(m_MainCommand, this, FrameworkElement.ToolTipProperty); // automatically set tooltip to command name
                    // SetBinding replaces any earlier IsEnabled binding, so assigning another
                    // command rebinds the button.
                    SetBinding(IsEnabledProperty, MainWindow.Instance.getBindingFromCommand(m_MainCommand));
                }
            }
        }
    }
}
