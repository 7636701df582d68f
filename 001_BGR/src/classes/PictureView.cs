using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using BGR.Interop.classes;

namespace BGR.classes
{
    /// <summary>
    /// Shows one picture of the image processor inside the PictureScrollViewer. Its coordinates are
    /// the image's pixels; the zoom is a layout transform, so positions read relative to the view
    /// are image coordinates at any zoom. With no image processor the picture is empty (0 x 0).
    /// </summary>
    public class PictureView : FrameworkElement, IPictureView
    {
        #region variables

        private PictureScrollViewer m_ScrollViewer = null;
        private IOutputEventListener m_OutputEventListener = null;

        private BGR_ImageProcessorObject m_ImageProcessor = null;
        private ImageProcessorBitmapSource m_Image = null;
        private int m_nPictureId = Globals.PictureIdModified;
        private double m_fImageWidth = 0;
        private double m_fImageHeight = 0;

        private double m_fZoom = 1.0;
        /// <summary>
        /// Set by zoom_fit and cleared by any other zoom; while set, a size change fits again.
        /// </summary>
        private bool m_bFitToWindow = false;

        #endregion variables

        #region init

        public void Init(PictureScrollViewer scrollViewer)
        {
            m_ScrollViewer = scrollViewer;
            m_ScrollViewer.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
            m_ScrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            HorizontalAlignment = HorizontalAlignment.Center;
            VerticalAlignment = VerticalAlignment.Center;
        }

        /// <summary>
        /// Write-only. When set, OnRender hands the drawing to it instead of drawing the picture.
        /// </summary>
        public IOutputEventListener outputEventListener
        {
            set
            {
                m_OutputEventListener = value;
            }
        }

        #endregion init

        #region pictures

        /// <summary>
        /// Null clears the picture; otherwise the modified picture is shown.
        /// </summary>
        public void setImageProcessor(BGR_ImageProcessorObject imageProcessor)
        {
            m_ImageProcessor = imageProcessor;
            updateImagesAndSize(Globals.PictureIdModified);
        }

        /// <summary>
        /// Shows the picture nPictureId of the image processor and takes over the image's size.
        /// </summary>
        public void updateImagesAndSize(int nPictureId)
        {
            m_nPictureId = nPictureId;
            if (m_ImageProcessor == null)
            {
                m_Image = null;
                m_fImageWidth = 0;
                m_fImageHeight = 0;
            }
            else
            {
                m_Image = new ImageProcessorBitmapSource(m_ImageProcessor, m_nPictureId);
                m_fImageWidth = m_Image.PixelWidth;
                m_fImageHeight = m_Image.PixelHeight;
            }
            // A new image size refits as a window size change does.
            OnSizeChanged(null);
            InvalidateMeasure();
            InvalidateVisual();
        }

        /// <summary>
        /// Reloads the picture shown, at the same size.
        /// </summary>
        public void updateModifiedImage(bool bInvalidateVisual)
        {
            if (m_ImageProcessor != null)
            {
                m_Image = new ImageProcessorBitmapSource(m_ImageProcessor, m_nPictureId, utils.common.roundToInt(m_fImageWidth), utils.common.roundToInt(m_fImageHeight));
            }
            if (bInvalidateVisual)
            {
                InvalidateVisual();
            }
        }

        public void doUpdateImagesAndSize(int nPictureIdModified)
        {
            updateImagesAndSize(nPictureIdModified);
        }

        public void doInvalidateVisual()
        {
            InvalidateVisual();
        }

        public void ForceUpdateSize()
        {
            InvalidateMeasure();
        }

        public double getImageWidth()
        {
            return m_fImageWidth;
        }

        public double getImageHeight()
        {
            return m_fImageHeight;
        }

        public BGR_ImageProcessorObject ImageProcessorObject()
        {
            return m_ImageProcessor;
        }

        public ImageSource Image()
        {
            return m_Image;
        }

        #endregion pictures

        #region zoom

        /// <summary>
        /// Editors multiply marker sizes and pen widths by this to keep them the same size on
        /// screen.
        /// </summary>
        public double getScaleFactor()
        {
            return 1.0 / m_fZoom;
        }

        /// <summary>
        /// Multiplies the zoom, keeping the middle of the window in place.
        /// </summary>
        public void Zoom(double fFactor)
        {
            Point windowCenter = new Point(WindowSize.Width / 2, WindowSize.Height / 2);
            setZoom(m_fZoom * fFactor, m_ScrollViewer.TranslatePoint(windowCenter, this), windowCenter);
            m_bFitToWindow = false;
        }

        /// <summary>
        /// Zooms so the rectangle between the two image points fills the window, times fFactor,
        /// and centres it. An empty rectangle leaves the zoom as it is.
        /// </summary>
        public void HandleZoomRectangle(Point point1, Point point2, double fFactor)
        {
            Rect rect = new Rect(point1, point2);
            if (rect.Width <= 0 || rect.Height <= 0)
            {
                return;
            }
            double fZoom = Math.Min(WindowSize.Width / rect.Width, WindowSize.Height / rect.Height) * fFactor;
            setZoom(fZoom, new Point(rect.X + rect.Width / 2, rect.Y + rect.Height / 2), new Point(WindowSize.Width / 2, WindowSize.Height / 2));
            m_bFitToWindow = false;
        }

        /// <summary>
        /// zoom_fit fits the whole image into the window; later size changes fit it again.
        /// </summary>
        public void handleMoveCommand(MainCommands command, bool bInvalidateVisual)
        {
            switch (command)
            {
                case MainCommands.zoom_fit:
                    HandleZoomRectangle(new Point(0, 0), new Point(m_fImageWidth, m_fImageHeight), 1.0);
                    m_bFitToWindow = true;
                    break;
            }
            if (bInvalidateVisual)
            {
                InvalidateVisual();
            }
        }

        public void OnSizeChanged(SizeChangedEventArgs e)
        {
            if (m_bFitToWindow)
            {
                handleMoveCommand(MainCommands.zoom_fit, false);
            }
        }

        /// <summary>
        /// Sets the zoom and scrolls so the image point imagePos lands on windowPos. The scroll
        /// viewer applies the offsets after the next layout pass and clamps them to the extent.
        /// </summary>
        private void setZoom(double fZoom, Point imagePos, Point windowPos)
        {
            m_fZoom = fZoom;
            LayoutTransform = new ScaleTransform(m_fZoom, m_fZoom);
            m_ScrollViewer.ScrollToHorizontalOffset(imagePos.X * m_fZoom - windowPos.X);
            m_ScrollViewer.ScrollToVerticalOffset(imagePos.Y * m_fZoom - windowPos.Y);
        }

        #endregion zoom

        #region window and mouse

        /// <summary>
        /// Size of the scroll viewer, scroll bars included.
        /// </summary>
        public Size WindowSize
        {
            get
            {
                return new Size(m_ScrollViewer.ActualWidth, m_ScrollViewer.ActualHeight);
            }
        }

        public Point MousePosToWindowPos(MouseEventArgs e)
        {
            return e.GetPosition(m_ScrollViewer);
        }

        public void MouseCapture()
        {
            CaptureMouse();
        }

        public void MouseRelease()
        {
            ReleaseMouseCapture();
        }

        #endregion window and mouse

        #region rendering

        protected override Size MeasureOverride(Size availableSize)
        {
            return new Size(m_fImageWidth, m_fImageHeight);
        }

        protected override void OnRender(DrawingContext dc)
        {
            if (m_OutputEventListener != null)
            {
                m_OutputEventListener.OnRender(dc, RenderSize);
            }
            else if (m_Image != null)
            {
                dc.DrawImage(m_Image, new Rect(0, 0, m_fImageWidth, m_fImageHeight));
            }
        }

        #endregion rendering

        #region IInputEventListener

        /// <summary>
        /// Ctrl+wheel zooms around the mouse position, a non-zero REG_INVERTMOUSEWHEEL inverting
        /// the direction; the plain wheel is left to the scroll viewer.
        /// </summary>
        public void OnMouseWheel(Object sender, MouseWheelEventArgs e)
        {
            if (Keyboard.Modifiers == ModifierKeys.Control)
            {
                double fMultiplicator = MainWindow.Instance.LoadInt(Globals.REG_INVERTMOUSEWHEEL, 0) != 0 ? -1.0 : 1.0;
                Point windowPos = e.GetPosition(m_ScrollViewer);
                setZoom(m_fZoom * (e.Delta * fMultiplicator > 0 ? 1.2 : 0.8), e.GetPosition(this), windowPos);
                m_bFitToWindow = false;
                e.Handled = true;
            }
        }

        public void OnLeftMouseDown(Object sender, MouseButtonEventArgs e)
        {
        }

        public void OnLeftMouseUp(Object sender, MouseButtonEventArgs e)
        {
        }

        public void OnRightMouseUp(Object sender, MouseButtonEventArgs e)
        {
        }

        public void OnMouseMove(Object sender, MouseEventArgs e)
        {
        }

        public void OnScrollChanged(Object sender, ScrollChangedEventArgs e)
        {
        }

        public void OnMouseLeave(Object sender, MouseEventArgs e)
        {
        }

        #endregion IInputEventListener
    }
}
