/*
 * Tests the thread tracker and the DRM log writer. The assembly attribute turns off parallel test
 * runs, because these tests share process-wide state such as environment variables, PlayerPrefs
 * and EDULogger's writer list.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using SelbeRio.Common.Logging;
using SelbeRio.Common.ThreadTracker;
using SelbeRio.Interface.DRM.Code.V4;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SelbeRio.Tests
{
    public class CommonTests
    {
        [Fact]
        public void ThreadTrackerTellsTheMainThreadFromAWorker()
        {
            new GameObject("tracker").AddComponent<UnityThreadTracker>();
            bool workerIsMain = true;
            // Starts as true so a false result can only come from IsMainThread run on the worker.
            Thread worker = new Thread(() => workerIsMain = UnityThreadTracker.IsMainThread());
            worker.Start();
            worker.Join();

            Assert.True(UnityThreadTracker.IsMainThread());
            Assert.False(workerIsMain);
        }

        [Fact]
        public void DRMLogFileWriterWritesDRMMessagesAndKeepsTheFileCount()
        {
            string documents = Directory.CreateTempSubdirectory().FullName;
            string folder = Directory.CreateDirectory(Path.Combine(documents, "Library/Logs/SampleVendor")).FullName;
            // Ten old logs aged 20 days (old0) down to 11 days (old9), so old0 is the oldest.
            for (int i = 0; i < 10; i++)
            {
                string old = Path.Combine(folder, "old" + i + ".log");
                File.WriteAllText(old, "");
                File.SetLastWriteTimeUtc(old, DateTime.UtcNow.AddDays(i - 20));
            }
            Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", documents);

            // The writer stays registered in EDULogger after this test. It lands in this folder
            // only through XDG_DOCUMENTS_DIR and the Mac path, since this is not Windows.
            DRMLogFileWriter.Create("com.test.logging");
            // The first DRM line finds no file, so the writer prunes down to the nine newest old
            // logs before creating its own.
            EDULogger.Log("tagged for DRM", "DRM");
            EDULogger.Log("tagged otherwise", "OTHER");

            string[] files = Directory.GetFiles(folder, "*.log");
            string written = File.ReadAllText(files.Single(file => file.Contains("com.test.logging")));
            Assert.Contains("tagged for DRM", written);
            Assert.DoesNotContain("tagged otherwise", written);
            // Nine kept old logs plus the new one make 10, with old0 deleted.
            Assert.Equal(10, files.Length);
            Assert.DoesNotContain(Path.Combine(folder, "old0.log"), files);
        }
    }
}
