/*
 * Immutable initialization data for the V4 backend. The constructor rejects a null, empty or
 * whitespace-only save folder or package name with ArgumentException, so every instance holds both
 * values.
 */
using System;

namespace SelbeRio.Interface.DRM.Code.V4
{
    public class DRMV4Param
    {
        public readonly string SaveFolder;
        public readonly string PackageName;

        public DRMV4Param(string saveFolder, string packageName)
        {
            if (string.IsNullOrWhiteSpace(saveFolder) || string.IsNullOrWhiteSpace(packageName))
            {
                throw new System.ArgumentException("SaveFolder and PackageName cannot be null or empty.");
            }
            this.SaveFolder = saveFolder;
            this.PackageName = packageName;
        }
    }
}
