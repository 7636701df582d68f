/*
 * Holds one transparency value for data binding. The setter stores it and raises PropertyChanged
 * with "Transparency", but only when a handler is attached; no range check is applied.
 */
using System.ComponentModel;
using System.ComponentModel.Design;

namespace BGR.classes
{
    class MaskEditorWindowData : INotifyPropertyChanged
    {
        private double m_fTransparency;

        public double Transparency
        {
            get { return m_fTransparency; }
            set { m_fTransparency = value; notifyPropertyChanged("Transparency"); }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        void notifyPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
