// Replacement of the maker's WPF library (Common), which can't be had: the check that a native library loads,
// and the feedback and legal links, opened through the internet SDK.
using Ash_Inet;
using System;
using System.Runtime.InteropServices;

namespace Common
{
    public static class Util
    {
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr LoadLibrary(string sFileName);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool FreeLibrary(IntPtr hModule);

        /// <summary>
        /// True when the named native library can be loaded on this machine.
        /// </summary>
        public static bool canDllBeLinked(string sDllName)
        {
            IntPtr hModule = LoadLibrary(sDllName);
            if (hModule == IntPtr.Zero)
            {
                return false;
            }
            FreeLibrary(hModule);
            return true;
        }
    }

    public static class AshInetHelper
    {
        public static void ExecuteAshInetFeedbackFunction()
        {
            AshInetManager.OpenWebTargetInBrowser("feedback");
        }

        /// <summary>
        /// Opens the web target named after the link, e.g. "privacy".
        /// </summary>
        public static void OpenLegalLink(AboutDialog.LinkType type)
        {
            AshInetManager.OpenWebTargetInBrowser(type.ToString());
        }
    }
}
