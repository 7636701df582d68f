/*
 * Turns a wide-string pointer from the native library into a managed string and then frees the
 * native buffer through the library, so each returned pointer must pass through it exactly once
 * and is invalid afterwards.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Markup;

namespace Ash_Lang2.Interop
{
    internal static class Utils
    {
        private const string DllName = "ash_lang2.dll";

        internal static string getStringFromIntPtrWString(IntPtr p)
        {
            string v = Marshal.PtrToStringUni(p);

            ASH_LANG2_freeWideString(p);

            return v;
        }

        [DllImport("ash_lang2.dll", CharSet = CharSet.Unicode, ExactSpelling = true, EntryPoint = "ASH_LANG2_freeWideString")]
        private static extern void ASH_LANG2_freeWideString(IntPtr pString);

        private static string getDllName()
        {
            return "ash_lang2";
        }
    }
}
