/*
 * Declares a render callback receiving a drawing context and target size.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media; // DrawingContext

namespace BGR.classes
{
    public interface IOutputEventListener
    {
        void OnRender(DrawingContext dc, Size renderSize);
    }
}
