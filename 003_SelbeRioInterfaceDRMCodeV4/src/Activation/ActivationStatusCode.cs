/*
 * Status codes for an activation attempt. The names also matter: Activation maps a server message
 * back to a value by exact name, and any unmatched text becomes UNKNOWN_ERROR.
 */
namespace SelbeRio.Interface.DRM.Code.V4.Activation
{
    public enum ActivationStatusCode
    {
        // Success
        SUCCESS = 1,

        // Errors
        PARSE_FAIL = 2,
        ONLINE_VERIFY_FAIL = 3,
        AUTH_TYPE_NOT_SUPPORTED = 4,
        SQL_ERROR_1 = 5,
        SQL_ERROR_2 = 6,
        KEY_FAIL_UNKNOWN = 7,
        KEY_FAIL_OTHER_PACKAGE = 8,
        KEY_FAIL_NOT_FOUND = 9,
        KEY_FAIL_OTHER_DEVICE = 10,
        SQL_ERROR_3 = 11,
        INVALID_KEY = 54,
        INVALID_FINGERPRINT = 95,
        INVALID_PACKAGE = 96,
        VERIFY_FAIL = 97,
        NETWORK_ERROR = 98,
        UNKNOWN_ERROR = 99

    }
}
