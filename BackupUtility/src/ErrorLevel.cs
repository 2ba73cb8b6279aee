/*
 * Names the utility's numeric result codes as an enum nested in a class, numbered consecutively
 * from zero.
 */
namespace BackupUtility
{
    public class ErrorLevel
    {
        public enum Error
        {
            /// <summary>
            /// Zero alone marks success, and every other member has its own distinct nonzero value.
            /// </summary>
            ERROR_SUCCESS = 0,
            ERROR_FILE_NOT_FOUND = 1,
            ERROR_PATH_NOT_FOUND = 2,
            ERROR_INVALID_PARAMETER = 3,
            ERROR_INVALID_PRINTER_NAME = 4,
            ERROR_FILE_CANNOT_BE_CREATED = 5,
            ERROR_ALREADY_STARTED = 6,
            ERROR_REPLACE_CANCEL = 7,
            ERROR_CANNOT_SAVE_BY_DEFAULT_SETTING = 8
        };
    }

}
