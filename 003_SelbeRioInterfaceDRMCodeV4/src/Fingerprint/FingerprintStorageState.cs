/*
 * States a fingerprint storage can report: healthy, or which step failed.
 */
using UnityEngine;

namespace SelbeRio.Interface.DRM.Code.V4.Fingerprint

{

    public enum FingerprintStorageState
    {

        HEALTHY,
        FAILED_TO_READ_VALIDATION_KEY,
        FAILED_TO_CREATE_FINGERPRINT

    }

}
