namespace ash_lang
{
    /// <summary>
    /// Product identity and version strings for this interop module, kept as mutable static fields
    /// so any assembly code can read or overwrite them at run time.
    /// </summary>
    internal static class Codeman
    {
        public static string ProductNumber = "0000";
        public static string ObjectName = "Ash_Lang2.Interop";
        public static string ModuleName = "ash_lang";
        public static string VersionShort = "2.0.0";
        public static string VersionLong = "2.0.0.2";
        public static string UpdateVersionShort = "2.0.0";
        public static string DisplayVersionShort = "2.0.0";
        public static string DisplayVersionLong = "2.0.0.2";
        public static string WindowsRegistryKey = @"Software\Pelmerel\Pelmerel AshLang 2 API";
        public static string WindowsRegistryKeyNoSoftware = @"Pelmerel\Pelmerel AshLang 2 API";
        public static string ApplicationName = "Pelmerel AshLang 2 API";
        public static string ApplicationNameNoSpace = "PelmerelAshLang2API";
        public static string ApplicationCompany = "Pelmerel";
        public static string ApplicationCopyright = "Copyright (C) 2008-2024 Pelmerel Technology GmbH & Co. KG";
    }
}
