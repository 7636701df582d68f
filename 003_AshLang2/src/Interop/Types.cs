/*
 * Status codes returned by the native library's integer functions.
 */
namespace Ash_Lang2.Interop
{
    public class Types
    {
        public const int ASH_LANG2_FAILED = -1;
        public const int ASH_LANG2_OK = 0;
        public const int ASH_LANG2_INVALID_LANGUAGEID = 20;
    }
}
