// Plain stand-in of the native image engine's application side: settings in the registry,
// start-up, the Explorer context menu and help, as far as the program calls them.
using System;
using System.IO;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Microsoft.Win32;

namespace BGR.Interop.classes
{
    /// <summary>
    /// A window that shows the engine's progress; ShowProgress(true) and ShowProgress(false) come
    /// in pairs around each piece of work.
    /// </summary>
    public interface IProgressWindow
    {
        void ShowProgress(bool bProgressVisible);
    }

    public class BGRApp
    {
        #region variables

        private static readonly BGRApp g_Instance = new BGRApp();

        /// <summary>
        /// Key below HKEY_CURRENT_USER, known from Init_GUI on; until then nothing is stored.
        /// </summary>
        private string m_sRegistryKey = null;
        private bool m_bInetInitialized = false;

        private const string REG_INSTALLED = "objectDetectionInstalled";
        private const string SHELL_KEY = @"Software\Classes\SystemFileAssociations\image\shell\";

        #endregion variables

        public static BGRApp Instance
        {
            get { return g_Instance; }
        }

        #region startup

        /// <summary>
        /// cmd 1 writes the Explorer context menu entry with label sFilename, cmd 2 removes it;
        /// both answer non-zero so the program ends. Anything else answers 0.
        /// </summary>
        public int BeforeStartup(int nCmd, string sFilename)
        {
            if (nCmd == 1)
            {
                UpdateContextMenuEntries(sFilename);
                return 1;
            }
            if (nCmd == 2)
            {
                string sApp = GetAppName();
                if (sApp != null)
                {
                    Registry.CurrentUser.DeleteSubKeyTree(SHELL_KEY + sApp, false);
                }
                return 2;
            }
            return 0;
        }

        public void Init_GUI(string sName, string sProductNumber, string sVersion, string sRegistryKey, string sLanguageID)
        {
            m_sRegistryKey = sRegistryKey;

            Ash_Inet.AshInetManager.Init();
            Ash_Inet.AshInetManager.SetProductName(sName);
            Ash_Inet.AshInetManager.SetProductID(sProductNumber);
            Ash_Inet.AshInetManager.SetProductVersion(sVersion);
            Ash_Inet.AshInetManager.SetProductLang(sLanguageID);
            m_bInetInitialized = true;
        }

        public void DeInit()
        {
            if (m_bInetInitialized)
            {
                Ash_Inet.AshInetManager.Deinit();
                m_bInetInitialized = false;
            }
        }

        /// <summary>
        /// Answers 1 when the internet SDK's checks ask to close the program, else 0.
        /// </summary>
        public int OnWindowShown(Window window)
        {
            IntPtr hWnd = new WindowInteropHelper(window).EnsureHandle();
            return Ash_Inet.AshInetManager.StartAllChecks(hWnd) ? 0 : 1;
        }

        public void AddProxyLogManager(IntPtr pLogManager)
        {
        }

        public void RemoveProxyLogManager(IntPtr pLogManager)
        {
        }

        public void Init_LogFiles(string sModule, string sLogfile, string sCrashfileSubname)
        {
        }

        public void BreakCallbacks()
        {
        }

        /// <summary>
        /// 1 (first use) until InstallObjectDetectionLibs has run once, 0 after.
        /// </summary>
        public int CheckProgramInstallation()
        {
            return LoadInt(REG_INSTALLED, 0) != 0 ? 0 : 1;
        }

        /// <summary>
        /// The stand-in has no libraries to unpack; it only notes that the first use is done.
        /// </summary>
        public int InstallObjectDetectionLibs(int nMode)
        {
            StoreInt(REG_INSTALLED, 1);
            return 0;
        }

        /// <summary>
        /// Writes the "open with" entry for image files into the user's Explorer context menu.
        /// </summary>
        public void UpdateContextMenuEntries(string sLabel)
        {
            string sApp = GetAppName();
            if (sApp == null)
            {
                return;
            }
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(SHELL_KEY + sApp))
            {
                key.SetValue("", sLabel);
                using (RegistryKey command = key.CreateSubKey("command"))
                {
                    command.SetValue("", "\"" + System.Reflection.Assembly.GetEntryAssembly().Location + "\" \"%1\"");
                }
            }
        }

        private static string GetAppName()
        {
            System.Reflection.Assembly entry = System.Reflection.Assembly.GetEntryAssembly();
            return entry == null ? null : Path.GetFileNameWithoutExtension(entry.Location);
        }

        public void ShowHelp(string sLanguageID, string sTopic)
        {
            Ash_Inet.AshInetManager.OpenWebTargetInBrowser2("help", sTopic);
        }

        #endregion startup

        #region settings

        private object LoadValue(string sName)
        {
            if (m_sRegistryKey == null)
            {
                return null;
            }
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(m_sRegistryKey))
            {
                return key == null ? null : key.GetValue(sName);
            }
        }

        private void StoreValue(string sName, object value, RegistryValueKind kind)
        {
            if (m_sRegistryKey == null)
            {
                return;
            }
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(m_sRegistryKey))
            {
                key.SetValue(sName, value, kind);
            }
        }

        public int LoadInt(string sName, int nDefault)
        {
            object value = LoadValue(sName);
            return value is int ? (int)value : nDefault;
        }

        public void StoreInt(string sName, int nValue)
        {
            StoreValue(sName, nValue, RegistryValueKind.DWord);
        }

        public long LoadInt64(string sName, long nDefault)
        {
            object value = LoadValue(sName);
            return value is long ? (long)value : nDefault;
        }

        public void StoreInt64(string sName, long nValue)
        {
            StoreValue(sName, nValue, RegistryValueKind.QWord);
        }

        public string LoadString(string sName, string sDefault)
        {
            string sValue = LoadValue(sName) as string;
            return sValue ?? sDefault;
        }

        public void StoreString(string sName, string sValue)
        {
            StoreValue(sName, sValue ?? "", RegistryValueKind.String);
        }

        public string LoadSystemString(string sName, string sDefault)
        {
            return LoadString(sName, sDefault);
        }

        public void StoreSystemString(string sName, string sValue)
        {
            StoreString(sName, sValue);
        }

        #endregion settings

        #region files

        /// <summary>
        /// A Windows Forms filter of the formats WPF's decoders read.
        /// </summary>
        public string GetSupportedFileExtensionsLoad()
        {
            return "Image files|*.jpg;*.jpeg;*.png;*.bmp;*.gif;*.tif;*.tiff;*.ico;*.jxr;*.wdp;*.hdp|All files|*.*";
        }

        /// <summary>
        /// True when no file can be made in the file's folder (read-only drive or folder, or no
        /// such folder).
        /// </summary>
        public bool IsFileOnReadOnlyMedium(Peru.Uri uri)
        {
            try
            {
                string sTest = Path.Combine(Path.GetDirectoryName(uri.LocalPath), Path.GetRandomFileName());
                using (File.Create(sTest, 1, FileOptions.DeleteOnClose))
                {
                }
                return false;
            }
            catch (Exception)
            {
                return true;
            }
        }

        /// <summary>
        /// Null when the file can't be read; an object with a loading error when the decoder
        /// rejects it.
        /// </summary>
        public BGR_ImageProcessorObject BGR_LoadEditImageThreaded(IProgressWindow window, Peru.Uri uri)
        {
            window.ShowProgress(true);
            try
            {
                byte[] aFile;
                try
                {
                    aFile = File.ReadAllBytes(uri.LocalPath);
                }
                catch (Exception)
                {
                    return null;
                }
                return new BGR_ImageProcessorObject(uri, aFile);
            }
            finally
            {
                window.ShowProgress(false);
            }
        }

        /// <summary>
        /// Decodes the first frame of an image file into Bgra32 pixels; throws when it can't.
        /// </summary>
        internal static byte[] DecodeBgra32(byte[] aFile, out int nWidth, out int nHeight)
        {
            BitmapDecoder decoder = BitmapDecoder.Create(new MemoryStream(aFile), BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
            BitmapSource source = new FormatConvertedBitmap(decoder.Frames[0], PixelFormats.Bgra32, null, 0);
            nWidth = source.PixelWidth;
            nHeight = source.PixelHeight;
            byte[] aPixels = new byte[nWidth * nHeight * 4];
            source.CopyPixels(aPixels, nWidth * 4, 0);
            return aPixels;
        }

        #endregion files
    }
}
