using System;

namespace SelbeRio.Common.Logging
{
    /// <summary>
    /// Marks a class whose messages go through EDULogger.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class MustUseEDULoggerAttribute : Attribute
    {
    }
}
