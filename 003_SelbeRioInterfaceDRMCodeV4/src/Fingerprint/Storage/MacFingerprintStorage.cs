/*
 * Fingerprint source backed by Unity's SystemInfo.deviceUniqueIdentifier, reported as MAC_ID and
 * flagged as not usable. Both values are captured once per instance at construction. Instance
 * lazily shares one instance, and the public default constructor also allows separate ones.
 */
using SelbeRio.Common.Logging;
using SelbeRio.Interface.DRM.Code.V4.Fingerprint;
using UnityEngine;

namespace SelbeRio.Interface.DRM.Code.V4.Fingerprint.Storage
{
    public class MacFingerprintStorage : IFingerprintStorage
    {
        private static MacFingerprintStorage _Instance;

        public bool IsUsable => false;

        public static MacFingerprintStorage Instance
        {
            get
            {
                if (_Instance == null)
                {
                    _Instance = new MacFingerprintStorage();
                }

                return _Instance;
            }
        }

        public string Fingerprint { get; } = SystemInfo.deviceUniqueIdentifier;

        public FingerprintType FingerprintType { get; } = FingerprintType.MAC_ID;
    }
}
