// Replacement of the maker's base library (Peru), which can't be had: file URIs, path helpers,
// file checks, the log manager's level and debug output, only as far as this project calls them.
// File URIs are "file:" URIs of native paths.
using System;
using System.IO;

namespace Peru
{
    public class Uri
    {
        private readonly string m_sUri;

        /// <summary>
        /// An empty string is the empty URI, as the native path "" gives.
        /// </summary>
        public Uri(string sUri)
        {
            m_sUri = sUri.Length == 0 ? "" : new global::System.Uri(sUri).AbsoluteUri;
        }

        public string LocalPath
        {
            get { return m_sUri.Length == 0 ? "" : new global::System.Uri(m_sUri).LocalPath; }
        }

        public Uri ParentFolderURI
        {
            get { return Pathes.GetParentFolderUri(this); }
        }

        public string Filename
        {
            get { return Path.GetFileName(LocalPath); }
        }

        public override string ToString()
        {
            return m_sUri;
        }
    }

    public static class Pathes
    {
        public static Uri NativePathToUri(string sPath)
        {
            return new Uri(sPath.Length == 0 ? "" : new global::System.Uri(Path.GetFullPath(sPath)).AbsoluteUri);
        }

        public static string UriToNativePath(Uri uri)
        {
            return uri.LocalPath;
        }

        public static bool HasParentFolder(Uri uri)
        {
            return uri.LocalPath.Length > 0 && Path.GetDirectoryName(uri.LocalPath) != null;
        }

        public static Uri GetParentFolderUri(Uri uri)
        {
            return NativePathToUri(Path.GetDirectoryName(uri.LocalPath));
        }

        public static bool HasFilename(Uri uri)
        {
            return Path.GetFileName(uri.LocalPath).Length > 0;
        }

        public static string GetFileNameWithoutExtension(Uri uri)
        {
            return Path.GetFileNameWithoutExtension(uri.LocalPath);
        }
    }

    public static class System
    {
        public static bool FileExists(Uri uri)
        {
            return File.Exists(uri.LocalPath);
        }

        public static bool FolderExists(Uri uri)
        {
            return Directory.Exists(uri.LocalPath);
        }
    }

    public class Log
    {
        public enum LogLevel
        {
            DEBUG = 0,
            INFO,
            WARNING,
            ERROR
        }

        public LogLevel MinLogLevel = LogLevel.INFO;
    }

    public static class LogManager
    {
        public static readonly object Instance = new Log();

        /// <summary>
        /// The native log manager's address; the stand-in has none.
        /// </summary>
        public static IntPtr GetGlobalLogmanagerInstancePtr()
        {
            return IntPtr.Zero;
        }
    }

    public static class Debug
    {
        public static void WriteLine(object o)
        {
            global::System.Diagnostics.Debug.WriteLine(o);
        }
    }
}
