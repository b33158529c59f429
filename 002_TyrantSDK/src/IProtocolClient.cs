/*
 * Defines a protocol client contract: connect and disconnect, read or write words and single bits
 * by area name and address, and report incoming data and errors through events.
 */
using System;

namespace TyrantSDK
{
    public interface IProtocolClient
    {
        bool IsConnected { get; }

        event EventHandler<ProtocolDataEventArgs> DataReceived;
        event EventHandler<ProtocolErrorEventArgs> ErrorOccurred;

        void Connect();
        void Disconnect();

        short[] ReadWords(string area, int address, int count);
        void WriteWords(string area, int address, short[] values);
        bool ReadBit(string area, int address, int bit);
        void WriteBit(string area, int address, int bit, bool value);
    }
}
