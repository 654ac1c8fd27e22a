/*
 * Activation request body carrying the normalized key, package name, fingerprint and fingerprint
 * type. The constructor signs those four values in that order, with the type written as its enum
 * name, followed by the base class's nonce and timestamp. IsEncrypted is true, so the client sends
 * this body AES-encrypted.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using Newtonsoft.Json;
using SelbeRio.Common.Logging;
using SelbeRio.Interface.DRM.Code.V4.Fingerprint;

namespace SelbeRio.Interface.DRM.Code.V4.API.Serializable
{
    [MustUseEDULogger]
    public class ActivationRequest : APIRequest
    {
        public readonly string Key;
        public readonly string PackageName;
        public readonly string Fingerprint;
        public readonly FingerprintType AuthType;

        [JsonIgnore]
        internal override bool IsEncrypted => true;

        internal ActivationRequest(
          string key,
          string packageName,
          string fingerprint,
          FingerprintType authType,
          string secret
          )
        {
            this.Key = key;
            this.PackageName = packageName;
            this.Fingerprint = fingerprint;
            this.AuthType = authType;

            List<string> elements = new List<string>();

            elements.Add(key);
            elements.Add(packageName);
            elements.Add(fingerprint);
            // Enum.GetName returns null for a value with no named member, and Sign would then
            // throw on that element.
            elements.Add(Enum.GetName(typeof(FingerprintType), authType));

            this.Sign(elements, secret);
        }
    }
}
