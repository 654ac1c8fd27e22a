/*
 * Formats each message as one line of level, comma-joined tags and text, and prints it through the
 * matching UnityEngine.Debug call. It then passes the same line to each registered file writer
 * whose handled tags share at least one tag with the message. Writers join the shared list from
 * their own constructors. Registration and dispatch both lock that list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelbeRio.Common.Logging.File;
using UnityEngine;

namespace SelbeRio.Common.Logging
{
    /// <summary>
    /// Prints each message with its level and tags through UnityEngine.Debug, and hands it to every
    /// registered LogFileWriter that handles one of its tags.
    /// </summary>
    public static class EDULogger
    {
        /// <summary>
        /// Guarded by a lock in Register and Write. Items are only ever added, so a writer stays
        /// registered for the rest of the process.
        /// </summary>
        private static readonly List<LogFileWriter> Writers = new List<LogFileWriter>();

        internal static void Register(LogFileWriter writer)
        {
            lock (Writers)
            {
                Writers.Add(writer);
            }
        }

        public static void Log(string message, params string[] tags)
        {
            Write("INFO", Debug.Log, message, tags);
        }

        public static void LogWarning(string message, params string[] tags)
        {
            Write("WARNING", Debug.LogWarning, message, tags);
        }

        public static void LogError(string message, params string[] tags)
        {
            Write("ERROR", Debug.LogError, message, tags);
        }

        private static void Write(string level, Action<object> print, string message, string[] tags)
        {
            // Log("x", "DRM", "NET") gives "[INFO][DRM,NET] x", and a call with no tags gives
            // "[INFO][] x". An explicit null tags array makes string.Join throw before anything is
            // printed.
            string line = "[" + level + "][" + string.Join(",", tags) + "] " + message;

            print(line);

            lock (Writers)
            {
                // One shared tag is enough, and each matching writer gets the line once. A message
                // with no tags reaches no writer, because Any over an empty array is false.
                foreach (LogFileWriter writer in Writers.Where(writer => tags.Any(writer.HandledTags.Contains)))
                {
                    writer.Write(line);
                }
            }
        }
    }
}
