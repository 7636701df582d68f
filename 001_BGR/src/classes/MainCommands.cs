/*
 * Lists the main window's commands as 64-bit codes built from bit groups: bits 60, 61 or 62 mark
 * some families and lower bits pick the member. Because codes share bits, a HasFlag test matches
 * every value containing the tested bits.
 */
using System.Windows;
using BGR;
using Ash_Inet;
using System.Windows.Media.Animation;
using BGR.Controls;

namespace BGR.classes
{
    /// <summary>
    /// The ulong base type leaves room for bits 60 to 62.
    /// </summary>
    public enum MainCommands : ulong
    {
        /// <summary>
        /// HasFlag(none) is true for every value, since zero has no bits to test.
        /// </summary>
        none = 0,
        
        // ---- Common commands
        exitprogram = 1,
        wizard_next = 1L << 5,
        /// <summary>
        /// wizard_back contains wizard_next's bit and exitprogram's bit 0, so HasFlag of either is
        /// true for it.
        /// </summary>
        wizard_back = 1L << 5 | 1L << 0, 
        settings = 1L << 8 | 1L << 2,
        language = 1L << 8 | 1L << 3,
        about = 1L << 8 | 1L << 4,
        /// <summary>
        /// feedback holds all of about's bits plus bit 0, so HasFlag(about) is also true for
        /// feedback.
        /// </summary>
        feedback = 1L << 8 | 1L << 4 | 1L << 0,
        zoom_plus = 1L << 11 | 1L << 0,
        zoom_minus = 1L << 11 | 1L << 1,
        zoom_fit = 1L << 11 | 1L << 2,
        openfile = 1L << 12 | 1L << 0,
        exportas = 1L << 12 | 1L << 1,
        clipboard = 1L << 12 | 1L << 3,
        help = 1L << 12 | 1L << 4,
        /// <summary>
        /// HasFlag(help) is also true for more and pelmerel, since their values contain help's
        /// bits.
        /// </summary>
        more = 1L << 12 | 1L << 4 | 1L << 0,
        pelmerel = 1L << 12 | 1L << 4 | 1L << 1,
        /// <summary>
        /// Bit 60 tags these commands; the lower bits come from the menu ID.
        /// </summary>
        problem_report = 1L << 60 | (long)Ash_Inet2.AinetMenuID.SendProblemreport,
        ainet_settings = 1L << 60 | (long)Ash_Inet2.AinetMenuID.SettingsServiceChannel,
        ainet_activation = 1L << 60 | (long)Ash_Inet2.AinetMenuID.InetMyPelmerel,
        /// <summary>
        /// These values also carry bit 12 and, for mirror_h, bit 0, so HasFlag(openfile) is true
        /// for ovl_mirror_h.
        /// </summary>
        ovl_mirror_h = 1L << 61 | 1L << 12 | 1L << 9 | 1L << 0,
        ovl_mirror_v = 1L << 61 | 1L << 12 | 1L << 9 | 1L << 1,
        ovl_rotate_l = 1L << 61 | 1L << 12 | 1L << 9 | 1L << 2,
        ovl_rotate_r = 1L << 61 | 1L << 12 | 1L << 9 | 1L << 3,
        editor_maskedit = 1L << 62 | 1L << 13 | 1L << 0,
        editor_changeBackground = 1L << 62 | 1L << 13 | 1L << 1
    }
}
