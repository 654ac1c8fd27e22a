/*
 * Base for request bodies sent to the DRM API. Each instance gets a random nonce and a
 * Unix-seconds timestamp at construction, and subclasses call Sign from their constructors to fill
 * Signature with an HMAC-SHA256 over their field values plus those two. Newtonsoft serializes the
 * public fields, while IsEncrypted is excluded and only tells the client how to send the body.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using SelbeRio.Common.Logging;
using UnityEngine;

namespace SelbeRio.Interface.DRM.Code.V4.API.Serializable
{
    [MustUseEDULogger]
    public abstract class APIRequest
    {
        public string Signature;
        public readonly int NONCE;
        public readonly long Timestamp;

        [JsonIgnore]
        internal abstract bool IsEncrypted { get; }

        internal APIRequest()
        {
            // The result lies in the range 100000 to 9999998, because CreateNonce takes a modulo
            // by (max - min), which excludes max.
            this.NONCE = CreateNonce(100000, 9999999);
            this.Timestamp = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        }

        private static int CreateNonce(int min, int max)
        {
            byte[] buffer = new byte[4];

            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(buffer);
            }

            // Maps a random 32-bit unsigned value into range; for example, a raw value of 0 yields
            // 100000.
            return min + (int)(BitConverter.ToUInt32(buffer, 0) % (uint)(max - min));
        }

        /// <summary>
        /// Appends NONCE and Timestamp to the caller's list, which is modified in place, then
        /// concatenates each element followed by '|' and its length: ["ab","7"] gives "ab|27|1". A
        /// null element throws on .Length.
        /// </summary>
        protected internal void Sign(List<string> elements, string secret)
        {

            elements.Add(NONCE.ToString());
            elements.Add(Timestamp.ToString());

            string str = "";

            foreach (string element in elements)
            {
                str += element + "|" + element.Length.ToString();
            }

            this.Signature = ComputeHmac(secret, str);

        }

        private static string ComputeHmac(string key, string message)
        {

            byte[] keyBytes = Encoding.UTF8.GetBytes(key);
            byte[] messageBytes = Encoding.UTF8.GetBytes(message);

            using (HMACSHA256 hmac = new HMACSHA256(keyBytes))
            {
                byte[] hash = hmac.ComputeHash(messageBytes);
                return Convert.ToBase64String(hash);
            }

        }

    }
}
