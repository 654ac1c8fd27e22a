/*
 * Thin wrapper that forwards reads, existence checks and writes to System.IO.File behind
 * IFileIOHelper. Exceptions from File pass through to the caller unchanged.
 */
using SelbeRio.Common.Logging;

namespace SelbeRio.Interface.DRM.Code.V4.Fingerprint
{
    [MustUseEDULogger]
    class FileIOHelper : IFileIOHelper
    {

        public byte[] ReadAllBytes(string path)
        {
            return System.IO.File.ReadAllBytes(path);
        }

        public bool Exists(string path)
        {
            return System.IO.File.Exists(path);
        }

        public void WriteAllBytes(string path, byte[] bytes)
        {
            System.IO.File.WriteAllBytes(path, bytes);
        }

    }
}
