/*
 * Exposes pixels held by a BGR_ImageProcessorObject as a WPF BitmapSource. A constructor stores
 * the object, a type number and a size, then freezes the instance. CopyPixels with a rect and an
 * array pins that array and hands its address, length and the type number to PutImageInBuffer,
 * which writes the pixels. Clones made through CreateInstanceCore share the same object, type and
 * size. DisposeImage drops the reference so later copies write nothing.
 */
using System;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows;
using System.Windows.Controls;
using BGR.Interop.classes;
using System.Runtime.InteropServices;

namespace BGR.classes
{
    class ImageProcessorBitmapSource : BitmapSource
    {

        /// <summary>
        /// Null only after DisposeImage, since both constructors throw on a null image before an
        /// instance can reach a caller.
        /// </summary>
        BGR_ImageProcessorObject m_ImageProcesorObject = null;
        int m_ImageWidth = 0;
        int m_ImageHeight = 0;
        int m_nType = 0;
        Common.Logging.Interfaces.ILog log = Common.Logging.Classes.LogfileManager.Instance.GetCurrentClassLogger();

        public ImageProcessorBitmapSource(BGR_ImageProcessorObject image, int nType)
        {
            if (image == null)
            {
                log.Error("ImageProcessorBitmapSource: received Invalid image source");
                m_ImageProcesorObject = null;
                m_ImageWidth = 0;
                m_ImageHeight = 0;
                m_nType = -1;
                throw new System.Exception("Invalid Image data.");
            }
            m_nType = nType;
            m_ImageProcesorObject = image;
            m_ImageWidth = image.GetWidth();
            m_ImageHeight = image.GetHeight();

            // Freezing makes the instance read-only and usable from other threads; a frozen
            // Freezable can no longer be changed.
            Freeze();
        }

        public ImageProcessorBitmapSource(BGR_ImageProcessorObject image, int nType, int nWidth, int nHeight)
        {
            if (image == null)
            {
                log.Error("ImageProcessorBitmapSource: received Invalid image source");
                m_ImageProcesorObject = null;
                m_ImageWidth = 0;
                m_ImageHeight = 0;
                m_nType = -1;
                throw new System.Exception("Invalid Image data.");
            }
            m_ImageProcesorObject = image;
            // The size comes from the caller rather than the image object, so CreateInstanceCore
            // can copy the stored size without calling GetWidth or GetHeight again.
            m_ImageWidth = nWidth;
            m_ImageHeight = nHeight;
            m_nType = nType;

            Freeze();
        }

        public void DisposeImage()
        {
            // From now on CopyPixels returns at once and leaves the array untouched.
            m_ImageProcesorObject = null;
        }

        public void DisposeBrush()
        {
            // Dispose of our WIC source object handle
            System.Reflection.FieldInfo field = this.GetType().GetField("_wicSource", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            if (field != null)
            {
                System.Runtime.InteropServices.SafeHandle source = (System.Runtime.InteropServices.SafeHandle)field.GetValue(this);
                if (source != null)
                {
                    source.Close();
                }
            }

        }

        protected override System.Windows.Freezable CreateInstanceCore()
        {
            // WPF calls this when cloning a Freezable; the copy shares the same processor object,
            // type and size.
            return new ImageProcessorBitmapSource(m_ImageProcesorObject, m_nType, m_ImageWidth, m_ImageHeight);
        }

        // return format that is compatible with WPF Graphics pipeline
        public override PixelFormat Format
        {
            // Bgra32 takes 4 bytes per pixel, so a full 100 by 50 image needs 20000 bytes in the
            // buffer.
            get { return PixelFormats.Bgra32; }
        }

        public override int PixelWidth
        {
            get { return m_ImageWidth; }
        }

        public override int PixelHeight
        {
            get { return m_ImageHeight; }
        }

        public override double DpiX
        {
            // At 96 DPI one device-independent unit equals one pixel, so the layout size matches
            // the pixel size.
            get { return 96.0; }
        }

        public override double DpiY
        {
            get { return 96.0; }
        }

        public override BitmapPalette Palette
        {
            get { return null; }
        }

        public void UpdateCachedSettings()
        {
        }

        public override void CopyPixels(Int32Rect sourceRect, Array pixels, int stride, int offset)
        {
            if (m_ImageProcesorObject == null)
                return;

            // Pinning stops the garbage collector from moving the array while native code writes
            // through its raw address.
            GCHandle pinnedPixels = GCHandle.Alloc(pixels, GCHandleType.Pinned);

            IntPtr ptr = pinnedPixels.AddrOfPinnedObject();
            int arrayLength = pixels.Length;
            // Only a request covering the full width and height is copied; a smaller rect leaves
            // the array as it was.
            if (sourceRect.Width == m_ImageWidth && sourceRect.Height == m_ImageHeight)
                m_ImageProcesorObject.PutImageInBuffer(m_nType, ptr, arrayLength, sourceRect.Width, sourceRect.Height);

            pinnedPixels.Free();
        }

        public override void CopyPixels(Array pixels, int stride, int offset)
        {
        }

        public override void CopyPixels(Int32Rect sourceRect, IntPtr buffer, int bufferSize, int stride)
        {
        }

        public override bool IsDownloading
        {
            get { return false; }
        }

        public override event EventHandler DownloadCompleted
        {
            // ignore
            add { }
            remove { }
        }

        public override event EventHandler<DownloadProgressEventArgs> DownloadProgress
        {
            // ignore
            add { }
            remove { }
        }

        public override event EventHandler<ExceptionEventArgs> DownloadFailed
        {
            // ignore
            add { }
            remove { }
        }

        public override event EventHandler<ExceptionEventArgs> DecodeFailed
        {
            // ignore
            add { }
            remove { }
        }
    }
}
