/*
 * Managed wrapper around a native language-file handle from AshLangManager.GetLanguageFile,
 * exposing its language ID, application ID, author, comment and native display names. Each getter
 * calls into the library with the stored handle and copies the returned string through Utils,
 * which frees the native buffer; only the language ID is cached. The handle is released once, by
 * Dispose or by the finalizer, and then set to zero. Equality and hashing go through LanguageID,
 * so two wrappers for the same language compare equal even when they hold different handles.
 */
using LangID2.Interop;
using System;
using System.Runtime.InteropServices;

namespace Ash_Lang2.Interop
{
    public class LanguageFile : IDisposable
    {
        private const string DllName = "ash_lang2.dll";

        /// <summary>
        /// Owned native handle; Dispose resets it to IntPtr.Zero so the free call runs at most
        /// once.
        /// </summary>
        private IntPtr instance = IntPtr.Zero;
        /// <summary>
        /// Filled on the first read of LanguageID and reused afterwards, so it stays readable after
        /// Dispose only if it was read before.
        /// </summary>
        private LanguageID languageID;

        internal LanguageFile(IntPtr instance)
        {
            this.instance = instance;
        }

        #region LanguageFile
        public LanguageID LanguageID
        {
            get
            {
                if (languageID == null)
                {
                    string languageIDString = Utils.getStringFromIntPtrWString(ASH_LANG2_FILE_getLanguageID(instance));
                    languageID = new LanguageID(languageIDString);
                }
                return languageID;
            }
        }

        public string AppID
        {
            get
            {
                return Utils.getStringFromIntPtrWString(ASH_LANG2_FILE_getAppID(instance));
            }
        }

        public string Author
        {
            get
            {
                return Utils.getStringFromIntPtrWString(ASH_LANG2_FILE_getAuthor(instance));
            }
        }
        public string Comment
        {
            get
            {
                return Utils.getStringFromIntPtrWString(ASH_LANG2_FILE_getComment(instance));
            }
        }

        public string NativeName
        {
            get
            {
                string languageName = Utils.getStringFromIntPtrWString(ASH_LANG2_FILE_getNativeName(instance));
                // A blank or whitespace native name falls back to LanguageID.EnglishLanguageName,
                // so callers never get an empty label.
                if (string.IsNullOrWhiteSpace(languageName))
                {
                    languageName = LanguageID.EnglishLanguageName;
                }
                return languageName;
            }
        }

        public string NativeSubName
        {
            get
            {
                string subName = Utils.getStringFromIntPtrWString(ASH_LANG2_FILE_getNativeSubName(instance));
                // Same fallback for the sub-name, using the English country name.
                if (string.IsNullOrWhiteSpace(subName))
                {
                    subName = LanguageID.EnglishCountryName;
                }
                return subName;
            }
        }
        #endregion LanguageFile

        #region IDisposable
        public void Dispose()
        {
            if (instance != IntPtr.Zero)
            {
                ASH_LANG2_freeAshLangFile(instance);
                instance = IntPtr.Zero;
            }
        }
        #endregion IDisposable

        /// <summary>
        /// Frees the handle when Dispose was never called; Dispose does not call
        /// GC.SuppressFinalize, so after an explicit Dispose this still runs later and finds a
        /// zeroed handle.
        /// </summary>
        ~LanguageFile()
        {
            Dispose();
        }

        public override bool Equals(object obj)
        {
            if (obj == null || this.GetType() != obj.GetType())
            {
                return false;
            }

            // Reading LanguageID on either object queries its native handle if the ID is not
            // cached yet.
            return LanguageID.Equals(((LanguageFile)obj).LanguageID);
        }

        public override int GetHashCode()
        {
            return LanguageID.GetHashCode();
        }
        #region P/Invoke

        [DllImport("ash_lang2.dll", CharSet = CharSet.Unicode, ExactSpelling = true, EntryPoint = "ASH_LANG2_FILE_getLanguageID")]
        private static extern IntPtr ASH_LANG2_FILE_getLanguageID(IntPtr instance);

        [DllImport("ash_lang2.dll", CharSet = CharSet.Unicode, ExactSpelling = true, EntryPoint = "ASH_LANG2_FILE_getAppID")]
        private static extern IntPtr ASH_LANG2_FILE_getAppID(IntPtr instance);

        [DllImport("ash_lang2.dll", CharSet = CharSet.Unicode, ExactSpelling = true, EntryPoint = "ASH_LANG2_FILE_getAuthor")]
        private static extern IntPtr ASH_LANG2_FILE_getAuthor(IntPtr instance);

        [DllImport("ash_lang2.dll", CharSet = CharSet.Unicode, ExactSpelling = true, EntryPoint = "ASH_LANG2_FILE_getComment")]
        private static extern IntPtr ASH_LANG2_FILE_getComment(IntPtr instance);

        [DllImport("ash_lang2.dll", CharSet = CharSet.Unicode, ExactSpelling = true, EntryPoint = "ASH_LANG2_FILE_getNativeName")]
        private static extern IntPtr ASH_LANG2_FILE_getNativeName(IntPtr instance);

        [DllImport("ash_lang2.dll", CharSet = CharSet.Unicode, ExactSpelling = true, EntryPoint = "ASH_LANG2_FILE_getNativeSubName")]
        private static extern IntPtr ASH_LANG2_FILE_getNativeSubName(IntPtr instance);

        [DllImport("ash_lang2.dll", CharSet = CharSet.Unicode, ExactSpelling = true, EntryPoint = "ASH_LANG2_freeAshLangFile")]
        private static extern void ASH_LANG2_freeAshLangFile(IntPtr instance);
        #endregion
    }
}
