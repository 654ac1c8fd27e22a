using System;
namespace SelbeRio.Interface.DRM.Code.V4.Fingerprint
{
    /// <summary>
    /// Flags enum, so one result can carry several bits at once; SUCCESS is zero and therefore
    /// never shows up in a HasFlag test, so compare against zero instead.
    /// </summary>
    [Flags]
    public enum HealReturnValues
    {
        SUCCESS = 0,
        /// <summary>
        /// Bit 1 (value 2) is never defined, so the values jump straight from 1 to 4.
        /// </summary>
        FAIL = 1 << 0,
        /// <summary>
        /// set if failed to reconcile the primary fingerprint
        /// </summary>
        FAIL_PRIMARY_WRITE_WARN = 1 << 2,
        /// <summary>
        /// set if failed to write the secondary (ie second disk) data AFTER reconciling data
        /// </summary>
        FAIL_SECONDARY_WRITE_WARN = 1 << 3,
        /// <summary>
        /// set if failed to read the primary system partition - but had data to hardreset
        /// </summary>
        FAIL_PRIMARY_DETECT_WARN = 1 << 4,
        /// <summary>
        /// set if failed to locate a second disk or partition 
        /// </summary>
        FAIL_SECONDARY_DETECT_WARN = 1 << 5,
        /// <summary>
        /// set if failed to find or write to the fingerprint location
        /// </summary>
        FAIL_FINGERPRINT_PRIMARY_WRITE_WARN = 1 << 6,
        /// <summary>
        /// set if failed to find or write to the fallback fingerprint location
        /// </summary>
        FAIL_FINGERPRINT_FALLBACK_WRITE_WARN = 1 << 7,
        /// <summary>
        /// did not successfully detect the drive
        /// </summary>
        FAIL_SYSTEM_DRIVE_DETECT = 1 << 8,
        /// <summary>
        /// no target arguments provided
        /// </summary>
        FAIL_NO_ARGS = 1 << 9,
        /// <summary>
        /// FAIL_PROC_TIMEOUT and FAIL_HEAL_NOT_FOUND are the two highest bits, 1024 and 2048, and
        /// with every bit set the total is 4093.
        /// </summary>
        FAIL_PROC_TIMEOUT = 1 << 10,
        FAIL_HEAL_NOT_FOUND = 1<<11, 
    }
}
