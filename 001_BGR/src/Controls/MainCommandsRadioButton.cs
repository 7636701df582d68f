using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.ComponentModel;

namespace BGR.Controls
{
    // A RadioButton-Derived-Class with an associated MainCommand
    // It bind it's IsEnabled-Property to the IsEnabled-Property of the associated MainCommand
    // !The association is not bidirectional! (When changing the MainCommand object, the IsEnabled-Binding-Target has to be changed!)
    public class MainCommandsRadioButton : RadioButton
    {
        BGR.classes.MainCommands m_MainCommand;

        public MainCommandsRadioButton()
        {
            // Until MainCommand is assigned no binding exists, so the button stays in its default
            // enabled state.
            m_MainCommand = classes.MainCommands.none;
        }

        public classes.MainCommands MainCommand
        {
            get { return m_MainCommand; }
            set
            {
                // Stored even at design time; outside it, SetBinding replaces any earlier
                // IsEnabled binding.
                m_MainCommand = value;
                if (!DesignerProperties.GetIsInDesignMode(this)) // at design-time main_window object is null -> don't execute this code at designe-time
                    SetBinding(IsEnabledProperty, MainWindow.Instance.getBindingFromCommand(m_MainCommand)); 
            }
        }        
    }
}
