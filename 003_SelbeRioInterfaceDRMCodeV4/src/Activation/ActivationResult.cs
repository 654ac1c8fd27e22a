/*
 * Holds a signed activation record and keeps it in two stores: a license.dat JSON file in a folder
 * under the user's Documents, and the Unity PlayerPrefs key "License". Verify checks the signature
 * over the record's fields and that the package name and fingerprint match the caller's, ignoring
 * case and surrounding spaces. Save writes both stores. The public Load reads both, prefers a
 * verified disk copy, falls back to PlayerPrefs, and re-saves the result when the two copies
 * disagree. Delete clears both stores.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SelbeRio.Common.Logging;
using SelbeRio.Interface.DRM.Code.V4.API.Serializable;
using SelbeRio.Interface.DRM.Code.V4.Fingerprint;
using SelbeRio.Interface.DRM.Code.V4;
using System;
using System.IO;
using System.Threading;
using UnityEngine;

namespace SelbeRio.Interface.DRM.Code.V4.Activation
{
    [MustUseEDULogger]
    public class ActivationResult : SingedResponseData
    {

        public readonly string Version = "4.0";

        public string LicenseKey;
        public int ActivationID;
        public string Fingerprint;
        public string PackageName;
        public FingerprintType AuthType;
        /// <summary>
        /// NONCE is one of the values passed to VerifySignature, together with the key, the
        /// activation ID, the fingerprint and the package name.
        /// </summary>
        public int NONCE;

        /// <summary>
        /// Rejects anything other than a non-null ActivationVerifyParam with non-blank fields. It
        /// then checks the signature, and only after that compares the package and fingerprint
        /// case-insensitively after trimming. For example, " Com.Example.App " matches a stored
        /// "com.example.app".
        /// </summary>
        public override bool Verify(object param)
        {

            if (param == null || !(param is ActivationVerifyParam))
            {
                EDULogger.LogError("Invalid verify param(1)",
                    "DRM");
                return false;
            }

            ActivationVerifyParam p = (ActivationVerifyParam)param;

            if (string.IsNullOrWhiteSpace(p.Fingerprint) || string.IsNullOrWhiteSpace(p.PackageName))
            {
                EDULogger.LogError("Invalid verify param(2)",
                    "DRM");
                return false;
            }

            string packageName = p.PackageName.ToLower().Trim();
            string fingerprint = p.Fingerprint.ToLower().Trim();

            // The signature covers the stored fields exactly as deserialized. The lowercased,
            // trimmed copies above are used only for the comparisons below.
            if (!VerifySignature(new string[] { LicenseKey, ActivationID.ToString(), Fingerprint, PackageName, NONCE.ToString() }))
                return false;

            if (packageName != PackageName.ToLower().Trim())
            {
                EDULogger.LogError("Package name mismatch!",
                    "DRM");
                return false;
            }
            if (fingerprint != Fingerprint.ToLower().Trim())
            {
                EDULogger.LogError("Fingerprint mismatch!",
                    "DRM");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Private, so in this file instances come only from JsonConvert.DeserializeObject in Load;
        /// Json.NET falls back to a non-public default constructor.
        /// </summary>
        private ActivationResult() { }

        /// <summary>
        /// Writes the JSON to Documents/&lt;saveFolderName&gt;/license.dat, then stores the same
        /// JSON under PlayerPrefs "License" even if the file write failed. If saveFolderName is an
        /// absolute path, Path.Combine drops the Documents part.
        /// </summary>
        public void Save(string saveFolderName)
        {

            string? prefs = "";

            // Let's save license file (it is the primary store)

            string directoryPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), saveFolderName);
            string filePath = Path.Combine(directoryPath, "license.dat");
            string jsonContent = JsonConvert.SerializeObject(this);

            try
            {

                if (!Directory.Exists(directoryPath))
                    Directory.CreateDirectory(directoryPath);

                // Only IOException is retried. For example, if the file is held open, two failures
                // each sleep 1 s, which blocks the calling thread for 2 s in total, and the third
                // failure is logged. Any other exception leaves through the outer catch.
                int attempts = 0;
                const int maxRetries = 3;
                bool success = false;

                while (attempts < maxRetries && !success)
                {
                    try
                    {

                        File.WriteAllText(filePath, jsonContent);

                        if (!string.IsNullOrWhiteSpace(prefs))
                        {
                            try
                            {
                                File.WriteAllText(prefs, jsonContent);
                            }
                            catch
                            { }
                        }

                        success = true;

                    }
                    catch (IOException ioEx)
                    {
                        attempts++;
                        if (attempts < maxRetries)
                            Thread.Sleep(1000);
                        else
                            EDULogger.LogError($"Failed to save license file after {maxRetries} attempts: {ioEx.Message}",
                                "DRM");
                    }
                }

            }
            catch (Exception ex)
            {
                EDULogger.LogError("Unexpected error while preparing to save license file: " + ex.Message,
                    "DRM");
            }

            // Playerprefs anyway saves it

            PlayerPrefs.SetString("License", jsonContent);


        }

        /// <summary>
        /// Runs the detailed load, then re-saves the returned record when the two stores disagree.
        /// For example, a verified disk copy with no PlayerPrefs key gives diskValid true and
        /// prefsValid false, so Save writes both stores again.
        /// </summary>
        public static ActivationResult? Load(
            string saveFolderName,
            string packageName,
            string fingerPrint,
            out ActivationLoadStatus? status)
        {

            ActivationResult? result = Load(saveFolderName, packageName, fingerPrint, out bool diskValid, out bool prefsValid, out bool areEqual, out status);

            // Both flags reflect verification here, not just well-formed JSON. When neither copy
            // is valid, nothing is saved.
            if (diskValid != prefsValid || areEqual == false)
            {
                if (diskValid || prefsValid)
                {
                    EDULogger.Log("License data is not equal on disk and PlayerPrefs. Running save to try to fix this",
                        "DRM");
                    result.Save(saveFolderName);
                }

            }

            return result;
        }

        /// <summary>
        /// diskValid and prefsValid report whether each copy parsed and verified. areEqual reports
        /// whether both raw strings were identical. status names the source that won, or the
        /// recorded failure.
        /// </summary>
        private static ActivationResult? Load(
            string saveFolderName,
            string packageName,
            string fingerPrint,
            out bool diskValid,
            out bool prefsValid,
            out bool areEqual,
            out ActivationLoadStatus? status)
        {

            string? disk = null;
            string? prefs = null;
            ActivationResult? diskRes = null;
            ActivationResult? prefsRes = null;
            diskValid = false;
            prefsValid = false;
            areEqual = false;
            // errorReason holds a failure on the PlayerPrefs side, which becomes the status when
            // nothing loads. The catch below fills it only when nothing more specific was set.
            ActivationLoadStatus? errorReason = null;
            string filePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), saveFolderName, "license.dat");

            var ver = new ActivationVerifyParam(packageName, fingerPrint);

            if (File.Exists(filePath))
            {
                try
                {
                    disk = File.ReadAllText(filePath);
                    // Well-formed means only that the text parses as JSON; signature and field
                    // checks come later.
                    diskValid = IsJsonWellFormed(disk);
                }
                catch (Exception ex)
                {
                    EDULogger.LogWarning($"Error reading disk license: {ex.Message}",
                        "DRM");
                }
            }

            if (PlayerPrefs.HasKey("License"))
            {
                prefs = PlayerPrefs.GetString("License");
                prefsValid = IsJsonWellFormed(prefs);
            }
            else
            {
                // A missing key is recorded even if the disk copy later succeeds. It is reported
                // only when no copy loads.
                errorReason = ActivationLoadStatus.PREFS_INIT_INVALID;
            }

            if (!diskValid && !prefsValid)
            {
                EDULogger.Log("No valid license data found.",
                    "DRM");
                status = ActivationLoadStatus.NO_LICENSE_FOUND;
                return null;
            }

            // areEqual needs identical raw text. It lets a single disk result decide for both
            // copies below.
            if (diskValid && prefsValid && disk == prefs)
            {
                areEqual = true;
            }

            if (diskValid)
            {
                try
                {
                    diskRes = JsonConvert.DeserializeObject<ActivationResult>(disk);
                    // If PlayerPrefs holds identical text, a failed disk check fails that copy
                    // too, so it is not parsed again.
                    if (!diskRes.Verify(ver))
                    {
                        EDULogger.LogWarning("Disk data failed verification!",
                            "DRM");
                        diskValid = false;

                        if (areEqual)
                        {
                            prefsValid = false;
                            status = ActivationLoadStatus.VALIDATION_FAILED_DISK;
                            return null;
                        }
                    }
                    else
                    {
                        // A verified disk copy wins at once; PlayerPrefs is never parsed in this
                        // case.
                        diskValid = true;
                        if (areEqual)
                            prefsValid = true;
                        status = ActivationLoadStatus.SUCCESS_DISK;
                        return diskRes;
                    }
                }
                catch (Exception ex)
                {
                    EDULogger.LogWarning($"Disk license deserialization failed: {ex.Message}",
                        "DRM");
                    diskValid = false;

                    if (areEqual)
                    {
                        prefsValid = false;
                        status = ActivationLoadStatus.PARSE_FAILED_DISK;
                        return null;
                    }
                }
            }

            // Reached only when the disk copy is absent, malformed or failed, and its text differs
            // from PlayerPrefs.
            if (prefsValid)
            {
                try
                {
                    prefsRes = JsonConvert.DeserializeObject<ActivationResult>(prefs);
                    if (!prefsRes.Verify(ver))
                    {
                        errorReason = ActivationLoadStatus.VALIDATION_FAILED_PREFS;
                        // Throwing sends a verification failure into the same catch as parse
                        // errors. The specific reason set just above is kept there.
                        throw new Exception("Failed to verify prefs license data");
                    }
                }
                catch (Exception ex)
                {
                    prefsValid = false;
                    EDULogger.LogWarning($"PlayerPrefs license deserialization failed: {ex.Message}",
                        "DRM");
                    if (errorReason == null)
                        errorReason = ActivationLoadStatus.PARSE_FAILED_PREFS;
                }
            }

            if (diskValid && prefsValid)
            {
                status = ActivationLoadStatus.SUCCESS_DISK;
                return diskRes;
            }
            else if (prefsValid)
            {
                // The PlayerPrefs copy verified and the disk copy did not.
                status = ActivationLoadStatus.SUCCESS_PREFS;
            }
            else if (errorReason != null)
            {
                status = errorReason;
            }
            else
            {
                status = ActivationLoadStatus.UNKNOWN_ERROR;
            }

            if (status == ActivationLoadStatus.SUCCESS_PREFS && prefsRes == null)
                status = ActivationLoadStatus.PREFS_NULL_BUT_VALID;

            // Returns the PlayerPrefs record only if it verified; otherwise returns null, with
            // status holding the reason.
            return prefsValid ? prefsRes : null;
        }

        /// <summary>
        /// Any JSON value counts, so a bare "42" passes. Blank text returns false before parsing,
        /// and only JsonReaderException is caught.
        /// </summary>
        private static bool IsJsonWellFormed(string json)
        {
            if (string.IsNullOrWhiteSpace(json))
                return false;

            try
            {
                JToken.Parse(json);
                return true;
            }
            catch (JsonReaderException)
            {
                return false;
            }
        }

        /// <summary>
        /// Logs the reason under CRITICAL, then removes license.dat and the PlayerPrefs key, saving
        /// PlayerPrefs immediately. If deleting the file fails, the error is logged and PlayerPrefs
        /// is still cleared.
        /// </summary>
        public static void Delete(string reason, string saveFolder)
        {
            EDULogger.Log("License was revoked: " + reason,
                        "CRITICAL", "DRM");

            string filePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), saveFolder, "license.dat");

            if (File.Exists(filePath))
            {
                try
                {
                    File.Delete(filePath);
                }
                catch (Exception ex)
                {
                    EDULogger.LogError($"Error deleting license file: {ex.Message}",
                        "DRM");
                }
            }

            if (PlayerPrefs.HasKey("License"))
            {
                PlayerPrefs.DeleteKey("License");
                PlayerPrefs.Save();
            }
        }

    }

    /// <summary>
    /// The package name and fingerprint a stored record must match. Verify rejects the check when
    /// either is null or blank.
    /// </summary>
    public class ActivationVerifyParam
    {
        public string PackageName;
        public string Fingerprint;

        public ActivationVerifyParam(string packageName, string fingerprint)
        {
            PackageName = packageName;
            Fingerprint = fingerprint;
        }
    }

}
