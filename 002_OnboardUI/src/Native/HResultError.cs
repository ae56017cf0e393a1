/*
 * Win32 system error codes kept as int constants in a struct with no instance fields, so callers
 * can compare returned error numbers with named values.
 */
namespace Onboard.UI.Native
{
    public struct HResultError
    {
        public const int ERROR_SUCCESS = 0;
        public const int ERROR_FILE_NOT_FOUND = 2;
        public const int ERROR_PATH_NOT_FOUND = 3;
        public const int ERROR_ACCESS_DENIED = 5;
        public const int ERROR_NOT_ENOUGH_MEMORY = 8;
        public const int ERROR_OUTOFMEMORY = 14;
        public const int ERROR_HANDLE_DISK_FULL = 39;
        public const int ERROR_DISK_FULL = 112;
    }
}
