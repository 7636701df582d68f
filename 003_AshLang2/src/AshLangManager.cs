/*
 * Static facade over the native ash_lang2 library: it registers language folders per application
 * ID, reloads them, reads and switches the current language, lists available languages and their
 * files, finds localized files and translates string IDs. Each native call that returns a
 * wide-string pointer passes it through Utils.getStringFromIntPtrWString, which copies the text
 * and releases the native buffer. Setting CurrentLanguage raises LanguageChanged, which
 * LanguageChangedEventManager forwards to every live TranslationObject so bound WPF properties
 * re-translate.
 */
using LangID2.Interop;
using Peru;
using System;
using System.Runtime.InteropServices;

namespace Ash_Lang2
{
    public class AshLangManager
    {
        private const string DllName = "ash_lang2.dll";

        private AshLangManager()
        {
        }

        #region API

        /// <summary>
        /// Raised with a null sender after a successful language switch; AddEx and Reload do not
        /// raise it, so bound text refreshes only when CurrentLanguage is set.
        /// </summary>
        public static event EventHandler LanguageChanged;

        /// <summary>
        /// Returns the native status code unchanged; callers compare it against the constants in
        /// Interop.Types, such as ASH_LANG2_OK (0).
        /// </summary>
        public static int AddEx(string sLangPathURI, string sAppID)
        {
            return ASH_LANG2_addEx(sLangPathURI, sAppID);
        }

        public static int Reload()
        {
            return ASH_LANG2_reload();
        }

        public static LanguageID CurrentLanguage
        {
            get
            {
                string sLanguageID = Ash_Lang2.Interop.Utils.getStringFromIntPtrWString(ASH_LANG2_getCurrentLanguage());
                // An empty result falls back to "en-us" instead of building a LanguageID from an
                // empty string.
                if (sLanguageID.Equals(""))
                {
                    // fallback
                    return new LanguageID("en-us");
                }

                return new LanguageID(sLanguageID);
            }
            set
            {
                string sLanguageID = value.FullID;

                // Only ASH_LANG2_OK counts as success; any other code,
                // ASH_LANG2_INVALID_LANGUAGEID included, throws before the event is raised.
                if (ASH_LANG2_setCurrentLanguage(sLanguageID) != Interop.Types.ASH_LANG2_OK)
                {
                    throw new Exception("failed call to AshLangManager.CurrentLanguage to language: " + sLanguageID);
                }

                if (LanguageChanged != null)
                {
                    LanguageChanged(null, EventArgs.Empty);
                }
            }
        }

        public static int GetLanguageCount(string sAppID)
        {
            return ASH_LANG2_getLanguageCount(sAppID);
        }

        /// <summary>
        /// Valid indexes follow GetLanguageCount for the same application ID; unlike
        /// CurrentLanguage, an empty result gets no fallback.
        /// </summary>
        public static LanguageID GetLanguage(string sAppID, int nIndex)
        {
            return new LanguageID(Ash_Lang2.Interop.Utils.getStringFromIntPtrWString(ASH_LANG2_getLanguage(sAppID, nIndex)));
        }

        /// <summary>
        /// The returned LanguageFile owns the native handle and frees it on Dispose or
        /// finalization.
        /// </summary>
        public static Interop.LanguageFile GetLanguageFile(string sAppID, int nIndex)
        {
            return new Interop.LanguageFile(ASH_LANG2_getLanguageFile(sAppID, nIndex));
        }

        public static Peru.Uri FindLocalizedFile(Peru.Uri path, string sPrefix, string sAppendix, string sExtension)
        {
            string uri = Ash_Lang2.Interop.Utils.getStringFromIntPtrWString(ASH_LANG2_findLocalizedFile(path.ToString(), sPrefix, sAppendix, sExtension));
            // A null or empty path from the library means no localized file was found, reported as
            // null rather than as an empty Uri.
            if (string.IsNullOrEmpty(uri))
            {
                return null;
            }

            return new Peru.Uri(uri);
        }

        public static string GetLocalString(string sID, string sDefault)
        {
            return Ash_Lang2.Interop.Utils.getStringFromIntPtrWString(ASH_LANG2_getLocalString(sID, sDefault));
        }
        #endregion API

        #region P/Invoke

        /// <summary>
        /// Every import uses UTF-16 strings and ExactSpelling, so the library must export exactly
        /// these entry-point names; IntPtr results are string buffers that Utils must release.
        /// </summary>
        [DllImport("ash_lang2.dll", CharSet = CharSet.Unicode, ExactSpelling = true, EntryPoint = "ASH_LANG2_addEx")]
        private static extern int ASH_LANG2_addEx([MarshalAs(UnmanagedType.LPWStr)] string sLangFolderUri, [MarshalAs(UnmanagedType.LPWStr)] string sAppID);

        [DllImport("ash_lang2.dll", CharSet = CharSet.Unicode, ExactSpelling = true, EntryPoint = "ASH_LANG2_reload")]
        private static extern int ASH_LANG2_reload();

        [DllImport("ash_lang2.dll", CharSet = CharSet.Unicode, ExactSpelling = true, EntryPoint = "ASH_LANG2_setCurrentLanguage")]
        private static extern int ASH_LANG2_setCurrentLanguage([MarshalAs(UnmanagedType.LPWStr)] string sLanguageID);

        [DllImport("ash_lang2.dll", CharSet = CharSet.Unicode, ExactSpelling = true, EntryPoint = "ASH_LANG2_getCurrentLanguage")]
        private static extern IntPtr ASH_LANG2_getCurrentLanguage();

        [DllImport("ash_lang2.dll", CharSet = CharSet.Unicode, ExactSpelling = true, EntryPoint = "ASH_LANG2_getLanguageCount")]
        private static extern int ASH_LANG2_getLanguageCount([MarshalAs(UnmanagedType.LPWStr)] string sAppID);

        [DllImport("ash_lang2.dll", CharSet = CharSet.Unicode, ExactSpelling = true, EntryPoint = "ASH_LANG2_getLanguage")]
        private static extern IntPtr ASH_LANG2_getLanguage([MarshalAs(UnmanagedType.LPWStr)] string sAppID, int index);

        [DllImport("ash_lang2.dll", CharSet = CharSet.Unicode, ExactSpelling = true, EntryPoint = "ASH_LANG2_getLanguageFile")]
        private static extern IntPtr ASH_LANG2_getLanguageFile([MarshalAs(UnmanagedType.LPWStr)] string sAppID, int index);

        [DllImport("ash_lang2.dll", CharSet = CharSet.Unicode, ExactSpelling = true, EntryPoint = "ASH_LANG2_findLocalizedFile")]
        private static extern IntPtr ASH_LANG2_findLocalizedFile([MarshalAs(UnmanagedType.LPWStr)] string sPath, [MarshalAs(UnmanagedType.LPWStr)] string sPrefix, [MarshalAs(UnmanagedType.LPWStr)] string sAppendix, [MarshalAs(UnmanagedType.LPWStr)] string sExtension);

        [DllImport("ash_lang2.dll", CharSet = CharSet.Unicode, ExactSpelling = true, EntryPoint = "ASH_LANG2_getLocalString")]
        private static extern IntPtr ASH_LANG2_getLocalString([MarshalAs(UnmanagedType.LPWStr)] string sID, [MarshalAs(UnmanagedType.LPWStr)] string sDefault);
        #endregion
    }
}
