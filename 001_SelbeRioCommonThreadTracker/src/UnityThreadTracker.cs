/*
 * Records the thread that runs the first Awake and lets any code ask whether it runs on that
 * thread; later Awakes only log a check against it.
 */
using System.Threading;
using SelbeRio.Common.Logging;
using UnityEngine;

namespace SelbeRio.Common.ThreadTracker
{
    public class UnityThreadTracker : MonoBehaviour
    {
        /// <summary>
        /// Static, so every instance shares one value; it is set once and never cleared.
        /// </summary>
        static Thread MainThread;
        void Awake()
        {
            if(MainThread == null)
            {
                MainThread = Thread.CurrentThread;
            }
            else if(MainThread != Thread.CurrentThread)
            {
                EDULogger.LogError("UnityThreadTracker: Awake called on a different thread than initially registered! This should never happen!");
            }
            else
            {
                EDULogger.Log("UnityThreadTracker added more than once! This is not a problem, but it is not needed!");
            }
        }

        public static bool IsMainThread()
        {
            if(MainThread == null)
            {
                EDULogger.LogWarning("UnityThreadTracker: MainThread is null, UnityThreadTracker must be added at least once to any valid gameObject! Defaulting to true!");
                // Before any Awake has run, callers are told they are on the main thread.
                return true;
            }

            return Thread.CurrentThread == MainThread;
        }
    }
}
