using System.Collections.Generic;
using System.Linq;
using System.Management;

namespace TyrantSuite.Class
{
    public static partial class TyrantSuiteCommandProcessor
    {
        /// <summary>
        /// The property of every instance of wmiClass as text, in the order WMI returns them. A
        /// missing value gives an empty string.
        /// </summary>
        private static List<string> ReadWmiValues(string wmiClass, string property)
        {
            List<string> values = new();

            using ManagementObjectSearcher searcher = new($"SELECT {property} FROM {wmiClass}");

            foreach (ManagementBaseObject instance in searcher.Get())
            {
                values.Add(instance[property]?.ToString()?.Trim() ?? string.Empty);
            }

            return values;
        }

        /// <summary>
        /// The property of the first instance, or "N/A" when there is no instance or its value is
        /// empty.
        /// </summary>
        private static string GetWmiValue(string wmiClass, string property)
        {
            string value = ReadWmiValues(wmiClass, property).FirstOrDefault() ?? string.Empty;

            return value.Length == 0 ? "N/A" : value;
        }

        /// <summary>
        /// The non-empty values of every instance joined by " | ", or "N/A" when there are none.
        /// formatBytes reads each value as a count of bytes and writes it through FormatBytes.
        /// </summary>
        private static string GetWmiValues(string wmiClass, string property, bool formatBytes)
        {
            List<string> values = ReadWmiValues(wmiClass, property)
                .Where(x => x.Length > 0)
                .Select(x => formatBytes && long.TryParse(x, out long bytes) ? FormatBytes(bytes) : x)
                .ToList();

            return values.Count == 0 ? "N/A" : string.Join(" | ", values);
        }

        private static string GetGpuMemory()
        {
            return GetWmiValues("Win32_VideoController", "AdapterRAM", true);
        }
    }
}
