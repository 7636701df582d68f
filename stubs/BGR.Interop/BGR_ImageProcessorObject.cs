// Plain stand-in of the native image engine's picture object: the cut-out is a per-pixel colour
// distance from the mean border colour with a threshold, and the pictures are plain Bgra32 arrays.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace BGR.Interop.classes
{
    /// <summary>
    /// Keeps the original pixels, the mask, the brush strokes, the change-background state and a
    /// history of results. The work is done at once on the caller's thread; the progress window is
    /// shown around it.
    /// </summary>
    public class BGR_ImageProcessorObject : IDisposable
    {
        #region constants

        // picture ids, as the program's Globals
        private const int PIC_RESULT = 1;
        private const int PIC_MASK_BACKGROUND = 11;
        private const int PIC_MASK_FOREGROUND = 12;
        private const int PIC_USER_MASK = 13;
        private const int PIC_CB_BACKGROUND = 21;
        private const int PIC_CB_OVERLAY = 22;

        // background modes, as the program's Globals.bgMode
        private const int BG_TRANSPARENT = 0;
        private const int BG_BLUR = 1;
        private const int BG_ORIGINAL = 2;
        private const int BG_OWNIMAGE = 3;

        // commands, as the program's MainCommands
        private const ulong CMD_CLIPBOARD = 1UL << 12 | 1UL << 3;
        private const ulong CMD_MIRROR_H = 1UL << 61 | 1UL << 12 | 1UL << 9 | 1UL << 0;
        private const ulong CMD_MIRROR_V = 1UL << 61 | 1UL << 12 | 1UL << 9 | 1UL << 1;
        private const ulong CMD_ROTATE_L = 1UL << 61 | 1UL << 12 | 1UL << 9 | 1UL << 2;
        private const ulong CMD_ROTATE_R = 1UL << 61 | 1UL << 12 | 1UL << 9 | 1UL << 3;
        private const ulong CMD_EDITOR_MASKEDIT = 1UL << 62 | 1UL << 13 | 1UL << 0;

        #endregion constants

        #region variables

        private class CHistoryEntry
        {
            public long m_nId;
            public byte[] m_aPixels;
            public int m_nWidth;
            public int m_nHeight;
            public bool m_bBackgroundChange;
        }

        private Peru.Uri m_Uri;
        private string m_sLoadingError = "";
        private string m_sLoadingErrorId = "";

        private byte[] m_aOriginal;
        private int m_nWidth;
        private int m_nHeight;

        private List<CHistoryEntry> m_aHistory = new List<CHistoryEntry>();
        private long m_nNextId = 0;
        private bool m_bUnsavedChanges = false;
        private int m_nJpegQuality;

        // cut-out: score and mask 0..255 per pixel, strokes 1 add, -1 remove, 0 none
        private byte[] m_aScore;
        private byte[] m_aMask;
        private sbyte[] m_aStrokes;
        private sbyte[] m_aPendingStrokes;
        private Color m_AddColor;
        private Color m_RemoveColor;
        private bool m_bMaskEditActive = false;

        // change background
        private bool m_bChangeBackgroundActive = false;
        private int m_nBGMode = BG_TRANSPARENT;
        private int m_nBlur = 0;
        private int m_nBuiltBlur = -1;
        private byte[] m_aOwnImage;
        private int m_nOwnWidth;
        private int m_nOwnHeight;
        private byte[] m_aBackground;
        private int m_nBackgroundWidth;
        private int m_nBackgroundHeight;
        private byte[] m_aOverlay;
        private int m_nOverlayWidth;
        private int m_nOverlayHeight;
        private Rect m_OriginalOverlayRect;
        private double m_fOverlayX;
        private double m_fOverlayY;
        private double m_fOverlayWidth;
        private double m_fOverlayHeight;
        private int m_nTransparency = 0;

        #endregion variables

        #region construction

        internal BGR_ImageProcessorObject(Peru.Uri uri, byte[] aFile)
        {
            m_Uri = uri;
            m_nJpegQuality = BGRApp.Instance.LoadInt("jpegQuality", 100);
            try
            {
                m_aOriginal = BGRApp.DecodeBgra32(aFile, out m_nWidth, out m_nHeight);
                AddHistory((byte[])m_aOriginal.Clone(), m_nWidth, m_nHeight, false);
                m_bUnsavedChanges = false;
            }
            catch (Exception)
            {
                m_aOriginal = null;
                m_sLoadingError = "Could not load the image. It is possible that the file format is not supported.";
                m_sLoadingErrorId = "BGR.loadImageError";
            }
        }

        public void Dispose()
        {
            m_aOriginal = null;
            m_aHistory.Clear();
            m_aScore = null;
            m_aMask = null;
            m_aStrokes = null;
            m_aPendingStrokes = null;
            m_aOwnImage = null;
            m_aBackground = null;
            m_aOverlay = null;
        }

        public bool IsValid()
        {
            return m_aOriginal != null && m_nWidth > 0 && m_nHeight > 0;
        }

        public Peru.Uri ActualUri()
        {
            return m_Uri;
        }

        public string GetLoadingError()
        {
            return m_sLoadingError;
        }

        public string GetLoadingErrorId()
        {
            return m_sLoadingErrorId;
        }

        /// <summary>
        /// Size of the result; while the change-background editor is active, of its background.
        /// </summary>
        public int GetWidth()
        {
            if (m_bChangeBackgroundActive && m_aBackground != null)
            {
                return m_nBackgroundWidth;
            }
            return m_aHistory.Count > 0 ? Result.m_nWidth : 0;
        }

        public int GetHeight()
        {
            if (m_bChangeBackgroundActive && m_aBackground != null)
            {
                return m_nBackgroundHeight;
            }
            return m_aHistory.Count > 0 ? Result.m_nHeight : 0;
        }

        #endregion construction

        #region pictures

        /// <summary>
        /// Writes nWidth x nHeight Bgra32 pixels of picture nType, scaled when its size differs.
        /// </summary>
        public void PutImageInBuffer(int nType, IntPtr pBuffer, int nLength, int nWidth, int nHeight)
        {
            int nSourceWidth;
            int nSourceHeight;
            byte[] aSource = GetPicture(nType, out nSourceWidth, out nSourceHeight);
            byte[] aPixels = aSource == null ? new byte[nWidth * nHeight * 4] : Scale(aSource, nSourceWidth, nSourceHeight, nWidth, nHeight);
            Marshal.Copy(aPixels, 0, pBuffer, Math.Min(nLength, aPixels.Length));
        }

        private byte[] GetPicture(int nType, out int nWidth, out int nHeight)
        {
            nWidth = m_nWidth;
            nHeight = m_nHeight;
            if (!IsValid())
            {
                return null;
            }
            switch (nType)
            {
                case PIC_RESULT:
                    return GetResultPixels(out nWidth, out nHeight);

                case PIC_MASK_BACKGROUND:
                    return m_aOriginal;

                case PIC_MASK_FOREGROUND:
                    return GetCutout();

                case PIC_USER_MASK:
                    {
                        byte[] aPixels = new byte[m_nWidth * m_nHeight * 4];
                        for (int i = 0; i < m_nWidth * m_nHeight; i++)
                        {
                            int nStroke = m_aPendingStrokes != null && m_aPendingStrokes[i] != 0 ? m_aPendingStrokes[i] : (m_aStrokes != null ? m_aStrokes[i] : 0);
                            if (nStroke != 0)
                            {
                                Color color = nStroke > 0 ? m_AddColor : m_RemoveColor;
                                aPixels[i * 4] = color.B;
                                aPixels[i * 4 + 1] = color.G;
                                aPixels[i * 4 + 2] = color.R;
                                aPixels[i * 4 + 3] = color.A;
                            }
                        }
                        return aPixels;
                    }

                case PIC_CB_BACKGROUND:
                    nWidth = m_nBackgroundWidth;
                    nHeight = m_nBackgroundHeight;
                    return m_aBackground;

                case PIC_CB_OVERLAY:
                    {
                        if (m_aOverlay == null)
                        {
                            return null;
                        }
                        nWidth = m_nOverlayWidth;
                        nHeight = m_nOverlayHeight;
                        byte[] aPixels = (byte[])m_aOverlay.Clone();
                        for (int i = 3; i < aPixels.Length; i += 4)
                        {
                            aPixels[i] = (byte)(aPixels[i] * (100 - m_nTransparency) / 100);
                        }
                        return aPixels;
                    }
            }
            return null;
        }

        private CHistoryEntry Result
        {
            get { return m_aHistory[m_aHistory.Count - 1]; }
        }

        /// <summary>
        /// The last result; while the mask editor is active, the live cut-out, and while the
        /// change-background editor is active, the live composition.
        /// </summary>
        private byte[] GetResultPixels(out int nWidth, out int nHeight)
        {
            if (m_bMaskEditActive)
            {
                nWidth = m_nWidth;
                nHeight = m_nHeight;
                return GetCutout();
            }
            if (m_bChangeBackgroundActive && m_aBackground != null)
            {
                return Compose(out nWidth, out nHeight);
            }
            nWidth = Result.m_nWidth;
            nHeight = Result.m_nHeight;
            return Result.m_aPixels;
        }

        /// <summary>
        /// Nearest-neighbour scaling of Bgra32 pixels.
        /// </summary>
        private static byte[] Scale(byte[] aSource, int nSourceWidth, int nSourceHeight, int nWidth, int nHeight)
        {
            if (nWidth == nSourceWidth && nHeight == nSourceHeight)
            {
                return aSource;
            }
            byte[] aPixels = new byte[Math.Max(0, nWidth * nHeight * 4)];
            for (int y = 0; y < nHeight; y++)
            {
                int nSourceY = Math.Min(nSourceHeight - 1, (int)((y + 0.5) * nSourceHeight / nHeight));
                for (int x = 0; x < nWidth; x++)
                {
                    int nSourceX = Math.Min(nSourceWidth - 1, (int)((x + 0.5) * nSourceWidth / nWidth));
                    Buffer.BlockCopy(aSource, (nSourceY * nSourceWidth + nSourceX) * 4, aPixels, (y * nWidth + x) * 4, 4);
                }
            }
            return aPixels;
        }

        #endregion pictures

        #region object detection

        public void ObjectDetection_Init(Color addColor, Color removeColor)
        {
            m_AddColor = addColor;
            m_RemoveColor = removeColor;
            m_aPendingStrokes = null;
            m_bMaskEditActive = true;
        }

        /// <summary>
        /// Scores each pixel 0..255 by its colour distance from the mean border colour, measured
        /// against the border's own spread.
        /// </summary>
        public int ObjectDetection_DoCutoutStep1Threaded(IProgressWindow window)
        {
            if (!IsValid())
            {
                return -1;
            }
            window.ShowProgress(true);
            try
            {
                int nBorderCount = 0;
                double[] aMean = new double[3];
                for (int pass = 0; pass < 2; pass++)
                {
                    double fDistanceSum = 0;
                    for (int y = 0; y < m_nHeight; y++)
                    {
                        for (int x = 0; x < m_nWidth; x++)
                        {
                            if (x != 0 && y != 0 && x != m_nWidth - 1 && y != m_nHeight - 1)
                            {
                                continue;
                            }
                            int i = (y * m_nWidth + x) * 4;
                            if (pass == 0)
                            {
                                aMean[0] += m_aOriginal[i];
                                aMean[1] += m_aOriginal[i + 1];
                                aMean[2] += m_aOriginal[i + 2];
                                nBorderCount++;
                            }
                            else
                            {
                                fDistanceSum += ColorDistance(i, aMean);
                            }
                        }
                    }
                    if (pass == 0)
                    {
                        for (int c = 0; c < 3; c++)
                        {
                            aMean[c] /= nBorderCount;
                        }
                    }
                    else
                    {
                        // a pixel three times as far as the mean border pixel scores about 200
                        double fScale = Math.Max(8.0, 2.0 * fDistanceSum / nBorderCount);
                        m_aScore = new byte[m_nWidth * m_nHeight];
                        for (int n = 0; n < m_aScore.Length; n++)
                        {
                            m_aScore[n] = (byte)(255.0 * (1.0 - Math.Exp(-ColorDistance(n * 4, aMean) / fScale)));
                        }
                    }
                }
                return 0;
            }
            finally
            {
                window.ShowProgress(false);
            }
        }

        private double ColorDistance(int i, double[] aMean)
        {
            double fB = m_aOriginal[i] - aMean[0];
            double fG = m_aOriginal[i + 1] - aMean[1];
            double fR = m_aOriginal[i + 2] - aMean[2];
            return Math.Sqrt(fB * fB + fG * fG + fR * fR);
        }

        /// <summary>
        /// The mask is foreground where the score reaches nThreshold, then the committed strokes
        /// are applied. The erode and detail radii have no use in this plain cut-out.
        /// </summary>
        public int ObjectDetection_DoCutoutStep2Threaded(IProgressWindow window, int nMaskErodeRadius, int nThreshold, int nMaxMaskErodeRadius, int nDetailInAdditionalImageRadius)
        {
            if (m_aScore == null)
            {
                return -1;
            }
            window.ShowProgress(true);
            m_aMask = new byte[m_aScore.Length];
            for (int i = 0; i < m_aMask.Length; i++)
            {
                int nStroke = m_aStrokes != null ? m_aStrokes[i] : 0;
                bool bForeground = nStroke != 0 ? nStroke > 0 : m_aScore[i] >= nThreshold;
                m_aMask[i] = (byte)(bForeground ? 255 : 0);
            }
            window.ShowProgress(false);
            return 0;
        }

        /// <summary>
        /// Paints a pending disc of radius nWidth around (fX, fY); nMode 1 adds, -1 removes.
        /// </summary>
        public void Objectdetection_AddUserMaskShape(int nMode, double fX, double fY, int nWidth)
        {
            if (!IsValid() || nMode == 0)
            {
                return;
            }
            if (m_aPendingStrokes == null)
            {
                m_aPendingStrokes = new sbyte[m_nWidth * m_nHeight];
            }
            int nTop = Math.Max(0, (int)(fY - nWidth));
            int nBottom = Math.Min(m_nHeight - 1, (int)(fY + nWidth));
            int nLeft = Math.Max(0, (int)(fX - nWidth));
            int nRight = Math.Min(m_nWidth - 1, (int)(fX + nWidth));
            for (int y = nTop; y <= nBottom; y++)
            {
                for (int x = nLeft; x <= nRight; x++)
                {
                    double fDX = x + 0.5 - fX;
                    double fDY = y + 0.5 - fY;
                    if (fDX * fDX + fDY * fDY <= (double)nWidth * nWidth)
                    {
                        m_aPendingStrokes[y * m_nWidth + x] = (sbyte)Math.Sign(nMode);
                    }
                }
            }
        }

        /// <summary>
        /// Drops the pending strokes with bBreak, else commits them.
        /// </summary>
        public void Objectdetection_FinishUserMaskEditThreaded(IProgressWindow window, bool bBreak)
        {
            if (!bBreak && m_aPendingStrokes != null)
            {
                if (m_aStrokes == null)
                {
                    m_aStrokes = new sbyte[m_aPendingStrokes.Length];
                }
                for (int i = 0; i < m_aStrokes.Length; i++)
                {
                    if (m_aPendingStrokes[i] != 0)
                    {
                        m_aStrokes[i] = m_aPendingStrokes[i];
                    }
                }
            }
            m_aPendingStrokes = null;
        }

        public void ObjectDetection_Reset()
        {
            m_aStrokes = null;
            m_aPendingStrokes = null;
        }

        /// <summary>
        /// Ends mask editing; without bBreak the cut-out (original with the mask as alpha) becomes
        /// the result.
        /// </summary>
        public void ObjectDetection_EndInitThreaded(IProgressWindow window, bool bBreak)
        {
            m_aPendingStrokes = null;
            m_bMaskEditActive = false;
            if (bBreak || !IsValid())
            {
                return;
            }
            window.ShowProgress(true);
            AddHistory(GetCutout(), m_nWidth, m_nHeight, false);
            window.ShowProgress(false);
        }

        private byte[] GetCutout()
        {
            byte[] aPixels = (byte[])m_aOriginal.Clone();
            if (m_aMask != null)
            {
                for (int i = 0; i < m_aMask.Length; i++)
                {
                    aPixels[i * 4 + 3] = (byte)(aPixels[i * 4 + 3] * m_aMask[i] / 255);
                }
            }
            return aPixels;
        }

        #endregion object detection

        #region change background

        /// <summary>
        /// The overlay is the cut-out cropped to the mask's bounding box (the whole picture when
        /// the mask is empty), placed where it was cut from.
        /// </summary>
        public void ChangeBackground_InitThreaded(IProgressWindow window)
        {
            if (!IsValid())
            {
                return;
            }
            window.ShowProgress(true);
            int nLeft = m_nWidth;
            int nTop = m_nHeight;
            int nRight = -1;
            int nBottom = -1;
            for (int y = 0; y < m_nHeight; y++)
            {
                for (int x = 0; x < m_nWidth; x++)
                {
                    if (m_aMask == null || m_aMask[y * m_nWidth + x] != 0)
                    {
                        nLeft = Math.Min(nLeft, x);
                        nRight = Math.Max(nRight, x);
                        nTop = Math.Min(nTop, y);
                        nBottom = Math.Max(nBottom, y);
                    }
                }
            }
            if (nRight < 0)
            {
                nLeft = 0;
                nTop = 0;
                nRight = m_nWidth - 1;
                nBottom = m_nHeight - 1;
            }

            byte[] aCutout = GetCutout();
            m_nOverlayWidth = nRight - nLeft + 1;
            m_nOverlayHeight = nBottom - nTop + 1;
            m_aOverlay = new byte[m_nOverlayWidth * m_nOverlayHeight * 4];
            for (int y = 0; y < m_nOverlayHeight; y++)
            {
                Buffer.BlockCopy(aCutout, ((nTop + y) * m_nWidth + nLeft) * 4, m_aOverlay, y * m_nOverlayWidth * 4, m_nOverlayWidth * 4);
            }
            m_OriginalOverlayRect = new Rect(nLeft, nTop, m_nOverlayWidth, m_nOverlayHeight);
            m_fOverlayX = nLeft;
            m_fOverlayY = nTop;
            m_fOverlayWidth = m_nOverlayWidth;
            m_fOverlayHeight = m_nOverlayHeight;
            m_nTransparency = 0;
            m_nBGMode = BG_TRANSPARENT;
            m_aOwnImage = null;
            BuildBackground();
            m_bChangeBackgroundActive = true;
            window.ShowProgress(false);
        }

        public Rect ChangeBackground_GetOriginalOverlayRect()
        {
            return m_OriginalOverlayRect;
        }

        public Size ChangeBackground_GetOverlayImageSize()
        {
            return new Size(m_fOverlayWidth, m_fOverlayHeight);
        }

        /// <summary>
        /// nMode as Globals.bgMode; the own image is loaded from uri. Negative when it can't be
        /// loaded.
        /// </summary>
        public int ChangeBackground_SetBackgroundModeAndImageThreaded(IProgressWindow window, int nMode, Peru.Uri uri)
        {
            if (m_aOverlay == null || nMode < BG_TRANSPARENT || nMode > BG_OWNIMAGE)
            {
                return -1;
            }
            window.ShowProgress(true);
            try
            {
                if (nMode == BG_OWNIMAGE)
                {
                    try
                    {
                        m_aOwnImage = BGRApp.DecodeBgra32(File.ReadAllBytes(uri.LocalPath), out m_nOwnWidth, out m_nOwnHeight);
                    }
                    catch (Exception)
                    {
                        return -1;
                    }
                }
                else if (nMode == BG_TRANSPARENT)
                {
                    // a transparent background is the overlay's own rectangle
                    m_fOverlayWidth = m_OriginalOverlayRect.Width;
                    m_fOverlayHeight = m_OriginalOverlayRect.Height;
                }
                m_nBGMode = nMode;
                BuildBackground();
                return 0;
            }
            finally
            {
                window.ShowProgress(false);
            }
        }

        /// <summary>
        /// Places the overlay at (fX, fY) with size fWidth x fHeight, fitted into the original
        /// aspect when bKeepAspect; the size used is written back.
        /// </summary>
        public int ChangeBackground_UpdateOverlayImage(int nTransparency, double fX, double fY, double fWidth, double fHeight, bool bKeepAspect, ref double fOutWidth, ref double fOutHeight)
        {
            if (m_aOverlay == null || fWidth <= 0 || fHeight <= 0)
            {
                return -1;
            }
            if (bKeepAspect)
            {
                double fAspect = m_OriginalOverlayRect.Width / m_OriginalOverlayRect.Height;
                if (fWidth / fHeight < fAspect)
                {
                    fHeight = fWidth / fAspect;
                }
                else
                {
                    fWidth = fHeight * fAspect;
                }
            }
            m_nTransparency = Math.Max(0, Math.Min(100, nTransparency));
            m_fOverlayX = fX;
            m_fOverlayY = fY;
            m_fOverlayWidth = fWidth;
            m_fOverlayHeight = fHeight;
            fOutWidth = fWidth;
            fOutHeight = fHeight;
            return 0;
        }

        /// <summary>
        /// Rebuilds the background with blur radius nBlur; 1 when it changed, else 0.
        /// </summary>
        public int ChangeBackground_UpdateBGImageThreaded(IProgressWindow window, int nBlur)
        {
            m_nBlur = Math.Max(0, nBlur);
            if (m_nBGMode != BG_BLUR || m_nBlur == m_nBuiltBlur)
            {
                return 0;
            }
            window.ShowProgress(true);
            BuildBackground();
            window.ShowProgress(false);
            return 1;
        }

        public void ChangeBackground_MoveOverlayImage(double fX, double fY)
        {
            m_fOverlayX = fX;
            m_fOverlayY = fY;
        }

        /// <summary>
        /// Mirrors the overlay (answers 0) or turns it by 90 degrees (answers 90); negative for
        /// other commands.
        /// </summary>
        public int ChangeBackground_HandleDirectCommandThreaded(IProgressWindow window, ulong nCommand)
        {
            if (m_aOverlay == null)
            {
                return -1;
            }
            bool bRotate = nCommand == CMD_ROTATE_L || nCommand == CMD_ROTATE_R;
            if (!bRotate && nCommand != CMD_MIRROR_H && nCommand != CMD_MIRROR_V)
            {
                return -1;
            }
            window.ShowProgress(true);
            int nNewWidth = bRotate ? m_nOverlayHeight : m_nOverlayWidth;
            int nNewHeight = bRotate ? m_nOverlayWidth : m_nOverlayHeight;
            byte[] aPixels = new byte[m_aOverlay.Length];
            for (int y = 0; y < m_nOverlayHeight; y++)
            {
                for (int x = 0; x < m_nOverlayWidth; x++)
                {
                    int nX = x;
                    int nY = y;
                    if (nCommand == CMD_MIRROR_H)
                    {
                        nX = m_nOverlayWidth - 1 - x;
                    }
                    else if (nCommand == CMD_MIRROR_V)
                    {
                        nY = m_nOverlayHeight - 1 - y;
                    }
                    else if (nCommand == CMD_ROTATE_R)
                    {
                        nX = m_nOverlayHeight - 1 - y;
                        nY = x;
                    }
                    else
                    {
                        nX = y;
                        nY = m_nOverlayWidth - 1 - x;
                    }
                    Buffer.BlockCopy(m_aOverlay, (y * m_nOverlayWidth + x) * 4, aPixels, (nY * nNewWidth + nX) * 4, 4);
                }
            }
            m_aOverlay = aPixels;
            m_nOverlayWidth = nNewWidth;
            m_nOverlayHeight = nNewHeight;
            if (bRotate)
            {
                m_OriginalOverlayRect = new Rect(m_OriginalOverlayRect.X, m_OriginalOverlayRect.Y, m_OriginalOverlayRect.Height, m_OriginalOverlayRect.Width);
                double fTemp = m_fOverlayWidth;
                m_fOverlayWidth = m_fOverlayHeight;
                m_fOverlayHeight = fTemp;
                if (m_nBGMode == BG_TRANSPARENT)
                {
                    BuildBackground();
                }
            }
            window.ShowProgress(false);
            return bRotate ? 90 : 0;
        }

        /// <summary>
        /// Without bBreak the composition with the overlay at (fX, fY) becomes the result; with it
        /// the result stays as it was before the editor.
        /// </summary>
        public void ChangeBackground_EndInitThreaded(IProgressWindow window, bool bBreak, double fX, double fY)
        {
            if (!m_bChangeBackgroundActive)
            {
                return;
            }
            if (!bBreak && m_aBackground != null)
            {
                window.ShowProgress(true);
                m_fOverlayX = fX;
                m_fOverlayY = fY;
                int nWidth;
                int nHeight;
                byte[] aPixels = Compose(out nWidth, out nHeight);
                AddHistory(aPixels, nWidth, nHeight, true);
                window.ShowProgress(false);
            }
            m_bChangeBackgroundActive = false;
            m_aBackground = null;
            m_aOverlay = null;
            m_aOwnImage = null;
        }

        private void BuildBackground()
        {
            switch (m_nBGMode)
            {
                case BG_TRANSPARENT:
                    m_nBackgroundWidth = Math.Max(1, (int)Math.Round(m_OriginalOverlayRect.Width));
                    m_nBackgroundHeight = Math.Max(1, (int)Math.Round(m_OriginalOverlayRect.Height));
                    m_aBackground = new byte[m_nBackgroundWidth * m_nBackgroundHeight * 4];
                    break;
                case BG_OWNIMAGE:
                    m_nBackgroundWidth = m_nOwnWidth;
                    m_nBackgroundHeight = m_nOwnHeight;
                    m_aBackground = m_aOwnImage;
                    break;
                default:
                    m_nBackgroundWidth = m_nWidth;
                    m_nBackgroundHeight = m_nHeight;
                    m_aBackground = m_nBGMode == BG_BLUR ? BoxBlur(m_aOriginal, m_nWidth, m_nHeight, m_nBlur) : m_aOriginal;
                    break;
            }
            m_nBuiltBlur = m_nBGMode == BG_BLUR ? m_nBlur : -1;
        }

        /// <summary>
        /// A box blur of radius nRadius, done as a horizontal and a vertical pass.
        /// </summary>
        private static byte[] BoxBlur(byte[] aSource, int nWidth, int nHeight, int nRadius)
        {
            byte[] aPixels = aSource;
            for (int pass = 0; pass < 2; pass++)
            {
                int nLength = pass == 0 ? nWidth : nHeight;
                int nLines = pass == 0 ? nHeight : nWidth;
                int nStep = pass == 0 ? 4 : nWidth * 4;
                int nLineStep = pass == 0 ? nWidth * 4 : 4;
                byte[] aOut = new byte[aPixels.Length];
                for (int line = 0; line < nLines; line++)
                {
                    int nStart = line * nLineStep;
                    for (int c = 0; c < 4; c++)
                    {
                        int nSum = 0;
                        int nCount = 0;
                        for (int k = 0; k <= Math.Min(nRadius, nLength - 1); k++)
                        {
                            nSum += aPixels[nStart + k * nStep + c];
                            nCount++;
                        }
                        for (int k = 0; k < nLength; k++)
                        {
                            aOut[nStart + k * nStep + c] = (byte)(nSum / nCount);
                            if (k + nRadius + 1 < nLength)
                            {
                                nSum += aPixels[nStart + (k + nRadius + 1) * nStep + c];
                                nCount++;
                            }
                            if (k - nRadius >= 0)
                            {
                                nSum -= aPixels[nStart + (k - nRadius) * nStep + c];
                                nCount--;
                            }
                        }
                    }
                }
                aPixels = aOut;
            }
            return aPixels;
        }

        /// <summary>
        /// The background with the overlay drawn over it at its place, size and transparency.
        /// </summary>
        private byte[] Compose(out int nWidth, out int nHeight)
        {
            nWidth = m_nBackgroundWidth;
            nHeight = m_nBackgroundHeight;
            byte[] aPixels = (byte[])m_aBackground.Clone();
            int nOverlayWidth = (int)Math.Round(m_fOverlayWidth);
            int nOverlayHeight = (int)Math.Round(m_fOverlayHeight);
            if (m_aOverlay == null || nOverlayWidth <= 0 || nOverlayHeight <= 0)
            {
                return aPixels;
            }
            byte[] aOverlay = Scale(m_aOverlay, m_nOverlayWidth, m_nOverlayHeight, nOverlayWidth, nOverlayHeight);
            int nLeft = (int)Math.Round(m_fOverlayX);
            int nTop = (int)Math.Round(m_fOverlayY);
            double fOpacity = (100 - m_nTransparency) / 100.0;
            for (int y = Math.Max(0, nTop); y < Math.Min(nHeight, nTop + nOverlayHeight); y++)
            {
                for (int x = Math.Max(0, nLeft); x < Math.Min(nWidth, nLeft + nOverlayWidth); x++)
                {
                    int nSource = ((y - nTop) * nOverlayWidth + (x - nLeft)) * 4;
                    int nDest = (y * nWidth + x) * 4;
                    double fSourceAlpha = aOverlay[nSource + 3] / 255.0 * fOpacity;
                    double fDestAlpha = aPixels[nDest + 3] / 255.0 * (1 - fSourceAlpha);
                    double fAlpha = fSourceAlpha + fDestAlpha;
                    if (fAlpha <= 0)
                    {
                        continue;
                    }
                    for (int c = 0; c < 3; c++)
                    {
                        aPixels[nDest + c] = (byte)Math.Round((aOverlay[nSource + c] * fSourceAlpha + aPixels[nDest + c] * fDestAlpha) / fAlpha);
                    }
                    aPixels[nDest + 3] = (byte)Math.Round(fAlpha * 255);
                }
            }
            return aPixels;
        }

        #endregion change background

        #region history

        private void AddHistory(byte[] aPixels, int nWidth, int nHeight, bool bBackgroundChange)
        {
            m_aHistory.Add(new CHistoryEntry { m_nId = m_nNextId++, m_aPixels = aPixels, m_nWidth = nWidth, m_nHeight = nHeight, m_bBackgroundChange = bBackgroundChange });
            m_bUnsavedChanges = true;
        }

        /// <summary>
        /// For editor_maskedit the id of the background change the result holds (the one the
        /// active change-background editor would make), else -1.
        /// </summary>
        public long HasAlreadyEffect(ulong nCommand)
        {
            if (nCommand != CMD_EDITOR_MASKEDIT || m_aHistory.Count == 0)
            {
                return -1;
            }
            if (m_bChangeBackgroundActive)
            {
                return m_nNextId;
            }
            return Result.m_bBackgroundChange ? Result.m_nId : -1;
        }

        /// <summary>
        /// For editor_maskedit after a background change, the id of the result before it; else -1.
        /// </summary>
        public long CommandNeedsUndo(ulong nCommand)
        {
            if (nCommand != CMD_EDITOR_MASKEDIT || m_aHistory.Count == 0 || !Result.m_bBackgroundChange)
            {
                return -1;
            }
            for (int i = m_aHistory.Count - 1; i >= 0; i--)
            {
                if (!m_aHistory[i].m_bBackgroundChange)
                {
                    return m_aHistory[i].m_nId;
                }
            }
            return -1;
        }

        public void RevertHistoryToId(long nId)
        {
            int nIndex = m_aHistory.FindIndex(entry => entry.m_nId == nId);
            if (nIndex >= 0 && nIndex < m_aHistory.Count - 1)
            {
                m_aHistory.RemoveRange(nIndex + 1, m_aHistory.Count - nIndex - 1);
                m_bUnsavedChanges = true;
            }
        }

        /// <summary>
        /// The live composition of the change-background editor counts as a new result.
        /// </summary>
        public bool HasUnsavedChanges()
        {
            return m_bUnsavedChanges || m_bChangeBackgroundActive;
        }

        #endregion history

        #region export and commands

        public string GetSupportedFileExtensionsSave()
        {
            return "PNG image (*.png)|*.png|JPEG image (*.jpg)|*.jpg;*.jpeg";
        }

        public void UpdateParams(int nJpegQuality)
        {
            m_nJpegQuality = nJpegQuality;
        }

        /// <summary>
        /// Writes the result as PNG (with transparency) or as JPEG (on white, at the quality) by
        /// the file's extension, bForPNG deciding for other extensions. nResult 0 on success.
        /// </summary>
        public void ExportAsDependenceThreaded(IProgressWindow window, bool bForPNG, Peru.Uri uri, ref int nResult)
        {
            window.ShowProgress(true);
            try
            {
                string sExtension = Path.GetExtension(uri.LocalPath).ToLowerInvariant();
                bool bPNG = sExtension == ".png" || (bForPNG && sExtension != ".jpg" && sExtension != ".jpeg");
                BitmapEncoder encoder;
                if (bPNG)
                {
                    encoder = new PngBitmapEncoder();
                    encoder.Frames.Add(BitmapFrame.Create(GetResultBitmap(false)));
                }
                else
                {
                    encoder = new JpegBitmapEncoder { QualityLevel = Math.Max(1, Math.Min(100, m_nJpegQuality)) };
                    encoder.Frames.Add(BitmapFrame.Create(GetResultBitmap(true)));
                }
                using (FileStream stream = new FileStream(uri.LocalPath, FileMode.Create, FileAccess.Write))
                {
                    encoder.Save(stream);
                }
                m_bUnsavedChanges = false;
                nResult = 0;
            }
            catch (Exception)
            {
                nResult = -1;
            }
            finally
            {
                window.ShowProgress(false);
            }
        }

        /// <summary>
        /// The result as a bitmap, with bOnWhite laid on white without transparency.
        /// </summary>
        private BitmapSource GetResultBitmap(bool bOnWhite)
        {
            int nWidth;
            int nHeight;
            byte[] aPixels = (byte[])GetResultPixels(out nWidth, out nHeight).Clone();
            if (bOnWhite)
            {
                for (int i = 0; i < aPixels.Length; i += 4)
                {
                    int nAlpha = aPixels[i + 3];
                    for (int c = 0; c < 3; c++)
                    {
                        aPixels[i + c] = (byte)((aPixels[i + c] * nAlpha + 255 * (255 - nAlpha)) / 255);
                    }
                    aPixels[i + 3] = 255;
                }
            }
            return BitmapSource.Create(nWidth, nHeight, 96, 96, bOnWhite ? PixelFormats.Bgr32 : PixelFormats.Bgra32, null, aPixels, nWidth * 4);
        }

        /// <summary>
        /// clipboard puts the result on the clipboard (0, negative on failure).
        /// </summary>
        public int DoCommandWithWindowHandle(ulong nCommand, Window window)
        {
            if (nCommand != CMD_CLIPBOARD)
            {
                return 0;
            }
            try
            {
                Clipboard.SetImage(GetResultBitmap(false));
                return 0;
            }
            catch (Exception)
            {
                return -1;
            }
        }

        /// <summary>
        /// The stand-in has nothing to do for the other commands.
        /// </summary>
        public int DoCommand(ulong nCommand)
        {
            return 0;
        }

        #endregion export and commands
    }
}
