// Replacement of the GIF animation package (WpfAnimatedGif), which no registry here serves: plays the frames
// of an animated GIF shown by an Image, as often as the image's repeat behaviour says.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace WpfAnimatedGif
{
    public static class ImageBehavior
    {
        #region Attached properties

        /// <summary>
        /// Defaults to Forever in this stub; in WpfAnimatedGif the default value means the loop
        /// count stored in the GIF's own metadata is used.
        /// </summary>
        private static readonly DependencyProperty RepeatBehaviorProperty = DependencyProperty.RegisterAttached(
            "RepeatBehavior", typeof(RepeatBehavior), typeof(ImageBehavior), new PropertyMetadata(RepeatBehavior.Forever));

        private static readonly DependencyProperty AnimationControllerProperty = DependencyProperty.RegisterAttached(
            "AnimationController", typeof(ImageAnimationController), typeof(ImageBehavior), new PropertyMetadata(null));

        #endregion Attached properties

        #region API

        /// <summary>
        /// How often the GIF plays; a count ends it on its last frame, anything else plays it forever.
        /// </summary>
        public static void SetRepeatBehavior(Image image, RepeatBehavior repeatBehavior)
        {
            image.SetValue(RepeatBehaviorProperty, repeatBehavior);
        }

        /// <summary>
        /// The controller of the GIF the image shows; null when it shows no GIF.
        /// </summary>
        public static ImageAnimationController GetAnimationController(Image image)
        {
            // This stub builds the controller on demand from Image.Source and leaves it stopped
            // until Play is called, and it pauses an older controller once the image shows another
            // source. WpfAnimatedGif creates a controller only for an image whose AnimatedSource
            // is set, and with AutoStart left at its default it starts playing by itself.
            ImageAnimationController controller = (ImageAnimationController)image.GetValue(AnimationControllerProperty);
            if (controller != null && controller.Shows(image.Source))
            {
                return controller;
            }
            if (controller != null)
            {
                controller.Pause();
            }

            controller = null;
            GifBitmapDecoder decoder = getGifDecoder(image.Source);
            if (decoder != null)
            {
                controller = new ImageAnimationController(image, decoder);
            }
            image.SetValue(AnimationControllerProperty, controller);
            return controller;
        }

        #endregion API

        #region Internal

        internal static RepeatBehavior GetRepeatBehavior(Image image)
        {
            return (RepeatBehavior)image.GetValue(RepeatBehaviorProperty);
        }

        private static GifBitmapDecoder getGifDecoder(ImageSource source)
        {
            BitmapFrame frame = source as BitmapFrame;
            if (frame != null)
            {
                return frame.Decoder as GifBitmapDecoder;
            }

            BitmapImage bitmapImage = source as BitmapImage;
            if (bitmapImage == null || bitmapImage.UriSource == null)
            {
                return null;
            }
            Uri uri = bitmapImage.UriSource;
            if (!uri.IsAbsoluteUri)
            {
                uri = new Uri(bitmapImage.BaseUri ?? new Uri("pack://application:,,,/"), uri);
            }
            return BitmapDecoder.Create(uri, BitmapCreateOptions.None, BitmapCacheOption.OnLoad) as GifBitmapDecoder;
        }

        #endregion Internal
    }

    public class ImageAnimationController
    {
        #region Members

        private readonly Image m_Image;
        private readonly ImageSource m_OriginalSource;
        private readonly List<BitmapSource> m_aFrames = new List<BitmapSource>();
        private readonly List<TimeSpan> m_aDelays = new List<TimeSpan>();
        private readonly DispatcherTimer m_Timer;
        private int m_nFrame = 0;
        private int m_nRun = 0;
        private bool m_bIsComplete = false;

        #endregion Members

        internal ImageAnimationController(Image image, GifBitmapDecoder decoder)
        {
            m_Image = image;
            m_OriginalSource = image.Source;
            composeFrames(decoder);
            m_Timer = new DispatcherTimer(DispatcherPriority.Render, image.Dispatcher);
            m_Timer.Tick += Timer_Tick;
            m_Timer.Interval = m_aDelays[0];
        }

        #region API

        /// <summary>
        /// True once the GIF has played as often as the image's repeat behaviour says.
        /// </summary>
        public bool IsComplete
        {
            get { return m_bIsComplete; }
        }

        /// <summary>
        /// Shows the frame and starts counting the runs anew.
        /// </summary>
        public void GotoFrame(int nIndex)
        {
            m_nFrame = nIndex;
            m_nRun = 0;
            m_bIsComplete = false;
            showFrame();
        }

        public void Play()
        {
            if (!m_bIsComplete)
            {
                m_Timer.Start();
            }
        }

        public void Pause()
        {
            m_Timer.Stop();
        }

        #endregion API

        #region Internal

        internal bool Shows(ImageSource source)
        {
            return source == m_OriginalSource || m_aFrames.Contains(source as BitmapSource);
        }

        private void showFrame()
        {
            m_Image.SetCurrentValue(Image.SourceProperty, m_aFrames[m_nFrame]);
            m_Timer.Interval = m_aDelays[m_nFrame];
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            if (m_nFrame == m_aFrames.Count - 1)
            {
                m_nRun++;
                RepeatBehavior repeatBehavior = ImageBehavior.GetRepeatBehavior(m_Image);
                if (repeatBehavior.HasCount && m_nRun >= repeatBehavior.Count)
                {
                    m_bIsComplete = true;
                    m_Timer.Stop();
                    return;
                }
            }
            m_nFrame = (m_nFrame + 1) % m_aFrames.Count;
            showFrame();
        }

        /// <summary>
        /// Draws each frame at its place over what the frames before it left (GIF disposal methods 2 and 3
        /// restore the background and the previous picture).
        /// </summary>
        private void composeFrames(GifBitmapDecoder decoder)
        {
            int nWidth = getMetadataValue(getMetadata(decoder), "/logscrw", decoder.Frames[0].PixelWidth);
            int nHeight = getMetadataValue(getMetadata(decoder), "/logscrh", decoder.Frames[0].PixelHeight);
            Rect rcFull = new Rect(0, 0, nWidth, nHeight);

            BitmapSource background = null;
            foreach (BitmapFrame frame in decoder.Frames)
            {
                BitmapMetadata metadata = getMetadata(frame);
                Rect rcFrame = new Rect(getMetadataValue(metadata, "/imgdesc/Left", 0), getMetadataValue(metadata, "/imgdesc/Top", 0),
                                        frame.PixelWidth, frame.PixelHeight);
                BitmapSource composed = render(nWidth, nHeight, background, null, frame, rcFrame);
                m_aFrames.Add(composed);

                // The delay is given in hundredths of a second; 0 plays as 1/10 s, as browsers do.
                int nDelay = getMetadataValue(metadata, "/grctlext/Delay", 0);
                m_aDelays.Add(TimeSpan.FromMilliseconds(nDelay > 0 ? nDelay * 10 : 100));

                int nDisposal = getMetadataValue(metadata, "/grctlext/Disposal", 0);
                if (nDisposal == 2)
                {
                    background = render(nWidth, nHeight, composed, new CombinedGeometry(GeometryCombineMode.Exclude, new RectangleGeometry(rcFull), new RectangleGeometry(rcFrame)), null, rcFrame);
                }
                else if (nDisposal != 3)
                {
                    background = composed;
                }
            }
        }

        private static BitmapSource render(int nWidth, int nHeight, BitmapSource background, Geometry backgroundClip, BitmapSource frame, Rect rcFrame)
        {
            DrawingVisual visual = new DrawingVisual();
            using (DrawingContext dc = visual.RenderOpen())
            {
                if (background != null)
                {
                    if (backgroundClip != null)
                    {
                        dc.PushClip(backgroundClip);
                    }
                    dc.DrawImage(background, new Rect(0, 0, nWidth, nHeight));
                    if (backgroundClip != null)
                    {
                        dc.Pop();
                    }
                }
                if (frame != null)
                {
                    dc.DrawImage(frame, rcFrame);
                }
            }
            RenderTargetBitmap bitmap = new RenderTargetBitmap(nWidth, nHeight, 96, 96, PixelFormats.Pbgra32);
            bitmap.Render(visual);
            bitmap.Freeze();
            return bitmap;
        }

        private static BitmapMetadata getMetadata(BitmapFrame frame)
        {
            return frame.Metadata as BitmapMetadata;
        }

        private static BitmapMetadata getMetadata(BitmapDecoder decoder)
        {
            try
            {
                return decoder.Metadata;
            }
            catch (NotSupportedException)
            {
                return null;
            }
        }

        private static int getMetadataValue(BitmapMetadata metadata, string sQuery, int nDefault)
        {
            if (metadata == null || !metadata.ContainsQuery(sQuery))
            {
                return nDefault;
            }
            return Convert.ToInt32(metadata.GetQuery(sQuery));
        }

        #endregion Internal
    }
}
