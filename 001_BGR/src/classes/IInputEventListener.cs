/*
 * Declares the mouse, wheel and scroll callbacks an input consumer receives, each taking a sender
 * and the matching WPF event arguments, like ordinary event handlers.
 */
using System;
using System.Windows.Input;
using System.Windows;

namespace BGR.classes
{
    public interface IInputEventListener
    {
        void OnLeftMouseDown(Object sender, MouseButtonEventArgs e);
        void OnLeftMouseUp(Object sender, MouseButtonEventArgs e);
        void OnRightMouseUp(Object sender, MouseButtonEventArgs e);
        void OnMouseMove(Object sender, MouseEventArgs e);
        void OnMouseWheel(Object sender, MouseWheelEventArgs e);
        void OnScrollChanged(Object sender, System.Windows.Controls.ScrollChangedEventArgs e);
        void OnMouseLeave(Object sender, MouseEventArgs e);
    }
}
