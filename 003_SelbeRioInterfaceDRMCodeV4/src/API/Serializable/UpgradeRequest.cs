/*
 * Carries an activation ID, package name, fingerprint and fingerprint type, and signs them with a
 * secret when it is built. IsEncrypted is true but is kept out of the JSON.
 */
using Newtonsoft.Json;
using SelbeRio.Common.Logging;
using SelbeRio.Interface.DRM.Code.V4.Fingerprint;
using System.Collections.Generic;

namespace SelbeRio.Interface.DRM.Code.V4.API.Serializable
{

    [MustUseEDULogger]
    public class UpgradeRequest : APIRequest
    {

        public readonly int ActivationID;
        public readonly string PackageName;
        public readonly string Fingerprint;
        public readonly FingerprintType FingerPrintType;

        /// <summary>
        /// JsonIgnore keeps this flag out of the serialized request body.
        /// </summary>
        [JsonIgnore]
        internal override bool IsEncrypted => true;

        internal UpgradeRequest(int activationID, string packageName, string fingerprint, FingerprintType fingerPrintType, string secret)
        {
            ActivationID = activationID;
            PackageName = packageName;
            Fingerprint = fingerprint;
            FingerPrintType = fingerPrintType;

            // Values go to Sign in a fixed order: package, activation ID as text, fingerprint,
            // then the enum name of the type (for example "FNGRPRT2"). Changing the order or the
            // text form changes what is signed.
            List<string> vals = new List<string>();
            vals.Add(packageName);
            vals.Add(activationID.ToString());
            vals.Add(fingerprint);
            vals.Add(System.Enum.GetName(typeof(FingerprintType), fingerPrintType));

            Sign(vals, secret);
        }

    }

}
