/*
 * Outcomes of starting an activation request; Activate treats every value except SENT as an
 * immediate failure.
 */
namespace SelbeRio.Interface.DRM.Code.V4.API
{
    public enum ActivateReturnVal
    {
        SENT,
        INVALID_KEY,
        INVALID_FINGERPRINT,
        INVALID_PACKAGE
    }
}
