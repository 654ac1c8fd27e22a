/*
 * Plain record of a fingerprint, its validation key, whether fallbacks supplied either, and
 * usability.
 */
namespace SelbeRio.Interface.DRM.Code.V4.Fingerprint.Storage
{
    public class StorageState
    {
        public string Fingerprint;
        public bool FallbackFingerprintUsed;
        public string ValidationKeyUsed;
        public bool FallbackValidationKeyUsed;
        public bool IsUsable;
    }
}
