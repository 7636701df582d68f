/*
 * Runs the main window of an image background-removal editor: it routes commands from buttons,
 * menus, keyboard shortcuts and file drops, owns the currently loaded image object, and switches
 * between the mask and change-background editor modules. Most actions enter through
 * HandleMainCommands, which first tries a fixed set of window-level commands, then editor-mode
 * switches, and only then forwards the command to the online-services DLL, to the active editor or
 * to the image object. Shared state is m_ActualImage (the loaded image) and m_ActualEditor (the
 * active editor). The UI is kept in step by refreshing the views and recomputing enable states
 * after each change. Startup work is split: the constructor, then Window_Initialized, then
 * Window_Loaded, then a one-time deferred step after the first ContentRendered that checks
 * installation and opens a file passed on the command line.
 */
using Common;
using Common.Logging.Classes;
using Common.Logging.Interfaces;
using System;
using System.Windows.Threading;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Linq;
using System.Windows.Media.Animation;
using System.Windows.Interop;
using System.Runtime.InteropServices;
using System.Windows.Data;
using System.Windows.Controls;
using System.Windows.Shell;
using System.Threading;
using Peru;
using System.Windows.Markup;
using BGR.Interop.classes;

using BGR.Dialogs;
using BGR;
using BGR.classes;
using BGR.BaseClasses;
using BGR.ToolMenuPanels;
using BGR.Interop;
using BGR.Controls;

namespace BGR
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, IMainWindow, IProgressWindow, INotifyPropertyChanged
    {
        /// <summary>
        /// Logger for this class; lambdas on worker threads also use it, as does the
        /// dispatcher-invoked error reporting.
        /// </summary>
        private Common.Logging.Interfaces.ILog log = Common.Logging.Classes.LogfileManager.Instance.GetCurrentClassLogger();

        /// <summary>
        /// Computes and publishes the enable and visibility states the XAML binds to; it is fed by
        /// HandleUpdateEnableControls and read by the binding getters below.
        /// </summary>
        private EnableStateMonitor m_EnableStateMonitor = null;


        /// <summary>
        /// Active editor module, or null when the plain main view is shown. While it is set, it
        /// receives the scroll viewer's input and the main view's output events, and
        /// editor-prefixed commands.
        /// </summary>
        private IBaseImageEditor m_ActualEditor = null;

        /// <summary>
        /// True only during the run that first found the first-start flag set; CheckFirstStart
        /// clears the stored flag at the same time.
        /// </summary>
        private bool m_bIsfirstStart;

        /// <summary>
        /// Backing field for Instance. Assigned in the constructor and cleared by the finalizer, so
        /// Instance is null before the window is built and after it is finalized.
        /// </summary>
        private static MainWindow g_MainWindow = null;
        /// <summary>
        /// Guards the deferred startup work in Window_ContentRendered, which is hooked to an event
        /// that can fire more than once, so that the work runs a single time.
        /// </summary>
        private bool m_bShownHandled = false;

        /// <summary>
        /// Set while a background image command runs (see ShowProgress). File opening, drag and
        /// drop, and the tool panels are blocked while it is true.
        /// </summary>
        private bool m_bGenericToolsLocked = false;

        /// <summary>
        /// Created lazily by AshInetInteropWindow and then reused, so every call gets the same
        /// helper for this window.
        /// </summary>
        private WindowInteropHelper m_ashInetWindowInteropHelper = null;

        /// <summary>
        /// The loaded image and its processing history. Null means no image is open; most commands
        /// do nothing in that state.
        /// </summary>
        private BGR_ImageProcessorObject m_ActualImage = null;


        /// <summary>
        /// Lets other classes reach the single main window, for example MainWindow.Instance.LoadInt
        /// in handleEditSettings.
        /// </summary>
        public static MainWindow Instance
        {
            get
            {
                return g_MainWindow;
            }

        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged for the given name; nothing happens when no handler is attached.
        /// </summary>
        private void propertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// The order matters: the enable-state monitor and the static instance are set before
        /// InitializeComponent, so XAML construction can already query bindings and Instance.
        /// </summary>
        public MainWindow()
        {

            // To give the translation tool a hint:
            Ash_Lang2.Interop.Lang._("BGR.FirstPoint", "1.");
            Ash_Lang2.Interop.Lang._("BGR.SecondPoint", "2.");
            Ash_Lang2.Interop.Lang._("BGR.ThirdPoint", "3.");


            m_bGenericToolsLocked = false;

            m_bIsfirstStart = false;

            // Start time that Window_Closing compares against to refuse closing during the first
            // seconds after launch.
            m_StartTimeTicks = System.DateTime.Now.Ticks;

            // Created and initialised before InitializeComponent, so the binding getters below
            // return real bindings rather than null while the XAML content is built.
            m_EnableStateMonitor = new EnableStateMonitor();
            m_EnableStateMonitor.Init();


            // first of all: make global variable point to this instance
            g_MainWindow = this;

            // Builds the XAML tree; the named elements used from here on exist only after this
            // call.
            InitializeComponent();

            // The progress indicator starts hidden; the storyboards in ShowProgress show and hide
            // it later.
            this.mainPictureProgressIndicator.Visibility = Visibility.Hidden;


            // Loaded runs after the window has been laid out; MainWindow_Loaded uses it to shrink
            // the window on small monitors.
            Loaded += MainWindow_Loaded;


            this.Title = BGRemover.Codeman.ApplicationName;

            // The drop target on the start screen is prepared here, before any file can be
            // dropped.
            dragFilesHere.Init();

            // Until an image is loaded the tool menu is hidden and its column collapses to Auto;
            // setNewFile and handleStartEditorModule widen it to 335 pixels.
            MainWindowToolMenu.Visibility = Visibility.Hidden;
            this.toolgroupColumn.Width = GridLength.Auto;

        }

        /// <summary>
        /// On monitors shorter than 800 pixels the XAML minimum size could push the window off
        /// screen, so the minimums are dropped and the height is set to 750.
        /// </summary>
        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            if (classes.utils.common.GetMonitorHeight() < 800)
            {
                this.MinHeight = 0;
                this.MinWidth = 0;
                this.Height = 750;
            }
        }

        /// <summary>
        /// Clears the static instance once the window object is collected, so Instance does not
        /// hand out a finalized window.
        /// </summary>
        ~MainWindow()
        {
            g_MainWindow = null;
        }

        #region ApplicationStartup
        /// <summary>
        /// Restores the saved window geometry before the window is shown. If reading the settings
        /// fails, the catch keeps whatever values were already applied, and the XAML defaults stay
        /// in place.
        /// </summary>
        private void Window_Initialized(object sender, EventArgs e)
        {
            // get previous window position and size
            try
            {

                // Defaults are the primary screen's working-area corner and a 1024 by 768 size,
                // used when no stored value exists.
                int left = BGRApp.Instance.LoadInt(Globals.REG_WINDOW_RECT_X, System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Left);
                int top = BGRApp.Instance.LoadInt(Globals.REG_WINDOW_RECT_Y, System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Top);
                int width = BGRApp.Instance.LoadInt(Globals.REG_WINDOW_RECT_WIDTH, 1024);
                int height = BGRApp.Instance.LoadInt(Globals.REG_WINDOW_RECT_HEIGHT, 768);



                // The maximized flag defaults to 1, so the very first launch opens maximized.
                bool maximized = BGRApp.Instance.LoadInt(Globals.REG_WINDOW_MAXIMIZED, 1) != 0;

                // Keeps a saved position that is now off screen (for example after a monitor was
                // removed) from placing the window where it cannot be seen.
                correctWindowCoordinates(ref left, ref top, ref width, ref height);


                // Left, Top, Width and Height are assigned before WindowState, so the restored
                // rectangle is what the window returns to when it leaves the maximized state.
                Left = left;
                Top = top;
                Width = width;
                Height = height;
                if (maximized)
                {
                    WindowState = WindowState.Maximized;
                }


            }
            catch (Exception)
            {
                // ignore, use defaults
            }

            // The translated tooltip is skipped in the designer, where the translation system is
            // not available.
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                this.mainPictureProgressIndicator.ToolTip = Ash_Lang2.Interop.Lang._to("BGR.MainWindow.ClickToAbort", "Click here to abort", this.mainPictureProgressIndicator, FrameworkElement.ToolTipProperty);
            }

        }

        /// <summary>
        /// Keeps the stored top-left corner if it lies on any screen and clips the size to that
        /// screen's working area. Example: x=1800, y=100, width=1024 on a screen whose working area
        /// ends at 1920 gives width min(1024, 120) = 120. If no screen contains the corner, the
        /// position resets to the primary working area and the size to 1024 by 768.
        /// </summary>
        private void correctWindowCoordinates(ref int nX, ref int nY, ref int nWidth, ref int nHeight)
        {
            // check whether rectangle is fully outside of displays, it's not even partly visible.
            // we check only the top left corner, which should be enough

            foreach (System.Windows.Forms.Screen s in System.Windows.Forms.Screen.AllScreens)
            {
                // Bounds is used for the test but WorkingArea for clipping, so a corner on the
                // taskbar counts as on screen and the size is then clipped against the area above
                // or beside it.
                if (s.Bounds.Contains(nX, nY))
                {
                    nWidth = Math.Min(nWidth, s.WorkingArea.Right - nX);
                    nHeight = Math.Min(nHeight, s.WorkingArea.Bottom - nY);
                    return;
                }
            }
            // reset to fixed starup position:
            nX = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Left;
            nY = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Top;
            nWidth = 1024;
            nHeight = 768;
        }




        #endregion ApplicationStartup



        /// <summary>
        /// Lazily wraps this window for native calls that need an owner handle; SendReport calls
        /// EnsureHandle on it, which creates the handle if the window has none yet.
        /// </summary>
        public WindowInteropHelper AshInetInteropWindow
        {
            get
            {
                if (m_ashInetWindowInteropHelper == null)
                {
                    m_ashInetWindowInteropHelper = new WindowInteropHelper(this);
                }
                return m_ashInetWindowInteropHelper;
            }
        }




        #region XAML_Binding_Handling


        /// <summary>
        /// Each binding getter returns null when the monitor is missing; otherwise it hands out the
        /// monitor's binding for that state.
        /// </summary>
        public Binding GetMaskEditorHasResetEnabledBinding()
        {
            if (m_EnableStateMonitor == null)
            {
                return null;
            }
            return m_EnableStateMonitor.GetMaskEditorHasResetEnabledBinding();
        }

        public Binding GetMaskEditorHasChangesBinding()
        {
            if (m_EnableStateMonitor == null)
            {
                return null;
            }
            return m_EnableStateMonitor.GetMaskEditorHasChangesBinding();
        }

        public Binding GetStartScreenVisibilityBinding()
        {
            if (m_EnableStateMonitor == null)
            {
                return null;
            }
            return m_EnableStateMonitor.GetStartScreenVisibilityBinding();
        }


        /// <summary>
        /// Returns the enable-state binding for one command, so a button or menu item bound through
        /// it follows the state last pushed by HandleUpdateEnableControls.
        /// </summary>
        public Binding getBindingFromCommand(MainCommands command)
        {
            if (m_EnableStateMonitor == null)
            {
                return null;
            }
            return m_EnableStateMonitor.getBindingFromCommand(command);
        }

        #endregion XAML_Binding_Handling

        #region Generic_Functions


        /// <summary>
        /// Paired around background image commands in doMainCommand: true locks the generic tools
        /// and starts the show animations, false runs the hide animations and unlocks, in reverse
        /// order.
        /// </summary>
        public void ShowProgress(bool bProgressVisible)
        {
            if (bProgressVisible)
            {
                // Locking first keeps the user from opening or dropping another file while the
                // background worker still uses m_ActualImage.
                LockGenerictools(true);
                
                mainViewProgressIndicator.VerticalAlignment = VerticalAlignment.Center;
                mainViewProgressIndicator.Margin = new Thickness(0);

                mainPictureProgressIndicator.IsHitTestVisible = false;
                mainPictureProgressIndicator.Cursor = Cursors.Arrow;

                mainPictureProgressIndicator.UpdateLayout();

                BeginStoryboard((Storyboard)this.Resources["startProgressIndicator"]);

                BeginStoryboard((Storyboard)this.Resources["ShowMainProgressIndicator"]);

            }
            else
            {
                // Hiding runs the storyboards in reverse order of showing, and the tools are
                // unlocked last, after the indicator has started to disappear.
                BeginStoryboard((Storyboard)this.Resources["HideMainProgressIndicator"]);
                
                BeginStoryboard((Storyboard)this.Resources["endProgressIndicator"]);
                LockGenerictools(false);

            }
        }


        private void handleProgressStoryboards(bool bProgressVisible)
        {
        }

        #endregion Generic_Functions


        private void mainPictureProgressIndicator_MouseEnter(object sender, MouseEventArgs e)
        {

        }

        private void mainPictureProgressIndicator_MouseLeave(object sender, MouseEventArgs e)
        {

        }

        private void mainPictureProgressIndicator_MouseDown(object sender, MouseButtonEventArgs e)
        {
        }


        /// <summary>
        /// Handles window-level commands that must act the same whether or not an editor is active;
        /// it returns true when the command was consumed, so HandleMainCommands stops there.
        /// </summary>
        private bool checkForDirectCommand(MainCommands command)
        {
            // handle some commands directly, that should not be overridden by tools

            switch (command)
            {
                case MainCommands.exitprogram:
                    CloseApp();
                    return true;

                case MainCommands.openfile:
                    HandleBrowseFile();
                    return true;

                case MainCommands.settings:
                    handleEditSettings();
                    return true;

                // Both wizard directions go to the active tool group menu, which knows the current
                // wizard step.
                case MainCommands.wizard_back:
                case MainCommands.wizard_next:
                    HandleWizardAction(command);
                    return true;


                case MainCommands.zoom_fit:
                    mainView.handleMoveCommand(command, true);
                    return true;

                // Zoom steps are relative factors: one plus step scales the view by 1.2, one minus
                // step by 0.8, so plus then minus ends at 0.96 of the start zoom, not exactly
                // back.
                case MainCommands.zoom_plus:
                    mainView.Zoom(1.2);
                    return true;

                // Like zoom_plus, this is consumed here and never reaches the active editor.
                case MainCommands.zoom_minus:
                    mainView.Zoom(0.8);
                    return true;

                case MainCommands.language:
                    OnChangeLanguage();
                    return true;

                case MainCommands.exportas:
                    HandleExportImageAs();
                    return true;


                case MainCommands.help:
                    ShowHelpAutomatic();
                    return true;

                case MainCommands.more:
                    OnMoreButton();
                    return true;

                case MainCommands.pelmerel:
                    OnPelmerelButton();
                    return true;

                case MainCommands.about:
                    ShowAboutDialog();
                    return true;

                case MainCommands.feedback:
                    ShowFeedback();
                    return true;

            }

            return false;
        }


        /// <summary>
        /// Dispatches commands not handled elsewhere, using bit prefixes in the command value:
        /// online-services commands go to the external DLL, editor commands go to the active
        /// editor, and everything else runs on the image object, mostly on a background thread.
        /// </summary>
        private void doMainCommand(MainCommands command)
        {
            // translate them into Image Processor commands, open dialog boxes if neccessary, etc.
            log.Info("MainCommand : " + command.ToString());

            // A command belongs to a group when all bits of the group prefix are set in its value;
            // this group is checked first, so its commands never reach the editor or the image.
            if (((ulong)command & Globals.ainetprefix) == Globals.ainetprefix)
            {

                if (command == MainCommands.problem_report)
                {
                    SendReport("", "", true);
                }
                else
                {
                    // pass on to ainet interop dll
                    WindowInteropHelper interopHelper = new WindowInteropHelper(this);
                    // The DLL receives the command value minus the prefix, which is the menu
                    // item's own number, together with this window's handle as owner.
                    Ash_Inet.Ash_Inet2.AinetResult ainet_result = Ash_Inet.Ash_Inet2.ainet_ProcessMenuItem(interopHelper.EnsureHandle(), (int)((ulong)command - Globals.ainetprefix));

                    // The DLL can ask the application to exit; Shutdown then ends the whole
                    // application, not just this window.
                    if (ainet_result == Ash_Inet.Ash_Inet2.AinetResult.CloseApp)
                    {
                        Application.Current.Shutdown();
                    }

                }
                return;
            }

            // Editor-prefixed commands are dropped when no editor is active, and they never reach
            // the image object.
            if (((ulong)command & Globals.editorcommandprefix) == Globals.editorcommandprefix)
            {
                if (m_ActualEditor != null)
                {
                    m_ActualEditor.HandleCommand(command);
                }
                return;
            }


            // A full collection runs before every image command, so memory freed by earlier images
            // is reclaimed before the next operation allocates.
            HandleGCCollect();
            if (m_ActualImage != null)
            {
                // The clipboard command runs synchronously on the UI thread with the window passed
                // in, because it needs the window handle; a non-negative result shows a
                // confirmation.
                if (command == MainCommands.clipboard)
                {
                    int nResult = m_ActualImage.DoCommandWithWindowHandle((ulong)command, this);
                    HandleShowError(nResult);
                    if (nResult >= 0)
                    {
                        String sMessage = Ash_Lang2.Interop.Lang._("BGR.ContentCopiedToClipboard", "The image was copied to the clipboard.");
                        BGR_Messagebox form = new BGR_Messagebox(Ash_Lang2.Interop.Lang._("BGR.Information.Title", "Information"), sMessage, BGR_Messagebox.MessageImage.Information, BGR_Messagebox.MessageButton.OK);
                        form.HandleShowModal();
                    }
                }
                else
                {
                    // Other image commands run on a worker so the UI stays responsive; the
                    // progress overlay locks the generic tools for the duration.
                    BackgroundWorker worker = new AshBackgroundWorker();
                    worker.DoWork += (object s, DoWorkEventArgs e) =>
                    {
                        try
                        {
                            // The worker stores the command's integer result; an exception becomes
                            // -1, which HandleShowError on the UI thread treats as a failure.
                            e.Result = m_ActualImage.DoCommand((ulong)command);
                        }
                        catch (Exception ex)
                        {
                            log.Exception(ex);
                            e.Result = -1;
                        }

                    };
                    worker.RunWorkerCompleted += (object s, RunWorkerCompletedEventArgs e) =>
                    {
                        // Result meaning as used here: negative shows the error dialog; 0 gives
                        // updateImages(false, true, false); 1 gives (true, true, false); 2 or more
                        // gives (true, true, true), the full size-changing refresh.
                        int nResult = (int)(e.Result);

                        HandleShowError(nResult);
                        // In updateImages only bSizeChanged selects the update path, so results 0
                        // and 1 both refresh the modified image alone and 2 or more also
                        // recalculates the size.
                        updateImages(nResult > 0, true, nResult > 1);
                        ShowProgress(false);
                        HandleForceRefresh();
                    };
                    // Progress is shown before the worker starts, so the tools are locked before
                    // DoWork can touch m_ActualImage.
                    ShowProgress(true);
                    worker.RunWorkerAsync();
                }
            }
        }

        /// <summary>
        /// Non-negative results are success and return at once. A negative result offers to send a
        /// crash report and then, whatever the answer, starts a one-second timer that closes the
        /// window.
        /// </summary>
        public void HandleShowError(int nResult)
        {
            if (nResult >= 0)
            {
                return;
            }
            // The message asks the user to send a report; Yes sends every log and crash file and
            // then clears the stored crash records.
            String sMessage = Ash_Lang2.Interop.Lang._("BGR.Mainwindow.Error.ImageLoadErrorSendReport.Message", "The image could not be processed correctly.\n\nPlease send us a crash report to help diagnose and fix the issue,\n\nWould you like to send it now?");
            BGR_Messagebox form = new BGR_Messagebox(Ash_Lang2.Interop.Lang._("BGR.Error.Title", "Error"), sMessage, BGR_Messagebox.MessageImage.Error, BGR_Messagebox.MessageButton.YesNo);
            // HandleShowModal returns true for Yes on a Yes/No box, as used throughout this class.
            if (form.HandleShowModal())
            {
                SendReport("error detected during image processing", "Crash Report %APPNAME%", true);
                ((BGR.App)System.Windows.Application.Current).CleanupLastCrashes();
            }

            // After any processing error the window closes itself one second later; Window_Closing
            // still applies its startup delay and unsaved-changes prompt.
            StartCloseTimer(1000);
        }


        /// <summary>
        /// When asked for saving purposes, any active editor counts as unsaved work. Otherwise only
        /// the mask editor's own unsaved edits count; the change-background editor never reports
        /// any.
        /// </summary>
        private bool HasUnsavedEdits(bool bForSaveImage)
        {
            if (bForSaveImage)
            {
                return m_ActualEditor != null;
            }

            if (m_ActualEditor == null)
            {
                return false;
            }

            // Editors in other modes are never asked, so the cast to CMaskEditor below only runs
            // on a mask editor.
            if (m_ActualEditor.EditorMode != Globals.editorMode.em_EditMask)
            {
                return false;
            }
            return (m_ActualEditor as CMaskEditor).HasUnsavedMaskEdits();

        }

        private bool HasUnsavedMaskEditorEdits()
        {
            if (m_ActualEditor == null)
            {
                return false;
            }

            if (m_ActualEditor.EditorMode != Globals.editorMode.em_EditMask)
            {
                return false;
            }
            return (m_ActualEditor as CMaskEditor).HasUnsavedMaskEdits();

        }

        /// <summary>
        /// Reports whether the mask editor's reset action is available; false when no mask editor
        /// is active.
        /// </summary>
        private bool IsMaskEditorResetEnabled()
        {
            if (m_ActualEditor == null)
            {
                return false;
            }

            if (m_ActualEditor.EditorMode != Globals.editorMode.em_EditMask)
            {
                return false;
            }
            return (m_ActualEditor as CMaskEditor).ResetEnabled();

        }

        /// <summary>
        /// With no image loaded there is never anything to save. Otherwise either editor edits or
        /// the image's own unapplied history make the document dirty.
        /// </summary>
        private bool HasUnsavedChanges(bool bForSaveImage)
        {
            if (m_ActualImage == null)
            {
                return false;
            }

            return HasUnsavedEdits(bForSaveImage) || m_ActualImage.HasUnsavedChanges();

        }

        /// <summary>
        /// One flag drives both the panels' IsEnabled and the early returns in the file-opening
        /// paths.
        /// </summary>
        private void LockGenerictools(bool bLock)
        {
            m_bGenericToolsLocked = bLock;

            this.MainWindowToolMenu.IsEnabled = !m_bGenericToolsLocked;
            this.bottomToolPanel.IsEnabled = !m_bGenericToolsLocked;
        }

        /// <summary>
        /// Loads a file as the new image and, on success, opens the mask editor and starts the
        /// automatic cutout. Image refresh and enable-state updates run whether or not loading
        /// succeeded.
        /// </summary>
        private void setNewFile(String sFile)
        {
            // The tool menu is revealed for any non-empty path even when loading is then skipped
            // or fails.
            if (sFile.Length > 0)
            {
                this.MainWindowToolMenu.Visibility = Visibility.Visible;
                this.toolgroupColumn.Width = new GridLength(335, GridUnitType.Pixel);
            }

            // While a background command runs, the file is not loaded at all.
            if (m_bGenericToolsLocked)
            {
                return;
            }
            try
            {
                // The UI paths are native file paths; the image loader works on its own URI type.
                Peru.Uri newUri = Peru.Pathes.NativePathToUri(sFile);

                // Only a valid image with a URI counts as success; on failure the previous editor
                // stays closed and the view shows whatever reloadActualImageObjectByUri left
                // behind.
                if (reloadActualImageObjectByUri(newUri, false))
                {
                    // start masked editor here:
                    HandleOpenToolMenu(MainCommands.editor_maskedit, false);
                    handleStartEditorModule(Globals.editorMode.em_EditMask, MainCommands.editor_maskedit, false);
                    if (m_ActualEditor != null)
                    {
                        if (m_ActualEditor.EditorMode == Globals.editorMode.em_EditMask)
                        {
                            (m_ActualEditor as CMaskEditor).DoInitialAutoCutoutExternalThread();
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                log.Exception(ex);
            }

            HandleGCCollect();


            // After the load and the cutout start, the mask editor, if it is active, redraws every
            // image it shows.
            if (m_ActualEditor != null)
            {
                if (m_ActualEditor.EditorMode == Globals.editorMode.em_EditMask)
                {
                    (m_ActualEditor as CMaskEditor).UpdateAllImages();
                }
            }
            HandleForceRefresh();
        }



        /// <summary>
        /// Pushes the current document state to the monitor, which drives the bound enable and
        /// visibility states; exceptions are logged so a refresh never breaks the caller.
        /// </summary>
        public void HandleUpdateEnableControls()
        {
            try
            {
                if (m_EnableStateMonitor != null)
                {
                    // Argument order: any unsaved changes, unsaved editor edits, unsaved mask
                    // edits, mask reset available, and whether an image is loaded.
                    m_EnableStateMonitor.UpdateEnableState(HasUnsavedChanges(false), HasUnsavedEdits(false), HasUnsavedMaskEditorEdits(), IsMaskEditorResetEnabled(), m_ActualImage != null);
                }
                else
                {
                    log.Info("m_MenuItemData is null!!");
                }
            }
            catch (Exception ex)
            {
                log.Exception(ex);
            }

        }


        /// <summary>
        /// Only the two editor commands map to a mode; every other command yields em_unchanged,
        /// which tells callers it is not an editor switch.
        /// </summary>
        private Globals.editorMode MainCommandToEditorMode(MainCommands command)
        {

            Globals.editorMode newMode = Globals.editorMode.em_unchanged;
            switch (command)
            {
                case MainCommands.editor_maskedit:
                    newMode = Globals.editorMode.em_EditMask;
                    break;


                case MainCommands.editor_changeBackground:
                    newMode = Globals.editorMode.em_ChangeBackground;
                    break;


                default:
                    break;
            }
            return newMode;
        }

        /// <summary>
        /// Returns true whenever the command is an editor command, even if the user declined the
        /// switch or the switch threw. In that case bUserBreaks reports whether the new editor was
        /// not started; for non-editor commands it returns false with bUserBreaks false.
        /// </summary>
        public bool ChangeEditorModeByCommand(MainCommands command, bool bReloadOldSettings, ref bool bUserBreaks)
        {
            bUserBreaks = false;
            Globals.editorMode newMode = MainCommandToEditorMode(command);
            if (newMode == Globals.editorMode.em_unchanged)
            {
                return false;
            }

            try
            {
                bool newEditorInitialized = handleStartEditorModule(newMode, command, bReloadOldSettings);

                // handleStartEditorModule returns false only when the user answered No to a leave
                // or undo warning.
                bUserBreaks = !newEditorInitialized;
            }
            catch (Exception ex)
            {
                log.Exception(ex);
            }

            // Returning true here also stops HandleMainCommands, so a declined switch does not
            // fall through to doMainCommand.
            return true;

        }


        /// <summary>
        /// Central entry for buttons, menus and shortcuts. Window-level commands come first, then
        /// editor-mode switches, then everything else; only the last path refreshes the enable
        /// states here.
        /// </summary>
        public void HandleMainCommands(MainCommands command)
        {

            if (checkForDirectCommand(command))
            {
                return;
            }

            bool bBreak = false;

            // Editor switches return before HandleUpdateEnableControls; the editor start and end
            // paths refresh enable states on their own where they need it.
            if (ChangeEditorModeByCommand(command, false, ref bBreak))
            {
                return;
            }

            doMainCommand(command);
            HandleUpdateEnableControls();
        }

        /// <summary>
        /// Forces a full collection and waits for finalizers, so objects released together with an
        /// image are cleaned up before the next step allocates.
        /// </summary>
        private void HandleGCCollect()
        {
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        /// <summary>
        /// Returns true when the caller may go on. Without unsaved changes it returns true at once.
        /// On No the current image and tools are discarded here and true is returned. On Yes the
        /// result of the Save As flow is returned.
        /// </summary>
        private bool ensureChangesSaved()
        {
            bool bRes = true;

            if (HasUnsavedChanges(true))
            {
                HandleGCCollect();
                String sMessage = Ash_Lang2.Interop.Lang._("BGR.Mainwindow.ModifiedFile.Message", "You've modified the current file. Would you like to save your changes?");
                BGR_Messagebox form = new BGR_Messagebox(Ash_Lang2.Interop.Lang._("BGR.Mainwindow.SaveChanges.Caption", "Save changes?"), sMessage, BGR_Messagebox.MessageImage.Information, BGR_Messagebox.MessageButton.YesNo);
                // On No the document is dropped right away, before the caller continues; if the
                // caller then opens nothing, the window is left empty.
                if (!form.HandleShowModal())
                {
                    // don't save changes
                    clearImagesAndTools();
                    HandleGCCollect();
                    return true;
                }
                else
                {
                    // HandleExportImageAs returns false only for a read-only target, so cancelling
                    // the save dialog still lets the caller continue without saving.
                    bRes = HandleExportImageAs();

                }
            }

            return bRes;
        }



        /// <summary>
        /// Each shortcut gets its own RoutedCommand whose name is the string later matched in
        /// ShortCutsExecuted; all of them share one handler.
        /// </summary>
        private void AddShortCut(KeyGesture Gesture, String sName)
        {
            // The command name, not the gesture, identifies the shortcut, so several gestures can
            // share one name.
            RoutedCommand newCommand = new RoutedCommand(sName, typeof(MainWindow));
            newCommand.InputGestures.Add(Gesture);
            CommandBinding commandBinding = new CommandBinding(newCommand, ShortCutsExecuted);

            this.CommandBindings.Add(commandBinding);
        }

        /// <summary>
        /// Sets up shortcuts, the debug log level, first-start integration and the picture viewers
        /// once the window is loaded.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            AddShortCut(new KeyGesture(Key.F1), "F1");
            AddShortCut(new KeyGesture(Key.F5), "F5");
            AddShortCut(new KeyGesture(Key.Right), "Right");
            AddShortCut(new KeyGesture(Key.Left), "Left");
            AddShortCut(new KeyGesture(Key.Up), "Up");
            AddShortCut(new KeyGesture(Key.Down), "Down");
            // Plus and Minus are registered for both the main keyboard keys and the numeric keypad
            // keys under the same names, so both key sets act the same.
            AddShortCut(new KeyGesture(Key.OemPlus, ModifierKeys.Control), "Plus");
            AddShortCut(new KeyGesture(Key.OemMinus, ModifierKeys.Control), "Minus");
            AddShortCut(new KeyGesture(Key.Add, ModifierKeys.Control), "Plus");
            AddShortCut(new KeyGesture(Key.Subtract, ModifierKeys.Control), "Minus");
            AddShortCut(new KeyGesture(Key.B, ModifierKeys.Control), "B");

            // A non-zero stored debuglog value lowers the log threshold to DEBUG for this session.
            if (LoadInt("debuglog", 0) != 0)
            {
                ((Peru.Log)Peru.LogManager.Instance).MinLogLevel = Peru.Log.LogLevel.DEBUG;
            }



            // The Explorer context-menu entry is written only on the first start; OnChangeLanguage
            // rewrites it when the language changes.
            m_bIsfirstStart = CheckFirstStart();
            if (m_bIsfirstStart)
            {
                UpdateWindowsExplorerContextMenu();
            }

            // The viewers must be initialised before any image is loaded; the deferred startup in
            // Window_ContentRendered relies on this having run.
            InitPictureViewers();

            Dialogs.BGR_SettingsDialog.LogSettings();


        }

        /// <summary>
        /// Maps the zoom shortcut names to window commands; names not listed here do nothing at
        /// this level.
        /// </summary>
        void ShortCutsExecutedNormalMode(String sCommand)
        {
            switch (sCommand)
            {

                case "Plus":
                    HandleMainCommands(MainCommands.zoom_plus);
                    break;

                case "Minus":
                    HandleMainCommands(MainCommands.zoom_minus);
                    break;

                case "B":
                    HandleMainCommands(MainCommands.zoom_fit);
                    break;

                default:
                    break;

            }
        }

        /// <summary>
        /// With an editor active, every shortcut goes to the editor first. The zoom shortcuts work
        /// with or without one; without one, F1, F5 and the arrow keys are ignored.
        /// </summary>
        private void ShortCutsExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            String sCommand = ((RoutedCommand)e.Command).Name;

            if (m_ActualEditor != null)
            {
                m_ActualEditor.ExecuteShortCut(sCommand);
            }
            ShortCutsExecutedNormalMode(sCommand);
        }

        /// <summary>
        /// Builds and sends a problem report through the online-services DLL. With bForceAllFiles
        /// every log and crash file is attached. Otherwise the current log and all crashes are
        /// attached, but only if crash logs exist; with none, the report is sent without files.
        /// </summary>
        private void SendReport(String sThoughts, string sSpecialTitle, bool bForceAllFiles)
        {
            // The DLL's attachment list is cleared first, so files from an earlier report are not
            // sent again.
            Ash_Inet.Ash_Inet2.ainet_ProblemReportClearFiles();

            if (bForceAllFiles || ((BGR.App)System.Windows.Application.Current).HasCrashLogs())
            {
                String[] logfile_paths;
                if (bForceAllFiles)
                {
                    logfile_paths = ((BGR.App)System.Windows.Application.Current).GetLogFileList_AllLogsAndAllCrashes();
                }
                else
                {
                    logfile_paths = ((BGR.App)System.Windows.Application.Current).GetLogFileList_ActualLogAndAllCrashes();
                }
                foreach (String sPath in logfile_paths)
                {
                    Ash_Inet.Ash_Inet2.ainet_ProblemReportAddFile(sPath);
                }
            }

            // The window handle is passed so the DLL's send dialog has this window as owner.
            Ash_Inet.Ash_Inet2.ainet_ProblemReportSend(this.AshInetInteropWindow.EnsureHandle());
        }


        /// <summary>
        /// Registers the Explorer right-click entry under the translated text, with %APPNAME%
        /// replaced by the product name.
        /// </summary>
        private void UpdateWindowsExplorerContextMenu()
        {
            String sContextMenuEntry = Ash_Lang2.Interop.Lang._("BGR.ContextMenu.Text", "Open with %APPNAME%");
            sContextMenuEntry = sContextMenuEntry.Replace("%APPNAME%", BGRemover.Codeman.ApplicationName);
            BGRApp.Instance.UpdateContextMenuEntries(sContextMenuEntry);

        }

        /// <summary>
        /// The stored flag defaults to 1 and is written as 0 on each call, so only the first call
        /// on a fresh installation returns true.
        /// </summary>
        private bool CheckFirstStart()
        {
            // The read comes before the write; swapping them would make this always return false.
            bool result = LoadInt(Globals.REG_FIRSTSTART, 1) != 0;
            StoreInt(Globals.REG_FIRSTSTART, 0);
            return result;
        }

        #region StorageHandling

        public object loadResource(String sResourceName)
        {
            return TryFindResource(sResourceName);
        }

        // storing and retrieving data based on system-wide settings
        public void StoreString(String sName, String sValue)
        {
            BGRApp.Instance.StoreString(sName, sValue);
        }
        public String LoadString(String sName, String sDefault)
        {
            return BGRApp.Instance.LoadString(sName, sDefault);
        }
        /// <summary>
        /// Booleans are stored as integers: any non-zero value reads as true.
        /// </summary>
        public bool LoadBool(String sName, bool bDefault)
        {
            return LoadInt(sName, bDefault ? 1 : 0) != 0;
        }
        /// <summary>
        /// A null value is stored as 0, the same as false.
        /// </summary>
        public void StoreBool(String sName, bool? bValue)
        {
            StoreInt(sName, bValue != null && (bool)bValue ? 1 : 0);
        }

        public void StoreInt(String sName, int nValue)
        {
            BGRApp.Instance.StoreInt(sName, nValue);
        }

        public int LoadInt(String sName, int nDefault)
        {
            return BGRApp.Instance.LoadInt(sName, nDefault);
        }

        public long LoadInt64(string sName, long nDefault)
        {
            return BGRApp.Instance.LoadInt64(sName, nDefault);
        }

        public void StoreInt64(string sName, long nValue)
        {
            BGRApp.Instance.StoreInt64(sName, nValue);
        }

        public void StoreSystemString(String sName, String sValue)
        {
            BGRApp.Instance.StoreSystemString(sName, sValue);
        }
        public String LoadSystemString(String sName, String sDefault)
        {
            return BGRApp.Instance.LoadSystemString(sName, sDefault);
        }

        #endregion StorageHandling

        #region Images

        #region mainView



        /// <summary>
        /// Switches the tool group menu to the panel for the command; it is skipped at design time,
        /// where the menu's runtime setup is not available.
        /// </summary>
        protected void HandleOpenToolMenu(MainCommands command, bool bUpdateImages)
        {
            // DesignerProperties does not work before Window.Show() is called, therefor duplicate protection here
            // we will not use references to Window.Current, since that would not run at designtime and is not bulletproof
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                this.activeToolGroupMenu.switchToToolMenu(command);
            }
        }


        #endregion mainView

        /// <summary>
        /// Forwards scroll viewer size changes so the main view can recompute its layout and zoom
        /// for the new area.
        /// </summary>
        private void ScrollViewer_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            mainView.OnSizeChanged(e);
        }


        #endregion Images

        #region File_Menu


        /// <summary>
        /// Opens an image through the file dialog. It does nothing while tools are locked and stops
        /// if the unsaved-changes prompt returns false. Multiselect is enabled, but only the first
        /// chosen file is loaded.
        /// </summary>
        private void HandleBrowseFile()
        {
            if (m_bGenericToolsLocked)
            {
                return;
            }

            if (!ensureChangesSaved())
            {
                return;
            }

            // The Windows Forms dialog is used here; its ShowDialog result is compared with
            // Forms.DialogResult.OK.
            System.Windows.Forms.OpenFileDialog openfiledlg = new System.Windows.Forms.OpenFileDialog();

            openfiledlg.CheckFileExists = true;
            openfiledlg.CheckPathExists = true;
            // An empty stored folder is used as is; the dialog then picks its own starting folder.
            openfiledlg.InitialDirectory = Instance.LoadString(Globals.REG_OPENFILE_LASTFOLDER, "");
            openfiledlg.Multiselect = true;
            openfiledlg.ShowHelp = false;
            openfiledlg.Filter = Instance.GetSupportedFileExtensionsLoad();
            if (openfiledlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                String[] filenames = openfiledlg.FileNames;
                if (filenames.Length > 0)
                {
                    // The active editor is ended before loading, so it is not left attached to the
                    // old image.
                    closeAllTools(false);

                    setNewFile(filenames[0]);
                    // Stores the folder of the first selected file under the last-folder key.
                    // The next dialog uses it as InitialDirectory.
                    StoreString(Globals.REG_OPENFILE_LASTFOLDER, System.IO.Path.GetDirectoryName(filenames[0]));
                }
            }
        }


        #endregion File_Menu

        #region Close_Application

        private void CloseApp()
        {
            log.Info("Calling close...");
            Close();
        }

        #endregion Close_Application

        /// <summary>
        /// Forces a full image refresh and redraw of both the window and the main view, after a
        /// collection; used after background commands and file loads.
        /// </summary>
        private void HandleForceRefresh()
        {
            HandleGCCollect();
            updateImages(true, true, true);

            this.InvalidateVisual();
            mainView.InvalidateVisual();
        }


        /// <summary>
        /// Ends any editor, disposes the image and refreshes the enable states, leaving the empty
        /// start state.
        /// </summary>
        private void clearImagesAndTools()
        {
            closeAllTools(false);
            deleteActualImageObject();
            HandleUpdateEnableControls();

        }

        /// <summary>
        /// Refreshes the main view from the image. bSizeChanged chooses between a full
        /// image-and-size update and a modified-image-only update; on an exception it shows the
        /// error flow with -100 and returns false.
        /// </summary>
        public bool updateImages(bool bOriginal, bool bModified, bool bSizeChanged)
        {
            try
            {

                // Size changes need the full path, because the view's layout depends on the image
                // dimensions.
                if (bSizeChanged)
                {
                    mainView.updateImagesAndSize(Globals.PictureIdModified);
                }
                else
                {
                    mainView.updateModifiedImage(true);
                }



                mainView.InvalidateVisual();
                HandleUpdateEnableControls();
                return true;
            }
            catch (Exception ex)
            {
                // -100 is negative, so HandleShowError offers a crash report and schedules the
                // window to close.
                log.Exception(ex);
                HandleShowError(-100);
            }

            return false;
        }

        /// <summary>
        /// Detaches the image from the view before disposing it, so the view never draws a disposed
        /// object; collections run before and after to reclaim its memory promptly.
        /// </summary>
        private void deleteActualImageObject()
        {
            HandleGCCollect();

            try
            {
                // Passing null clears the view's reference to the image processor.
                mainView.setImageProcessor(null);
                mainView.InvalidateVisual();

                if (m_ActualImage != null)
                {
                    m_ActualImage.Dispose();
                }

                m_ActualImage = null;
                HandleUpdateEnableControls();
            }
            catch (Exception ex)
            {
                log.Exception(ex);
            }

            HandleGCCollect();
        }


        /// <summary>
        /// Replaces the current image with the file at uri. Load errors show a message unless
        /// bQuiet is set and leave no image. The return value is true only for a valid image that
        /// has a URI.
        /// </summary>
        private bool reloadActualImageObjectByUri(Peru.Uri uri, bool bQuiet)
        {
            HandleGCCollect();
            try
            {
                // A null URI clears the current image and fails.
                if (uri == null)
                {
                    deleteActualImageObject();
                    return false;
                }
                // A missing file fails before anything is deleted, so the previous image stays
                // loaded.
                if (Peru.System.FileExists(uri) == false)
                {
                    return false;
                }
                if (uri != null)
                {
                    deleteActualImageObject();

                    // with change to .net framework 4.6 this load does not work, when called from within
                    // a Loaded-Handler. So I need to go back into another thread and reset the call stack
                    m_ActualImage = BGRApp.Instance.BGR_LoadEditImageThreaded(this, uri);

                    // A null result means the loader could not open the file; the message is
                    // queued through the dispatcher so it shows after the current Loaded handler.
                    if (m_ActualImage == null)
                    {
                        if (!bQuiet)
                        {
                            // invoke to get it in UI Thread, but delayed until loaded event has finished. This makes it work again
                            this.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)(() =>
                            {
                                log.Info("error loading image - file format not supported");

                                String info = Ash_Lang2.Interop.Lang._("BGR.loadImageError", "Could not load the image. It is possible that the file format is not supported.");
                                BGR_Messagebox form = new BGR_Messagebox(Ash_Lang2.Interop.Lang._("BGR.Information.Title", "Information"), info, BGR_Messagebox.MessageImage.Information, BGR_Messagebox.MessageButton.OK);
                                form.HandleShowModal();

                            }));
                        }

                    }
                    else
                    {
                        // check for inner error:
                        String sLoadingError = m_ActualImage.GetLoadingError();
                        String sTranslateId = m_ActualImage.GetLoadingErrorId();
                        // A non-empty loading error is translated through its ID, with the
                        // loader's text as fallback, then shown, and the half-loaded image is
                        // discarded.
                        if (sLoadingError.Length > 0)
                        {
                            sLoadingError = Ash_Lang2.Interop.Lang._(sTranslateId, sLoadingError);
                            if (!bQuiet)
                            {
                                this.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)(() =>
                                {
                                    log.Info("error loading image: " + sLoadingError);

                                    String sMessage = "%TEXT%";
                                    sMessage = sMessage.Replace("%TEXT%", sLoadingError);

                                    BGR_Messagebox form = new BGR_Messagebox(Ash_Lang2.Interop.Lang._("BGR.Information.Title", "Information"), sMessage, BGR_Messagebox.MessageImage.Information, BGR_Messagebox.MessageButton.OK);
                                    form.HandleShowModal();

                                }));
                            }
                            deleteActualImageObject();
                        }
                        else if (!m_ActualImage.IsValid())
                        {
                            if (!bQuiet)
                            {
                                this.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)(() =>
                                {
                                    log.Info("error loading image - file format not supported");

                                    String info = Ash_Lang2.Interop.Lang._("BGR.loadImageError", "Could not load the image. It is possible that the file format is not supported.");
                                    BGR_Messagebox form = new BGR_Messagebox(Ash_Lang2.Interop.Lang._("BGR.Information.Title", "Information"), info, BGR_Messagebox.MessageImage.Information, BGR_Messagebox.MessageButton.OK);
                                    form.HandleShowModal();

                                }));
                            }
                            deleteActualImageObject();
                        }
                        else
                        {
                            try
                            {
                                // Attaching to the view can still throw; then the message is shown
                                // directly and the image object stays assigned.
                                mainView.setImageProcessor(m_ActualImage);
                            }
                            catch (Exception ex)
                            {
                                log.Exception(ex);
                                if (!bQuiet)
                                {
                                    String info = Ash_Lang2.Interop.Lang._("BGR.loadImageError", "Could not load the image. It is possible that the file format is not supported.");
                                    BGR_Messagebox form = new BGR_Messagebox(Ash_Lang2.Interop.Lang._("BGR.Information.Title", "Information"), info, BGR_Messagebox.MessageImage.Information, BGR_Messagebox.MessageButton.OK);
                                    form.HandleShowModal();
                                }
                            }

                        }

                    }
                    // Memory from the replaced image is collected before the view redraws.
                    HandleGCCollect();

                }
                else
                {
                    clearImagesAndTools();
                }

                mainView.InvalidateVisual();
                HandleUpdateEnableControls();
            }
            catch (Exception ex)
            {
                log.Exception(ex);
            }

            // Checks the final state rather than tracking success along the way, so every branch
            // that disposed the image ends here as false.
            return m_ActualImage != null && m_ActualImage.IsValid() && (m_ActualImage.ActualUri() != null);
        }



        /// <summary>
        /// Links the scroll viewer and main view; with no editor active the main view handles
        /// scroll viewer input itself and has no output listener. Editors replace both links, and
        /// endActualEditor restores them.
        /// </summary>
        private void InitPictureViewers()
        {
            mainScrollViewer.Init();
            mainView.Init(mainScrollViewer);

            // The cast requires the main view to implement the input listener interface.
            mainScrollViewer.inputEventListener = (IInputEventListener)mainView;
            mainView.outputEventListener = null;  // this is only for editor modules

            mainView.InvalidateVisual();
        }

        #region Tools_Menu



        /// <summary>
        /// Fills the translated attribution text by replacing %NAME% and %DESTINATION% with the
        /// library name and link.
        /// </summary>
        private String GetLibCopyrightNotice(String sName, String sLink)
        {
            return Ash_Lang2.Interop.Lang._("BGR.MainWindow.About.ExternalLibReference", "This software uses the %NAME% library. See %DESTINATION% for details.").Replace("%NAME%", sName).Replace("%DESTINATION%", sLink);
        }

        private void ShowFeedback()
        {
            AshInetHelper.ExecuteAshInetFeedbackFunction();
        }

        private void ShowAboutDialog()
        {
            AboutDialog aboutDlg = new AboutDialog(false);
            aboutDlg.CenterOnParent(this);

            aboutDlg.addStaticTextBlock(GetLibCopyrightNotice("ImageMagick", "https://imagemagick.org/"));
            aboutDlg.addStaticTextBlock(GetLibCopyrightNotice("dcraw", "http://www.cybercom.net/~dcoffin/dcraw/"));
            aboutDlg.addStaticTextBlock(GetLibCopyrightNotice("WPF Animated Gif", "https://github.com/XamlAnimatedGif/WpfAnimatedGif"));
            aboutDlg.addStaticTextBlock(GetLibCopyrightNotice("DIS", "https://github.com/xuebinqin/DIS"));
            aboutDlg.addStaticTextBlock(GetLibCopyrightNotice("Pymatting", "https://github.com/pymatting/pymatting"));
            aboutDlg.addStaticTextBlock(GetLibCopyrightNotice("ONNX", "https://github.com/onnx/onnx"));


            aboutDlg.ProductText = BGRemover.Codeman.ApplicationName + " " + "(" + BGRemover.Codeman.VersionLong + ")";
            aboutDlg.ProductCopyright = BGRemover.Codeman.ApplicationCopyright;
            aboutDlg.Header = new BGR.Controls.HeaderUserControl();
            aboutDlg.SizeToContent = SizeToContent.Height;
            // The left margin of 8 + 45 = 53 pixels leaves room beside the content, while the
            // other sides use 8.
            aboutDlg.ContentGrid.Margin = new Thickness(8 + 45, 8, 8, 8);
            aboutDlg.OnLinkClicked += AboutDialog_OnLinkClicked;

            aboutDlg.ShowDialog();
        }



        /// <summary>
        /// After the language dialog closes, the current language ID is stored, passed to the
        /// online-services DLL and used to rewrite the Explorer entry, even if the choice did not
        /// change.
        /// </summary>
        private void OnChangeLanguage()
        {
            LanguageDialog dlg = new LanguageDialog("BGRemoverCS", "", "");
            dlg.CenterOnParent(this);
            dlg.Header = new BGR.Controls.HeaderUserControl();
            dlg.HandleShowModal();
            // Stored under the current-language key, so the choice is available on later runs.
            this.StoreString(Globals.REG_CURRENT_LANGUAGE, Ash_Lang2.AshLangManager.CurrentLanguage.FullID);

            Ash_Inet.Ash_Inet2.ainet_SetProductLang(Ash_Lang2.AshLangManager.CurrentLanguage.FullID);


            // update translation of right click menu:
            UpdateWindowsExplorerContextMenu();
        }


        /// <summary>
        /// A new menu is built on each click, attached to the button and opened at once; its items
        /// reach ContextMenuItem_Click.
        /// </summary>
        private void OnMoreButton()
        {
            ContextMenu m = ContextMenuFactory.CreateMoreMenu();
            m.PlacementTarget = moreButton;
            moreButton.ContextMenu = m;
            m.IsOpen = true;
        }

        private void OnPelmerelButton()
        {
            ContextMenu m = ContextMenuFactory.CreatePelmerelMenu();
            m.PlacementTarget = pelmerelButton;
            pelmerelButton.ContextMenu = m;
            m.IsOpen = true;
        }

        /// <summary>
        /// Shared click handler for menu items built by the factory; the sender must be a
        /// MainCommandsMenuItem.
        /// </summary>
        public void ContextMenuItem_Click(object sender, RoutedEventArgs e)
        {
            MainCommandsMenuItem mi = sender as MainCommandsMenuItem;
            HandleMainCommands(mi.MainCommand);
        }

        /// <summary>
        /// Runs Save As for the current image and returns false only when the chosen target is
        /// read-only or the threaded export reports a non-zero result; with no image or no URI, and
        /// on a cancelled dialog, it returns true.
        /// </summary>
        private bool HandleExportImageAs()
        {
            // Nothing is loaded, so there is nothing to save and the caller may go on.
            if (m_ActualImage == null || m_ActualImage.ActualUri() == null)
            {
                return true;
            }

            System.Windows.Forms.SaveFileDialog savefiledlg = new System.Windows.Forms.SaveFileDialog();
            savefiledlg.Filter = m_ActualImage.GetSupportedFileExtensionsSave();
            savefiledlg.FilterIndex = 0;

            bool bForPNG = false;
            String sDefaultExt = ".jpg";

            // The default extension is .jpg unless the filter list begins with .png; only then is
            // the export done with transparency.
            if (savefiledlg.Filter.StartsWith(".png"))
            { // enable png save with transparency -> not used in BGR, but it might be usefull in the future
                sDefaultExt = ".png";
                bForPNG = true;
            }

            // The starting folder is the image's own folder, unless a stored last Save As folder
            // still exists on disk.
            Peru.Uri initialDir = m_ActualImage.ActualUri();
            if (Peru.Pathes.HasParentFolder(initialDir))
            {
                initialDir = Peru.Pathes.GetParentFolderUri(initialDir);
            }

            String initialDirOverrideString = LoadString(Globals.REG_LAST_SAVEAS_DIRECTORY, String.Empty);
            if (!String.IsNullOrEmpty(initialDirOverrideString))
            {
                Peru.Uri initialUri = new Peru.Uri(initialDirOverrideString);
                if (Peru.System.FolderExists(initialUri))
                {
                    initialDir = initialUri;
                }
            }
            savefiledlg.InitialDirectory = Peru.Pathes.UriToNativePath(initialDir);
            savefiledlg.DefaultExt = sDefaultExt;
            // Only the file name without extension is suggested; the dialog adds the default
            // extension.
            if (Peru.Pathes.HasFilename(m_ActualImage.ActualUri()))
            {
                savefiledlg.FileName = Peru.Pathes.GetFileNameWithoutExtension(m_ActualImage.ActualUri());
            }

            bool isReadOnlyMedium = false;

            if (savefiledlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                Peru.Uri fileUri = Peru.Pathes.NativePathToUri(savefiledlg.FileName);
                // The folder is remembered as soon as a target is chosen, even if saving then
                // fails.
                StoreString(Globals.REG_LAST_SAVEAS_DIRECTORY, fileUri.ParentFolderURI.ToString());
                // Read-only targets are rejected before any export is attempted.
                isReadOnlyMedium = BGRApp.Instance.IsFileOnReadOnlyMedium(fileUri);
                if (!isReadOnlyMedium)
                {
                    int nResult = 0;
                    // The export result comes back through nResult; any non-zero value is treated
                    // like a read-only target.
                    m_ActualImage.ExportAsDependenceThreaded(this, bForPNG, fileUri, ref nResult);

                    if (nResult != 0)
                    {
                        isReadOnlyMedium = true;
                    }

                }

                // A read-only medium and a failed export both show the same cannot-save message
                // with the chosen file name.
                if (isReadOnlyMedium)
                {
                    String sMessage = Ash_Lang2.Interop.Lang._("BGR.Mainwindow.SaveAsErrorReadOnly.text", "The file '%NAME%' cannot be saved because it is on a read-only medium.\n\nPlease select a different location.");
                    sMessage = sMessage.Replace("%NAME%", fileUri.Filename);
                    BGR_Messagebox form = new BGR_Messagebox(Ash_Lang2.Interop.Lang._("BGR.Mainwindow.SaveAsReadOnly.title", "Cannot save"), sMessage, BGR_Messagebox.MessageImage.Information, BGR_Messagebox.MessageButton.OK);
                    form.HandleShowModal();
                }
            }
            return !isReadOnlyMedium;
        }


        /// <summary>
        /// Ends the active editor and refreshes the images; bBreak is passed through to the
        /// editor's EndTool.
        /// </summary>
        public void closeAllTools(bool bBreak)
        {
            // nowadays this is only active when loading new images. If this behaviour changes, we might need
            // to update this
            endActualEditor(true, bBreak);
        }

        /// <summary>
        /// Ends the editor, clears the reference, closes the tool panels, hands input back to the
        /// main view and redraws. A negative EndTool result then goes to HandleShowError, which
        /// closes the window.
        /// </summary>
        public void endActualEditor(bool bUpdateImages, bool bBreak)
        {
            int nResult = 0;
            if (m_ActualEditor != null)
            {
                // The editor is cleared right after EndTool so no later step in this method routes
                // input or commands to it.
                nResult = m_ActualEditor.EndTool(bBreak);
                m_ActualEditor = null;
            }
            // bUpdateImages false lets handleStartEditorModule skip the refresh when a new editor
            // follows at once.
            closeMenusGoBackToMainView(bUpdateImages);
            mainScrollViewer.inputEventListener = (IInputEventListener)mainView;
            mainView.outputEventListener = null;  // this is only for editor modules
            mainView.InvalidateVisual();
            HandleShowError(nResult);
        }

        // create module, if necessary
        // returns true, when a new editor starts and herefor needed settings are set up
        private bool handleStartEditorModule(Globals.editorMode newMode, MainCommands command, bool bReloadOldSettings)
        {
            // Starting the mode that is already active does nothing and counts as success.
            // Otherwise the current editor is ended, asking first where work would be lost, then
            // the view is reset and the new editor is created. This code uses m_ActualImage
            // without a null check, so an image must be loaded.
            bool bBreak = false;
            if ((m_ActualEditor != null) && (m_ActualEditor.EditorMode == newMode))
            {
                return true;
            }
            if (m_ActualEditor != null)
            {
                if (m_ActualEditor.EditorMode != newMode)
                {
                    // A non-negative value means the image already carries this command's effect;
                    // switching warns that recent background changes will be undone, and No aborts
                    // with false.
                    if (m_ActualImage.HasAlreadyEffect((ulong)command) >= 0)
                    {

                        string message = Ash_Lang2.Interop.Lang._("BGR.SwitchToObjectDetectionWarning", "Switchting to object detection mode will undo all recent background changes! Do you still want to switch to object detection mode?");
                        BGR_Messagebox dlg = new BGR_Messagebox(Ash_Lang2.Interop.Lang._("BGR.Warning.Title", "Warning"), message, BGR_Messagebox.MessageImage.Warning, BGR_Messagebox.MessageButton.YesNo);
                        // Yes sets bBreak, so the old editor is ended with break set.
                        bBreak = dlg.HandleShowModal();
                        if (!bBreak)
                        {
                            return false;
                        }
                    }
                    else if (this.HasUnsavedEdits(false))
                    {
                        // Otherwise unsaved editor edits are offered for discarding; No aborts and
                        // Yes ends the old editor with break set.
                        string message = Ash_Lang2.Interop.Lang._("BGR.UnappliedChangesLeaveEditor", "Some changes have not been applied and will be ignored, if you leave the editor. Do you still want to leave the editor?");
                        BGR_Messagebox dlg = new BGR_Messagebox(Ash_Lang2.Interop.Lang._("BGR.Warning.Title", "Warning"), message, BGR_Messagebox.MessageImage.Warning, BGR_Messagebox.MessageButton.YesNo);
                        if (!dlg.HandleShowModal())
                        {
                            return false;
                        }
                        bBreak = true;
                    }
                }
                // Images are not refreshed here, because the new editor sets up the view right
                // after.
                endActualEditor(false, bBreak);
            }

            // Each new editor starts from a fit-to-window view.
            mainView.handleMoveCommand(MainCommands.zoom_fit, false);
            HandleGCCollect();

            // A non-negative ID is a history point the image must be rolled back to before this
            // editor can work; negative means no rollback.
            Int64 nUndo = m_ActualImage.CommandNeedsUndo((ulong)command);
            if (nUndo >= 0)
            {
                m_ActualImage.RevertHistoryToId(nUndo);
            }

            // Only the mask and change-background modes create an editor; any other mode leaves
            // m_ActualEditor null, and the method still returns true.
            if (newMode == Globals.editorMode.em_EditMask)
            {
                m_ActualEditor = new CMaskEditor(mainView, mainView);
            }
            else if (newMode == Globals.editorMode.em_ChangeBackground)
            {
                m_ActualEditor = new CChangebackgroundImageEditor(mainView, mainView);
            }


            // The new editor takes over the scroll viewer's input and the main view's output
            // events until endActualEditor restores them.
            if (m_ActualEditor != null)
            {
                MainWindowToolMenu.Visibility = Visibility.Visible;

                this.toolgroupColumn.Width = new GridLength(335, GridUnitType.Pixel);

                // The casts require every editor type to implement both listener interfaces.
                mainScrollViewer.inputEventListener = (IInputEventListener)m_ActualEditor;
                mainView.outputEventListener = (IOutputEventListener)m_ActualEditor;  // this is only for editor modules

                mainView.InvalidateVisual();

                // The panel matching the command is activated, given to the editor in Init, and
                // then given the editor as its action handler, in that order.
                IImageEditorPanel activeSubMenu = this.activeToolGroupMenu.getAndActivateItem(command);

                m_ActualEditor.Init(activeSubMenu);

                activeSubMenu.setActionHandler(m_ActualEditor, bReloadOldSettings);
            }

            // True here means the requested editor is active, or the mode has no editor.
            return true;
        }

        /// <summary>
        /// Closes every tool panel, hides the tool menu and collapses its column back to Auto;
        /// images are refreshed only when asked.
        /// </summary>
        protected void closeMenusGoBackToMainView(bool bUpdateImages)
        {
            activeToolGroupMenu.closeAllPanels();
            MainWindowToolMenu.Visibility = Visibility.Hidden;
            this.toolgroupColumn.Width = GridLength.Auto;


            if (bUpdateImages)
            {
                updateImages(true, true, true);
            }

        }


        #endregion Tools_Menu

        #region util

        public String GetSupportedFileExtensionsLoad()
        {
            return BGRApp.Instance.GetSupportedFileExtensionsLoad();
        }




        #endregion util

        /// <summary>
        /// The uninstall link opens the uninstall help topic; every other link type opens a legal
        /// link.
        /// </summary>
        private void AboutDialog_OnLinkClicked(AboutDialog.LinkType type)
        {
            if (type == AboutDialog.LinkType.uninstall)
            {
                ShowHelpByTopic(Globals.HelpIDUninstallInstructions);
            }
            else
            {
                AshInetHelper.OpenLegalLink(type);
            }
        }


        /// <summary>
        /// Uses the active editor's help topic when one is active, else the contents page, and
        /// opens it in the current language.
        /// </summary>
        public void ShowHelpAutomatic()
        {
            String sHelpTopic = Globals.HelpIDContents;
            if (m_ActualEditor != null)
            {
                sHelpTopic = m_ActualEditor.GetHelpTopic();
            }
            ShowHelpByTopic(sHelpTopic);

        }
        public void ShowHelpByTopic(string sHelpTopic)
        {
            BGRApp.Instance.ShowHelp(Ash_Lang2.AshLangManager.CurrentLanguage.FullID, sHelpTopic);
        }


        private int CheckProgramInstallation()
        {
            return BGRApp.Instance.CheckProgramInstallation();
        }

        private int InstallObjectDetectionLibs(int nMode)
        {
            return BGRApp.Instance.InstallObjectDetectionLibs(nMode);
        }


        /// <summary>
        /// Runs the post-show startup once, queued through the dispatcher so it runs after this
        /// rendering pass. A non-zero result from OnWindowShown closes the window; otherwise
        /// logging is initialised, the installation is checked and finished if needed, and a file
        /// given on the command line is opened.
        /// </summary>
        private void Window_ContentRendered(object sender, EventArgs e)
        {
            // this event is needed to handle higher DPI settings in Win 8.1

            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                // ContentRendered can fire again; the flag keeps this startup code to one run.
                if (!m_bShownHandled)
                {
                    m_bShownHandled = true;
                    // Any non-zero result ends startup and closes the window; only the code
                    // handled below gets an extra message first.
                    int nResult = BGRApp.Instance.OnWindowShown(this);
                    if (nResult != 0)
                    {
                        // 6 is code for dependency failed error:
                        if (nResult == 6)
                        {
                            System.Windows.Forms.MessageBox.Show("A dependency component caused an error. Please concact our support team.", "Error");
                        }

                        CloseApp();
                        return;
                    }

                    ((AshApplication)Application.Current).LogFolderOverridePath = Ash_Inet.AshInetManager.GetLogPath();

                    ((AshApplication)Application.Current).InitializeLogManager();

                    ((BGR.App)Application.Current).initLogs();


                    // Positive means the components still need setting up on first use; negative
                    // means a broken installation.
                    int nInstallationCheckResult = CheckProgramInstallation();
                    int nInstallLibsResult = 0;
                    // A modeless notice stays open while the libraries install synchronously, and
                    // is closed afterwards.
                    if (nInstallationCheckResult > 0)
                    {
                        // first use -> show installation notice
                        String info = Ash_Lang2.Interop.Lang._("BGR.Message.FirstUse", "Please wait while the application is getting ready for first use.");
                        BGR_InstallDependenciesDialog messageBoxForm = new BGR_InstallDependenciesDialog(Ash_Lang2.Interop.Lang._("BGR.Information.Title", "Information"), info);
                        messageBoxForm.CenterOnParent(this);
                        messageBoxForm.Show();

                        // A negative install result is treated the same as a failed installation
                        // check below.
                        nInstallLibsResult = InstallObjectDetectionLibs(1);

                        messageBoxForm.Close();
                    }

                    // Either failure shows the reinstall message and closes the window; no file is
                    // opened.
                    if ((nInstallationCheckResult < 0) || (nInstallLibsResult < 0))
                    {
                        String info = Ash_Lang2.Interop.Lang._("BGR.Reinstall", "The program was not installed correctly. Please reinstall.");
                        BGR_Messagebox messageBoxForm = new BGR_Messagebox(Ash_Lang2.Interop.Lang._("BGR.Error.Title", "Error"), info, BGR_Messagebox.MessageImage.Error, BGR_Messagebox.MessageButton.OK);
                        messageBoxForm.HandleShowModal();
                        CloseApp();
                    }
                    else
                    {
                        try
                        {
                            // An empty path means no file was given at launch; loading is also
                            // skipped while tools are locked.
                            String filepath = ((BGR.App)Application.Current).GetOpenFileCommand();

                            if ((filepath.Length > 0) && (!m_bGenericToolsLocked))
                            {
                                setNewFile(filepath);
                            }
                        }
                        catch (Exception ex)
                        {
                            log.Exception(ex);
                        }

                    }




                }
            }), null);



        }


        /// <summary>
        /// Detaches the application's callbacks during shutdown, before the window geometry is
        /// stored and the image is disposed.
        /// </summary>
        private void BreakCallbacks()
        {
            BGRApp.Instance.BreakCallbacks();
        }



        /// <summary>
        /// One timer, created lazily in StartCloseTimer and reused; it closes the window when it
        /// fires.
        /// </summary>
        System.Windows.Forms.Timer m_RecloseTimer = null;
        /// <summary>
        /// Set in the constructor; Window_Closing compares DateTime ticks against it.
        /// </summary>
        Int64 m_StartTimeTicks = 0;

        /// <summary>
        /// Schedules a Close after nIntervall milliseconds; calling it again restarts the same
        /// timer with the new interval. The timer stops before closing, so it fires only once per
        /// start.
        /// </summary>
        private void StartCloseTimer(int nIntervall)
        {
            if (m_RecloseTimer == null)
            {
                m_RecloseTimer = new System.Windows.Forms.Timer();
                m_RecloseTimer.Tick += (object s, EventArgs e) =>
                {
                    m_RecloseTimer.Stop();
                    Close();
                };
            }
            m_RecloseTimer.Interval = nIntervall;
            m_RecloseTimer.Start();
        }

        /// <summary>
        /// Closing is deferred during the first seconds after launch, and cancelled if the user
        /// does not get the changes saved. Otherwise callbacks are detached, the window geometry is
        /// stored and the image is disposed.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs eArgs)
        {
            // The editor is ended before the checks, so it is closed even when the close is then
            // cancelled.
            this.closeAllTools(false);
            // DateTime ticks are 100 ns, so 100000000 ticks is 10 seconds; a close request in that
            // window is cancelled and retried after 5 seconds, and repeats until 10 seconds have
            // passed.
            if (((DateTime.Now.Ticks - m_StartTimeTicks) < 100000000))
            {
                this.StartCloseTimer(5000);
                eArgs.Cancel = true;
                return;
            }



            // A false result from the save prompt (a read-only target) cancels the close, so the
            // image stays open.
            if (ensureChangesSaved() == false)
            {
                eArgs.Cancel = true;
                return;
            }

            this.log.Info("Program closing... ");
            // Callbacks are cut before the image is disposed below.
            this.BreakCallbacks();

            // Width and height come from ActualWidth and ActualHeight, the rendered size, and are
            // read back by Window_Initialized on the next start.
            BGRApp.Instance.StoreInt(Globals.REG_WINDOW_RECT_X, (int)this.Left);
            BGRApp.Instance.StoreInt(Globals.REG_WINDOW_RECT_Y, (int)this.Top);
            BGRApp.Instance.StoreInt(Globals.REG_WINDOW_RECT_WIDTH, (int)this.ActualWidth);
            BGRApp.Instance.StoreInt(Globals.REG_WINDOW_RECT_HEIGHT, (int)this.ActualHeight);
            bool bMaximized = (this.WindowState == WindowState.Maximized);
            BGRApp.Instance.StoreInt(Globals.REG_WINDOW_MAXIMIZED, bMaximized ? 1 : 0);




            // The image is disposed last, after everything that might still use it.
            deleteActualImageObject();
        }


        public void onTreeViewItemClicked(Common.FilesystemTreeview.TreeViewItemEx treeviewItemEx)
        {

        }


        /// <summary>
        /// Dropped files arrive as a path array; the autoConvert argument lets other data formats
        /// be converted to file paths when possible.
        /// </summary>
        private void mainScrollViewer_Drop(object sender, DragEventArgs e)
        {
            // GetData returns null when the drop holds no file list; addFilesViaDrop checks for
            // that.
            string[] droppedFilePaths = (string[])e.Data.GetData(System.Windows.DataFormats.FileDrop, true);
            addFilesViaDrop(droppedFilePaths);
        }

        /// <summary>
        /// Loads the first dropped file. Nothing happens while tools are locked, on a null or empty
        /// list, or when the unsaved-changes prompt returns false.
        /// </summary>
        private void addFilesViaDrop(string[] files)
        {
            if (m_bGenericToolsLocked)
            {
                return;
            }

            if ((files == null) || (files.Length == 0))
            {// -> some WPF Bug occurs in Windows 7/IE


                return;
            }

            if (!ensureChangesSaved())
            {
                // cancelled
                return;
            }
            // Any active editor is ended before the new image replaces the current one.
            closeAllTools(false);
            string sOverrideFilePath = "";
            // The loop stops after the first entry, so only the first dropped path is used.
            foreach (string s in files)
            {
                if (sOverrideFilePath.Length == 0)
                {
                    sOverrideFilePath = s;
                    break;
                }
            }
            // An empty first path still reaches setNewFile, which then leaves the tool menu hidden
            // and loads nothing.
            setNewFile(sOverrideFilePath);

        }


        #region Button Handling


        /// <summary>
        /// The start-screen button goes through the same command path as the menu, including the
        /// unsaved-changes prompt and the lock check.
        /// </summary>
        private void StartscreenAddFileButton_Click(object sender, EventArgs e)
        {
            HandleMainCommands(MainCommands.openfile);
        }


        /// <summary>
        /// The sender must be a MainCommandsButton; its command is routed through
        /// HandleMainCommands.
        /// </summary>
        private void ToolButton_Click(System.Object sender, System.Windows.RoutedEventArgs e)
        {
            MainCommands command = (sender as MainCommandsButton).MainCommand;
            HandleMainCommands(command);
        }


        /// <summary>
        /// After the settings dialog reports a positive result, the stored JPEG quality (default
        /// 100) is pushed to the loaded image, so later exports use it.
        /// </summary>
        private void handleEditSettings()
        {
            Dialogs.BGR_SettingsDialog dlg = new Dialogs.BGR_SettingsDialog();
            if (dlg.HandleShowModal() > 0)
            {
                // update jpeg quality
                if (m_ActualImage != null)
                {
                    int JPEGQuality = MainWindow.Instance.LoadInt(Globals.REG_JPEGQUALITY, 100);
                    m_ActualImage.UpdateParams(JPEGQuality);
                }
            }
        }


        /// <summary>
        /// Wizard steps are handled entirely by the active tool group menu.
        /// </summary>
        private void HandleWizardAction(MainCommands command)
        {
            this.activeToolGroupMenu.DoWizardAction(command);
        }




        #endregion Button Handling
    }
}
