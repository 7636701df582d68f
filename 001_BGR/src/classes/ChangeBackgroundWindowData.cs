/*
 * Holds a transparency value and a blur level for data binding. Each setter stores the value and
 * then raises PropertyChanged with that property's name, so bound controls refresh; neither setter
 * checks the range of the value.
 */
using System.ComponentModel;
using System.ComponentModel.Design;

namespace BGR.classes
{
    class ChangeBackgroundWindowData : INotifyPropertyChanged
    {
        private double m_fTransparency;
        private int m_nBlur;

        public double Transparency
        {
            get { return m_fTransparency; }
            set { m_fTransparency = value; notifyPropertyChanged("Transparency"); }
        }

        public int Blur
        {
            get { return m_nBlur; }
            set { m_nBlur = value; notifyPropertyChanged("Blur"); }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The event is raised only when a handler is attached. With no handler, a setter just
        /// stores the value.
        /// </summary>
        void notifyPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
