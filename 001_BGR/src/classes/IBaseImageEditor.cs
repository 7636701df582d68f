using BGR.ToolMenuPanels;

namespace BGR.classes
{
    // "Base-Interface" of an imageEditor, which controls the buttonbars of the main window
    // The Button-bars will be synchronised with the actual tool, which is registered as the image-editor
    // In the actual BGR-version masktool and background-changer is an imageEditor.
    public interface IBaseImageEditor : IInputEventListener
    {
        /// <summary>
        /// Inherits the mouse and scroll handlers of IInputEventListener, so every editor must
        /// implement them, even as empty methods.
        /// </summary>
        void ExecuteShortCut(string sCommand); // may be used so process special toolwindow shortcuts

        // initialize the tool and inform it, about the panel-owner, which can be either the config-panel (advanced mode) or the wizard (wizard-mode)
        void Init(IImageEditorPanel editorPanel);

        // return next resultcode or -1, when tool isn't active
        // in normal mode, resultcode is number (code), which was set via finish(code) - in defaultImplementation ImageValue.result_ok is default return value
        // in wizard-mode, tool returns the completestep, which is meant be the code of the finished step
        int EndTool(bool bBreak);

        // returns the image-width of the actual image (used by zoom functions to determine the image width)
        double getActualImageWidth();

        /// <summary>
        /// The bool result reports whether the editor consumed the command.
        /// </summary>
        bool HandleCommand(MainCommands command);

        /// <summary>
        /// Read-only, so the editor alone decides its mode.
        /// </summary>
        Globals.editorMode EditorMode { get; }

        // return helptopic, which should be loaded when F1 is pressed
        string GetHelpTopic();
    }
}
