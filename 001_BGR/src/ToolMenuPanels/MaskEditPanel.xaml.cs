/*
 * Runs the mask-editing tool panel. It keeps the current mask mode (Add, Remove or None), the
 * brush width and the background transparency, and passes them to a live mask edit handler.
 * setActionHandler must be called after construction: it calls initPanel, creates the data object
 * and the timer, and connects the handler only when the editor is in em_EditMask mode. ClosePanel
 * stores the three settings under FGMode, FGBrush and FGTrans, and initPanel reads them back when
 * asked to reload. Mode and brush width are sent at once, while transparency is sent through a 250
 * ms restartable timer. Animated GIF images mark the active mode and replay on hover.
 */
using BGR.classes;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using WpfAnimatedGif;

namespace BGR.ToolMenuPanels
{
    /// <summary>
    /// Interaktionslogik für MaskEditPanel.xaml
    /// </summary>
    public partial class MaskEditPanel : UserControl, IImageEditorPanel
    {
        private static readonly Common.Logging.Interfaces.ILog log
            = Common.Logging.Classes.LogfileManager.Instance.GetCurrentClassLogger();

        /// <summary>
        /// Transparency used when settings are not reloaded; it seeds both BGTransparencySlider and
        /// m_data.Transparency.
        /// </summary>
        private int m_nTransparencyDefaultValue = 40;
        /// <summary>
        /// Null until setActionHandler finds the editor in em_EditMask mode, and set back to null
        /// by ClosePanel.
        /// </summary>
        private ILiveMaskEditActionHandler m_LiveMaskEditActionHandler;
        /// <summary>
        /// None means neither radio button is checked; it is reached by clicking the active mode's
        /// button a second time.
        /// </summary>
        private Globals.MaskEditMode m_MaskMode;
        /// <summary>
        /// One-shot debounce timer; created in setActionHandler, started by dataPropertyChanged,
        /// stopped and dropped in ClosePanel.
        /// </summary>
        System.Windows.Threading.DispatcherTimer m_Timer;
        private int m_nUpdateIntervall;
        /// <summary>
        /// Data context of the panel; each PropertyChanged on it restarts m_Timer.
        /// </summary>
        private MaskEditorWindowData m_data;
        private bool m_bBlocked; //while changing variables by code.
        /// <summary>
        /// Step added or subtracted by the mouse wheel; initPanel recomputes it as a tenth of the
        /// slider range.
        /// </summary>
        private double m_BrushWidthDelta = 5;


        public MaskEditPanel()
        {
            InitializeComponent();
            // With mode None, the add image is visible but disabled and the remove image is
            // collapsed, so nothing plays until a mode is set.
            startStopAnimation(Globals.MaskEditMode.None);
            m_nUpdateIntervall = 250; // 1000 / 4 = 4 fps
            // The bindings go through MainWindow.Instance, so they are skipped in the designer.
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                btnApplyChanges.SetBinding(Button.IsEnabledProperty, MainWindow.Instance.GetMaskEditorHasChangesBinding());
                btnCancelChanges.SetBinding(Button.IsEnabledProperty, MainWindow.Instance.GetMaskEditorHasChangesBinding());
                ResetButton.SetBinding(Button.IsEnabledProperty, MainWindow.Instance.GetMaskEditorHasResetEnabledBinding());
            }
            // The GIFs stop after three runs, which is why the MouseEnter handlers replay a
            // completed animation.
            ImageBehavior.SetRepeatBehavior(anim_add, new System.Windows.Media.Animation.RepeatBehavior(3));
            ImageBehavior.SetRepeatBehavior(anim_remove, new System.Windows.Media.Animation.RepeatBehavior(3));
        }

        /// <summary>
        /// inits the panel variables
        /// </summary>
        public int initPanel(double fImageWidth, bool bReloadOldSettings)
        {
            m_bBlocked = false;
            if (bReloadOldSettings)
            {
                // The stored mode falls back to Add when no FGMode value exists.
                m_MaskMode = (Globals.MaskEditMode)MainWindow.Instance.LoadInt("FGMode", (int)Globals.MaskEditMode.Add);
            }
            else
            {
                m_MaskMode = Globals.MaskEditMode.Add;
            }   
            InitializeComponent();
            startStopAnimation(m_MaskMode);
            this.UpdateLayout();
            radioButtonRemove.IsChecked = (m_MaskMode == Globals.MaskEditMode.Remove);
            radioButtonAdd.IsChecked = (m_MaskMode == Globals.MaskEditMode.Add);

            BrushWidthSlider.Minimum = 1;
            // The maximum brush width scales with the image. For example, a 900 px wide image
            // gives a range of 1..30 and a default of (int)(1 + 29 / 2.0) = 15.
            BrushWidthSlider.Maximum = (int)(fImageWidth / 30.0f);
            int nStorageValue = (int)(BrushWidthSlider.Minimum + (BrushWidthSlider.Maximum - BrushWidthSlider.Minimum) / 2.0f);
            if (bReloadOldSettings)
            {
                nStorageValue = MainWindow.Instance.LoadInt("FGBrush", nStorageValue);
            }
            BrushWidthSlider.Value = nStorageValue;
            // For the 1..30 example, one wheel step is 29 / 10 = 2.9.
            m_BrushWidthDelta = (BrushWidthSlider.Maximum - BrushWidthSlider.Minimum) / 10;

            // A failure while setting up the transparency slider is only logged; the method still
            // returns 0.
            try
            {
                BGTransparencySlider.Minimum = 0;
                BGTransparencySlider.Maximum = 100;
                BGTransparencySlider.SmallChange = 1;
                // Combined with snapping to ticks of 1, the transparency moves in whole percent
                // steps from 0 to 100.
                BGTransparencySlider.LargeChange = 1;
                BGTransparencySlider.TickFrequency = 1;
                BGTransparencySlider.IsSnapToTickEnabled = true;
                nStorageValue = m_nTransparencyDefaultValue;
                if (bReloadOldSettings)
                {
                    nStorageValue = MainWindow.Instance.LoadInt("FGTrans", nStorageValue);
                }
                BGTransparencySlider.Value = nStorageValue;
            }
            catch (Exception exp)
            {
                log.Exception(exp);
            }
            return 0;
        }

        private void RemoveButton_MouseEnter(object sender, MouseEventArgs e)
        {
            // Only the button of the active mode replays its animation.
            if (m_MaskMode != Globals.MaskEditMode.Remove) { return; }
            if (anim_remove.Visibility == Visibility.Visible && anim_remove.IsEnabled)
            {
                var controller = ImageBehavior.GetAnimationController(anim_remove);
                // A controller that is still playing is left alone, so hovering never restarts a
                // running animation.
                if (controller != null && controller.IsComplete)
                {
                    controller.GotoFrame(0);
                    controller.Play();
                }
            }
        }
        private void AddButton_MouseEnter(object sender, MouseEventArgs e)
        {
            if (m_MaskMode != Globals.MaskEditMode.Add) { return; }
            if (anim_add.Visibility == Visibility.Visible && anim_add.IsEnabled)
            {

                var controller = ImageBehavior.GetAnimationController(anim_add);
                if (controller != null && controller.IsComplete == true)
                {
                    controller.GotoFrame(0);
                    controller.Play();
                }
            }
        }

        protected void startStopAnimation(Globals.MaskEditMode Mode)
        {
            // The add image stays visible for both Add and None, but each image is enabled only
            // for its own mode.
            anim_add.Visibility = Mode != Globals.MaskEditMode.Remove ? Visibility.Visible : Visibility.Collapsed;
            anim_remove.Visibility = Mode == Globals.MaskEditMode.Remove ? Visibility.Visible : Visibility.Collapsed;
            anim_add.IsEnabled = Mode == Globals.MaskEditMode.Add;
            anim_remove.IsEnabled= Mode == Globals.MaskEditMode.Remove;

            // The controller can be null before the GIF has loaded, so the play or pause step is
            // skipped in that case.
            var controller = ImageBehavior.GetAnimationController(anim_add);
            if (controller != null)
            {
                if (Mode == Globals.MaskEditMode.Add)
                {
                    controller.GotoFrame(0);
                    controller.Play();
                }
                else
                {
                    controller.Pause();
                }
            }
            controller = ImageBehavior.GetAnimationController(anim_remove);
            if (controller != null)
            {
                if (Mode == Globals.MaskEditMode.Remove)
                {
                    controller.GotoFrame(0);
                    controller.Play();
                }
                else
                {
                    controller.Pause();
                }
            }
        }

        /// <summary>
        /// Sets us the Action Handler
        /// </summary>
        /// <param name="imageEditor"></param>
        /// <param name="bReloadOldSettings"></param>
        public void setActionHandler(IBaseImageEditor imageEditor, bool bReloadOldSettings)
        {
            m_bBlocked = true;
            InitializeComponent();
            // imageEditor is dereferenced here, before the null test below, so callers must pass a
            // non-null editor.
            initPanel(imageEditor.getActualImageWidth(), bReloadOldSettings);

            this.UpdateLayout();

            m_data = new MaskEditorWindowData();
            // Transparency is read from FGTrans again here because m_data is a new object that
            // does not take the slider's value.
            int value = m_nTransparencyDefaultValue;
            if (bReloadOldSettings)
            {
                value = MainWindow.Instance.LoadInt("FGTrans", value);
            }
            m_data.Transparency = value;
            // The handler is attached before the object becomes the DataContext, so every later
            // property change restarts the timer.
            m_data.PropertyChanged += dataPropertyChanged;
            this.DataContext = m_data;
            // the MaskEditor has to send code messages.
            if (imageEditor != null && imageEditor.EditorMode == Globals.editorMode.em_EditMask)
            {
                // The handler comes from an "as" cast. An em_EditMask editor that does not
                // implement the interface leaves it null, and the next line then throws.
                m_LiveMaskEditActionHandler = imageEditor as ILiveMaskEditActionHandler;
                // The current mode, brush width and transparency are pushed once, so the editor
                // starts in step with the panel.
                m_LiveMaskEditActionHandler.Update_MaskMode(m_MaskMode);
                m_LiveMaskEditActionHandler.Update_BrushWidth((int)(BrushWidthSlider.Value));
                m_LiveMaskEditActionHandler.Update_BG_Transparency((int)(m_data.Transparency));
            }
            // The timer is created stopped; the first data change starts it.
            m_Timer = new System.Windows.Threading.DispatcherTimer();
            m_Timer.Interval = new TimeSpan(0, 0, 0, 0, m_nUpdateIntervall);
            m_Timer.Tick += dispatcherTimer_Tick;

            this.Visibility = Visibility.Visible;
            this.Focusable = true;
            this.Focus();
            // The loaded mode's image is shown and enabled, so hovering replays it.
            startStopAnimation(m_MaskMode);
            m_bBlocked = false;
            this.UpdateLayout();
        }


        private void switchMaskModeByButtonId(int nButtonId)
        {
            if (nButtonId == 0)
            {
                // Id 0 toggles Remove, and any other id toggles Add. For example, Remove with id 0
                // gives None and unchecks both buttons.
                m_MaskMode = m_MaskMode == Globals.MaskEditMode.Remove ? Globals.MaskEditMode.None : Globals.MaskEditMode.Remove;
                radioButtonAdd.IsChecked = false;
                radioButtonRemove.IsChecked = m_MaskMode == Globals.MaskEditMode.Remove;
            }
            else
            {
                m_MaskMode = m_MaskMode == Globals.MaskEditMode.Add ? Globals.MaskEditMode.None : Globals.MaskEditMode.Add;
                radioButtonRemove.IsChecked = false;
                radioButtonAdd.IsChecked = m_MaskMode == Globals.MaskEditMode.Add;
            }
            startStopAnimation(m_MaskMode);

            if (m_LiveMaskEditActionHandler != null)
            {
                m_LiveMaskEditActionHandler.Update_MaskMode(m_MaskMode);
            }
        }

        private void radioButtonmask_Click(object sender, RoutedEventArgs e)
        {
            // The RadioButton's Tag must hold an integer string, or int.Parse throws.
            int nButtonId = int.Parse((sender as RadioButton).Tag.ToString());
            switchMaskModeByButtonId(nButtonId);
        }

        private void OnBrushWidthChange(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (m_LiveMaskEditActionHandler != null)
            {
                m_LiveMaskEditActionHandler.Update_BrushWidth((int)(BrushWidthSlider.Value));
            }
        }

        /// <summary>
        /// The timer is stopped before the settings are stored, so no pending transparency update
        /// fires after closing.
        /// </summary>
        public void ClosePanel()
        {
            if (m_Timer != null)
            {
                m_Timer.Stop();
                m_Timer = null;
            }
            // These keys are the ones initPanel reads when bReloadOldSettings is true.
            MainWindow.Instance.StoreInt("FGMode", (int)m_MaskMode);
            MainWindow.Instance.StoreInt("FGBrush", (int)(BrushWidthSlider.Value));
            MainWindow.Instance.StoreInt("FGTrans", (int)(BGTransparencySlider.Value));
            m_LiveMaskEditActionHandler = null;
        }

        private void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            if (m_Timer != null)
            {
                // Stopping makes the timer one-shot: one update per pause in changes.
                m_Timer.Stop();
            }
            // The tick is dropped while m_bBlocked is set.
            if (m_bBlocked) { return; } // no event-handling by code called from here
            if (m_LiveMaskEditActionHandler != null)
            {
                // The transparency value is rounded to an int before it is sent.
                m_LiveMaskEditActionHandler.Update_BG_Transparency(classes.utils.common.roundToInt(m_data.Transparency));
            }
        }

        void dataPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (m_Timer != null)
            {
                // Stop followed by Start restarts the interval, so a slider drag sends one
                // transparency update 250 ms after the last change.
                m_Timer.Stop();
                m_Timer.Start();
            }
        }

        private void Button_Yes_Click(object sender, RoutedEventArgs e)
        {
            if (m_LiveMaskEditActionHandler != null)
            {
                // Yes passes false and No passes true to the same handler call.
                m_LiveMaskEditActionHandler.ApplyMaskEditChanges(false);
            }
        }

        private void Button_No_Click(object sender, RoutedEventArgs e)
        {
            if (m_LiveMaskEditActionHandler != null)
            {
                m_LiveMaskEditActionHandler.ApplyMaskEditChanges(true);
            }
        }

        private void Button_Next_Click(object sender, RoutedEventArgs e)
        {
            // The next wizard step is handled by the main window, not by this panel.
            MainWindow.Instance.HandleMainCommands(MainCommands.wizard_next);
        }

        /// <summary>
        /// Resets the mask to original mask.
        /// </summary>
        private void Button_Reset_Click(object sender, RoutedEventArgs e)
        {
            // ResetButton's IsEnabled is bound in the constructor to the editor's reset-enabled
            // state.
            m_LiveMaskEditActionHandler.ResetMaskEditChanges();
        }

        public void sendUserCommand(Globals.EditorMessage message)
        {
            switch (message)
            {
                case Globals.EditorMessage.RightMouseButton:
                    {
                        // A right click always swaps between Add and Remove and never leads to
                        // None. Remove picks id 1 and becomes Add; Add or None picks id 0 and
                        // becomes Remove.
                        switchMaskModeByButtonId(m_MaskMode == Globals.MaskEditMode.Remove ? 1 : 0);
                    }
                    break;
                case Globals.EditorMessage.MouseWheelUp:
                    {
                        // The slider coerces its Value into Minimum..Maximum, so repeated wheel
                        // steps stop at the range ends.
                        BrushWidthSlider.Value += m_BrushWidthDelta;
                    }
                    break;
                case Globals.EditorMessage.MouseWheelDown:
                    {
                        BrushWidthSlider.Value -= m_BrushWidthDelta;
                    }
                    break;
            }
        }
    }
}
