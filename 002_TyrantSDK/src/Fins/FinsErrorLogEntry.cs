/*
 * Holds one error log record: a numeric error code and its timestamp.
 */
using System;

namespace TyrantSDK.Fins
{
    public class FinsErrorLogEntry
    {
        public ushort ErrorCode { get; set; }
        public DateTime Timestamp { get; set; }
    }
}
