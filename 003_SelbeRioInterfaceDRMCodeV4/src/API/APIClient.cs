/*
 * Sends license activation, upgrade and existence requests to an HTTP API from a Unity scene
 * object and hands the parsed replies back through callbacks. Each public entry point builds a
 * request or a path, then starts a coroutine. POSTs go through SendPostRequest, which sends the
 * JSON body either as is or AES-encrypted and Base64-encoded, depending on the request. GETs go
 * through SendGetRequest. Both end in LoadAndProcess, which waits for the transfer and invokes the
 * callback with either the server's reply or a locally built error response. Activate checks the
 * key and arguments synchronously and starts the request only when it returns SENT.
 */
using System;
using SelbeRio.Interface.DRM.Code.V4.API.Serializable;
using SelbeRio.Interface.DRM.Code.V4.Fingerprint;
using UnityEngine;
using UnityEngine.Networking;
using System.Collections;
using System.Collections.Generic;
using SelbeRio.Common.Logging;
using SelbeRio.Interface.DRM.Code.V4.Activation;
using Newtonsoft.Json;
using System.Text;
using System.Security.Cryptography;
using System.IO;
using System.Globalization;

namespace SelbeRio.Interface.DRM.Code.V4.API
{
    [MustUseEDULogger]
    class APIClient : MonoBehaviour
    {

        /// <summary>
        /// isTransmitError is false when the response was deserialized from the server's body, and
        /// true when LoadAndProcess built an ERROR response itself after a failed transfer or
        /// unreadable body.
        /// </summary>
        public delegate void APICallback<T>(APIResponse<T> response, bool isTransmitError);

        private static APIClient _Instance;
        public static APIClient Instance
        {

            get
            {

                if (_Instance == null)
                {
                    // Created lazily on first access as a component on a new GameObject that
                    // survives scene loads, so coroutines started through it keep running across
                    // scene changes.
                    _Instance = new GameObject("DRM-APIClient").AddComponent<APIClient>();
                    DontDestroyOnLoad(_Instance.gameObject);
                }

                return _Instance;
            }
        }

        private string BaseURL
        {
            get
            {
                // The DRM_API_URL environment variable overrides the default endpoint. Method
                // names such as "Activate" are appended by plain concatenation, so an override
                // needs its trailing slash.
                return Environment.GetEnvironmentVariable("DRM_API_URL") ?? "https://api.publisher.example/DRM/V4/";
            }
        }

        private string AESKey
        {
            get
            {
                // Encrypt uses this string's UTF-8 bytes directly as the AES key and throws unless
                // they number exactly 32.
                return "YOUR_32_BYTE_AES_KEY_PLACEHOLDER";
            }
        }

        private string SignatureSecret
        {
            get
            {
                // Passed to each request constructor, which uses it as the HMAC-SHA256 key when
                // filling the Signature field.
                return "YOUR_SIGNATURE_SECRET";
            }
        }

        /// <summary>
        ///  V3 to V4, migrates
        /// </summary>
        public void UpgradeOldVersion(
            int activationID,
            string packageName,
            string fingerprint,
            FingerprintType fingerprintType,
            APICallback<ActivationResult> callback
            )
        {

            UpgradeRequest request = new UpgradeRequest(
                activationID,
                packageName,
                fingerprint,
                fingerprintType,
                this.SignatureSecret
            );

            // Runs with a 10-second timeout, and the reply's Data is deserialized as an
            // ActivationResult.
            base.StartCoroutine(SendPostRequest<UpgradeRequest, ActivationResult>("Upgrade", request, 10, callback));

        }

        public void ActivationExists(int activationID, APICallback<bool?> callback)
        {
            // GETs "Exists/{id}" with a 5-second timeout. Data is a nullable bool, so a null value
            // in the reply stays distinct from false for the caller.
            base.StartCoroutine(
               SendGetRequest<bool?>(string.Format("Exists/{0}", activationID), 5, callback)
               );
        }

        /// <summary>
        /// Validates everything locally before any network traffic. A key that throws during
        /// normalization or fails the three-groups-of-three check yields INVALID_KEY; then an empty
        /// package name and an empty fingerprint are rejected, in that order. Only SENT means a
        /// request was started and the callback will be used.
        /// </summary>
        public ActivateReturnVal Activate(
            string key,
            string packageName,
            string fingerprint,
            FingerprintType fingerprintType,
            APICallback<ActivationResult> callback
            )
        {

            string normalizedKey;

            try
            {
                normalizedKey = this.NormalizeKey(key);

                if (!IsValidKey(normalizedKey))
                {
                    return ActivateReturnVal.INVALID_KEY;
                }

            }
            catch (Exception)
            {
                // A null key makes NormalizeKey throw on ToLower, and this catch turns that into
                // INVALID_KEY.
                return ActivateReturnVal.INVALID_KEY;
            }

            if (normalizedKey == null)
            {
                return ActivateReturnVal.INVALID_KEY;
            }

            if (string.IsNullOrEmpty(packageName))
            {
                return ActivateReturnVal.INVALID_PACKAGE;
            }

            if (string.IsNullOrEmpty(fingerprint))
            {
                return ActivateReturnVal.INVALID_FINGERPRINT;
            }

            ActivationRequest request = new ActivationRequest(
                normalizedKey,
                packageName,
                fingerprint,
                fingerprintType,
                this.SignatureSecret
            );

            EDULogger.Log("Starting activation request", "DRM");

            base.StartCoroutine(SendPostRequest<ActivationRequest, ActivationResult>("Activate", request, 10, callback));

            return ActivateReturnVal.SENT;

        }

        /// <summary>
        /// Requires exactly three dash-separated groups whose trimmed length is 3. "abc-def-ghi"
        /// passes, while "abc-def" (two groups) and "abcd-ef-ghi" (lengths 4, 2 and 3) fail. The
        /// characters themselves are not restricted.
        /// </summary>
        private bool IsValidKey(string normalizedKey)
        {
            string[] splitted = normalizedKey.Split('-');

            if (splitted.Length != 3)
            {
                return false;
            }

            for (int i = 0; i < splitted.Length; i++)
            {

                if (splitted[i].Trim().Length != 3)
                {
                    return false;
                }

            }

            return true;
        }

        /// <summary>
        /// Lowercases and trims the key, then rewrites each Unicode dash-punctuation character and
        /// each character in dashSet to '-', counting them. If the count is not 2 and at least 9
        /// characters remain, dashes are inserted after the 3rd and 6th characters, so "ABCDEFGHI"
        /// becomes "abc-def-ghi". A key with one existing dash, such as "abc-defghi", becomes
        /// "abc--de-fghi" and then fails IsValidKey.
        /// </summary>
        private string NormalizeKey(string key)
        {

            string normalized = key.ToLower().Trim();

            char[] copy = new char[normalized.Length];

            int dashCount = 0;

            HashSet<char> dashSet = new HashSet<char>();
            // Characters treated as dashes even when their Unicode category is not
            // DashPunctuation, such as the mathematical minus sign.
            dashSet.Add('−');
            dashSet.Add('﹣');
            dashSet.Add('－');

            for (int i = 0; i < normalized.Length; i++)
            {

                char charAtIndex = normalized[i];

                if (CharUnicodeInfo.GetUnicodeCategory(charAtIndex) == UnicodeCategory.DashPunctuation || dashSet.Contains(charAtIndex))
                {

                    dashCount++;
                    // copy has the same length as the input, so replacement is index for index and
                    // no character shifts.
                    copy[i] = '-';

                }
                else
                {
                    copy[i] = charAtIndex;
                }

            }

            string res = new string(copy);

            if (dashCount != 2)
            {

                // 3 * 3 is the key length without separators. Shorter input with the wrong dash
                // count is returned unchanged, and it cannot pass IsValidKey, because three groups
                // need exactly two dashes.
                if (res.Length >= 3 * 3)
                {
                    res = res.Substring(0, 3) + "-" + res.Substring(3, 3) + "-" + res.Substring(6);
                }

            }

            return res;

        }

        /// <summary>
        /// IsEncrypted is marked JsonIgnore, so it steers the choice of body format without
        /// appearing in the serialized JSON.
        /// </summary>
        private IEnumerator SendPostRequest<RequestDataType, CallbackType>(string apiMethod, RequestDataType data, int timeout, APICallback<CallbackType> callback)
        where RequestDataType : APIRequest
        {

            UnityWebRequest webRequest;

            if (data.IsEncrypted)
            {

                string json = JsonConvert.SerializeObject(data);

                // The body becomes Base64 ciphertext of the JSON; an encryption failure, such as a
                // wrong key length, throws out of this coroutine before any request is sent.
                string encoded = Encrypt(this.AESKey, json);

                webRequest = UnityWebRequest.PostWwwForm(BaseURL + apiMethod, encoded);
                webRequest.SetRequestHeader("Content-Type", "plain/text");

            }
            else
            {

                webRequest = UnityWebRequest.PostWwwForm(BaseURL + apiMethod, JsonConvert.SerializeObject(data));
                webRequest.SetRequestHeader("Content-Type", "application/json");

            }

            // UnityWebRequest.timeout is measured in seconds.
            webRequest.timeout = timeout;

            // Yielding the nested enumerator makes Unity run LoadAndProcess to its end before this
            // coroutine finishes.
            yield return LoadAndProcess(webRequest, callback);

        }

        private IEnumerator LoadAndProcess<CallbackType>(UnityWebRequest request, APICallback<CallbackType> callback)
        {
            request.SetRequestHeader("Accept", "application/json");
            request.SetRequestHeader("User-Agent", "Unity/2023.1.0f1");

            request.SendWebRequest();

            // Polls once per frame until the transfer finishes; the extra yield afterwards
            // postpones processing by one more frame.
            while (!request.isDone)
            {
                yield return null;
            }

            yield return null;

            // Stays false only when an exception escapes the success branch's try block, whether
            // it comes from deserialization or from the callback. That case falls through to the
            // final error response, with isTransmitError true.
            bool callbackInvoked = false;

            if (request.result == UnityWebRequest.Result.Success)
            {

                try
                {

                    APIResponse<CallbackType> response = JsonConvert.DeserializeObject<APIResponse<CallbackType>>(request.downloadHandler.text);

                    callback.Invoke(response, false);

                    callbackInvoked = true;

                }
                catch (Exception e)
                {

                    EDULogger.LogError("APIClient: Error deserializing response: " + e.Message, "DRM");

                }

            }
            else
            {

                EDULogger.LogError("APIClient in unsuccessful state: " + request.result.ToString(), "DRM");
                EDULogger.LogError("APIClient: Error: " + request.error, "DRM");

                // Connection, protocol and HTTP-status failures land here. Data is default(T),
                // which is null for reference and nullable payload types such as bool?.
                APIResponse<CallbackType> response = new APIResponse<CallbackType>();

                response.Status = APIStatus.ERROR;
                response.Data = default(CallbackType);
                response.Message = "Error: " + request.result.ToString();

                callback.Invoke(response, true);

                callbackInvoked = true;

            }

            if (!callbackInvoked)
            {

                APIResponse<CallbackType> response = new APIResponse<CallbackType>();

                response.Status = APIStatus.ERROR;
                response.Message = "Error: " + request.error;
                response.Data = default(CallbackType);

                callback.Invoke(response, true);
            }

        }

        /// <summary>
        /// A body-less GET that shares LoadAndProcess's headers, response parsing and error
        /// handling with the POST path.
        /// </summary>
        private IEnumerator SendGetRequest<CallbackType>(string apiMethod, int timeout, APICallback<CallbackType> callback)
        {

            UnityWebRequest webRequest = UnityWebRequest.Get(BaseURL + apiMethod);
            webRequest.timeout = timeout;
            yield return LoadAndProcess(webRequest, callback);

        }

        /// <summary>
        /// The key string's UTF-8 bytes serve directly as a 256-bit AES key, and any other length
        /// throws ArgumentException before cipher setup. ECB mode takes no IV, so the output is
        /// only the Base64 of the ciphertext. With PKCS7 padding, a 20-byte plaintext pads to 32
        /// bytes (44 Base64 characters), and a 16-byte plaintext also gains a full extra block.
        /// </summary>
        private static string Encrypt(string key, string plaintext)
        {

            byte[] keyBuffer = Encoding.UTF8.GetBytes(key);
            byte[] plaintextBuffer = Encoding.UTF8.GetBytes(plaintext);

            if (keyBuffer.Length != 32)
            {
                throw new ArgumentException("AES key must be 32 bytes (256 bits)");
            }

            using Aes aes = Aes.Create();
            aes.Key = keyBuffer;
            aes.Mode = CipherMode.ECB;
            aes.Padding = PaddingMode.PKCS7;

            using ICryptoTransform encryptor = aes.CreateEncryptor();

            byte[] encryptedBytes = encryptor.TransformFinalBlock(plaintextBuffer, 0, plaintextBuffer.Length);

            return Convert.ToBase64String(encryptedBytes);
        }

    }


}
