/*
 * Runs one license activation. Activate hands the key, the package and the storage's fingerprint
 * to the shared API client. If the request could not be sent, it reports the mapped error to the
 * caller before returning. Otherwise ActivationRequestDone receives the response later. It turns
 * transmission errors, null responses, server errors and failed local verification into an
 * ActivationStatusCode, then invokes the caller's callback. In this file, only SUCCESS comes with
 * a non-null result, and keys are always logged masked.
 */
using SelbeRio.Common.Logging;
using SelbeRio.Interface.DRM.Code.V4.API;
using SelbeRio.Interface.DRM.Code.V4.Fingerprint;
using SelbeRio.Interface.DRM.Code.V4.API.Serializable;
using System;

namespace SelbeRio.Interface.DRM.Code.V4.Activation
{
    [MustUseEDULogger]
    public class Activation
    {

        /// <summary>
        /// isTransmitError is true only for NETWORK_ERROR caused by a failed transmission. The
        /// result is null for every code except SUCCESS.
        /// </summary>
        public delegate void ActivateCallback(ActivationStatusCode statusCode, ActivationResult result, bool isTransmitError);

        public static void Activate(string key, string packageName, IFingerprintStorage storage, ActivateCallback callback)
        {
            // storage.Fingerprint is read once here and again inside the lambda. Verification
            // compares against the value read when the response arrives.
            ActivateReturnVal returnVal = APIClient.Instance.Activate(key, packageName, storage.Fingerprint, storage.FingerprintType, (apiResponse, isTransmissionError) =>
            {
                ActivationRequestDone(apiResponse, isTransmissionError, packageName, storage.Fingerprint, callback, key);
            });

            // Any value other than SENT is reported synchronously here, so the caller hears of it
            // before Activate returns.
            if (returnVal != ActivateReturnVal.SENT)
            {

                ActivationStatusCode code;

                switch (returnVal)
                {
                    case ActivateReturnVal.INVALID_KEY:
                        code = ActivationStatusCode.INVALID_KEY;
                        break;
                    case ActivateReturnVal.INVALID_FINGERPRINT:
                        code = ActivationStatusCode.INVALID_FINGERPRINT;
                        break;
                    case ActivateReturnVal.INVALID_PACKAGE:
                        code = ActivationStatusCode.INVALID_PACKAGE;
                        break;
                    // The default covers any ActivateReturnVal value not listed above, turning it
                    // into UNKNOWN_ERROR.
                    default:
                        code = ActivationStatusCode.UNKNOWN_ERROR;
                        break;
                }

                EDULogger.LogError("Failed to init activation request, reason: " + code.ToString(),
                    "DRM");
                callback(code, null, false);
            }
        }

        private static void ActivationRequestDone(APIResponse<ActivationResult> response, bool isTransmissionError, string packageName, string fingerprint, ActivateCallback externalCallback, string originalKey)
        {

            // The transmission error is checked first, so a failed send yields NETWORK_ERROR even
            // if the response is also null.
            if (isTransmissionError)
            {
                EDULogger.LogError("Activation request for " + MaskKey(originalKey) + " failed due to network error",
                    "DRM");
                externalCallback(ActivationStatusCode.NETWORK_ERROR, null, true);
                return;
            }
            if (response == null)
            {
                EDULogger.LogError("Activation request for " + MaskKey(originalKey) + " failed: Unknown error, null response?",
                    "DRM");
                externalCallback(ActivationStatusCode.UNKNOWN_ERROR, null, false);
                return;
            }

            // Data is accepted only after Verify checks its signature and confirms that the
            // package name and fingerprint match the ones this request used.
            if (response.Status == APIStatus.OK && response.Data != null)
            {

                ActivationVerifyParam param = new ActivationVerifyParam(
                    packageName,
                    fingerprint
                );

                if (response.Data.Verify(param))
                {
                    EDULogger.Log("Activation for " + MaskKey(originalKey) + " successfull",
                        "DRM");
                    externalCallback(ActivationStatusCode.SUCCESS, response.Data, false);
                }
                else
                {
                    EDULogger.LogError("Activation request for " + MaskKey(originalKey) + " failed: Verify failed",
                        "DRM");
                    externalCallback(ActivationStatusCode.VERIFY_FAIL, null, false);
                }

            }
            else
            {
                // On an error status or empty data, Message is treated as a status name, such as
                // "KEY_FAIL_NOT_FOUND". StringToStatusCode maps it back to the enum.
                EDULogger.LogError("Activation request for " + MaskKey(originalKey) + " failed, bad state or empty data, details: " + response.Message,
                    "DRM");
                externalCallback(StringToStatusCode(response.Message), null, false);
            }
        }

        /// <summary>
        /// Keeps only the last four characters: "ABCD-1234-WXYZ" logs as "****WXYZ". A null or
        /// empty key, or one of four characters or fewer, logs as "****" alone.
        /// </summary>
        private static string MaskKey(string key)
        {
            if (string.IsNullOrEmpty(key) || key.Length <= 4)
                return "****";
            return "****" + key.Substring(key.Length - 4);
        }

        /// <summary>
        /// Compares the text case-sensitively with each enum name. Null, empty or unmatched text,
        /// such as "key_fail_not_found", gives UNKNOWN_ERROR.
        /// </summary>
        private static ActivationStatusCode StringToStatusCode(string code)
        {
            if (!string.IsNullOrEmpty(code))
            {

                ActivationStatusCode[] values = (ActivationStatusCode[])Enum.GetValues(typeof(ActivationStatusCode));

                foreach (ActivationStatusCode value in values)
                {
                    if (value.ToString() == code)
                        return value;
                }

            }

            return ActivationStatusCode.UNKNOWN_ERROR;
        }

    }

}
