/*
 * Holds public static strings that identify the module: its names, version strings and registry
 * path. Nothing here is readonly, so any code can overwrite these values at run time.
 */
namespace ash_inet
{
    static class Codeman
    {
        public static string ProductNumber = "0000";
        public static string ObjectName = "Ash_Inet2.Interop";
        public static string ModuleName = "ash_inet";
        public static string VersionShort = "2.1.1";
        /// <summary>
        /// The long forms add a fourth component to the three-part short version.
        /// </summary>
        public static string VersionLong = "2.1.1.311";
        public static string UpdateVersionShort = "2.1.1";
        public static string DisplayVersionShort = "2.1.1";
        public static string DisplayVersionLong = "2.1.1.311";
        public static string WindowsRegistryKey = "Software\\Pelmerel\\Pelmerel Internet SDK";
        /// <summary>
        /// The same registry path as above without the leading Software segment. Backslashes are
        /// escaped in the literal.
        /// </summary>
        public static string WindowsRegistryKeyNoSoftware = "Pelmerel\\Pelmerel Internet SDK";
        public static string ApplicationName = "Pelmerel Internet SDK";
        /// <summary>
        /// ApplicationName with its spaces removed.
        /// </summary>
        public static string ApplicationNameNoSpace = "PelmerelInternetSDK";
        public static string ApplicationCompany = "Pelmerel";
        public static string ApplicationCopyright = "Copyright (C) 2008-2024 Pelmerel Technology GmbH & Co. KG";
    }
}
