/*
 * Exposes a stored fingerprint string, its FingerprintType, and whether the store is usable.
 */
namespace SelbeRio.Interface.DRM.Code.V4.Fingerprint
{
    public interface IFingerprintStorage
    {
        bool IsUsable { get; }
        string Fingerprint { get; }
        FingerprintType FingerprintType { get; }
    }
}
