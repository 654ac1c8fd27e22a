/*
 * Result of loading a stored license. Values 0 to 7 are failures; only SUCCESS_DISK and
 * SUCCESS_PREFS come with a license.
 */
namespace SelbeRio.Interface.DRM.Code.V4.Activation
{
    public enum ActivationLoadStatus
    {
        // Error
        NO_LICENSE_FOUND = 0,
        VALIDATION_FAILED_DISK = 1,
        PARSE_FAILED_DISK = 2,
        VALIDATION_FAILED_PREFS = 3,
        PARSE_FAILED_PREFS = 4,
        PREFS_INIT_INVALID = 5,
        PREFS_NULL_BUT_VALID = 6,
        UNKNOWN_ERROR = 7,

        // OK
        SUCCESS_DISK = 8,
        SUCCESS_PREFS = 9,


    }
}
