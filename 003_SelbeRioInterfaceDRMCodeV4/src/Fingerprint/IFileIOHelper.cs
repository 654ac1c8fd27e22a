/*
 * Abstracts whole-file reads, whole-file writes and existence checks, each addressed by path.
 */
namespace SelbeRio.Interface.DRM.Code.V4.Fingerprint
{
    public interface IFileIOHelper
    {
        byte[] ReadAllBytes(string path);
        bool Exists(string path);

        void WriteAllBytes(string path, byte[] bytes);
    }
}
