/*
 * A ScrollViewer that forwards mouse and scroll events to a single IInputEventListener. Init
 * registers the handlers and clears the listener, so it must run before the listener is set
 * through inputEventListener; setting the listener first would have it wiped. Until a listener is
 * set, every event is dropped.
 */
using System.Windows.Controls;
using System.Windows.Input;

namespace BGR.classes
{
    public class PictureScrollViewer : ScrollViewer
    {
        private IInputEventListener m_EventListener;

        public void Init()
        {
            m_EventListener = null;
            // The final true registers each handler for events already marked handled, so the
            // listener still sees input that child controls consume.
            AddHandler(PreviewMouseDownEvent, new MouseButtonEventHandler(OnMouseDown), true);
            AddHandler(PreviewMouseUpEvent, new MouseButtonEventHandler(OnMouseUp), true);
            AddHandler(PreviewMouseMoveEvent, new MouseEventHandler(OnMouseMove), true);
            AddHandler(PreviewMouseWheelEvent, new MouseWheelEventHandler(OnMouseWheel), true);
            AddHandler(ScrollChangedEvent, new ScrollChangedEventHandler(OnScrollChanged), true);
            AddHandler(MouseLeaveEvent, new MouseEventHandler(OnMouseLeave), true);
        }

        /// <summary>
        /// Write-only; assigning null turns forwarding off.
        /// </summary>
        public IInputEventListener inputEventListener
        {
            set
            {
                m_EventListener = value;
            }
        }

        private void OnScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (m_EventListener != null)
            {
                m_EventListener.OnScrollChanged(sender, e);
            }
        }
        
        private void OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only left-button presses are forwarded; right and middle presses stop here.
            if (e.ChangedButton == MouseButton.Left && m_EventListener != null)
            {
                m_EventListener.OnLeftMouseDown(sender, e);
            }
        }

        private void OnMouseLeave(object sender, MouseEventArgs e)
        {
            if (m_EventListener != null)
            {
                m_EventListener.OnMouseLeave(sender, e);
            }
        }

        private void OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left && m_EventListener != null)
            {
                m_EventListener.OnLeftMouseUp(sender, e);
            }
            // A right-button release has its own callback; middle-button releases are not
            // forwarded.
            if (e.ChangedButton == MouseButton.Right && m_EventListener != null)
            {
                m_EventListener.OnRightMouseUp(sender, e);
            }
        }

        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (m_EventListener != null)
            {
                m_EventListener.OnMouseMove(sender, e);
            }
        }

        private void OnMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (m_EventListener != null)
            {
                m_EventListener.OnMouseWheel(sender, e);
            }
        }
    }
}
