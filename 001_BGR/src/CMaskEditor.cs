/*
 * Shows and edits the object mask of a cutout inside the picture view: three images are fetched
 * from the image processor under fixed picture ids and drawn as layers, and left-button strokes
 * are sent back to the processor as user mask shapes. Init must run before any mouse input, since
 * it resets the editing state and starts the processor's object detection with the add and remove
 * colours. Each stroke re-fetches the user mask image. Apply and reset then re-run cutout step 2
 * and re-fetch the foreground. The unsaved-edits and reset-enabled flags are what MainWindow reads
 * when it refreshes which controls are enabled.
 */
using BGR;
using BGR.BaseClasses;
using BGR.classes;
using BGR.Controls;
using BGR.ToolMenuPanels;
using BGRemover;
using Common.Logging.Classes;
using Common.Logging.Interfaces;
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace BGR
{
    class CMaskEditor : CBaseImageEditor, ILiveMaskEditActionHandler
    {
        // static instance
        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        // display settings
        private double m_fBGOpacity = 0.6;
        /// <summary>
        /// Opacity of the user mask layer in OnRender; the cursor circle itself is drawn at full
        /// opacity.
        /// </summary>
        private double m_fCursorOpacity = 0.5;
        /// <summary>
        /// Used as the radius of the cursor circle in OnRender and as the width argument of every
        /// user mask shape, so the drawn circle is twice this value across.
        /// </summary>
        private int m_nBrushWidth = 10;

        // variables
        private IImageEditorPanel m_ParentEditorPanel;
        private BitmapSource m_BackgroundImage;
        private BitmapSource m_ForegroundImage;
        private BitmapSource m_UserMaskImage;

        // editing
        private bool m_bDownEditing;
        /// <summary>
        /// True while the pointer is left of the vertical and above the horizontal scrollbar strip;
        /// strokes and the coloured cursor depend on it.
        /// </summary>
        private bool m_bInsideInnerWindow;

        // mask eding
        private Globals.MaskEditMode m_MaskEditMode;

        // brushes
        private SolidColorBrush m_AddBrush;
        private SolidColorBrush m_RemoveBrush;

        // status
        private Point m_MousePosition;
        /// <summary>
        /// Set by each left-button release in an edit mode and cleared by apply or reset.
        /// </summary>
        private bool m_bUnsavedMaskEdits;
        /// <summary>
        /// Turned on only by a non-break apply, and turned off by reset and by Init.
        /// </summary>
        private bool m_bResetEnabled;

        #region constructor and destructors and init

        /// <summary>
        /// Both brushes come from application resources by key, so the keys must exist and hold
        /// SolidColorBrush values, or `as` gives null and Freeze throws.
        /// </summary>
        public CMaskEditor(IPictureView pictureView, IInputElement inputElement) : base(pictureView, inputElement)
        {
            m_ParentEditorPanel = null;
            m_bUnsavedMaskEdits = false;
            m_bResetEnabled = false;

            m_BackgroundImage = null;
            m_ForegroundImage = null;
            m_UserMaskImage = null;

            m_bDownEditing = false;
            m_bInsideInnerWindow = false;

            m_MaskEditMode = Globals.MaskEditMode.None;
            m_nBrushWidth = 10;

            m_AddBrush = Application.Current.Resources["MaskEditAddColorNormal"] as SolidColorBrush;
            // Frozen so the pens built from it in OnRender can be frozen too.
            m_AddBrush.Freeze();

            m_RemoveBrush = Application.Current.Resources["MaskEditRemoveColorNormal"] as SolidColorBrush;
            m_RemoveBrush.Freeze();

            m_MousePosition = new Point(-1, -1); // no mouse pos at the beginning
        }

     
        ~CMaskEditor()
        {
            // dereference many things that are kept in memory
            m_ParentEditorPanel = null;
        }

        #endregion constructor and destructors and init

        #region base class functions

        public override Globals.editorMode EditorMode { get { return Globals.editorMode.em_EditMask; } }

        /// <summary>
        /// Brings the editor to a clean state for a new session: flags cleared, mode None, brush
        /// width back to 10. The processor's object detection is then set up with the two brush
        /// colours before the images are fetched.
        /// </summary>
        public override void Init(IImageEditorPanel editorPanel)
        {
            m_ParentEditorPanel = editorPanel;
            m_bUnsavedMaskEdits = false;
            m_bResetEnabled = false;


            m_MaskEditMode = Globals.MaskEditMode.None;
            m_nBrushWidth = 10;

            m_bDownEditing = false;
            m_bInsideInnerWindow = false;

            // init Cutting shapes stuff
            m_PictureView.ImageProcessorObject().ObjectDetection_Init( m_AddBrush.Color, m_RemoveBrush.Color);

            // The modified picture is refreshed first, so the three mask-edit images below are
            // sized from current image dimensions.
            m_PictureView.doUpdateImagesAndSize(Globals.PictureIdModified);
            UpdateAllImages();

            m_PictureView.doInvalidateVisual();
        }

        /// <summary>
        /// Only the last update invalidates, so the view repaints once for all three layers.
        /// </summary>
        public void UpdateAllImages()
        {
            UpdateBackgroundImage(false);
            UpdateForegroundImage(false);
            UpdateUserMaskImage(true);
        }

   
        private void UpdateBackgroundImage(bool bInvalidateVisual)
        {
            // Wraps the processor's picture under this id in a bitmap source of the image size
            // rounded to whole pixels, replacing the previous layer object.
            m_BackgroundImage = new ImageProcessorBitmapSource(m_PictureView.ImageProcessorObject(), 
                Globals.PictureIdMaskEditBackground,
                BGR.classes.utils.common.roundToInt(m_PictureView.getImageWidth()),
                BGR.classes.utils.common.roundToInt(m_PictureView.getImageHeight()));

            // Forces a full collection and waits for finalizers so the layer just replaced is
            // reclaimed now instead of at a later collection; the same pair follows each layer
            // update.
            GC.Collect();
            GC.WaitForPendingFinalizers();

            if (bInvalidateVisual)
            {
                m_PictureView.doInvalidateVisual();
            }
        }

        private void UpdateForegroundImage(bool bInvalidateVisual)
        {
            m_ForegroundImage = new ImageProcessorBitmapSource(m_PictureView.ImageProcessorObject(), 
                Globals.PictureIdMaskEditForeground, 
                BGR.classes.utils.common.roundToInt(m_PictureView.getImageWidth()),
                BGR.classes.utils.common.roundToInt(m_PictureView.getImageHeight()));

            GC.Collect();
            GC.WaitForPendingFinalizers();

            if (bInvalidateVisual)
            {
                m_PictureView.doInvalidateVisual();
            }
        }
        
        private void UpdateUserMaskImage(bool bInvalidateVisual)
        {
            m_UserMaskImage = new ImageProcessorBitmapSource(m_PictureView.ImageProcessorObject(), 
                Globals.PictureIdMaskEditUserMask, 
                BGR.classes.utils.common.roundToInt(m_PictureView.getImageWidth()),
                BGR.classes.utils.common.roundToInt(m_PictureView.getImageHeight()));

            GC.Collect();
            GC.WaitForPendingFinalizers();

            if (bInvalidateVisual)
            {
                m_PictureView.doInvalidateVisual();
            }
        }

        /// <summary>
        /// Clears the panel link first, so wheel and right-click commands stop reaching the panel.
        /// Returns -1 when there is no picture view; in that case enabled controls are not
        /// refreshed. It returns 0 otherwise, even if an exception was logged.
        /// </summary>
        public override Int32 EndTool(Boolean bBreak)
        {
            try
            {
                m_ParentEditorPanel = null;
                if (m_PictureView == null)
                {
                    return -1;
                }

                // break
                if (bBreak)
                {
                    // A break finishes the user edit with the break flag and skips the step 2
                    // rerun (see ApplyMaskEditChanges).
                    ApplyMaskEditChanges(true);
                }

                //test if we can access that member
                if (m_PictureView.ImageProcessorObject() != null)
                {
                    m_PictureView.ImageProcessorObject().ObjectDetection_EndInitThreaded(MainWindow.Instance, false);
                }
                else
                {
                    log.Info("m_PictureView.ImageProcessorObject() == null");
                }
            }
            catch (Exception ex)
            {
                log.Exception(ex);
            }

            // Runs after the try block, so controls are refreshed even when ending the tool threw.
            MainWindow.Instance.HandleUpdateEnableControls();
            return 0;
        }

        public Boolean ResetEnabled()
        {
            return m_bResetEnabled;
        }

        public Boolean HasUnsavedMaskEdits()
        {
            return m_bUnsavedMaskEdits;
        }


        public override string GetHelpTopic()
        {
            return Globals.HelpIDEditmask;
        }

        public override bool HandleCommand(MainCommands command)
        {
            // per default we return true since we assume that all functions are only called if they are enabled
            return true;
        }

        public override void ExecuteShortCut(string sCommand)
        {
  
            // Only F1 is acted on; any other shortcut string is ignored.
            if (sCommand == "F1")
            {
                MainWindow.Instance.ShowHelpAutomatic();
            }
        }

        
        /// <summary>
        /// Runs the two cutout steps in order on the processor. The step 2 parameters (1, 200, 200,
        /// 10) are repeated in ResetMaskEditChanges and ApplyMaskEditChanges and have to stay the
        /// same there. Exceptions are only logged.
        /// </summary>
        public void DoInitialAutoCutoutExternalThread( )
        {
            try
            {

                Int32 nMaskErodeRadius = 1;
                Int32 nThreshold = 200;
                Int32 nMaxMaskErodeRadius = 200;
                Int32 nDetailInAdditionalImageRadius = 10;

                Int32 nResult = m_PictureView.ImageProcessorObject().ObjectDetection_DoCutoutStep1Threaded(MainWindow.Instance);
                log.Info("result of cutout step 1: " + nResult.ToString());
                // Step 2 runs only when step 1 returns zero or more, for example skipped on -1.
                if (nResult >= 0)
                {
                    nResult = m_PictureView.ImageProcessorObject().ObjectDetection_DoCutoutStep2Threaded(MainWindow.Instance, 
                        nMaskErodeRadius, 
                        nThreshold, 
                        nMaxMaskErodeRadius, 
                        nDetailInAdditionalImageRadius);
                    log.Info("result of cutout step 2: " + nResult.ToString());
                }
            }

            catch (Exception e)
            {
                log.Exception(e);
            }
        }

        /// <summary>
        /// Mode changes affect the enabled controls and the cursor colour, hence both refreshes.
        /// </summary>
        public void Update_MaskMode(Globals.MaskEditMode MaskMode)
        {
            m_MaskEditMode = MaskMode;
            MainWindow.Instance.HandleUpdateEnableControls();
            m_PictureView.doInvalidateVisual();
        }

        public override void OnMouseWheel(Object sender, MouseWheelEventArgs e)
        {
            if ((m_ParentEditorPanel != null) && (Keyboard.Modifiers == ModifierKeys.Control)) // mouse is wheeling is (either) changing editor values
            {
                // A nonzero stored setting flips the wheel sense. For example, a delta of 120 with
                // inversion gives -120, which is not forward, so MouseWheelDown is sent.
                double fMultiplicator = MainWindow.Instance.LoadInt(Globals.REG_INVERTMOUSEWHEEL, 0) != 0 ? -1.0 : 1.0;

                Boolean bMouseWheelForward = e.Delta * fMultiplicator > 0;

                m_ParentEditorPanel.sendUserCommand(bMouseWheelForward ? Globals.EditorMessage.MouseWheelUp : Globals.EditorMessage.MouseWheelDown);
                e.Handled = true;
            }
            else
            {
                base.OnMouseWheel(sender, e);
            }
        }

        /// <summary>
        /// Only the cursor circle changes at once; strokes already sent keep their width.
        /// </summary>
        public void Update_BrushWidth(int nWidth)
        {

            m_nBrushWidth = nWidth;

            // make sure the brush will be updated on next drawing
            m_PictureView.doInvalidateVisual();
        }



        /// <summary>
        /// Rebuilds the processor's detection and re-runs step 2 with the shared parameters,
        /// dropping user strokes. Both flags are cleared so reset is disabled until the next apply.
        /// </summary>
        public void ResetMaskEditChanges()
        {
            // do current processing again into the backup images
            m_PictureView.ImageProcessorObject().ObjectDetection_Reset();

            int nMaskErodeRadius = 1;
            int nThreshold = 200;
            int nMaxMaskErodeRadius = 200;
            int nDetailInAdditionalImageradius = 10;

            m_PictureView.ImageProcessorObject().ObjectDetection_DoCutoutStep2Threaded(MainWindow.Instance,nMaskErodeRadius, nThreshold, nMaxMaskErodeRadius, nDetailInAdditionalImageradius);

            // trigger change for also update the images
            m_PictureView.doInvalidateVisual();
            // The view was already invalidated above; the foreground update invalidates again once
            // both layers are replaced.
            UpdateUserMaskImage(false);
            UpdateForegroundImage(true);

            m_bUnsavedMaskEdits = false;
            m_bResetEnabled = false;
            MainWindow.Instance.HandleUpdateEnableControls();
 
        }

        /// <summary>
        /// With bBreak the user edit is finished with the break flag and step 2 is not re-run.
        /// Otherwise step 2 is re-run with the same parameters as the initial cutout. In both cases
        /// the mask and foreground layers are re-fetched and unsaved edits are cleared.
        /// </summary>
        public void ApplyMaskEditChanges(Boolean bBreak)
        {
            if (bBreak)
            {
                m_PictureView.ImageProcessorObject().Objectdetection_FinishUserMaskEditThreaded(MainWindow.Instance, true);
            }
            else
            {
                m_PictureView.ImageProcessorObject().Objectdetection_FinishUserMaskEditThreaded(MainWindow.Instance, false);

                int nMaskErodeRadius = 1;
                int nThreshold = 200;
                int nMaxMaskErodeRadius = 200;
                int nDetailInAdditionalImageradius = 10;

                m_PictureView.ImageProcessorObject().ObjectDetection_DoCutoutStep2Threaded(MainWindow.Instance, nMaskErodeRadius, nThreshold, nMaxMaskErodeRadius, nDetailInAdditionalImageradius);
            }

            // trigger change for also update the images
            UpdateUserMaskImage(false);
            UpdateForegroundImage(true);

            m_bUnsavedMaskEdits = false;
            // Only a real apply leaves something a reset could undo.
            if (!bBreak)
            {
                m_bResetEnabled = true;
            }
            MainWindow.Instance.HandleUpdateEnableControls();
        }

        // on drawing

        public void Update_BG_Transparency(int nValue)
        {
          // The slider value is a transparency percent: 0 gives opacity 1.0, 40 gives the default
          // 0.6, 100 gives 0.
          m_fBGOpacity = 1 - ((double)nValue / 100);
          m_PictureView.doInvalidateVisual();
        }


      
        public override void OnMouseLeave(object sender, MouseEventArgs e)
        {
          m_MousePosition = new Point(-1, -1); // no mouse postition
          m_PictureView.doInvalidateVisual();
        }

        /// <summary>
        /// In mode None the press is ignored and the mouse is not captured. The shape is added at
        /// the position stored by the last mouse move, not at this event's position.
        /// </summary>
        public override void OnLeftMouseDown(Object sender, MouseButtonEventArgs e)
        {
          if (m_MaskEditMode == Globals.MaskEditMode.None)
          {
              return;
          }

          // Example: a window 800 wide with a 17 wide scrollbar accepts only X below 782; a press
          // outside that strip leaves down-editing off, so nothing is drawn.
          Point posInWindow = m_PictureView.MousePosToWindowPos(e);
          Size scrollWindowSize = m_PictureView.WindowSize;

          // Try to not make a scrollbar appear while moving if is only one pixel too much. So we add 1 to the test
          if (((posInWindow.X + SystemParameters.VerticalScrollBarWidth) < scrollWindowSize.Width - 1) && ((posInWindow.Y + SystemParameters.HorizontalScrollBarHeight) < scrollWindowSize.Height - 1))
          {
            m_bDownEditing = true;
            m_bInsideInnerWindow = true;
            m_PictureView.MouseCapture();
          }

          // with mouse in window we do add to cur shape according to mouse edit mode
          if (m_bDownEditing && m_bInsideInnerWindow)
          {
            m_PictureView.ImageProcessorObject().Objectdetection_AddUserMaskShape((int)m_MaskEditMode, m_MousePosition.X, m_MousePosition.Y, m_nBrushWidth);
            UpdateUserMaskImage(false);
            m_PictureView.doInvalidateVisual();
          }
        }

        public override void OnRightMouseUp(Object sender, MouseButtonEventArgs e)
        {
            if ( m_ParentEditorPanel != null)
            {
                m_ParentEditorPanel.sendUserCommand(Globals.EditorMessage.RightMouseButton); // right mouse down triggers same as pressing escape.
            }
        }

        public override void OnLeftMouseUp(Object sender, MouseButtonEventArgs e)
        {
          // Capture is released before the mode check, so it is freed even if the mode was
          // switched to None during the drag.
          m_PictureView.MouseRelease();
          if (m_MaskEditMode == Globals.MaskEditMode.None)
          {
              return;
          }
          // Any release in an edit mode counts as an unsaved edit, even when the press started
          // outside the inner window and added nothing.
          m_bUnsavedMaskEdits = true;
          m_bDownEditing = false;
          m_bInsideInnerWindow = false;


          MainWindow.Instance.HandleUpdateEnableControls();
        }


        public override void OnMouseMove(Object sender, MouseEventArgs e)
        {
            // Stored in input-element coordinates, which are used both for the cursor circle and
            // for the shape sent to the processor.
            m_MousePosition = e.GetPosition(m_InputElement);
          Point posInWindow = m_PictureView.MousePosToWindowPos(e);
          Size scrollWindowSize = m_PictureView.WindowSize;

          // Recomputed on every move, so dragging into the scrollbar strip pauses the stroke and
          // moving back resumes it while the button stays down.
          m_bInsideInnerWindow = ((posInWindow.X + SystemParameters.VerticalScrollBarWidth) < scrollWindowSize.Width - 1)
              && ((posInWindow.Y + SystemParameters.HorizontalScrollBarHeight) < scrollWindowSize.Height - 1);

          // with mouse down we may also add to the shape
          if (m_bDownEditing && m_bInsideInnerWindow)
          {
            m_PictureView.ImageProcessorObject().Objectdetection_AddUserMaskShape((int)m_MaskEditMode, m_MousePosition.X, m_MousePosition.Y, m_nBrushWidth);
            UpdateUserMaskImage(false);
          }
          m_PictureView.doInvalidateVisual();
        }





        /// <summary>
        /// Draws bottom to top: background at the background opacity, foreground at full opacity,
        /// user mask at the mask-layer opacity. All three are stretched to the image size. The
        /// original picture is drawn only when none of the three layers exist, and the brush circle
        /// always comes last.
        /// </summary>
        public override void OnRender(DrawingContext dc, System.Windows.Size renderSize)
        {
            bool bOriginalImageInBackground = true;

            if (m_BackgroundImage != null)
            {
                dc.PushOpacity(m_fBGOpacity);
                dc.DrawImage(m_BackgroundImage, new Rect(0.0, 0.0, m_PictureView.getImageWidth(), m_PictureView.getImageHeight()));
                dc.Pop();

                bOriginalImageInBackground = false;
            }

            if (m_ForegroundImage != null)
            {
                dc.DrawImage(m_ForegroundImage, new Rect(0.0, 0.0, m_PictureView.getImageWidth(), m_PictureView.getImageHeight()));

                bOriginalImageInBackground = false;
            }

            if (m_UserMaskImage != null)
            {
                dc.PushOpacity(m_fCursorOpacity);
                dc.DrawImage(m_UserMaskImage, new Rect(0.0, 0.0, m_PictureView.getImageWidth(), m_PictureView.getImageHeight()));
                dc.Pop();

                bOriginalImageInBackground = false;
            }


            // show original image
            if (bOriginalImageInBackground)
            {              
                // Fallback for the time before UpdateAllImages has produced any layer.
                ImageSource imgSource = m_PictureView.Image();
                if ( imgSource != null)
                { 
                    dc.DrawImage(imgSource, new Rect(0.0, 0.0, m_PictureView.getImageWidth(), m_PictureView.getImageHeight()));
                }
            }

            // The (-1, -1) position set at start and on mouse leave hides the circle.
            if (m_MousePosition.X >= 0 && m_MousePosition.Y >= 0 )
            {
                if ((m_MaskEditMode == Globals.MaskEditMode.Remove) && m_bInsideInnerWindow)
                {

                    // Pen thickness grows with the view scale factor, while the radius stays at
                    // the brush width in input coordinates.
                    Pen markerRemovePen = new Pen(m_RemoveBrush, Globals.MaskEditCircleWidth * m_PictureView.getScaleFactor());
                    markerRemovePen.Freeze();
                    dc.DrawEllipse(null, markerRemovePen, m_MousePosition, m_nBrushWidth, m_nBrushWidth);
                }
                else
                {
                    if ((m_MaskEditMode == Globals.MaskEditMode.Add) && m_bInsideInnerWindow)
                    {
                        Pen markerAddPen = new Pen(m_AddBrush, Globals.MaskEditCircleWidth * m_PictureView.getScaleFactor());
                        markerAddPen.Freeze();
                        dc.DrawEllipse(null, markerAddPen, m_MousePosition, m_nBrushWidth, m_nBrushWidth);
                    }
                    else
                    {
                        // A black circle is drawn in mode None and whenever the pointer is over
                        // the scrollbar strip, whatever the mode.
                        Pen markerAddPen = new Pen(Brushes.Black, Globals.MaskEditCircleWidth * m_PictureView.getScaleFactor());
                        markerAddPen.Freeze();
                        dc.DrawEllipse(null, markerAddPen, m_MousePosition, m_nBrushWidth, m_nBrushWidth);
                    }
                }
            }
        }
        #endregion
    }
}
