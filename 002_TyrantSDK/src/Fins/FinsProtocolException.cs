/*
 * Wraps a numeric end code in an exception whose message comes from FinsEndCode.Describe(endCode).
 */
using System;

namespace TyrantSDK.Fins
{
    public class FinsProtocolException : Exception
    {
        public ushort EndCode { get; }

        public FinsProtocolException(ushort endCode)
            : base(FinsEndCode.Describe(endCode))
        {
            EndCode = endCode;
        }
    }
}
