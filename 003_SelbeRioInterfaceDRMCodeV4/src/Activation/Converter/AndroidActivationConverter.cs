/*
 * Converts an old Android license by activating its stored key again through the V4 activation
 * flow. ConvertToV4 decrypts the old strings in turn and takes the first JSON object that has an
 * "Activated" property and a non-empty "Key". It then calls Activation.Activate with that key. The
 * callback saves the new record on SUCCESS and raises UpdateComplete with a mapped
 * ConverterErrorCode. The method returns true only once Activate has been called.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SelbeRio.Common.Logging;
using SelbeRio.Interface.DRM.Code.V4.Fingerprint;
using System;
using UnityEngine;

namespace SelbeRio.Interface.DRM.Code.V4.Activation.Converter
{

    public class AndroidActivationConverter : ActivationConverter
    {

        /// <summary>
        /// Prefix for the error logged when activation fails, followed by the status in
        /// parentheses, as in "...try again.\n( NETWORK_ERROR )".
        /// </summary>
        public string ERROR_OCCURED = "Error occurred while validating your license key. Check your internet connection and try again.";

        public AndroidActivationConverter(string myDocumentsFolder) : base(myDocumentsFolder) { }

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

                        // A decryption exception, such as bad Base64, lands in the outer catch,
                        // and the loop moves on to the next string. Empty plaintext or invalid
                        // JSON, such as a JSON array, ends the whole conversion with false.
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

                        // The "Activated" property only has to exist; its value is never read.
                        if (v.ContainsKey("Activated"))
                        {

                            // The key must be present, not JSON null, and give non-empty text.
                            // Since ToString is used, a number such as 123 also passes.
                            JToken activationID = v["Key"];

                            // Store it for further consumption
                            if (activationID != null && activationID.Type != JTokenType.Null && activationID.ToString() != string.Empty)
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
                        // old was set only after this same check passed, so the else branch
                        // normally does not run.
                        JToken activationID = old["Key"];

                        if (activationID != null && activationID.Type != JTokenType.Null && activationID.ToString() != string.Empty)
                        {

                            // The callback may run after this method has already returned true.
                            // Because persistentDataPath is absolute, Path.Combine inside Save
                            // drops the Documents part, and the file lands at
                            // persistentDataPath/license.dat.
                            Activation.Activate(activationID.ToString(), packageName, fingerprintStorage, (code, result, error) =>
                            {
                                Debug.Log(code);
                                Debug.Log(result);
                                Debug.Log(error);
                                if (code == ActivationStatusCode.SUCCESS)
                                {
                                    result.Save(Application.persistentDataPath);
                                    DispatchUpdateComplete(true, MapActivationStatusToConverterStatus(code));
                                }
                                else
                                {
                                    EDULogger.LogError(ERROR_OCCURED + $"\n( {code} )",
                                        "DRM");
                                    DispatchUpdateComplete(false, MapActivationStatusToConverterStatus(code));
                                }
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
        /// Collapses activation codes into converter codes. For example, KEY_FAIL_OTHER_DEVICE
        /// becomes ALREADY_UPGRADED_TO_DIFFERENT_FINGERPRINT, and any code not listed, such as
        /// SQL_ERROR_1 or INVALID_PACKAGE, becomes UNKNOWN.
        /// </summary>
        private ConverterErrorCode MapActivationStatusToConverterStatus(ActivationStatusCode status)
        {
            switch (status)
            {
                case ActivationStatusCode.SUCCESS:
                    return ConverterErrorCode.SUCCESS;

                case ActivationStatusCode.PARSE_FAIL:
                case ActivationStatusCode.ONLINE_VERIFY_FAIL:
                case ActivationStatusCode.VERIFY_FAIL:
                    return ConverterErrorCode.VERIFY_FAIL;

                case ActivationStatusCode.KEY_FAIL_OTHER_PACKAGE:
                case ActivationStatusCode.KEY_FAIL_NOT_FOUND:
                case ActivationStatusCode.INVALID_KEY:
                    return ConverterErrorCode.INVALID_KEY_ID;

                case ActivationStatusCode.KEY_FAIL_OTHER_DEVICE:
                    return ConverterErrorCode.ALREADY_UPGRADED_TO_DIFFERENT_FINGERPRINT;

                case ActivationStatusCode.INVALID_FINGERPRINT:
                    return ConverterErrorCode.INVALID_FINGERPRINT;

                case ActivationStatusCode.NETWORK_ERROR:
                    return ConverterErrorCode.NETWORK;

                case ActivationStatusCode.UNKNOWN_ERROR:
                case ActivationStatusCode.SQL_ERROR_3:
                default:
                    return ConverterErrorCode.UNKNOWN;
            }
        }

    }

}
