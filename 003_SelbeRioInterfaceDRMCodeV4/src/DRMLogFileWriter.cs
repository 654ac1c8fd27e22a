/*
 * Log file writer for DRM messages that stores files in a platform-style folder. One setter builds
 * ProgramData on the system drive's root; the other builds Library/Logs under the Personal folder;
 * each adds a vendor subfolder. Create wraps construction, and the overrides supply the folder,
 * the handled tags and the file-count limit, with file-count guarding switched on.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SelbeRio.Common.Logging;
using SelbeRio.Common.Logging.File;
using UnityEngine;

namespace SelbeRio.Interface.DRM.Code.V4
{
    public partial class DRMLogFileWriter : LogFileWriter
    {

        /// <summary>
        /// Stays null if neither setter runs or the looked-up base path is blank, and FolderPath
        /// then returns null.
        /// </summary>
        private string _FolderPath;

        void SetWindowsFolderPath()
        {

            // GetPathRoot of a system directory such as "C:\Windows\system32" yields "C:\", which
            // gives "C:\ProgramData" plus the vendor folder.
            string root = Path.GetPathRoot(Environment.SystemDirectory);

            if (!string.IsNullOrWhiteSpace(root))
            {
                this._FolderPath = Path.Combine(root, "ProgramData", "SampleVendor");
            }

        }

        void SetMacFolderPath()
        {

            string parentpath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

            if (!string.IsNullOrWhiteSpace(parentpath))
            {
                // The relative part uses forward slashes and is appended below the Personal
                // special folder.
                this._FolderPath = Path.Combine(parentpath, "Library/Logs/SampleVendor");
            }

        }

        public static DRMLogFileWriter Create(string packageName)
        {
            return new DRMLogFileWriter(packageName);
        }

        public override HashSet<string> HandledTags { get; }

        protected override bool GuardFileCount => true;

        protected override int MaxFileCount { get; }

        protected override string FolderPath => _FolderPath;
    }
}
