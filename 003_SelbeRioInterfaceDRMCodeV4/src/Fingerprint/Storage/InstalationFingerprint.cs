/*
 * Per-installation fingerprint held in a lazily created singleton. On first use it reads an id
 * from PlayerPrefs, falls back to a file in Unity's persistent data path, and generates a new GUID
 * if both are blank. Whatever value it ends up with is written back to both stores, so a value
 * found in only one store restores the other.
 */
using System;
using UnityEngine;
using SelbeRio.Common.Logging;
using SelbeRio.Interface.DRM.Code.V4.Fingerprint;

namespace SelbeRio.Interface.DRM.Code.V4.Fingerprint.Storage
{
    [MustUseEDULogger]
    public class InstalationFingerprint : IFingerprintStorage
    {

        private const string FALLBACK_FILE_NAME = "fingerprint";

        private static InstalationFingerprint _Instance;
        public static InstalationFingerprint Instance
        {
            get
            {
                if (_Instance == null)
                {
                    _Instance = new InstalationFingerprint();
                }

                return _Instance;
            }
        }

        public bool IsUsable => true;

        public string Fingerprint
        {
            get;
            private set;
        }

        public FingerprintType FingerprintType
        {
            get;
        }

        private InstalationFingerprint()
        {

            // ReadFromPlayerPrefs assigns Fingerprint itself as well as returning the value.
            this.Fingerprint = this.ReadFromPlayerPrefs();

            // Whitespace-only values count as missing, just like null.
            if (this.Fingerprint == null || string.IsNullOrWhiteSpace(this.Fingerprint))
            {
                this.Fingerprint = this.ReadFromFallback();
            }

            if (this.Fingerprint == null || string.IsNullOrWhiteSpace(this.Fingerprint))
            {
                EDULogger.LogWarning("Generated new fingerprint");
                // Guid.ToString() produces the 36-character hyphenated form with hex groups of
                // 8-4-4-4-12.
                this.Fingerprint = System.Guid.NewGuid().ToString();
            }

            this.SaveFingerprint(this.Fingerprint);

            EDULogger.Log("V4 instalation fingerprint:" + this.Fingerprint);
        }

        /// <summary>
        /// The PlayerPrefs write is unconditional; only the file write is guarded, returning false
        /// on any exception. The constructor ignores the result, so a failed file write still
        /// leaves the prefs copy in place.
        /// </summary>
        private bool SaveFingerprint(string fingerprint)
        {

            PlayerPrefs.SetString("INST_ID", fingerprint);
            PlayerPrefs.Save();

            try
            {
                System.IO.File.WriteAllText(Application.persistentDataPath + "/" + FALLBACK_FILE_NAME, fingerprint);
            }
            catch
            {
                return false;
            }

            return true;

        }

        private string ReadFromPlayerPrefs()
        {
            // GetString with a null default returns null when the INST_ID key is absent.
            return this.Fingerprint = PlayerPrefs.GetString("INST_ID", null);
        }

        private string ReadFromFallback()
        {
            try
            {
                // The file content is returned untrimmed; blank content counts as missing in the
                // constructor.
                return System.IO.File.ReadAllText(Application.persistentDataPath + "/" + FALLBACK_FILE_NAME);
            }
            catch
            {
                return null;
            }

        }

    }
}
