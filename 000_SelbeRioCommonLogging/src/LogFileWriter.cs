/*
 * Subclasses supply the tags, folder and file limit. The constructor fixes a file name stamped
 * with its creation time and registers with EDULogger, which calls Write for each matching line.
 * Each Write appends one timestamped line. A Write that finds the file missing first creates the
 * folder and, when GuardFileCount is set, prunes older .log files there so that, with the new
 * file, at most MaxFileCount remain.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SelbeRio.Common.Logging.File
{
    /// <summary>
    /// Appends the messages of the tags it handles to a log file named after it in FolderPath.
    /// Registers itself with EDULogger when made.
    /// </summary>
    public abstract class LogFileWriter
    {
        private readonly string FileName;

        protected LogFileWriter(string name)
        {
            // The name plus local time to the second, as name_yyyyMMdd_HHmmss.log. Two writers of
            // one name made in the same second share one file.
            FileName = name + "_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".log";
            EDULogger.Register(this);
        }

        public abstract HashSet<string> HandledTags { get; }

        protected abstract bool GuardFileCount { get; }

        protected abstract int MaxFileCount { get; }

        protected abstract string FolderPath { get; }

        internal void Write(string line)
        {
            // With no folder configured, lines are dropped without error.
            if (string.IsNullOrEmpty(FolderPath))
            {
                return;
            }

            string path = Path.Combine(FolderPath, FileName);

            if (!System.IO.File.Exists(path))
            {
                Directory.CreateDirectory(FolderPath);
                if (GuardFileCount)
                {
                    // Keeps MaxFileCount - 1 so the file created by the append below brings the
                    // count back to MaxFileCount. A limit of 10 keeps the 9 newest.
                    DeleteOldestFiles(MaxFileCount - 1);
                }
            }

            // The "O" format gives a round-trip ISO 8601 stamp. The file is opened and closed for
            // every line.
            System.IO.File.AppendAllText(path, DateTime.Now.ToString("O") + " " + line + Environment.NewLine);
        }

        private void DeleteOldestFiles(int keep)
        {
            // Counts every .log file in the folder, including ones from other writers or other
            // programs, newest first by last write time.
            FileInfo[] files = new DirectoryInfo(FolderPath).GetFiles("*.log").OrderByDescending(file => file.LastWriteTimeUtc).ToArray();

            // Math.Max turns a negative keep, such as a MaxFileCount of 0, into 0, which deletes
            // every .log file.
            foreach (FileInfo file in files.Skip(Math.Max(keep, 0)))
            {
                file.Delete();
            }
        }
    }
}
