/*
 * Upgrades an old Windows license to V4 by sending its numeric activation ID to the API's upgrade
 * call, rather than activating a key again. ConvertToV4 picks the first decrypted old record that
 * has an "Activated" property and a positive integer "ActivationID". It chooses FNGRPRT2 when
 * PlayerPrefs has "USE_SECONDARY_ID_PROVIDER" and FNGRPRT1 otherwise, writes that choice to
 * "USE_SECONDARY_FINGERPRINT", and starts the request. UpgradeRequestDone later verifies the
 * returned record, raises UpdateComplete, and saves the record into the folder given to the
 * constructor.
 */
using Newtonsoft.Json.Linq;
using SelbeRio.Common.Logging;
using SelbeRio.Interface.DRM.Code.V4.API;
using SelbeRio.Interface.DRM.Code.V4.Fingerprint;
using System;
using System.Security.Cryptography;
using UnityEngine;

namespace SelbeRio.Interface.DRM.Code.V4.Activation.Converter
{
    [MustUseEDULogger]
    public class WindowsActivationV3Converter : ActivationConverter
    {

        public WindowsActivationV3Converter(string myDocumentsFolder) : base(myDocumentsFolder)
        {
        }

        public override bool ConvertToV4(string packageName, IFingerprintStorage fingerprintStorage)
        {
            string[] oldContent = GetOldContent();
            if (oldContent.Length > 0)
            {

                JObject old = null;

                for (int i = 0; i < oldContent.Length; i++)
                {

                    try
                    {

                        // A decryption exception moves on to the next string. Empty plaintext or
                        // invalid JSON ends the conversion with false.
                        string dec = ActivationConverter.DecryptV3(oldContent[i]);

                        if (string.IsNullOrEmpty(dec))
                        {
                            EDULogger.LogError("Failed to read old file",
                                "DRM");
                            return false;
                        }

                        JObject v = null;

                        try
                        {
                            v = JObject.Parse(dec);
                        }
                        catch (Exception ex)
                        {
                            EDULogger.LogError("Failed to parse json:" + ex.Message,
                                "DRM");
                            return false;
                        }

                        if (v == null)
                        {
                            EDULogger.LogError("Failed to parse json (Unknown error)",
                                "DRM");
                            return false;
                        }

                        // Only the presence of "Activated" is checked; its value is ignored.
                        if (v.ContainsKey("Activated"))
                        {

                            // Accepted only if the value is not JSON null and its text parses as
                            // an int above zero. "0", "-5" and "12a" are rejected, and the next
                            // string is tried.
                            JToken activationID = v["ActivationID"];

                            // Store it for further consumption
                            if (activationID != null && activationID.Type != JTokenType.Null && int.TryParse(activationID.ToString(), out int acid) && acid > 0)
                            {
                                old = v;
                                break;
                            }
                            else
                            {

                                EDULogger.LogError("Activation ID is invalid",
                                    "DRM");
                            }

                        }
                        else
                        {
                            EDULogger.LogError("Activation file invalid or old version",
                                "DRM");
                        }
                    }
                    catch (Exception)
                    {
                        EDULogger.Log("Failed to process old content, will try other source if possible",
                            "DRM");
                    }

                }

                if (old != null)
                {
                    try
                    {

                        // The type sent is chosen from PlayerPrefs here, not taken from
                        // fingerprintStorage.FingerprintType.
                        FingerprintType fp = FingerprintType.FNGRPRT1;

                        if (PlayerPrefs.HasKey("USE_SECONDARY_ID_PROVIDER"))
                        {
                            EDULogger.Log("Old activation was using secondary ID provider, will use secondary fingerprint",
                                "DRM");
                            fp = FingerprintType.FNGRPRT2;
                            // The flag is written before the request is sent, whatever the
                            // upgrade's outcome.
                            PlayerPrefs.SetString("USE_SECONDARY_FINGERPRINT", "true");
                        }
                        else
                        {
                            PlayerPrefs.SetString("USE_SECONDARY_FINGERPRINT", "false");
                        }

                        JToken activationID = old["ActivationID"];

                        if (activationID != null && activationID.Type != JTokenType.Null && int.TryParse(activationID.ToString(), out int acid) && acid > 0)
                        {

                            // fingerprintStorage.Fingerprint is read again when the response
                            // arrives and used for verification. A true return means only that the
                            // request was started.
                            APIClient.Instance.UpgradeOldVersion(acid, packageName, fingerprintStorage.Fingerprint, fp, (response, isTransmitError) =>
                            {

                                UpgradeRequestDone(response, isTransmitError, packageName, fingerprintStorage.Fingerprint);

                            });

                            return true;
                        }
                        else
                        {
                            EDULogger.LogError("[CRITICAL] Unexpected verification failure after initial verification",
                                "DRM");
                        }

                    }
                    catch (Exception ex)
                    {
                        EDULogger.LogError("Error during sending API request:" + ex.Message,
                            "DRM");
                    }


                }
                else
                {
                    EDULogger.LogError("No usable version of old activation has been found!",
                        "DRM");
                }

            }
            else
            {
                EDULogger.LogError("Old activation content not found",
                    "DRM");
            }

            return false;
        }

        /// <summary>
        /// A transmission error reports NETWORK without reading the response. An OK status with
        /// data is verified against the package and fingerprint. UpdateComplete is raised before
        /// Save runs, so handlers see the result before the license is stored. Any other response
        /// has its Message mapped through ExtractErrorCode.
        /// </summary>
        private void UpgradeRequestDone(API.Serializable.APIResponse<ActivationResult> response, bool isTransmitError, string packageName, string fingerprint)
        {

            if (isTransmitError)
            {
                DispatchUpdateComplete(false, ConverterErrorCode.NETWORK);
            }
            else
            {

                if (response.Status == API.Serializable.APIStatus.OK && response.Data != null)
                {

                    var verifyParam = new ActivationVerifyParam(
                        packageName,
                        fingerprint
                    );

                    var verified = response.Data.Verify(verifyParam);

                    DispatchUpdateComplete(verified, verified ? ConverterErrorCode.SUCCESS : ConverterErrorCode.VERIFY_FAIL);
                    EDULogger.Log(verified ? "License upgrade successful, saving license file" : "License upgrade failed: Signature verification failed",
                        "DRM");

                    if (verified)
                    {
                        response.Data.Save(MyDocumentsFolderName);
                    }

                }
                else
                {

                    if (string.IsNullOrEmpty(response.Message))
                    {
                        EDULogger.LogError("License upgrade failed",
                            "DRM");
                    }
                    else
                    {
                        EDULogger.LogError("License upgrade failed: " + response.Message,
                            "DRM");
                    }

                    DispatchUpdateComplete(false, ExtractErrorCode(response.Message));
                }
            }

        }

        /// <summary>
        /// Takes the text between the first and second colon and matches it exactly against the
        /// enum names. "ERROR:INVALID_KEY_ID" gives INVALID_KEY_ID. "ERROR: INVALID_KEY_ID" with a
        /// space, or text without a colon, gives UNKNOWN.
        /// </summary>
        private ConverterErrorCode ExtractErrorCode(string message)
        {
            if (string.IsNullOrEmpty(message) || !message.Contains(":"))
                return ConverterErrorCode.UNKNOWN;

            string codeName = message.Split(':')[1];

            ConverterErrorCode[] values = (ConverterErrorCode[])Enum.GetValues(typeof(ConverterErrorCode));

            foreach (ConverterErrorCode value in values)
            {
                if (System.Enum.GetName(typeof(ConverterErrorCode), value) == codeName)
                {
                    return value;
                }
            }

            return ConverterErrorCode.UNKNOWN;
        }

    }

}
