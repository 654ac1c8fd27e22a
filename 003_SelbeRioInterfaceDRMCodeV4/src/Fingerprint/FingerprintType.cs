/*
 * Kinds of device fingerprint; upgrade requests sign the enum name, and JSON goes through
 * FingerprintTypeConverter.
 */
using Newtonsoft.Json;

namespace SelbeRio.Interface.DRM.Code.V4.Fingerprint
{
    [JsonConverter(typeof(FingerprintTypeConverter))]
    public enum FingerprintType
    {

        INST_ID = 0,
        FNGRPRT1 = 1,
        FNGRPRT2 = 2,
        MAC_ID = 3

    }

}
