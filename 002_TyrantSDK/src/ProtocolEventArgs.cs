using System;

namespace TyrantSDK
{
    /// <summary>
    /// Raised by IProtocolClient.DataReceived.
    /// </summary>
    public class ProtocolDataEventArgs : EventArgs
    {
    }

    /// <summary>
    /// Raised by IProtocolClient.ErrorOccurred.
    /// </summary>
    public class ProtocolErrorEventArgs : EventArgs
    {
    }
}
