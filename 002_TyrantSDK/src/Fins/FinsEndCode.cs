using System.Collections.Generic;

namespace TyrantSDK.Fins
{
    public static class FinsEndCode
    {
        /// <summary>
        /// The same codes and texts as the FINS end code lookup tool lists.
        /// </summary>
        private static readonly Dictionary<ushort, string> descriptions = new Dictionary<ushort, string>
        {
            { 0x0000, "Normal completion" },
            { 0x0204, "Busy" },
            { 0x0205, "Response timeout" },
            { 0x0401, "Undefined command" },
            { 0x1001, "Command too long" },
            { 0x1003, "Elements/data count mismatch" },
            { 0x1101, "Area classification missing" },
            { 0x1103, "Address range error" },
            { 0x1104, "Address range exceeded" },
            { 0x2101, "Read-only / write not possible" },
            { 0x2203, "PLC in PROGRAM mode" },
            { 0x2205, "PLC in MONITOR mode" },
            { 0x2206, "PLC in RUN mode" },
        };

        /// <summary>
        /// Never throws: a code that is not in the table gives a text that names it as unknown,
        /// e.g. 0x1234 gives "Unknown end code 0x1234".
        /// </summary>
        public static string Describe(ushort endCode)
        {
            return descriptions.TryGetValue(endCode, out string description)
                ? description
                : $"Unknown end code 0x{endCode:X4}";
        }
    }
}
