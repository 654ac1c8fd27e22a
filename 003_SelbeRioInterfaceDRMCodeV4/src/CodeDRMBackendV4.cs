/*
 * Decides whether the product counts as purchased. It loads a saved activation, checks it locally
 * against the package name and device fingerprint, then asks the server whether that activation
 * still exists. Initialize must run first; a missing or wrong param marks the backend invalid,
 * which reports support as false and purchase as false. Results reach the base class through the
 * Supported and Purchased properties followed by DispatchSupport or DispatchPurchased, either at
 * once or later from the API callback.
 */
using SelbeRio.Common.Logging;
using SelbeRio.Interface.DRM.Code.V4.Activation;
using SelbeRio.Interface.DRM.Code.V4.API;
using SelbeRio.Interface.DRM.Code.V4.API.Serializable;
using SelbeRio.Interface.DRM.Code.V4.Fingerprint;
using SelbeRio.Interface.DRM.Code.V4.Fingerprint.Storage;
using SelbeRio.Interface.DRM.Common;
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelbeRio.Interface.DRM.Code.V4
{
    [MustUseEDULogger]
    public class CodeDRMBackendV4 : DRMBackend
    {

        /// <summary>
        /// Set only by InternalQuerySupport; InternalDispatchSupport checks it so that support is
        /// dispatched only after a query has run.
        /// </summary>
        private bool CalledSupportQuery = false;
        private string PackageName;
        private string SaveFolder;
        /// <summary>
        /// Set only when Initialize receives a bad param, and stays false if Initialize is never
        /// called.
        /// </summary>
        private bool InvalidInit = false;

        public override bool ShouldBeUsed
        {
            get
            {
                return true;
            }
        }

        public IFingerprintStorage FingerprintStorage
        {
            get;
            private set;
        }

        /// <summary>
        /// Accepts only a DRMV4Param. Anything else, including null, sets InvalidInit and returns
        /// early, leaving PackageName, SaveFolder and FingerprintStorage unset.
        /// </summary>
        public override void Initialize(object param = null)
        {
            if (param == null || !(param is DRMV4Param))
            {
                InvalidInit = true;
                EDULogger.LogError("Invalid init param for DRM V4", "DRM");
                return;
            }

            DRMV4Param drmv4param = (DRMV4Param)param;

            this.PackageName = drmv4param.PackageName;
            this.SaveFolder = drmv4param.SaveFolder;

            EDULogger.Log("Using OSX Fingerprint", "DRM");
            // Uses a new MacFingerprintStorage rather than its shared Instance. Its fingerprint is
            // Unity's device unique identifier, typed MAC_ID.
            FingerprintStorage = new MacFingerprintStorage();

        }

        protected override void InternalQuerySupport()
        {

            EDULogger.Log("Checking if activation is supported!", "DRM");
            CalledSupportQuery = true;
            // The flag is set before dispatch so that InternalDispatchSupport lets the
            // notification through.
            this.Supported = !InvalidInit;
            InternalDispatchSupport();

        }

        /// <summary>
        /// With a valid init there are three outcomes. A locally verified activation sets Purchased
        /// and leaves dispatch to the online existence check. A loaded but unverified activation,
        /// or a NO_LICENSE_FOUND status, goes to CheckV3Upgrade. Any other load failure is logged
        /// by status and dispatched as not purchased.
        /// </summary>
        protected override void InternalQueryPurchaseStatus()
        {

            if (!InvalidInit)
            {

                // Load returns null on failure and reports the reason through status, which may
                // itself be null; both cases are handled in the final branch.
                ActivationResult result = ActivationResult.Load(
                SaveFolder, PackageName, FingerprintStorage.Fingerprint, out ActivationLoadStatus? status
                );

                // Verification uses the same package name and fingerprint that were used for
                // loading.
                ActivationVerifyParam param = new ActivationVerifyParam(PackageName, FingerprintStorage.Fingerprint);

                if (result != null && result.Verify(param))
                {
                    this.Purchased = true;
                    EDULogger.Log("Local validation passed", "DRM");
                    // Purchased is already true here; OnlineValidationComplete dispatches it and
                    // may revoke it.
                    APIClient.Instance.ActivationExists(result.ActivationID, OnlineValidationComplete);
                }
                else if (result != null)
                {
                    EDULogger.LogError("Activation request failed local validation! Flow was stopped", "DRM");
                    CheckV3Upgrade();
                }
                else
                {
                    if (status != null)
                    {
                        switch (status.GetValueOrDefault())
                        {
                            case ActivationLoadStatus.NO_LICENSE_FOUND:
                                EDULogger.Log("No license found, check for update", "DRM");
                                CheckV3Upgrade();
                                return;
                            case ActivationLoadStatus.VALIDATION_FAILED_DISK:
                                EDULogger.LogError("Failed to validate activation result from disk (also indicates invalid/missing prefs data)", "DRM");
                                break;
                            case ActivationLoadStatus.PARSE_FAILED_DISK:
                                EDULogger.LogError("Failed to parse (valid) json from disk (also indicates invalid/missing prefs data)", "DRM");
                                break;
                            case ActivationLoadStatus.VALIDATION_FAILED_PREFS:
                                EDULogger.LogError("Failed to validate player prefs (also indicates invalid/missing disk data)", "DRM");
                                break;
                            case ActivationLoadStatus.PARSE_FAILED_PREFS:
                                EDULogger.LogError("Failed to parse (valid) json from player prefs (also indicates invalid/missing disk data)", "DRM");
                                break;
                            case ActivationLoadStatus.PREFS_INIT_INVALID:
                                EDULogger.LogError("Malformed json in player prefs (also indicates invalid/missing disk data)", "DRM");
                                break;
                            case ActivationLoadStatus.PREFS_NULL_BUT_VALID:
                                EDULogger.LogError("Flow logic error? Prefs null but valid (also indicates invalid/missing disk data)", "DRM");
                                break;
                            case ActivationLoadStatus.SUCCESS_DISK:
                            case ActivationLoadStatus.SUCCESS_PREFS:
                                EDULogger.LogError("Flow logic error? Successfull load but failed redundant verification.", "DRM");
                                break;
                            default:
                                EDULogger.LogError("Unknown error while loading activation result", "DRM");
                                break;
                        }
                    }
                    else
                    {
                        EDULogger.LogError("Unknown error while loading activation result", "DRM");
                    }

                    // Reached for every status except NO_LICENSE_FOUND, and for a null status.
                    Purchased = false;
                    DispatchPurchased();
                }

            }
            else
            {
                Purchased = false;
                DispatchPurchased();
                EDULogger.LogError("Invalid init param for DRM V4", "DRM", "CRITICAL");
            }

        }

        /// <summary>
        /// Performs no conversion: it logs, sets Purchased to false and dispatches.
        /// </summary>
        void CheckV3Upgrade()
        {
            EDULogger.LogError("WindowsActivationV3Converter only supports windows and android for now!", "DRM");
            Purchased = false;
            DispatchPurchased();
        }

        /// <summary>
        /// Purchased becomes true only when success is true and code is SUCCESS; every other
        /// combination dispatches not purchased.
        /// </summary>
        void V3ConverterUpdateComplete(bool success, ConverterErrorCode code)
        {

            List<ConverterErrorCode> notUpgradeable = new List<ConverterErrorCode>();
            notUpgradeable.Add(ConverterErrorCode.INVALID_FINGERPRINT);
            notUpgradeable.Add(ConverterErrorCode.INVALID_KEY_ID);
            notUpgradeable.Add(ConverterErrorCode.INVALID_UPGRADED_AUTH_TYPE);
            notUpgradeable.Add(ConverterErrorCode.UNKNOWN);
            notUpgradeable.Add(ConverterErrorCode.VERIFY_FAIL);
            notUpgradeable.Add(ConverterErrorCode.UPGRADE_REQUEST_SIGNATURE_MISMATCH);
            notUpgradeable.Add(ConverterErrorCode.UPGRADE_REQUEST_PACKAGE_NAME_MISMATCH);

            if (success && code == ConverterErrorCode.SUCCESS)
            {
                this.Purchased = true;
                DispatchPurchased();
            }
            else if (notUpgradeable.Contains(code))
            {
                this.Purchased = false;
                DispatchPurchased();
            }
            else
            {
                this.Purchased = false;
                DispatchPurchased();
            }

        }

        /// <summary>
        /// Only an OK reply whose Data is explicitly false deletes the saved activation and clears
        /// Purchased. Transmit errors, non-OK statuses and null Data leave the locally verified
        /// purchase in place, and every path ends in a dispatch.
        /// </summary>
        void OnlineValidationComplete(APIResponse<bool?> response, bool isTransmitError)
        {
            if (response.Status == APIStatus.OK && response.Data != null && response.Data == false)
            {
                ActivationResult.Delete("ONLINE_DEACTIVATION", SaveFolder);
                this.Purchased = false;
            }

            DispatchPurchased();

        }

        /// <summary>
        /// Support is dispatched only if InternalQuerySupport has run.
        /// </summary>
        void InternalDispatchSupport()
        {

            if (this.CalledSupportQuery)
            {
                this.DispatchSupport();
            }

        }

        public override void CleanUp()
        {

        }
    }

}
