using System;
using System.Globalization;

namespace TyrantSuite.Class
{
    /// <summary>
    /// CRC-16/Modbus: initial value 0xFFFF, reflected polynomial 0xA001. On the wire the CRC
    /// follows the frame low byte first.
    /// </summary>
    public static class modbusCRC
    {
        private static ushort Compute(byte[] data, int count)
        {
            ushort crc = 0xFFFF;

            for (int i = 0; i < count; i++)
            {
                crc ^= data[i];

                for (int bit = 0; bit < 8; bit++)
                    crc = (crc & 1) != 0 ? (ushort)((crc >> 1) ^ 0xA001) : (ushort)(crc >> 1);
            }

            return crc;
        }

        /// <summary>
        /// Returns a new array: the frame followed by its CRC, low byte first.
        /// </summary>
        public static byte[] Append(byte[] frame)
        {
            ushort crc = Compute(frame, frame.Length);
            byte[] result = new byte[frame.Length + 2];

            frame.CopyTo(result, 0);
            result[frame.Length] = (byte)(crc & 0xFF);
            result[frame.Length + 1] = (byte)(crc >> 8);

            return result;
        }

        /// <summary>
        /// True when the last two bytes are the CRC of the bytes before them. A frame too short
        /// to hold a byte of data and a CRC is false.
        /// </summary>
        public static bool IsValid(byte[] frame)
        {
            if (frame.Length < 3)
                return false;

            ushort crc = Compute(frame, frame.Length - 2);

            return frame[frame.Length - 2] == (byte)(crc & 0xFF) && frame[frame.Length - 1] == (byte)(crc >> 8);
        }

        /// <summary>
        /// Takes the hex bytes as typed, separated by spaces, e.g. "04 01 00 0A 00 0D", and gives
        /// the CRC as two hex bytes: low byte first when inverted is false ("DD 98"), high byte
        /// first when it is true ("98 DD"). It runs on every keystroke, so empty input, a byte
        /// that is only half typed or any other text gives an empty string.
        /// </summary>
        public static string getCRC(string hex, bool inverted)
        {
            string[] parts = hex.Split(' ', StringSplitOptions.RemoveEmptyEntries);

            if (parts.Length == 0)
                return string.Empty;

            byte[] frame = new byte[parts.Length];

            for (int i = 0; i < parts.Length; i++)
            {
                if (parts[i].Length != 2 ||
                    !byte.TryParse(parts[i], NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out frame[i]))
                    return string.Empty;
            }

            ushort crc = Compute(frame, frame.Length);
            byte low = (byte)(crc & 0xFF);
            byte high = (byte)(crc >> 8);

            return inverted ? $"{high:X2} {low:X2}" : $"{low:X2} {high:X2}";
        }
    }
}
