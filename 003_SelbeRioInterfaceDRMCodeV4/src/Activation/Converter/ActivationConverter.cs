/*
 * Base for converters that move an older license into V4. GetOldContent collects raw old license
 * strings, and DecryptV3 turns one into plain text. Subclasses implement ConvertToV4, which
 * returns true once a request is under way. The final outcome reaches listeners later through
 * UpdateComplete, raised by DispatchUpdateComplete.
 */
using SelbeRio.Common.Logging;
using SelbeRio.Interface.DRM.Code.V4.Fingerprint;
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

namespace SelbeRio.Interface.DRM.Code.V4.Activation.Converter
{

    public abstract class ActivationConverter
    {

        public delegate void UpdateCompleteCallback(bool success, ConverterErrorCode code);

        /// <summary>
        /// DispatchUpdateComplete raises this event; nothing happens if no handler is subscribed.
        /// </summary>
        public event UpdateCompleteCallback UpdateComplete;

        protected string MyDocumentsFolderName;

        public ActivationConverter(string myDocumentsFolder)
        {
            EDULogger.Log("Base constructor");

            MyDocumentsFolderName = myDocumentsFolder;
        }

        protected void DispatchUpdateComplete(bool success, ConverterErrorCode code)
        {
            UpdateComplete?.Invoke(success, code);
        }

        public abstract bool ConvertToV4(string packageName, IFingerprintStorage fingerprintStorage);

        protected string[] GetOldContent()
        {

            List<string> oldContents = new List<string>();

            bool didReadSaveFile = false;

            if (!string.IsNullOrEmpty(MyDocumentsFolderName))
            {
                throw new System.Exception("Unimplemented paltform!");
            }

            if (!didReadSaveFile)
            {
                EDULogger.LogError(
                    "Failed to read old file",
                    "DRM");
            }

            // Adds the PlayerPrefs "user_info" string unless the list already holds it, so the
            // same text is never tried twice.
            if (PlayerPrefs.HasKey("user_info"))
            {
                string content = PlayerPrefs.GetString("user_info");
                EDULogger.Log(
                    "Found old player prefs",
                    "DRM");
                if (!oldContents.Contains(content))
                    oldContents.Add(PlayerPrefs.GetString("user_info"));

            }
            else
            {
                EDULogger.LogError(
                    "Old data not found in player prefs",
                    "DRM");
            }

            // The array is empty when nothing was found, and callers treat that as no old
            // activation.
            return oldContents.ToArray();
        }

        /// <summary>
        /// Base64-decodes the input and DES-decrypts it, using the ASCII bytes of a fixed string as
        /// both key and IV, then reads the whole plaintext. Null or empty input throws
        /// ArgumentNullException; bad Base64 or bad padding throws from the decode or the read.
        /// </summary>
        protected static string DecryptV3(string encryptedString)
        {

            if (string.IsNullOrEmpty(encryptedString))
            {
                throw new ArgumentNullException("encryptedString", "The string which needs to be decrypted can not be null.");
            }
            DESCryptoServiceProvider desCryptoServiceProvider = new DESCryptoServiceProvider();
            byte[] array = Encoding.ASCII.GetBytes("KEY_HERE");
            return new StreamReader(new CryptoStream(new MemoryStream(Convert.FromBase64String(encryptedString)), desCryptoServiceProvider.CreateDecryptor(array, array), CryptoStreamMode.Read)).ReadToEnd();
        }

    }

}
