using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.ComponentModel;

namespace BGR.Controls
{
    // A MenuItem-Derived-Class with an associated MainCommand
    // It bind it's IsEnabled-Property to the IsEnabled-Property of the associated MainCommand
    // !The association is not bidirectional! (When changing the MainCommand object, the IsEnabled-Binding-Target has to be changed!)
    public class MainCommandsMenuItem : MenuItem
    {
        BGR.classes.MainCommands m_MainCommand;

        public MainCommandsMenuItem()
        {
            // Until MainCommand is assigned no binding exists, so the item stays in its default
            // enabled state.
            m_MainCommand = classes.MainCommands.none;
        }

        public classes.MainCommands MainCommand
        {
            get { return m_MainCommand; }
            set
            {
                // Unlike MainCommandsButton no tooltip is set; SetBinding below replaces any
                // earlier IsEnabled binding.
                m_MainCommand = value;
                if (!DesignerProperties.GetIsInDesignMode(this)) // at design-time main_window object is null -> don't execute this code at design-time
                    SetBinding(IsEnabledProperty, MainWindow.Instance.getBindingFromCommand(m_MainCommand));
                
            }
        }        
    }
}
