/*
 * Gathers static constants and helpers used across the application: three command-id prefix bits,
 * stored-setting value names, help topic ids, mode enums, picture ids, and the text for each
 * MainCommands value. A raw numeric id goes through GetValidMainCommand to become a MainCommands
 * value, or none if it matches no member. IsGroupMenuCommand then tests the group-menu bit on it.
 * The text comes either as a plain string from GetCommandTranslation or as a TranslationObject
 * tied to a target property from GetMainCommandsTranslationObject. Every field and method is
 * static, so nothing has to be constructed or set up before use.
 */
using System;
using System.Windows;
using Ash_Lang2.Interop;

namespace BGR.classes
{
    public class Globals
    {
        /// <summary>
        /// Each prefix is a single high bit of a 64-bit id, so the three never overlap and leave
        /// the lower bits free for the command itself; being static readonly rather than const,
        /// they are read at run time.
        /// </summary>
        public static readonly ulong ainetprefix = 0x1000000000000000;
        public static readonly ulong editorcommandprefix = 0x2000000000000000;
        public static readonly ulong groupmenuprefix = 0x4000000000000000;

        // registry values
        #region Registry constants
        public static readonly string REG_FIRSTSTART = "firstStart";
        /// <summary>
        /// Each string is used as a stored value name; renaming one means values already saved
        /// under the old name are no longer found.
        /// </summary>
        public static readonly string REG_EXAMPLE_FOLDER = "exampleFolder";
        public static readonly string REG_OPENFILE_LASTFOLDER = "openfileLastFolder";
        public static readonly string REG_CHANGEBACKGROUND_LASTFOLDER = "lastchangeBGFolder";
        public static readonly string REG_CURRENT_LANGUAGE = "langID";
        public static readonly string REG_JPEGQUALITY = "jpegQuality";
        public static readonly string REG_INVERTMOUSEWHEEL = "invertMousewheel";
        public static readonly string REG_LAST_SAVEAS_DIRECTORY = "lastSaveAsDirectory";
        public static readonly string REG_WINDOW_RECT_X = "window_rect_x";
        public static readonly string REG_WINDOW_RECT_Y = "window_rect_y";
        public static readonly string REG_WINDOW_RECT_WIDTH = "window_rect_width";
        public static readonly string REG_WINDOW_RECT_HEIGHT = "window_rect_height";
        public static readonly string REG_WINDOW_MAXIMIZED = "window_maximized";

        #endregion

        #region HelpIDs
        public static readonly string HelpIDContents = "";
        public static readonly string HelpIDUninstallInstructions = "TOC_8";
        public static readonly string HelpIDEditmask = "TOC_2";
        public static readonly string HelpIDChangeBackgroundImage = "TOC_4";
        public static readonly string HelpIDSettings = "bgr_settings";
        #endregion

        /// <summary>
        /// With no explicit values the members number from 0, so default(bgMode) is Transparent.
        /// </summary>
        public enum bgMode
        {
            Transparent,
            Blur,
            Original,
            OwnImage
        }

        /// <summary>
        /// Likewise default(editorMode) is em_normal.
        /// </summary>
        public enum editorMode
        {
            em_normal,
            em_unchanged,
            em_EditMask,
            em_ChangeBackground
        }
        public static readonly ulong MaskEditCircleWidth = 3;

        public enum EditorMessage
        {
            /// <summary>
            /// The explicit zero makes None the default value of this enum and of any unset field
            /// of this type.
            /// </summary>
            None = 0,
            MouseWheelUp,
            MouseWheelDown,
            RightMouseButton
        }

        /// <summary>
        /// Only groupmenuprefix is tested in this class; ainetprefix and editorcommandprefix are
        /// different bits and do not make this return true.
        /// </summary>
        public static bool IsGroupMenuCommand(MainCommands command)
        {
            // Example: any command whose value has the 0x4000000000000000 bit set returns true,
            // whatever its lower bits are.
            return ((UInt64)command & groupmenuprefix) == groupmenuprefix;
        }

        public static MainCommands GetValidMainCommand(Int64 nId)
        {
            // Enum.GetValues returns every defined member, so each call scans the whole enum.
            var values = Enum.GetValues(typeof(MainCommands));
            // Casting an integer to an enum never fails in C#, even for undefined values, which is
            // why the loop below compares the cast against each defined member.
            MainCommands retVal = (MainCommands)nId;
            foreach (var val in values)
            {
                if ((MainCommands)val == retVal)
                {
                    return retVal;
                }
            }
            // Any id that matches no defined member maps to none.
            return MainCommands.none;
        }

        /// <summary>
        /// Maps a command to display text through a switch; none and any command without a case
        /// give an empty string rather than null.
        /// </summary>
        public static string GetCommandTranslation(MainCommands command)
        {
            // Each case passes a lookup key and an English text to the language helper. The same
            // key and text pairs appear in GetMainCommandsTranslationObject and must be kept
            // identical when either list is edited or extended.
            switch (command)
            {
                case MainCommands.none:
                    return "";
                case MainCommands.exitprogram:
                    return Ash_Lang2.Interop.Lang._("BGR.CMainWindow.MenuFile.ExitProgram", "Exit");
                case MainCommands.wizard_next:
                    return Ash_Lang2.Interop.Lang._("BGR.Wizard.Next", "Next");
                case MainCommands.wizard_back:
                    return Ash_Lang2.Interop.Lang._("BGR.Wizard.Back", "Back");
                case MainCommands.settings:
                    return Ash_Lang2.Interop.Lang._("BGR.CMainWindow.MenuSettings.Settings", "General options...");
                case MainCommands.language:
                    return Ash_Lang2.Interop.Lang._("BGR.CMainWindow.MenuSettings.Language", "Language...");
                case MainCommands.zoom_plus:
                    return Ash_Lang2.Interop.Lang._("BGR.CMainWindow.MenuView.ZoomIn", "Zoom in");
                case MainCommands.zoom_minus:
                    return Ash_Lang2.Interop.Lang._("BGR.CMainWindow.MenuView.ZoomOut", "Zoom out");
                case MainCommands.zoom_fit:
                    return Ash_Lang2.Interop.Lang._("BGR.CMainWindow.MenuView.ZoomAll", "Zoom all");
                case MainCommands.openfile:
                    return Ash_Lang2.Interop.Lang._("BGR.CMainWindow.MenuFile.AddFile", "Add file...");
                case MainCommands.exportas:
                    return Ash_Lang2.Interop.Lang._("BGR.CMainWindow.MenuFile.SaveFileAs", "Save copy");
                case MainCommands.clipboard:
                    return Ash_Lang2.Interop.Lang._("BGR.CMainWindow.MenuFile.Clipboard", "Copy image to clipboard");
                case MainCommands.feedback:
                    return Ash_Lang2.Interop.Lang._("BGR.CMainWindow.MenuHelp.Feedback", "Feedback");
                case MainCommands.about:
                    return Ash_Lang2.Interop.Lang._("BGR.CMainWindow.MenuHelp.About", "About...");
                case MainCommands.help:
                    return Ash_Lang2.Interop.Lang._("BGR.CMainWindow.MenuHelp.Help", "Help");
                case MainCommands.ainet_settings:
                    return Ash_Lang2.Interop.Lang._("BGR.MenuSettings", "Settings");
                case MainCommands.ainet_activation:
                    return Ash_Lang2.Interop.Lang._("BGR.CMainWindow.MenuMyPelmerel", "MyPelmerel");
                case MainCommands.ovl_mirror_h:
                    return Ash_Lang2.Interop.Lang._("BGR.CMainWindow.MirrorHorz", "Mirror horizontally");
                case MainCommands.ovl_mirror_v:
                    return Ash_Lang2.Interop.Lang._("BGR.CMainWindow.MirrorVert", "Mirror vertically");
                case MainCommands.ovl_rotate_l:
                    return Ash_Lang2.Interop.Lang._("BGR.CMainWindow.RotateL", "Rotate left");
                case MainCommands.ovl_rotate_r:
                    return Ash_Lang2.Interop.Lang._("BGR.CMainWindow.RotateR", "Rotate right");
                case MainCommands.editor_maskedit:
                    return Ash_Lang2.Interop.Lang._("BGR.Toolmenu.Edit", "Edit");
                case MainCommands.editor_changeBackground:
                    return Ash_Lang2.Interop.Lang._("BGR.Toolmenu.Background", "Background");
                default:
                    break;
            }
            return "";
        }

        /// <summary>
        /// Returns a TranslationObject built from the key, English text, target and property
        /// instead of a plain string; none and any command without a case give null, so callers
        /// must check for it before use.
        /// </summary>
        public static TranslationObject GetMainCommandsTranslationObject(MainCommands command, DependencyObject target, DependencyProperty property)
        {
            Ash_Lang2.Interop.Lang._("BGR.Reset", "Reset");
            switch (command)
            {
                case MainCommands.none:
                    return null;
                case MainCommands.exitprogram:
                    return Ash_Lang2.Interop.Lang._to("BGR.CMainWindow.MenuFile.ExitProgram", "Exit", target, property);
                case MainCommands.wizard_next:
                    return Ash_Lang2.Interop.Lang._to("BGR.Wizard.Next", "Next", target, property);
                case MainCommands.wizard_back:
                    return Ash_Lang2.Interop.Lang._to("BGR.Wizard.Back", "Back", target, property);
                case MainCommands.settings:
                    return Ash_Lang2.Interop.Lang._to("BGR.CMainWindow.MenuSettings.Settings", "General options...", target, property);
                case MainCommands.language:
                    return Ash_Lang2.Interop.Lang._to("BGR.CMainWindow.MenuSettings.Language", "Language...", target, property);
                case MainCommands.zoom_plus:
                    return Ash_Lang2.Interop.Lang._to("BGR.CMainWindow.MenuView.ZoomIn", "Zoom in", target, property);
                case MainCommands.zoom_minus:
                    return Ash_Lang2.Interop.Lang._to("BGR.CMainWindow.MenuView.ZoomOut", "Zoom out", target, property);
                case MainCommands.zoom_fit:
                    return Ash_Lang2.Interop.Lang._to("BGR.CMainWindow.MenuView.ZoomAll", "Zoom all", target, property);
                case MainCommands.openfile:
                    return Ash_Lang2.Interop.Lang._to("BGR.CMainWindow.MenuFile.AddFile", "Add file...", target, property);
                case MainCommands.exportas:
                    return Ash_Lang2.Interop.Lang._to("BGR.CMainWindow.MenuFile.SaveFileAs", "Save copy", target, property);
                case MainCommands.clipboard:
                    return Ash_Lang2.Interop.Lang._to("BGR.CMainWindow.MenuFile.Clipboard", "Copy image to clipboard", target, property);
                case MainCommands.feedback:
                    return Ash_Lang2.Interop.Lang._to("BGR.CMainWindow.MenuHelp.Feedback", "Feedback", target, property);
                case MainCommands.about:
                    return Ash_Lang2.Interop.Lang._to("BGR.CMainWindow.MenuHelp.About", "About...", target, property);
                case MainCommands.help:
                    return Ash_Lang2.Interop.Lang._to("BGR.CMainWindow.MenuHelp.Help", "Help", target, property);
                case MainCommands.ainet_settings:
                    return Ash_Lang2.Interop.Lang._to("BGR.MenuSettings", "Settings", target, property);
                case MainCommands.ainet_activation:
                    return Ash_Lang2.Interop.Lang._to("BGR.CMainWindow.MenuMyPelmerel", "MyPelmerel", target, property);
                case MainCommands.ovl_mirror_h:
                    return Ash_Lang2.Interop.Lang._to("BGR.CMainWindow.MirrorHorz", "Mirror horizontally", target, property);
                case MainCommands.ovl_mirror_v:
                    return Ash_Lang2.Interop.Lang._to("BGR.CMainWindow.MirrorVert", "Mirror vertically", target, property);
                case MainCommands.ovl_rotate_l:
                    return Ash_Lang2.Interop.Lang._to("BGR.CMainWindow.RotateL", "Rotate left", target, property);
                case MainCommands.ovl_rotate_r:
                    return Ash_Lang2.Interop.Lang._to("BGR.CMainWindow.RotateR", "Rotate right", target, property);
                case MainCommands.editor_maskedit:
                    return Ash_Lang2.Interop.Lang._to("BGR.Toolmenu.Edit", "Edit", target, property);
                case MainCommands.editor_changeBackground:
                    return Ash_Lang2.Interop.Lang._to("BGR.Toolmenu.Background", "Background", target, property);
                default:
                    break;
            }
            return null;
        }
        
        /// <summary>
        /// Unlike the readonly fields above, these are const, so their values are compiled into
        /// every place that uses them, and a change takes effect only once that code is rebuilt.
        /// </summary>
        public const int PictureIdModified = 1;
        public const int PictureIdMaskEditBackground = 11;
        public const int PictureIdMaskEditForeground = 12;
        public const int PictureIdMaskEditUserMask = 13;
        public const int PictureIdChangeBackgroundBG = 21;
        public const int PictureIdChangeBackgroundFG = 22;

        /// <summary>
        /// Remove and Add sit at -1 and +1 around None at 0, so the sign alone tells the direction,
        /// and negating Add gives Remove.
        /// </summary>
        public enum MaskEditMode
        {
            Remove = -1,
            None = 0,
            Add = 1
        }
    }
}
