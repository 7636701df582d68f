namespace BGRemover
{
    /// <summary>
    /// Product identity and version strings of the program, kept as mutable static fields so any
    /// code can read or overwrite them at run time.
    /// </summary>
    internal static class Codeman
    {
        public static string ProductNumber = "0000";
        public static string VersionLong = "1.0.0.1";
        public static string UpdateVersionShort = "1.0.0";
        public static string WindowsRegistryKey = @"Software\Pelmerel\Pelmerel Background Remover";
        public static string ApplicationName = "Pelmerel Background Remover";
        public static string ApplicationCopyright = "Copyright (C) 2008-2024 Pelmerel Technology GmbH & Co. KG";
    }
}
