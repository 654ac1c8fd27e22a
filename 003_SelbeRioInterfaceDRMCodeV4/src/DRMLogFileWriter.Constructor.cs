/*
 * Gives the DRM writer its single "DRM" tag and a ten-file limit, then chooses the log folder by
 * platform. Windows NT gets the Windows path, and every other platform gets the Mac path.
 */
using System;
using System.Collections.Generic;

namespace SelbeRio.Interface.DRM.Code.V4
{
    public partial class DRMLogFileWriter
    {
        private DRMLogFileWriter(string packageName) : base(packageName)
        {
            HandledTags = new HashSet<string> { "DRM" };
            MaxFileCount = 10;

            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                SetWindowsFolderPath();
            }
            else
            {
                SetMacFolderPath();
            }
        }
    }
}
