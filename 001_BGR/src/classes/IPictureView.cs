/*
 * Describes a picture view that also takes input events: it redraws on request, reports image size
 * and scale, exposes its image processor and image, maps mouse positions to window coordinates,
 * and captures or releases the mouse.
 */
using System.Windows;
using BGR.Interop;
using BGR.Interop.classes;
using System.Windows.Media;
using System.Windows.Input;

namespace BGR.classes
{
    public interface IPictureView: IInputEventListener
    {
        void doInvalidateVisual();
        void doUpdateImagesAndSize(int nPictureIdModified);
        void HandleZoomRectangle(Point point1, Point point2, double fFactor);

        double getImageWidth();
        double getImageHeight();        
        double getScaleFactor();
        Size WindowSize { get; }
        void ForceUpdateSize();

        BGR_ImageProcessorObject ImageProcessorObject();
        ImageSource Image();
        Point MousePosToWindowPos(MouseEventArgs e);

        void MouseCapture();
        void MouseRelease();        
    }
}
