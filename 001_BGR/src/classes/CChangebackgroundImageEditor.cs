/*
 * Lets the user replace the photo's background behind the cut-out foreground and place that
 * foreground with drag handles. Background mode, image path, opacity and blur go to the picture
 * view's image processor. Nine handles are kept in m_aEditMarks: four corners, four edge midpoints
 * and one centre. UpdateEditMarks rebuilds them from the top-left and bottom-right corners, and
 * OnRender stretches m_ForegroundImage between marks 0 and 7. Mouse input runs through a small
 * state machine: hovering picks a handle, pressing copies every handle into m_aLastMarkPoints,
 * moving scales or moves from that copy, and releasing sends the new position or size back to the
 * processor. Init must run before the mouse handlers, because it fills the handle table and marker
 * images they index.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Peru;
using BGR.Interop.classes;
using System.Collections.Generic;
using Common.Logging;
using Common.Logging.Interfaces;
using System.Linq;
using BGR.classes.utils;
using BGR.BaseClasses;

namespace BGR.classes
{
    /// <summary>
    /// Handle positions share one coordinate space with mouse positions read from m_InputElement
    /// and are clamped to 0..getImageWidth() and 0..getImageHeight(); only marker sizes and hit
    /// radii are multiplied by getScaleFactor().
    /// </summary>
    public class CChangebackgroundImageEditor : CBaseImageEditor, ILiveChangebackgroundActionHandler
    {
        private static readonly ILog log = Common.Logging.Classes.LogfileManager.Instance.GetCurrentClassLogger();

        /// <summary>
        /// One drag handle: its position, which axes a drag scales (1 means scaled), a cursor code
        /// read by OnMouseMove, whether it is hidden while the aspect ratio is kept, its edit mode,
        /// and m_nBasePt, the index of the opposite handle that stays fixed while this one scales.
        /// </summary>
        private struct editMarks
        {
            public Point pt;
            public Vector m_scaleDirection;
            public int cursor;
            public bool m_bOnlyForFreeEdit;
            public editModes m_EditMode;
            public int m_nBasePt;

            public editMarks(double x, double y, int nCursor, bool bOnlyForFreeEdit, editModes nEditMode, int nBasePt, Vector scaleDirection)
            {
                pt = new Point(x, y);
                cursor = nCursor;
                m_bOnlyForFreeEdit = bOnlyForFreeEdit;
                m_EditMode = nEditMode;
                m_nBasePt = nBasePt;
                m_scaleDirection = scaleDirection;
            }
        }

        /// <summary>
        /// em_all marks the four corners, em_LeftRight and em_UpDown the edge midpoints that scale
        /// along one axis, em_Move the centre handle that moves the whole rectangle.
        /// </summary>
        private enum editModes { em_all, em_LeftRight, em_UpDown, em_Move }

        /// <summary>
        /// ar_image keeps the width/height ratio of the original overlay rect; ar_none leaves the
        /// rectangle free.
        /// </summary>
        private enum aspectRatio { ar_none, ar_image }

        /// <summary>
        /// stRectangleReady is the idle state with hover detection, stCorrectRectangle a resize
        /// drag and stMoveRectangle a move drag; entering stNothing sets mark 0's X to -1, which
        /// UpdatePts treats as no position.
        /// </summary>
        private enum editStates { stNothing, stRectangleReady, stCorrectRectangle, stMoveRectangle }

        /// <summary>
        /// Indices 0..7 run row by row over corners and edge midpoints (0 top-left, 7 bottom-right)
        /// and 8 is the centre, so loops that stop at count - 1 skip the centre.
        /// </summary>
        private const int m_nEditMarkCount = 9;

        Globals.bgMode m_BGMode;

        private editStates m_ActualState;
        private aspectRatio m_nAspectRatioMode;
        /// <summary>
        /// Elements are structs, so writes such as m_aEditMarks[i].pt.X change the array element in
        /// place.
        /// </summary>
        private editMarks[] m_aEditMarks = new editMarks[m_nEditMarkCount];
        /// <summary>
        /// Handle positions captured when a drag starts; every drag step is computed from these,
        /// not from the previous step. A negative X in element 0 means no capture is held.
        /// </summary>
        private Point[] m_aLastMarkPoints = new Point[m_nEditMarkCount];
        private Point m_MouseDownPoint;
        private Point m_MouseMovePoint;
        /// <summary>
        /// Six marker drawings loaded by Init in a fixed order; OnRender picks them by index (0/1
        /// handle, 4/5 centre, odd = hovered).
        /// </summary>
        private List<ImageDrawing> m_MouseMarkers = new List<ImageDrawing>();
        /// <summary>
        /// Set when the edit rectangle is less than one unit wide or high.
        /// </summary>
        private bool m_bClippingZero;
        private editModes m_nEditMode;
        /// <summary>
        /// Compared with the incoming path in UpdatebackgroundAction to decide whether the
        /// background has to be reloaded.
        /// </summary>
        private string m_sActualBackgroundImagePath = "";
        /// <summary>
        /// Index of the hovered or grabbed handle, or -1 when the cursor is over none.
        /// </summary>
        private int m_nMouseItem;
        private BitmapSource m_ForegroundImage;
        /// <summary>
        /// Size the foreground is rendered at; ChangeBackground_UpdateOverlayImage may rewrite both
        /// values through its ref parameters.
        /// </summary>
        private double m_fEditedOverlayWidth;
        private double m_fEditedOverlayHeight;
        /// <summary>
        /// Last opacity and blur passed in, kept so a mouse-up resize can repeat the update with
        /// the same settings.
        /// </summary>
        private int m_nActualOpacity;
        private int m_nActualBlurFactor;

        public CChangebackgroundImageEditor(IPictureView pictureView, IInputElement inputElement) : base(pictureView, inputElement)
        {
            m_nActualOpacity = 0;
            m_nActualBlurFactor = 0;
            m_bClippingZero = false;
            m_BGMode = Globals.bgMode.Transparent;
        }
        public override string GetHelpTopic()
        {
            return Globals.HelpIDChangeBackgroundImage;
        }

        /// <summary>
        /// Only a positive rotation other than 180 swaps the edited size: 90 turns 300 x 200 into
        /// 200 x 300, while 0 and 180 leave it as it is.
        /// </summary>
        private void CorrectOverlayEditValues(int nRotation)
        {
            if (nRotation > 0 && nRotation != 180)
            {
                double fTemp = m_fEditedOverlayWidth;
                m_fEditedOverlayWidth = m_fEditedOverlayHeight;
                m_fEditedOverlayHeight = fTemp;
            }
        }

        /// <summary>
        /// Falls back to the processor's current overlay size after a failed step and rebuilds the
        /// handles around mark 0.
        /// </summary>
        private void ResetEditvalues()
        {
            Size overlaySize = m_PictureView.ImageProcessorObject().ChangeBackground_GetOverlayImageSize();
            m_fEditedOverlayWidth = overlaySize.Width;
            m_fEditedOverlayHeight = overlaySize.Height;
            UpdatePts();
        }

        /// <summary>
        /// Used as the target ratio when the aspect ratio is kept; an original rect of 400 x 300
        /// gives 1.333.
        /// </summary>
        private double GetOriginalOverlayAspect()
        {
            Rect originalPlane = m_PictureView.ImageProcessorObject().ChangeBackground_GetOriginalOverlayRect();
            return originalPlane.Width / originalPlane.Height;
        }

        public override bool HandleCommand(MainCommands command)
        {
            // The processor returns a negative value on failure, otherwise a rotation in degrees
            // that decides whether the edited width and height swap.
            int nRotation = m_PictureView.ImageProcessorObject().ChangeBackground_HandleDirectCommandThreaded(MainWindow.Instance, (UInt64)command);
            // On failure the foreground is dropped and the handles are rebuilt from the
            // processor's overlay size, so the view no longer shows a stale overlay.
            if (nRotation < 0)
            {
                m_ForegroundImage = null;
                ResetEditvalues();
                UpdatePicture();
                MainWindow.Instance.HandleUpdateEnableControls();
                return false;
            }
            // The swap has to come before UpdatePts, which builds the handle rectangle from the
            // edited width and height.
            CorrectOverlayEditValues(nRotation);
            m_PictureView.doUpdateImagesAndSize(Globals.PictureIdChangeBackgroundBG);
            UpdatePts();
            if (Math.Abs(m_fEditedOverlayWidth) > 1e-05)
            {
                OnChangeAspectRatioMode(m_nAspectRatioMode == aspectRatio.ar_image); //  nothing changed, only the overlay image was changed
            }

            // Creates a new foreground source from the processor's overlay image at the edited
            // size, rounded to whole pixels.
            m_ForegroundImage = new ImageProcessorBitmapSource(m_PictureView.ImageProcessorObject(), Globals.PictureIdChangeBackgroundFG, common.roundToInt(m_fEditedOverlayWidth), common.roundToInt(m_fEditedOverlayHeight));
            UpdatePicture();

            // Forces a full collection and waits for finalizers once the previous foreground
            // source is no longer referenced.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            MainWindow.Instance.HandleUpdateEnableControls();

            return true;
        }

        public override void ExecuteShortCut(string sCommand)
        {
            switch (sCommand)
            {
                case "F1":
                    MainWindow.Instance.ShowHelpAutomatic();
                    break;
                case "Right":
                    // Arrow keys shift the whole rectangle by one unit, as a short drag of the
                    // centre handle does, and push it back inside the picture.
                    MoveEditMarkByKey(new Vector(1, 0));
                    break;
                case "Left":
                    MoveEditMarkByKey(new Vector(-1, 0));
                    break;
                case "Up":
                    MoveEditMarkByKey(new Vector(0, -1));
                    break;
                case "Down":
                    MoveEditMarkByKey(new Vector(0, 1));
                    break;
            }
        }

        /// <summary>
        /// Captures the current handles, moves them by the offset, releases the capture and tells
        /// the processor the new place, as a finished move does.
        /// </summary>
        private void MoveEditMarkByKey(Vector offset)
        {
            for (int i = 0; i < m_nEditMarkCount; i++)
            {
                m_aLastMarkPoints[i] = m_aEditMarks[i].pt;
            }
            MoveEditMark(m_aEditMarks[0].pt, m_aEditMarks[0].pt + offset, offset);
            EndEditMark();
            m_PictureView.ImageProcessorObject().ChangeBackground_MoveOverlayImage(m_aEditMarks[0].pt.X, m_aEditMarks[0].pt.Y);
            UpdatePicture();
        }
        public override Globals.editorMode EditorMode
        {
            get { return Globals.editorMode.em_ChangeBackground; }
        }


        public override void Init(ToolMenuPanels.IImageEditorPanel editorPanel)
        {
            m_nActualOpacity = 0;
            m_nActualBlurFactor = 0;
            // The processor is initialised before the handles are set up, because the original
            // overlay rect read further down comes from it.
            m_PictureView.ImageProcessorObject().ChangeBackground_InitThreaded(MainWindow.Instance);
            m_bClippingZero = false;
            m_nMouseItem = -1;
            m_nEditMode = editModes.em_all;

            // The order of these six drawings fixes the nSel indices used in OnRender.
            m_MouseMarkers.Clear();
            m_MouseMarkers.Add((ImageDrawing)MainWindow.Instance.loadResource("MouseMarkerOuterEdge"));
            m_MouseMarkers.Add((ImageDrawing)MainWindow.Instance.loadResource("MouseMarkerOuterEdgeHover"));
            m_MouseMarkers.Add((ImageDrawing)MainWindow.Instance.loadResource("MouseMarkerMidLine"));
            m_MouseMarkers.Add((ImageDrawing)MainWindow.Instance.loadResource("MouseMarkerMidLineHover"));
            m_MouseMarkers.Add((ImageDrawing)MainWindow.Instance.loadResource("MouseMarkerCenter"));
            m_MouseMarkers.Add((ImageDrawing)MainWindow.Instance.loadResource("MouseMarkerCenterHover"));

            // Arguments: position (-1 until placed), cursor code, hidden-when-keeping-aspect flag,
            // edit mode, index of the opposite handle, scale axes. Each base index points at the
            // diagonally or directly opposite handle: 0 pairs with 7, 1 with 6, 3 with 4, and the
            // centre with itself.
            m_aEditMarks[0] = new editMarks(-1, -1, 0 /*Cursors.SizeNWSE*/, false, editModes.em_all, 7, new Vector(1, 1));
            m_aEditMarks[1] = new editMarks(-1, -1, 1 /*Cursors.SizeNS*/, true, editModes.em_UpDown, 6, new Vector(0, 1));
            m_aEditMarks[2] = new editMarks(-1, -1, 2 /*Cursors.SizeNESW*/, false, editModes.em_all, 5, new Vector(1, 1));
            m_aEditMarks[3] = new editMarks(-1, -1, 3 /*Cursors.SizeWE*/, true, editModes.em_LeftRight, 4, new Vector(1, 0));
            m_aEditMarks[4] = new editMarks(-1, -1, 3 /*Cursors.SizeWE*/, true, editModes.em_LeftRight, 3, new Vector(1, 0));
            m_aEditMarks[5] = new editMarks(-1, -1, 2 /*Cursors.SizeNESW*/, false, editModes.em_all, 2, new Vector(1, 1));
            m_aEditMarks[6] = new editMarks(-1, -1, 4 /*Cursors.SizeNS*/, true, editModes.em_UpDown, 1, new Vector(0, 1));
            m_aEditMarks[7] = new editMarks(-1, -1, 0 /*Cursors.SizeNWSE*/, false, editModes.em_all, 0, new Vector(1, 1));
            m_aEditMarks[8] = new editMarks(-1, -1, 5 /*Cursors.SizeAll*/, false, editModes.em_Move, 8, new Vector(1, 1));

            // Marks every capture as empty; StartAspectRatioChange checks element 0 for this.
            for (int i = 0; i < m_nEditMarkCount; i++)
            {
                m_aLastMarkPoints[i].X = -1;
            }


            // Editing starts from the original overlay rect's size; rotation 0 never swaps it.
            Rect overlayRect = m_PictureView.ImageProcessorObject().ChangeBackground_GetOriginalOverlayRect();
            m_fEditedOverlayWidth = overlayRect.Width;
            m_fEditedOverlayHeight = overlayRect.Height;
            CorrectOverlayEditValues(0);

            m_ActualState = editStates.stNothing;
            m_MouseDownPoint = new Point(-1, -1);
            m_MouseMovePoint = new Point(-1, -1);
            UpdateMouseItem(-1);
            m_ForegroundImage = null;

            MainWindow.Instance.HandleUpdateEnableControls();
        }

        /// <summary>
        /// Handles are drawn and mouse input is processed only for own-image, original and blurred
        /// backgrounds; in transparent mode the foreground is drawn but cannot be moved or resized.
        /// </summary>
        private bool OverlayEditable
        {
            get { return m_BGMode == Globals.bgMode.OwnImage || m_BGMode == Globals.bgMode.Original || m_BGMode == Globals.bgMode.Blur; }
        }

        /// <summary>
        /// Passes the break flag and the final top-left position of the foreground to the
        /// processor; exceptions are logged instead of propagated, and 0 is returned on every path.
        /// </summary>
        public override int EndTool(bool bBreak)
        {
            try
            {
                if (m_PictureView == null)
                {
                    return 0;
                }
                if (m_PictureView.ImageProcessorObject() != null)
                {
                    m_PictureView.ImageProcessorObject().ChangeBackground_EndInitThreaded(MainWindow.Instance, bBreak, m_aEditMarks[0].pt.X, m_aEditMarks[0].pt.Y);
                }
                else
                {
                    log.Info("m_PictureView.ImageProcessorObject() == null");
                }
            }
            catch (Exception e)
            {
                log.Exception(e);
            }

            MainWindow.Instance.HandleUpdateEnableControls();
            return 0;
        }

        /// <summary>
        /// Rebuilds all handles as a rectangle of the edited size starting at mark 0, then returns
        /// to the idle state, which clears hover and mouse points.
        /// </summary>
        private void UpdatePts()
        {
            // A negative X (from Init or stNothing) means no position yet, so the rectangle starts
            // at the picture's top-left corner.
            if (m_aEditMarks[0].pt.X < 0)
            {
                m_aEditMarks[0].pt = new Point(0, 0);
            }

            UpdateEditMarks(m_aEditMarks[0].pt, new Point(m_aEditMarks[0].pt.X + m_fEditedOverlayWidth, m_aEditMarks[0].pt.Y + m_fEditedOverlayHeight), false);
            UpdateState(editStates.stRectangleReady);
        }

        /// <summary>
        /// Returns 0 on success and -1 when a processor step fails; each failure resets the
        /// foreground the same way. The background is reloaded only when the mode or path changed
        /// or bForceBGUpdate is set, but the overlay and the blurred background are always updated.
        /// </summary>
        public int UpdatebackgroundAction(Globals.bgMode Mode, string backgroundImagePath, int nOpacity, int nBlurFactor, bool bKeepAspectRatio, bool bForceBGUpdate)
        {
            // Mode and path are compared with the stored values before those are overwritten
            // below.
            bool bChangeNeeded = (Mode != m_BGMode || m_sActualBackgroundImagePath.CompareTo(backgroundImagePath) != 0) || bForceBGUpdate;
            m_BGMode = Mode;

            if (bChangeNeeded)
            {
                Peru.Uri backgroundImageUri = Pathes.NativePathToUri(backgroundImagePath);
                // The new mode is stored before the call, so it stays in m_BGMode even when
                // loading fails.
                if (m_PictureView.ImageProcessorObject().ChangeBackground_SetBackgroundModeAndImageThreaded(MainWindow.Instance, (int)m_BGMode, backgroundImageUri) < 0)
                {
                    m_ForegroundImage = null;
                    ResetEditvalues();
                    UpdatePicture();
                    MainWindow.Instance.HandleUpdateEnableControls();
                    return -1;
                }

                CorrectOverlayEditValues(0);
                m_PictureView.doUpdateImagesAndSize(Globals.PictureIdChangeBackgroundBG);
                m_PictureView.doInvalidateVisual();
                // Places corners 0 and 7 for the new mode; the other handles follow in UpdatePts
                // further down.
                InitPlaceOverlayOnBackground();
            }

            m_sActualBackgroundImagePath = backgroundImagePath;
            m_nActualOpacity = nOpacity;
            m_nActualBlurFactor = nBlurFactor;

            // The requested overlay size comes from the current handle rectangle between marks 0
            // and 7.
            double newWidth = m_aEditMarks[7].pt.X - m_aEditMarks[0].pt.X;
            double newHeight = m_aEditMarks[7].pt.Y - m_aEditMarks[0].pt.Y;
            // A zero or negative width means no rectangle is placed yet, so 80 percent of the
            // picture is requested instead.
            if (newWidth <= 0)
            {
                newWidth = m_PictureView.getImageWidth() * 0.8;
                newHeight = m_PictureView.getImageHeight() * 0.8;
            }

            // If either side is below 10 both become 10: a request of 8 x 40 is sent as 10 x 10.
            if (newHeight < 10 || newWidth < 10)
            {
                newHeight = 10;
                newWidth = 10;
            }

            // The processor resizes the overlay to the requested size and may change it when
            // keeping the aspect ratio, writing the size it used back into m_fEditedOverlayWidth
            // and m_fEditedOverlayHeight.
            int nResult = m_PictureView.ImageProcessorObject().ChangeBackground_UpdateOverlayImage(m_nActualOpacity, m_aEditMarks[0].pt.X, m_aEditMarks[0].pt.Y, newWidth, newHeight, bKeepAspectRatio, ref m_fEditedOverlayWidth, ref m_fEditedOverlayHeight);
            if (nResult < 0)
            {
                m_ForegroundImage = null;
                ResetEditvalues();
                UpdatePicture();
                MainWindow.Instance.HandleUpdateEnableControls();
                return -1;
            }

            // A positive result means the background image or size changed, which requires the
            // view's images and size to be refreshed.
            nResult = m_PictureView.ImageProcessorObject().ChangeBackground_UpdateBGImageThreaded(MainWindow.Instance, m_nActualBlurFactor);
            if (nResult < 0)
            {
                m_ForegroundImage = null;
                ResetEditvalues();
                UpdatePicture();
                MainWindow.Instance.HandleUpdateEnableControls();
                return -1;
            }
            if (nResult > 0)
            {
                m_PictureView.doUpdateImagesAndSize(Globals.PictureIdChangeBackgroundBG);
            }
        
            // The foreground source is created only after both processor updates have succeeded,
            // so it always uses the final edited size.
            m_ForegroundImage = new ImageProcessorBitmapSource(m_PictureView.ImageProcessorObject(), Globals.PictureIdChangeBackgroundFG, common.roundToInt(m_fEditedOverlayWidth), common.roundToInt(m_fEditedOverlayHeight));

            GC.Collect();
            GC.WaitForPendingFinalizers();

            // Handles are rebuilt from the size the processor returned, not from the size that was
            // requested.
            UpdatePts();

          
            // Applies the aspect-ratio choice from the panel, but only when there is a non-zero
            // overlay width to fit.
            if (Math.Abs(m_fEditedOverlayWidth) > 1e-05)
            {
                OnChangeAspectRatioMode(bKeepAspectRatio); //  update was alywas called from the overlay panel
            }

            UpdatePicture();

            MainWindow.Instance.HandleUpdateEnableControls();
            return 0;
        }

        private void UpdatePicture()
        {
            m_PictureView.doInvalidateVisual();
        }

        /// <summary>
        /// Returns at once when the mode is unchanged. Otherwise the handles are saved to or
        /// restored from m_aLastMarkPoints before the switch, and the rectangle is rebuilt from
        /// corners 0 and 7 under the new mode.
        /// </summary>
        private void OnChangeAspectRatioMode(bool bKeepAspectRatio)
        {
            aspectRatio nAspectRatioNew = bKeepAspectRatio ? aspectRatio.ar_image : aspectRatio.ar_none;
            if (nAspectRatioNew == m_nAspectRatioMode)
                return;

            // Switching the aspect ratio on and then off again, with no drag in between, restores
            // the rectangle that was saved at the first switch.
            StartAspectRatioChange();
            m_nAspectRatioMode = nAspectRatioNew;
            UpdateEditMarks(m_aEditMarks[0].pt, m_aEditMarks[7].pt, false);
        }

        public override void OnLeftMouseDown(object sender, MouseButtonEventArgs e)
        {
            m_MouseDownPoint = e.GetPosition(m_InputElement);
            m_MouseMovePoint = m_MouseDownPoint;

            // A drag starts only in the idle state while a handle is hovered; a press anywhere
            // else only records the press point.
            if (OverlayEditable && m_ActualState == editStates.stRectangleReady)
            {
                if (m_nMouseItem >= 0)
                {
                    // Capturing the mouse keeps move and button-up events coming when the cursor
                    // leaves the view during the drag.
                    m_PictureView.MouseCapture();

                    // The centre handle moves the rectangle; every other handle resizes it. Either
                    // state change copies the handles into m_aLastMarkPoints.
                    if (m_aEditMarks[m_nMouseItem].m_EditMode == editModes.em_Move)
                    {
                        UpdateState(editStates.stMoveRectangle);
                    }
                    else
                    {
                        UpdateState(editStates.stCorrectRectangle);
                    }
                }
            }

            UpdatePicture();
        }

        public override void OnLeftMouseUp(object sender, MouseButtonEventArgs e)
        {
            // The mouse is released on every button-up, whether or not a drag was running.
            m_PictureView.MouseRelease();

            if (OverlayEditable)
            {
                if (m_ActualState == editStates.stMoveRectangle)
                {
                    EndEditMark();
                    UpdateState(editStates.stRectangleReady);
                    // A move only changes the position, so only the new top-left corner is sent
                    // and the overlay is not re-rendered.
                    m_PictureView.ImageProcessorObject().ChangeBackground_MoveOverlayImage(m_aEditMarks[0].pt.X, m_aEditMarks[0].pt.Y);
                }
                else if (m_ActualState == editStates.stCorrectRectangle)
                {
                    // A resize runs the full update with the stored settings; bForceBGUpdate is
                    // false, so the background is not reloaded and only the overlay is regenerated
                    // at the new size.
                    EndEditMark();
                    UpdateState(editStates.stRectangleReady);
                    UpdatebackgroundAction(m_BGMode, m_sActualBackgroundImagePath, m_nActualOpacity, m_nActualBlurFactor, m_nAspectRatioMode == aspectRatio.ar_image, false);
                }
            }
            UpdatePicture();
        }

        public override void OnMouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            m_MouseMovePoint = e.GetPosition(m_InputElement);

            if (OverlayEditable)
            {
                switch (m_ActualState)
                {
                    // Outside a drag, the handle under the cursor becomes the hover item and sets
                    // the matching resize or move cursor; with no handle under it, the arrow
                    // cursor returns.
                    case editStates.stNothing:
                    case editStates.stRectangleReady:
                        {
                            int nMouseItem = GetItemAtCursor(ref m_MouseMovePoint);
                            UpdateMouseItem(nMouseItem);
                            m_PictureView.doInvalidateVisual();

                            FrameworkElement fe = (FrameworkElement)m_PictureView;
                            if (nMouseItem >= 0)
                            {
                                // Maps the handle's cursor code to a WPF cursor; codes 1 and 4
                                // both give the vertical resize cursor.
                                switch (m_aEditMarks[nMouseItem].cursor)
                                {
                                    case 0:
                                        fe.Cursor = Cursors.SizeNWSE; break;
                                    case 1:
                                        fe.Cursor = Cursors.SizeNS; break;
                                    case 2:
                                        fe.Cursor = Cursors.SizeNESW; break;
                                    case 3:
                                        fe.Cursor = Cursors.SizeWE; break;
                                    case 4:
                                        fe.Cursor = Cursors.SizeNS; break;
                                    case 5:
                                        fe.Cursor = Cursors.SizeAll; break;
                                    default:
                                        break;
                                }
                            }
                            else
                            {
                                fe.Cursor = Cursors.Arrow;
                            }
                        }
                        break;

                    // During a drag every mouse move recomputes all handles from the copy taken at
                    // mouse-down.
                    case editStates.stCorrectRectangle:
                    case editStates.stMoveRectangle:
                        UpdateEditMark();
                        UpdatePicture();
                        break;
                }
            }
        }

        public override void OnRender(DrawingContext dc, Size renderSize)
        {
            ImageSource imgSource = m_PictureView.Image();
            if (imgSource != null)
            {
                // The composed picture fills the picture rect, and the foreground is drawn on top
                // of it.
                dc.DrawImage(imgSource, new Rect(0, 0, m_PictureView.getImageWidth(), m_PictureView.getImageHeight()));

                if (m_ForegroundImage != null)
                {
                    // The foreground is stretched into the rectangle between the top-left and
                    // bottom-right handles, so its drawn size follows the handles even before the
                    // processor re-renders it.
                    dc.DrawImage(m_ForegroundImage, new Rect(new Point(m_aEditMarks[0].pt.X, m_aEditMarks[0].pt.Y), new Point(m_aEditMarks[7].pt.X, m_aEditMarks[7].pt.Y)));

                    if (OverlayEditable)
                    {
                        for (int i = 0; i < m_aEditMarks.Count(); i++)
                        {
                            // While the aspect ratio is kept, the edge-midpoint handles are
                            // neither drawn nor hit-tested, so only corners and centre can be
                            // grabbed.
                            if (m_nAspectRatioMode != aspectRatio.ar_none && m_aEditMarks[i].m_bOnlyForFreeEdit)
                                continue;

                            // The last handle is the centre and uses marker 4, or 5 while hovered;
                            // the others use marker 0, or 1 while hovered.
                            int nSel = 0;
                            if (i == m_aEditMarks.Count() - 1)
                            {
                                nSel = i == m_nMouseItem ? 5 : 4;
                            }
                            else if (i == m_nMouseItem)
                            {
                                nSel = 1;
                            }

                            // The marker's own rect is an offset and size around the handle point,
                            // multiplied by the view's scale factor.
                            dc.DrawImage(m_MouseMarkers[nSel].ImageSource, new Rect(
                                m_aEditMarks[i].pt.X + m_MouseMarkers[nSel].Rect.X * m_PictureView.getScaleFactor(),
                                m_aEditMarks[i].pt.Y + m_MouseMarkers[nSel].Rect.Y * m_PictureView.getScaleFactor(),
                                m_MouseMarkers[nSel].Rect.Width * m_PictureView.getScaleFactor(),
                                m_MouseMarkers[nSel].Rect.Height * m_PictureView.getScaleFactor()));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Values within 1e-05 of zero count as 0, so a coordinate equal to the base point gets no
        /// direction.
        /// </summary>
        private double sign(double fValue)
        {
            if (Math.Abs(fValue) < 1e-05)
            {
                return 0;
            }
            else if (fValue > 0)
            {
                return 1;
            }
            return -1;
        }

        private Vector sign(Vector v)
        {
            return new Vector(sign(v.X), sign(v.Y));
        }

        /// <summary>
        /// Fits the rectangle to the original aspect ratio while basePt stays fixed; the sides are
        /// measured as distances from mark 0 to marks 2 and 5. Example: base at mark 7 (200,150),
        /// sides 120 x 100, ratio 2: since 1.2 &lt; 2 the height becomes 60, mark 0 moves to
        /// (80,90), mark 2 to (200,90) and mark 5 to (80,150).
        /// </summary>
        private void DoAspectRatioOnEditRect(Point basePt)
        {
            double fWidth = (m_aEditMarks[2].pt - m_aEditMarks[0].pt).Length;
            double fHeight = (m_aEditMarks[5].pt - m_aEditMarks[0].pt).Length;

            // In free mode the rectangle is left as it is and only the degenerate-size flag is
            // updated.
            if (m_nAspectRatioMode == aspectRatio.ar_none)
            {
                m_bClippingZero = fHeight < 1 || fWidth < 1;
                return;
            }

            double fOrigAspect = GetOriginalOverlayAspect();
            // The fitted rectangle only ever gets smaller: the side that is too long is shortened
            // and the other one is kept.
            if (fWidth / fHeight < fOrigAspect)
            {
                fHeight = fWidth / fOrigAspect;
            }
            else
            {
                fWidth = fHeight * fOrigAspect;
            }

            m_bClippingZero = fHeight < 1 || fWidth < 1;

            // Each corner is placed from basePt in the direction it already lies, so the corner at
            // basePt (direction 0,0) does not move.
            for (int i = 0; i < m_nEditMarkCount - 1; i++)
            {
                if (m_aEditMarks[i].m_EditMode == editModes.em_all)
                {
                    // m_EditMode em_all selects the four corners; the loop bound excludes the
                    // centre.
                    Vector v = m_aEditMarks[i].pt - basePt;
                    v = sign(v);
                    m_aEditMarks[i].pt.X = basePt.X + v.X * fWidth;
                    m_aEditMarks[i].pt.Y = basePt.Y + v.Y * fHeight;
                }
            }

            // Edge midpoints and the centre are derived from the new corners, so they stay halfway
            // along the sides.
            m_aEditMarks[1].pt.X = (m_aEditMarks[2].pt.X + m_aEditMarks[0].pt.X) / 2;
            m_aEditMarks[1].pt.Y = m_aEditMarks[0].pt.Y;
            m_aEditMarks[3].pt.X = m_aEditMarks[0].pt.X;
            m_aEditMarks[3].pt.Y = (m_aEditMarks[5].pt.Y + m_aEditMarks[0].pt.Y) / 2;
            m_aEditMarks[4].pt.X = m_aEditMarks[2].pt.X;
            m_aEditMarks[4].pt.Y = m_aEditMarks[3].pt.Y;
            m_aEditMarks[6].pt.X = m_aEditMarks[1].pt.X;
            m_aEditMarks[6].pt.Y = m_aEditMarks[5].pt.Y;
            m_aEditMarks[8].pt = new Point(m_aEditMarks[1].pt.X, m_aEditMarks[3].pt.Y);
        }

        /// <summary>
        /// Moves every handle by endPt - startPt from its captured position, then shifts the whole
        /// set back so no non-centre handle lies outside the picture. Example: picture width 500, a
        /// move that puts the left edge at -15 gives moveX = -15, and subtracting it moves every
        /// handle 15 units right.
        /// </summary>
        private void MoveEditMark(Point startPt, Point endPt, Vector direction)
        {
            double moveX = 0;
            double moveY = 0;
            // Starting from the captured positions rather than the current ones stops error from
            // piling up over many mouse moves.
            for (int i = 0; i < m_nEditMarkCount; i++)
            {
                m_aEditMarks[i].pt.X = m_aLastMarkPoints[i].X + endPt.X - startPt.X; 
                m_aEditMarks[i].pt.Y = m_aLastMarkPoints[i].Y + endPt.Y - startPt.Y;
            }
            // moveX and moveY collect the largest overshoot past either edge; the centre is
            // skipped because it always lies inside the corners.
            for (int i = 0; i < m_nEditMarkCount - 1; i++)
            {
                double fDiffX = 0;
                double fDiffY = 0;

                if (m_aEditMarks[i].pt.X < 0) {
                    fDiffX = m_aEditMarks[i].pt.X;
                    if (moveX > fDiffX) {
                        moveX = fDiffX;
                    }
                }
                else if (m_aEditMarks[i].pt.X > m_PictureView.getImageWidth()) {
                    fDiffX = (m_aEditMarks[i].pt.X - m_PictureView.getImageWidth());
                    if (moveX < fDiffX) {
                        moveX = fDiffX;
                    }
                }


                if (m_aEditMarks[i].pt.Y < 0)
                {
                    fDiffY = m_aEditMarks[i].pt.Y;
                    if (moveY > fDiffY) {
                        moveY = fDiffY;
                    }
                }
                else if (m_aEditMarks[i].pt.Y > m_PictureView.getImageHeight()) {
                    fDiffY = (m_aEditMarks[i].pt.Y - m_PictureView.getImageHeight());
                    if (moveY < fDiffY) {
                        moveY = fDiffY;
                    }
                }               
            }

            // The correction is applied to all nine handles so the rectangle keeps its shape while
            // it moves.
            for (int j = 0; j < m_nEditMarkCount; j++)
            {
                m_aEditMarks[j].pt.X = m_aEditMarks[j].pt.X - moveX;
                m_aEditMarks[j].pt.Y = m_aEditMarks[j].pt.Y - moveY;
            }                
      
        }

        /// <summary>
        /// Scales the captured handles around basePt by how far the grabbed handle moved along each
        /// allowed axis. Example: base (100,100), grabbed handle captured at (300,200), cursor at
        /// (250,300): width factor 150/200 = 0.75 and height factor 200/100 = 2.
        /// </summary>
        private void ScaleEditMark(Point basePt, Point startPt, Point endPt, Vector direction)
        {
            // The target point is clamped first, so scaling cannot push the grabbed handle outside
            // the picture.
            BeShurePointInPictureRect(ref endPt);

            double widthFactor  = (endPt.X - basePt.X) / (startPt.X - basePt.X);
            double heightFactor = (endPt.Y - basePt.Y) / (startPt.Y - basePt.Y);
            // An axis with direction 0 keeps factor 1, so an edge handle changes only one
            // dimension.
            if (direction.X < 1d)
            {
                widthFactor = 1d;
            }
            if (direction.Y < 1d)
            {
                heightFactor = 1d;
            }

            // Point is a struct, so p is a copy and the captured value stays untouched for the
            // next mouse move.
            for (int i = 0; i < m_nEditMarkCount - 1; i++)
            {
                Point p = m_aLastMarkPoints[i];
                p.X = basePt.X + (p.X - basePt.X) * widthFactor;
                p.Y = basePt.Y + (p.Y - basePt.Y) * heightFactor;
                m_aEditMarks[i].pt = p;
            }
            
            // The centre is put back at the middle from the scaled edge midpoints, not scaled
            // itself.
            m_aEditMarks[m_nEditMarkCount - 1].pt.X = m_aEditMarks[1].pt.X;
            m_aEditMarks[m_nEditMarkCount - 1].pt.Y = m_aEditMarks[3].pt.Y;

            // The aspect-ratio fit runs after the scaling, so a free drag is snapped to the
            // original ratio when that mode is on.
            DoAspectRatioOnEditRect(basePt);
        }

        /// <summary>
        /// Moves pt2 so the box pt1..pt2 has the original ratio, keeping the direction of each side
        /// and only shortening the side that is too long. Example: ratio 2 and a box of 100 x 80:
        /// 100/80 = 1.25 &lt; 2, so pt2.Y becomes pt1.Y + 50.
        /// </summary>
        private void HandleAspectRatio(ref Point pt1, ref Point pt2)
        {
            if(m_nAspectRatioMode == aspectRatio.ar_none)
            {
                return;
            }

            double originalAspect = GetOriginalOverlayAspect();
            double fWidth = pt2.X - pt1.X;
            double fAbsWidth = Math.Abs(fWidth);
            fWidth /= fAbsWidth;
            double fHeight = pt2.Y - pt1.Y;
            double fAbsHeight = Math.Abs(fHeight);
            fHeight /= fAbsHeight;
            if (fAbsWidth / fAbsHeight < originalAspect)
            {
                pt2.Y = pt1.Y + fHeight * (fAbsWidth / originalAspect);
            }
            else
            {
                pt2.X = pt1.X + fWidth * (fAbsHeight * originalAspect);
            }
        }

        /// <summary>
        /// Swaps coordinates so pt1 becomes the top-left and pt2 the bottom-right corner, which
        /// UpdateEditMarks and OnRender rely on.
        /// </summary>
        private void CorrectPoints(ref Point pt1, ref Point pt2)
        {
            if (pt1.X > pt2.X)
            {
                double fTemp = pt1.X;
                pt1.X = pt2.X;
                pt2.X = fTemp;
            }
            if(pt1.Y > pt2.Y)
            {
                double fTemp = pt1.Y;
                pt1.Y = pt2.Y;
                pt2.Y = fTemp;
            }
        }

        /// <summary>
        /// Sets only corners 0 and 7 for the current background mode; the caller's later UpdatePts
        /// fills in the other handles.
        /// </summary>
        private void InitPlaceOverlayOnBackground()
        {
            Rect originalPlane = m_PictureView.ImageProcessorObject().ChangeBackground_GetOriginalOverlayRect();
            Size overlaySize = m_PictureView.ImageProcessorObject().ChangeBackground_GetOverlayImageSize();

            Point topleft = new Point(0, 0);

            switch (m_BGMode)
            {
                case Globals.bgMode.OwnImage:
                    // An own background image larger than the original overlay rect in both
                    // directions gets the overlay centred: a 1000 x 800 picture and a 400 x 300
                    // rect give a top-left of (300,250). Otherwise the overlay starts at 20
                    // percent of the picture size.
                    if (m_PictureView.getImageWidth() > originalPlane.Width && m_PictureView.getImageHeight() > originalPlane.Height)
                    {
                        topleft = new Point((m_PictureView.getImageWidth() - originalPlane.Width)/2,
                                            (m_PictureView.getImageHeight() - originalPlane.Height)/2);
                    }
                    else
                    {
                        topleft = new Point(m_PictureView.getImageWidth() * .2, m_PictureView.getImageHeight() * .2);
                    }
                    break;
                // Original and blurred backgrounds keep the foreground where it was cut from;
                // transparent leaves it at (0,0).
                case Globals.bgMode.Original:
                case Globals.bgMode.Blur:
                    topleft = new Point(originalPlane.X, originalPlane.Y);
                    break;
                case Globals.bgMode.Transparent:
                    break;
            }
            // The bottom-right corner uses the processor's overlay size, which can differ from the
            // original rect's size.
            Point bottomRight = new Point(topleft.X + overlaySize.Width, topleft.Y + overlaySize.Height);

            // Clamping runs before the aspect fit, and the fit only shortens a side, so the result
            // stays inside the picture.
            BeShurePointInPictureRect(ref topleft);
            BeShurePointInPictureRect(ref bottomRight);

            HandleAspectRatio(ref topleft, ref bottomRight);
            CorrectPoints(ref topleft, ref bottomRight);

            m_aEditMarks[0].pt = topleft;
            m_aEditMarks[7].pt = bottomRight;
        }

        private bool IsNearNull(double fValue)
        {
            return(Math.Abs(fValue) < 1e-05);
        }

        /// <summary>
        /// Builds all nine handles from two opposite corners. Example: (10,20) and (110,70) give
        /// corners at those points, edge midpoints at (60,20), (10,45), (110,45) and (60,70), and
        /// the centre at (60,45).
        /// </summary>
        private void UpdateEditMarks(Point pt1, Point pt2, bool bAutoUpdateState)
        {
            // The fit runs before and after clamping: clamping can cut one side and break the
            // ratio, and the second fit only shortens toward pt1, so the result still lies inside
            // the picture.
            HandleAspectRatio(ref pt1, ref pt2);
            BeShurePointInPictureRect(ref pt1);
            BeShurePointInPictureRect(ref pt2);
            HandleAspectRatio(ref pt1, ref pt2);
            CorrectPoints(ref pt1, ref pt2);
            
            // After CorrectPoints the deltas are never negative, so dividing by their absolute
            // value only turns them into 1.
            double fDeltaX = pt2.X - pt1.X;
            double fDeltaAbsX = Math.Abs(fDeltaX);
            bool bNullWidth = IsNearNull(fDeltaAbsX);
            if (!bNullWidth)
            {
                fDeltaX /= fDeltaAbsX;
            }

            double fDeltaY = pt2.Y - pt1.Y;
            double fDeltaAbsY = Math.Abs(fDeltaY);
            // A zero width also counts as zero height, so a rectangle with either side near zero
            // takes the collapsed branch.
            bool bNullHeight = bNullWidth || IsNearNull(fDeltaAbsY);
            if (!bNullHeight)
            {
                fDeltaY /= fDeltaAbsY;
            }

            m_bClippingZero = fDeltaAbsX < 1 || fDeltaAbsY < 1;
            // A degenerate rectangle puts all nine handles on pt1 instead of spreading them over
            // an empty area.
            if (!bNullHeight)
            {
                m_aEditMarks[0].pt = new Point(pt1.X, pt1.Y);
                m_aEditMarks[1].pt = new Point(pt1.X + fDeltaX * fDeltaAbsX / 2, pt1.Y);
                m_aEditMarks[2].pt = new Point(pt2.X, pt1.Y);
                m_aEditMarks[3].pt = new Point(pt1.X, pt1.Y + fDeltaY * fDeltaAbsY / 2);
                m_aEditMarks[4].pt = new Point(pt2.X, pt1.Y + fDeltaY * fDeltaAbsY / 2);
                m_aEditMarks[5].pt = new Point(pt1.X, pt2.Y);
                m_aEditMarks[6].pt = new Point(pt1.X + fDeltaX * fDeltaAbsX / 2, pt2.Y);
                m_aEditMarks[7].pt = new Point(pt2.X, pt2.Y);
                m_aEditMarks[8].pt = new Point(m_aEditMarks[1].pt.X, m_aEditMarks[3].pt.Y);
            }
            else
            {
                for (int i = 0; i < m_nEditMarkCount; i++)
                {
                    m_aEditMarks[i].pt = pt1;
                }
            }

            // When requested, a rectangle smaller than one unit drops to stNothing, otherwise the
            // state becomes stRectangleReady.
            if (bAutoUpdateState)
            {
                if (m_bClippingZero)
                {
                    UpdateState(editStates.stNothing);
                }
                else
                {
                    UpdateState(editStates.stRectangleReady);
                }
            }
        }

        /// <summary>
        /// Copies every handle for the drag and takes the edit mode from the grabbed handle, so
        /// m_nMouseItem must be a valid index here.
        /// </summary>
        private void BeginEditMark()
        {
            for (int i = 0; i < m_nEditMarkCount; i++)
            {
                m_aLastMarkPoints[i] = m_aEditMarks[i].pt;
            }
            m_nEditMode = m_aEditMarks[m_nMouseItem].m_EditMode;
        }

        private void UpdateEditMark()
        {
            // The fixed base point is read from the current handles; scaling leaves the handle at
            // basePt where it is, so it matches its captured position throughout the drag.
            Point basePt = m_aEditMarks[m_aEditMarks[m_nMouseItem].m_nBasePt].pt;
           
            if (m_nEditMode == editModes.em_Move)
            { 
                MoveEditMark(m_aLastMarkPoints[m_nMouseItem], m_MouseMovePoint, m_aEditMarks[m_nMouseItem].m_scaleDirection);
            }
            else
            {
                ScaleEditMark(basePt, m_aLastMarkPoints[m_nMouseItem], m_MouseMovePoint, m_aEditMarks[m_nMouseItem].m_scaleDirection);
            }      
        }

        /// <summary>
        /// Clears the capture marker so the next aspect-ratio switch saves a fresh copy instead of
        /// restoring an older one.
        /// </summary>
        private void EndEditMark()
        {
            m_nEditMode = editModes.em_all;
            m_aLastMarkPoints[0].X = -1;
        }

        /// <summary>
        /// Clamps each coordinate separately into 0..image size; a point outside both ranges ends
        /// up on the nearest corner.
        /// </summary>
        private void BeShurePointInPictureRect(ref Point point)
        {
            if(point.X < 0)
            {
                point.X = 0;
            }
            if(point.Y < 0)
            {
                point.Y = 0;
            }
            if(point.X > m_PictureView.getImageWidth())
            {
                point.X = m_PictureView.getImageWidth();
            }
            if(point.Y > m_PictureView.getImageHeight())
            {
                point.Y = m_PictureView.getImageHeight();
            }
        }

        /// <summary>
        /// Checks the eight outer handles first in index order, each with a box of plus or minus 8
        /// units times the scale factor, and returns the first hit. Only then is the centre tried,
        /// with a larger box of plus or minus 25, so a corner or edge handle wins where the boxes
        /// overlap.
        /// </summary>
        private int GetItemAtCursor(ref Point pt)
        {
            Point d = new Point(8 * m_PictureView.getScaleFactor(), 8 * m_PictureView.getScaleFactor());
            for (int i = 0; i < 8; i++)
            {
                if (m_nAspectRatioMode != aspectRatio.ar_none && m_aEditMarks[i].m_bOnlyForFreeEdit)
                    continue;

                if (Math.Abs(pt.X - m_aEditMarks[i].pt.X) < d.X && Math.Abs(pt.Y - m_aEditMarks[i].pt.Y) < d.Y)
                {
                    return i;
                }
            }

            d = new Point(25 * m_PictureView.getScaleFactor(), 25 * m_PictureView.getScaleFactor());
            if (Math.Abs(pt.X - m_aEditMarks[8].pt.X) < d.X && Math.Abs(pt.Y - m_aEditMarks[8].pt.Y) < d.Y)
            {
                return 8;
            }
            return -1;
        }

        /// <summary>
        /// Returns early when the item is unchanged, so setting the same hover index twice has no
        /// effect.
        /// </summary>
        private void UpdateMouseItem(int nId)
        {
            if (m_nMouseItem == nId)
                return;
            m_nMouseItem = nId;
        }

        /// <summary>
        /// Stores the state first, then does its side effects: clearing mouse points and hover,
        /// copying the handles, or clearing the position.
        /// </summary>
        private void UpdateState(editStates newState)
        {
            m_ActualState = newState;
            switch (m_ActualState)
            {
                case editStates.stRectangleReady:
                    m_MouseDownPoint = new Point(-1, -1);
                    m_MouseMovePoint = new Point(-1, -1);
                    UpdateMouseItem(-1);
                    break;
                // Both drag states copy the handles, so every drag step works from the positions
                // at mouse-down.
                case editStates.stCorrectRectangle:
                case editStates.stMoveRectangle:
                    BeginEditMark();
                    break;
                // Setting mark 0's X to -1 makes the next UpdatePts start again at (0,0).
                case editStates.stNothing:
                    m_aEditMarks[0].pt.X = -1;
                    m_MouseDownPoint = new Point(-1, -1);
                    m_MouseMovePoint = new Point(-1, -1);
                    UpdateMouseItem(-1);
                    break;
            }
        }

        /// <summary>
        /// Saves the handles when no copy is held (element 0's X is negative); otherwise restores
        /// the handles from the copy. A drag's BeginEditMark overwrites the copy and EndEditMark
        /// clears it.
        /// </summary>
        private void StartAspectRatioChange()
        {
            if (m_aLastMarkPoints[0].X < 0)
            {
                for (int i = 0; i < m_aEditMarks.Count(); i++)
                {
                    m_aLastMarkPoints[i] = m_aEditMarks[i].pt;
                }
            }
            else
            {
                for (int i = 0; i < m_aEditMarks.Count(); i++)
                {
                    m_aEditMarks[i].pt = m_aLastMarkPoints[i];
                }
            }
        }
    }
    
    
}
