/*
 * Answers short text commands with facts about the machine, this application and its network, and
 * keeps running counters of the traffic that carried them. TryBuildAutoResponse decodes received
 * bytes as UTF-8 and records them through RegisterRx. It passes the text to TryProcess, which
 * trims and upper-cases it and dispatches it through one switch to helpers that read Environment,
 * WMI, DriveInfo, NetworkInterface, performance counters, netsh output, ping replies and a web
 * request. A known command's answer is encoded back to bytes and recorded through RegisterTx. The
 * static fields are shared by every caller and are only ever added to or overwritten. An exception
 * inside the dispatch becomes an "ERROR: " reply and is recorded through RegisterError.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows;

namespace TyrantSuite.Class
{
    public static partial class TyrantSuiteCommandProcessor
    {
        /// <summary>
        /// Captured once when this class's static fields are initialised; GET_TYRANT_UPTIME and
        /// GET_TYRANT_START_TIME both measure from this value, not from when the process started.
        /// </summary>
        private static readonly DateTime appStartTime = DateTime.Now;

        /// <summary>
        /// Most recent received, sent and error text, each overwritten by its Register method. They
        /// start empty, so the matching GET_LAST_* commands answer with an empty string until the
        /// first event.
        /// </summary>
        private static string lastRx = string.Empty;
        private static string lastTx = string.Empty;
        private static string lastError = string.Empty;

        /// <summary>
        /// Running totals that only the Register methods change; nothing here resets them. The byte
        /// totals add the raw received length and the UTF-8 length of each reply, while the counts
        /// go up by one per registered message.
        /// </summary>
        private static long rxBytes = 0;
        private static long txBytes = 0;
        private static long rxCount = 0;
        private static long txCount = 0;
        private static long errorCount = 0;

        /// <summary>
        /// Null until the first matching event. The GET_*_TIME commands turn null into an empty
        /// reply instead of a formatted time.
        /// </summary>
        private static DateTime? lastRxTime = null;
        private static DateTime? lastTxTime = null;
        private static DateTime? lastErrorTime = null;

        /// <summary>
        /// Returns false only for blank or unrecognised commands, so the caller knows there is
        /// nothing to send. Every recognised command returns true, even when its helper throws, and
        /// response is then the error text.
        /// </summary>
        public static bool TryProcess(string? command, out string response)
        {
            // An out parameter must be assigned on every path, so the false paths hand back an
            // empty string.
            response = string.Empty;

            // Null, empty and whitespace-only input is rejected before any counter or helper is
            // touched.
            if (string.IsNullOrWhiteSpace(command))
            {
                return false;
            }

            // Matching ignores case and surrounding whitespace: " get_pc_name\r\n" becomes
            // "GET_PC_NAME". The invariant culture keeps the upper-casing the same whatever the
            // machine's language.
            string normalized = command.Trim().ToUpperInvariant();

            // The try covers every helper, so a failed WMI query, counter read, process start or
            // ping does not escape to the caller.
            try
            {
                switch (normalized)
                {
                    // GET_PC_NAME and GET_MACHINE_NAME read the same property and always give the
                    // same answer.
                    case "GET_PC_NAME":
                        response = Environment.MachineName;
                        return true;

                    case "GET_USER_NAME":
                        response = Environment.UserName;
                        return true;

                    // The user's domain name; on a machine outside a domain this is usually the
                    // computer name.
                    case "GET_DOMAIN_NAME":
                        response = Environment.UserDomainName;
                        return true;

                    case "GET_MACHINE_NAME":
                        response = Environment.MachineName;
                        return true;

                    case "GET_OS_NAME":
                        // The WMI Caption is the readable product name, while GET_OS_VERSION below
                        // reports the runtime's version string. The two can differ in wording.
                        response = GetWmiValue("Win32_OperatingSystem", "Caption");
                        return true;

                    case "GET_OS_VERSION":
                        response = Environment.OSVersion.VersionString;
                        return true;

                    case "GET_OS_BUILD":
                        response = GetWmiValue("Win32_OperatingSystem", "BuildNumber");
                        return true;

                    case "GET_OS_ARCHITECTURE":
                        // Operating system bitness, as opposed to the process bitness below. A
                        // 32-bit process on a 64-bit system answers "64-bit" here and "32-bit" for
                        // GET_PROCESS_ARCHITECTURE.
                        response = Environment.Is64BitOperatingSystem ? "64-bit" : "32-bit";
                        return true;

                    case "GET_PROCESS_ARCHITECTURE":
                        response = Environment.Is64BitProcess ? "64-bit" : "32-bit";
                        return true;

                    case "GET_SYSTEM_LANGUAGE":
                        // Full display name of the UI culture. GET_TYRANT_LANGUAGE gives the
                        // two-letter code of the same culture.
                        response = CultureInfo.CurrentUICulture.DisplayName;
                        return true;

                    case "GET_SYSTEM_COUNTRY":
                        response = RegionInfo.CurrentRegion.DisplayName;
                        return true;

                    case "GET_TIMEZONE":
                        response = TimeZoneInfo.Local.DisplayName;
                        return true;

                    // Uptime comes from the tick count and boot time from WMI. The two answers use
                    // separate sources.
                    case "GET_SYSTEM_UPTIME":
                        response = GetSystemUptime();
                        return true;

                    case "GET_BOOT_TIME":
                        response = GetBootTime();
                        return true;

                    case "GET_CPU_NAME":
                        response = GetWmiValue("Win32_Processor", "Name");
                        return true;

                    case "GET_CPU_MANUFACTURER":
                        response = GetWmiValue("Win32_Processor", "Manufacturer");
                        return true;

                    case "GET_CPU_DESCRIPTION":
                        response = GetWmiValue("Win32_Processor", "Description");
                        return true;

                    case "GET_CPU_ID":
                        response = GetWmiValue("Win32_Processor", "ProcessorId");
                        return true;

                    case "GET_CPU_ARCHITECTURE":
                        // The WMI Architecture property is passed on as the raw value, with no
                        // translation to a name.
                        response = GetWmiValue("Win32_Processor", "Architecture");
                        return true;

                    case "GET_CPU_CORES":
                        // Physical cores come from WMI, while GET_CPU_LOGICAL_CORES counts the
                        // logical processors the runtime sees. With hyper-threading the second
                        // number is larger.
                        response = GetWmiValue("Win32_Processor", "NumberOfCores");
                        return true;

                    case "GET_CPU_LOGICAL_CORES":
                        response = Environment.ProcessorCount.ToString();
                        return true;

                    case "GET_CPU_MAX_CLOCK":
                        // The unit is appended to whatever text the query returns; the value is
                        // not parsed or checked first.
                        response = GetWmiValue("Win32_Processor", "MaxClockSpeed") + " MHz";
                        return true;

                    case "GET_CPU_CURRENT_CLOCK":
                        response = GetWmiValue("Win32_Processor", "CurrentClockSpeed") + " MHz";
                        return true;

                    case "GET_CPU_USAGE":
                        // Blocks the calling thread for about a quarter second while two counter
                        // samples are taken.
                        response = GetCpuUsage();
                        return true;

                    case "GET_CPU_PROCESS_USAGE":
                        response = GetProcessCpuUsage();
                        return true;

                    case "GET_CPU_LOAD_AVERAGE":
                        // Load average reuses the same instantaneous sample as GET_CPU_USAGE, so
                        // no averaging over time happens.
                        response = GetCpuUsage();
                        return true;

                    case "GET_CPU_TEMPERATURE":
                        // Commands with a fixed answer such as "N/A" still return true. They count
                        // as recognised and produce a reply instead of falling through to the
                        // default case.
                        response = "N/A";
                        return true;

                    case "GET_CPU_VOLTAGE":
                        response = GetWmiValue("Win32_Processor", "CurrentVoltage");
                        return true;

                    case "GET_CPU_SOCKET":
                        response = GetWmiValue("Win32_Processor", "SocketDesignation");
                        return true;

                    case "GET_CPU_L2_CACHE":
                        // WMI reports cache sizes in kilobytes, so the suffix is added without any
                        // conversion.
                        response = GetWmiValue("Win32_Processor", "L2CacheSize") + " KB";
                        return true;

                    case "GET_CPU_L3_CACHE":
                        response = GetWmiValue("Win32_Processor", "L3CacheSize") + " KB";
                        return true;

                    case "GET_RAM_TOTAL":
                        // A total that cannot be parsed becomes 0 in GetTotalRam, which formats as
                        // "0 B".
                        response = FormatBytes(GetTotalRam());
                        return true;

                    case "GET_RAM_AVAILABLE":
                        response = FormatBytes(GetAvailableRam());
                        return true;

                    case "GET_RAM_USED":
                        // Used memory is total minus available. The two come from separate WMI
                        // queries taken moments apart, so the result is approximate.
                        response = FormatBytes(GetTotalRam() - GetAvailableRam());
                        return true;

                    case "GET_RAM_USAGE_PERCENT":
                        response = GetRamUsagePercent();
                        return true;

                    case "GET_RAM_SPEED":
                        // One value per installed memory module, gathered by GetWmiValues; only
                        // the capacity query below passes true as the last argument.
                        response = GetWmiValues("Win32_PhysicalMemory", "Speed", false);
                        return true;

                    case "GET_RAM_SLOTS":
                        // Slot count is read from the physical memory array, not counted from
                        // installed modules, so empty slots are included.
                        response = GetRamSlots();
                        return true;

                    case "GET_RAM_MODULES":
                        response = GetWmiValues("Win32_PhysicalMemory", "Capacity", true);
                        return true;

                    case "GET_RAM_MANUFACTURER":
                        response = GetWmiValues("Win32_PhysicalMemory", "Manufacturer", false);
                        return true;

                    case "GET_RAM_PART_NUMBER":
                        response = GetWmiValues("Win32_PhysicalMemory", "PartNumber", false);
                        return true;

                    case "GET_DISK_LIST":
                        response = GetDiskList();
                        return true;

                    case "GET_DISK_COUNT":
                        // Drives whose IsReady is false are skipped here and in every disk total
                        // below, for example an empty removable drive.
                        response = DriveInfo.GetDrives().Count(d => d.IsReady).ToString();
                        return true;

                    case "GET_DISK_TOTAL":
                        response = FormatBytes(DriveInfo.GetDrives().Where(d => d.IsReady).Sum(d => d.TotalSize));
                        return true;

                    case "GET_DISK_FREE":
                        // AvailableFreeSpace is the space available to the current user, so with
                        // disk quotas it can be less than the drive's total free space.
                        response = FormatBytes(DriveInfo.GetDrives().Where(d => d.IsReady).Sum(d => d.AvailableFreeSpace));
                        return true;

                    case "GET_DISK_USED":
                        response = GetDiskUsed();
                        return true;

                    case "GET_DISK_USAGE_PERCENT":
                        response = GetDiskUsagePercent();
                        return true;

                    case "GET_DISK_SYSTEM_DRIVE":
                        // The root of the system directory, for example "C:\".
                        response = Path.GetPathRoot(Environment.SystemDirectory);
                        return true;

                    case "GET_DISK_TYPE":
                        // Each physical disk's media type, passed on as the text WMI returns.
                        response = GetWmiValues("Win32_DiskDrive", "MediaType", false);
                        return true;

                    case "GET_DISK_MODEL":
                        response = GetWmiValues("Win32_DiskDrive", "Model", false);
                        return true;

                    case "GET_DISK_SERIAL":
                        response = GetWmiValues("Win32_DiskDrive", "SerialNumber", false);
                        return true;

                    case "GET_DISK_HEALTH":
                        response = GetWmiValues("Win32_DiskDrive", "Status", false);
                        return true;

                    case "GET_DISK_TEMPERATURE":
                        response = "N/A";
                        return true;

                    case "GET_GPU_NAME":
                        // One name per video controller; machines with several adapters get
                        // several entries.
                        response = GetWmiValues("Win32_VideoController", "Name", false);
                        return true;

                    case "GET_GPU_DRIVER_VERSION":
                        response = GetWmiValues("Win32_VideoController", "DriverVersion", false);
                        return true;

                    case "GET_GPU_MEMORY_TOTAL":
                        response = GetGpuMemory();
                        return true;

                    case "GET_GPU_MEMORY_USED":
                        response = "N/A";
                        return true;

                    case "GET_GPU_USAGE":
                        response = "N/A";
                        return true;

                    case "GET_GPU_TEMPERATURE":
                        response = "N/A";
                        return true;

                    case "GET_BATTERY_PRESENT":
                        // Presence, percentage, status and charging all query the same WMI battery
                        // class separately, so each call repeats the query.
                        response = GetBatteryPresent();
                        return true;

                    case "GET_BATTERY_PERCENT":
                        response = GetBatteryPercent();
                        return true;

                    case "GET_BATTERY_STATUS":
                        response = GetBatteryStatus();
                        return true;

                    case "GET_BATTERY_CHARGING":
                        response = GetBatteryCharging();
                        return true;

                    case "GET_BATTERY_TIME_REMAINING":
                        response = "N/A";
                        return true;

                    case "GET_SCREEN_COUNT":
                        // Counted from WMI monitor entries, with "1" as the fallback when none are
                        // reported.
                        response = GetScreenCount();
                        return true;

                    case "GET_SCREEN_PRIMARY":
                        // Fixed text, not a lookup of the actual primary display.
                        response = "Primary";
                        return true;

                    case "GET_SCREEN_RESOLUTION":
                        // Width and height in physical pixels of the primary screen, joined as
                        // "WIDTHxHEIGHT".
                        response = GetPrimaryScreenResolution();
                        return true;

                    case "GET_SCREEN_WIDTH":
                        response = GetSystemMetrics(SM_CXSCREEN).ToString();
                        return true;

                    case "GET_SCREEN_HEIGHT":
                        response = GetSystemMetrics(SM_CYSCREEN).ToString();
                        return true;

                    case "GET_SCREEN_DPI":
                        response = "N/A";
                        return true;

                    case "GET_TYRANT_VERSION":
                        // Version and build both return the same assembly version string.
                        response = GetAssemblyVersion();
                        return true;

                    case "GET_TYRANT_BUILD":
                        response = GetAssemblyVersion();
                        return true;

                    case "GET_TYRANT_EDITION":
                        // Edition, mode and theme are fixed strings, not read from any setting.
                        response = "Beta";
                        return true;

                    case "GET_TYRANT_MODE":
                        response = "Free";
                        return true;

                    case "GET_TYRANT_UPTIME":
                        // Elapsed time since the class's start stamp, formatted like "0d 2h 15m
                        // 4s".
                        response = FormatTimeSpan(DateTime.Now - appStartTime);
                        return true;

                    case "GET_TYRANT_START_TIME":
                        // Local time in a 24-hour sortable format; the RX, TX and error times
                        // below use the same format.
                        response = appStartTime.ToString("yyyy-MM-dd HH:mm:ss");
                        return true;

                    case "GET_TYRANT_EXE_PATH":
                        // Full path of the running executable, taken from the current process's
                        // main module.
                        response = Process.GetCurrentProcess().MainModule.FileName;
                        return true;

                    case "GET_TYRANT_FOLDER":
                        response = AppDomain.CurrentDomain.BaseDirectory;
                        return true;

                    case "GET_TYRANT_CONFIG_PATH":
                        // The Config and Logs paths are only combined under the base directory;
                        // nothing checks that the folders exist.
                        response = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config");
                        return true;

                    case "GET_TYRANT_LOG_PATH":
                        response = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Logs");
                        return true;

                    case "GET_TYRANT_TEMP_PATH":
                        // The current user's temporary folder, not a folder belonging to this
                        // application.
                        response = Path.GetTempPath();
                        return true;

                    case "GET_TYRANT_LANGUAGE":
                        // Two-letter ISO code of the UI culture, for example "en" or "de".
                        response = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
                        return true;

                    case "GET_TYRANT_THEME":
                        response = "Default";
                        return true;

                    case "GET_LICENSE_STATUS":
                        response = "N/A";
                        return true;

                    case "GET_LICENSE_TYPE":
                        response = "N/A";
                        return true;

                    case "GET_LICENSE_EXPIRATION":
                        response = "N/A";
                        return true;

                    case "GET_LICENSE_HWID":
                        // A short number derived from hardware serials; see GetHardwareId for how
                        // it is built.
                        response = GetHardwareId();
                        return true;

                    case "GET_LICENSE_OWNER":
                        response = "N/A";
                        return true;

                    case "GET_ACTIVE_CONNECTIONS":
                        response = "N/A";
                        return true;

                    case "GET_CONNECTION_COUNT":
                        response = "N/A";
                        return true;

                    case "GET_TCP_SERVER_STATUS":
                        response = "N/A";
                        return true;

                    case "GET_TCP_CLIENT_STATUS":
                        response = "N/A";
                        return true;

                    case "GET_UDP_STATUS":
                        response = "N/A";
                        return true;

                    case "GET_SERIAL_STATUS":
                        response = "N/A";
                        return true;

                    case "GET_LAST_RX":
                        // When the command arrives through TryBuildAutoResponse, RegisterRx runs
                        // before this switch. The answer here is therefore "GET_LAST_RX" itself,
                        // and GET_RX_COUNT already includes the current request while GET_TX_COUNT
                        // does not yet include its reply.
                        response = lastRx;
                        return true;

                    case "GET_LAST_TX":
                        response = lastTx;
                        return true;

                    case "GET_LAST_RX_TIME":
                        // Null until something has been received; the reply is then empty, not a
                        // placeholder.
                        response = lastRxTime.HasValue ? lastRxTime.Value.ToString("yyyy-MM-dd HH:mm:ss") : string.Empty;
                        return true;

                    case "GET_LAST_TX_TIME":
                        response = lastTxTime.HasValue ? lastTxTime.Value.ToString("yyyy-MM-dd HH:mm:ss") : string.Empty;
                        return true;

                    case "GET_RX_BYTES":
                        response = rxBytes.ToString();
                        return true;

                    case "GET_TX_BYTES":
                        response = txBytes.ToString();
                        return true;

                    case "GET_RX_COUNT":
                        response = rxCount.ToString();
                        return true;

                    case "GET_TX_COUNT":
                        response = txCount.ToString();
                        return true;

                    case "GET_ERROR_COUNT":
                        response = errorCount.ToString();
                        return true;

                    case "GET_LAST_ERROR":
                        response = lastError;
                        return true;

                    case "GET_LAST_ERROR_TIME":
                        response = lastErrorTime.HasValue ? lastErrorTime.Value.ToString("yyyy-MM-dd HH:mm:ss") : string.Empty;
                        return true;

                    case "GET_LOG_ENABLED":
                        response = "N/A";
                        return true;

                    case "GET_LOG_FILE":
                        response = "N/A";
                        return true;

                    case "GET_LOG_SIZE":
                        response = "N/A";
                        return true;

                    case "GET_CONFIG_VALUE":
                        // Commands are matched as whole strings with no argument parsing.
                        // "GET_CONFIG_VALUE x" matches nothing and returns false; only the bare
                        // command reaches this marker reply.
                        response = "PARAMETER_REQUIRED";
                        return true;

                    case "GET_PLUGIN_LIST":
                        response = "N/A";
                        return true;

                    case "GET_TOOL_LIST":
                        // A fixed list separated by semicolons, unlike the " | " separator the
                        // helpers use for lists.
                        response = "TCP Client;TCP Server;UDP;Serial RS232";
                        return true;

                    case "GET_RUNNING_TOOLS":
                        response = "N/A";
                        return true;

                    case "GET_HOSTNAME":
                        // The local host name as reported by the DNS class; it is usually the same
                        // as the machine name.
                        response = Dns.GetHostName();
                        return true;

                    case "GET_LOCAL_IP":
                        // Only the first IPv4 address of the interfaces that are up.
                        response = GetLocalIp();
                        return true;

                    case "GET_LOCAL_IPS":
                        response = GetLocalIps();
                        return true;

                    case "GET_PUBLIC_IP":
                        // Makes an outbound HTTPS request and waits for it, so this command can be
                        // slow or return "N/A" when offline.
                        response = GetPublicIp();
                        return true;

                    case "GET_MAC_ADDRESS":
                        response = GetMacAddress();
                        return true;

                    case "GET_MAC_ADDRESSES":
                        response = GetMacAddresses();
                        return true;

                    case "GET_NETWORK_ADAPTERS":
                        response = GetNetworkAdapters();
                        return true;

                    case "GET_ACTIVE_ADAPTER":
                        // GET_ACTIVE_ADAPTER and GET_ADAPTER_NAME give the same answer. All
                        // adapter commands work on the interface chosen by
                        // GetActiveNetworkInterface.
                        response = GetActiveAdapterName();
                        return true;

                    case "GET_ADAPTER_NAME":
                        response = GetActiveAdapterName();
                        return true;

                    case "GET_ADAPTER_DESCRIPTION":
                        response = GetActiveAdapterDescription();
                        return true;

                    case "GET_ADAPTER_TYPE":
                        response = GetActiveAdapterType();
                        return true;

                    case "GET_ADAPTER_STATUS":
                        response = GetActiveAdapterStatus();
                        return true;

                    case "GET_ADAPTER_SPEED":
                        response = GetActiveAdapterSpeed();
                        return true;

                    case "GET_SUBNET_MASK":
                        response = GetSubnetMask();
                        return true;

                    case "GET_GATEWAY":
                        response = GetGateway();
                        return true;

                    case "GET_DNS_SERVERS":
                        response = GetDnsServers();
                        return true;

                    case "GET_DHCP_ENABLED":
                        response = GetDhcpEnabled();
                        return true;

                    case "GET_DHCP_SERVER":
                        response = GetDhcpServer();
                        return true;

                    case "GET_IPV4":
                        // IPv4 and IPv6 use the same helper with a family filter; GET_LOCAL_IPS
                        // merges both.
                        response = GetLocalIps(AddressFamily.InterNetwork);
                        return true;

                    case "GET_IPV6":
                        response = GetLocalIps(AddressFamily.InterNetworkV6);
                        return true;

                    case "GET_WIFI_STATUS":
                        // Each Wi-Fi command starts a new netsh process and parses its whole
                        // output for one field.
                        response = GetWifiInfo("State");
                        return true;

                    case "GET_WIFI_SSID":
                        response = GetWifiInfo("SSID");
                        return true;

                    case "GET_WIFI_SIGNAL":
                        response = GetWifiInfo("Signal");
                        return true;

                    case "GET_WIFI_SECURITY":
                        response = GetWifiInfo("Authentication");
                        return true;

                    case "GET_WIFI_CHANNEL":
                        response = GetWifiInfo("Channel");
                        return true;

                    case "GET_PING":
                        // GET_PING and GET_PING_LOCAL both ping the loopback address and give the
                        // same kind of answer.
                        response = PingHost("127.0.0.1");
                        return true;

                    case "GET_PING_GOOGLE":
                        response = PingHost("8.8.8.8");
                        return true;

                    case "GET_PING_GATEWAY":
                        // When no gateway is found, GetGateway returns "N/A" and PingHost passes
                        // it straight back, so no ping is sent.
                        response = PingHost(GetGateway());
                        return true;

                    case "GET_PING_LOCAL":
                        response = PingHost("127.0.0.1");
                        return true;

                    case "GET_TRACEROUTE":
                        // Like GET_CONFIG_VALUE, these need an argument that the exact-match
                        // switch cannot carry.
                        response = "PARAMETER_REQUIRED";
                        return true;

                    case "GET_PORT_STATUS":
                        response = "PARAMETER_REQUIRED";
                        return true;

                    case "GET_OPEN_PORTS":
                        // Distinct, sorted TCP listening ports on this machine.
                        response = GetOpenPorts();
                        return true;

                    case "GET_TCP_CONNECTIONS":
                        response = GetTcpConnections();
                        return true;

                    case "GET_UDP_CONNECTIONS":
                        // Counts UDP listeners, since UDP has no connections to enumerate.
                        response = GetUdpConnections();
                        return true;

                    case "GET_NETWORK_SENT_BYTES":
                        // Byte totals are summed over the IPv4 statistics of every interface that
                        // is up, counted since each interface started.
                        response = GetNetworkBytes(true);
                        return true;

                    case "GET_NETWORK_RECEIVED_BYTES":
                        response = GetNetworkBytes(false);
                        return true;

                    case "GET_NETWORK_TOTAL_BYTES":
                        response = GetNetworkTotalBytes();
                        return true;

                    case "GET_NETWORK_SPEED":
                        // Speed and latency reuse the adapter speed and the gateway ping; they are
                        // not separate measurements.
                        response = GetActiveAdapterSpeed();
                        return true;

                    case "GET_NETWORK_LATENCY":
                        response = PingHost(GetGateway());
                        return true;

                    case "GET_RANDOM_ES":
                        // One randomly chosen line from a fixed list in the requested language.
                        response = GetRandomEs();
                        return true;

                    case "GET_RANDOM_EN":
                        response = GetRandomEn();
                        return true;

                    case "GET_RANDOM_DE":
                        response = GetRandomDe();
                        return true;

                    // Unknown commands return false with an empty response, so the auto-responder
                    // sends nothing.
                    default:
                        return false;
                }
            }
            catch (Exception ex)
            {
                // The reply carries the exception message and the same text is recorded as the
                // last error. Returning true makes the caller still send it; when it arrives
                // through TryBuildAutoResponse it is also counted as sent.
                response = "ERROR: " + ex.Message;
                RegisterError(ex.Message);
                return true;
            }
        }

        /// <summary>
        /// Turns one received message into a reply for the auto-responder. Returns false when there
        /// is nothing to send: empty input or an unrecognised command.
        /// </summary>
        public static bool TryBuildAutoResponse(byte[]? receivedBytes, out byte[] responseBytes)
        {
            responseBytes = Array.Empty<byte>();

            // Null or empty input is rejected before anything is registered, so it never changes
            // the counters.
            if (receivedBytes == null || receivedBytes.Length == 0)
            {
                return false;
            }

            // Decoded as UTF-8 and trimmed; invalid byte sequences become replacement characters
            // and will not match any command.
            string receivedText = Encoding.UTF8.GetString(receivedBytes).Trim();

            // Registered before processing and even for unknown commands, so rxCount counts every
            // non-empty message. The byte count is the raw length: "GET_PC_NAME\r\n" adds 13 bytes
            // while the stored text is 11 characters.
            RegisterRx(receivedText, receivedBytes.Length);

            // Unknown commands leave the TX counters untouched because no reply is produced.
            if (!TryProcess(receivedText, out string response))
            {
                return false;
            }

            // The reply is sent as plain UTF-8 with no line ending or terminator appended.
            responseBytes = Encoding.UTF8.GetBytes(response);
            RegisterTx(response, responseBytes.Length);

            return true;
        }

        /// <summary>
        /// Any battery name text counts as present; only the "N/A" answer maps to "False".
        /// </summary>
        private static string GetBatteryPresent()
        {
            string value = GetWmiValue("Win32_Battery", "Name");

            return value == "N/A" ? "False" : "True";
        }

        /// <summary>
        /// The percentage gets a " %" suffix only when a value came back; "N/A" is passed through
        /// unchanged.
        /// </summary>
        private static string GetBatteryPercent()
        {
            string value = GetWmiValue("Win32_Battery", "EstimatedChargeRemaining");

            return value == "N/A" ? "N/A" : value + " %";
        }

        /// <summary>
        /// The raw WMI status code, with no mapping to words.
        /// </summary>
        private static string GetBatteryStatus()
        {
            return GetWmiValue("Win32_Battery", "BatteryStatus");
        }

        /// <summary>
        /// Status codes "2", "6", "7", "8" and "9" map to "True" and "N/A" stays "N/A". Any other
        /// value, for example "1", gives "False".
        /// </summary>
        private static string GetBatteryCharging()
        {
            string value = GetWmiValue("Win32_Battery", "BatteryStatus");

            return value switch
            {
                "2" => "True",
                "6" => "True",
                "7" => "True",
                "8" => "True",
                "9" => "True",
                "N/A" => "N/A",
                _ => "False"
            };
        }

        /// <summary>
        /// Counts entries by splitting the joined names on '|': two monitors listed as "A | B" give
        /// "2". When WMI reports nothing, the answer falls back to "1".
        /// </summary>
        private static string GetScreenCount()
        {
            string value = GetWmiValues("Win32_DesktopMonitor", "Name", false);

            return value == "N/A" ? "1" : value.Split('|').Length.ToString();
        }

        /// <summary>
        /// Two separate metric calls joined with an "x", for example "1920x1080".
        /// </summary>
        private static string GetPrimaryScreenResolution()
        {
            return GetSystemMetrics(SM_CXSCREEN) + "x" + GetSystemMetrics(SM_CYSCREEN);
        }

        // SystemParameters gives device-independent units, which are smaller than the pixel count
        // when the display is scaled above 100 percent. GetSystemMetrics gives pixels.
        private const int SM_CXSCREEN = 0;
        private const int SM_CYSCREEN = 1;

        /// <summary>
        /// Win32 call into user32; only the two screen-size indexes defined above are passed in
        /// this class.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern int GetSystemMetrics(int nIndex);

        /// <summary>
        /// Public so any transport can record incoming traffic. It overwrites the last text and
        /// time, then adds to the byte total and bumps the message count.
        /// </summary>
        public static void RegisterRx(string value, int byteCount)
        {
            lastRx = value;
            lastRxTime = DateTime.Now;
            rxBytes += byteCount;
            rxCount++;
        }

        /// <summary>
        /// The outgoing counterpart of RegisterRx, updating only the TX fields.
        /// </summary>
        public static void RegisterTx(string value, int byteCount)
        {
            lastTx = value;
            lastTxTime = DateTime.Now;
            txBytes += byteCount;
            txCount++;
        }

        /// <summary>
        /// Records the message and time of the most recent error and increases the error count.
        /// TryProcess calls it for every exception caught in its dispatch.
        /// </summary>
        public static void RegisterError(string value)
        {
            lastError = value;
            lastErrorTime = DateTime.Now;
            errorCount++;
        }

        private static string GetAssemblyVersion()
        {
            Version? version = Assembly.GetExecutingAssembly().GetName().Version;
            return version.ToString();
        }

        /// <summary>
        /// TickCount64 holds milliseconds since the system started and, being 64-bit, does not wrap
        /// the way the 32-bit tick count does. 90061000 ms formats as "1d 1h 1m 1s".
        /// </summary>
        private static string GetSystemUptime()
        {
            TimeSpan uptime = TimeSpan.FromMilliseconds(Environment.TickCount64);
            return FormatTimeSpan(uptime);
        }

        private static string GetBootTime()
        {
            // WMI returns the boot time as a DMTF datetime string, and "N/A" is passed straight
            // back.
            string lastBootRaw = GetWmiValue("Win32_OperatingSystem", "LastBootUpTime");

            if (lastBootRaw == "N/A")
            {
                return "N/A";
            }

            // Converts the DMTF string to a local DateTime before formatting it the same way as
            // the other times.
            DateTime bootTime = ManagementDateTimeConverter.ToDateTime(lastBootRaw);
            return bootTime.ToString("yyyy-MM-dd HH:mm:ss");
        }

        private static string GetCpuUsage()
        {
            using PerformanceCounter counter = new("Processor", "% Processor Time", "_Total");
            // The first read of a rate counter only sets a baseline and reads as zero. The real
            // value comes from the second read after the sleep, which sets the sampling interval.
            counter.NextValue();
            Thread.Sleep(250);
            // Rounded to one decimal, so a sample of 23.456 is returned as "23.5 %".
            double value = Math.Round(counter.NextValue(), 1);

            return value + " %";
        }

        private static string GetProcessCpuUsage()
        {
            using PerformanceCounter counter = new("Process", "% Processor Time", Process.GetCurrentProcess().ProcessName);
            counter.NextValue();
            Thread.Sleep(250);
            // The per-process counter adds up time across all cores and can exceed 100. Dividing
            // by the logical processor count scales it to the whole machine: 200 on 8 processors
            // gives 25.
            double value = Math.Round(counter.NextValue() / Environment.ProcessorCount, 1);

            return value + " %";
        }

        private static long GetTotalRam()
        {
            // WMI reports total physical memory in bytes; any text that does not parse, including
            // "N/A", gives 0.
            string value = GetWmiValue("Win32_ComputerSystem", "TotalPhysicalMemory");

            if (long.TryParse(value, out long bytes))
            {
                return bytes;
            }

            return 0;
        }

        private static long GetAvailableRam()
        {
            // This WMI value is in kilobytes, so it is scaled to bytes: 4194304 KB becomes
            // 4294967296 bytes. Unparseable text gives 0.
            string value = GetWmiValue("Win32_OperatingSystem", "FreePhysicalMemory");

            if (long.TryParse(value, out long kb))
            {
                return kb * 1024;
            }

            return 0;
        }

        private static string GetRamUsagePercent()
        {
            long total = GetTotalRam();
            long available = GetAvailableRam();

            // Guards the division: with no usable total the answer is "N/A" instead of a division
            // by zero.
            if (total <= 0)
            {
                return "N/A";
            }

            // With 16 GiB total and 4 GiB available, (16 − 4) / 16 × 100 gives "75 %".
            double usedPercent = (double)(total - available) / total * 100.0;
            return Math.Round(usedPercent, 1) + " %";
        }

        private static string GetRamSlots()
        {
            return GetWmiValue("Win32_PhysicalMemoryArray", "MemoryDevices");
        }

        /// <summary>
        /// Root names of the ready drives joined with " | ", for example "C:\ | D:\".
        /// </summary>
        private static string GetDiskList()
        {
            return string.Join(" | ",
                DriveInfo.GetDrives()
                    .Where(d => d.IsReady)
                    .Select(d => d.Name));
        }

        private static string GetDiskUsed()
        {
            // The drives are enumerated separately for the total and for the free space, so the
            // two sums come from separate snapshots.
            long total = DriveInfo.GetDrives()
                .Where(d => d.IsReady)
                .Sum(d => d.TotalSize);

            long free = DriveInfo.GetDrives()
                .Where(d => d.IsReady)
                .Sum(d => d.AvailableFreeSpace);

            return FormatBytes(total - free);
        }

        private static string GetDiskUsagePercent()
        {
            long total = DriveInfo.GetDrives()
                .Where(d => d.IsReady)
                .Sum(d => d.TotalSize);

            long free = DriveInfo.GetDrives()
                .Where(d => d.IsReady)
                .Sum(d => d.AvailableFreeSpace);

            // No ready drives means a zero total, so the answer is "N/A" instead of a division by
            // zero.
            if (total <= 0)
            {
                return "N/A";
            }

            // A 500 GB total with 125 GB free gives (500 − 125) / 500 × 100 = "75 %".
            double percent = (double)(total - free) / total * 100.0;
            return Math.Round(percent, 1) + " %";
        }

        private static string GetHardwareId()
        {
            string cpu = GetWmiValue("Win32_Processor", "ProcessorId");
            string board = GetWmiValue("Win32_BaseBoard", "SerialNumber");
            string bios = GetWmiValue("Win32_BIOS", "SerialNumber");
            // The three WMI strings are joined with no separator before hashing, so the same
            // hardware always produces the same input.
            string raw = cpu + board + bios;

            // SHA-256 makes the joined text into a fixed-size digest, and the same text always
            // gives the same digest.
            byte[] hash = SHA256.HashData(Encoding.UTF8.GetBytes(raw));
            // The first four digest bytes become an Int32 and the sign bit is masked off, so the
            // answer is a decimal from 0 to 2147483647. With only 31 bits kept, different machines
            // can occasionally share a value.
            return (BitConverter.ToInt32(hash, 0) & int.MaxValue).ToString();
        }

        private static string GetLocalIp()
        {
            // Takes the first entry of the " | " list. When there is no IPv4 address, the inner
            // call's "N/A" is what comes back.
            return GetLocalIps(AddressFamily.InterNetwork)
                .Split('|')
                .FirstOrDefault()?
                .Trim() ?? "N/A";
        }

        /// <summary>
        /// Merges the IPv4 and IPv6 lists into one, keeping IPv4 addresses first.
        /// </summary>
        private static string GetLocalIps()
        {
            List<string> list = new();

            list.AddRange(GetLocalIps(AddressFamily.InterNetwork)
                .Split('|')
                .Select(x => x.Trim())
                .Where(x => x.Length > 0 && x != "N/A"));

            list.AddRange(GetLocalIps(AddressFamily.InterNetworkV6)
                .Split('|')
                .Select(x => x.Trim())
                .Where(x => x.Length > 0 && x != "N/A"));

            return list.Count == 0 ? "N/A" : string.Join(" | ", list);
        }

        private static string GetLocalIps(AddressFamily family)
        {
            List<string> list = new();

            foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (nic.OperationalStatus != OperationalStatus.Up)
                {
                    continue;
                }

                foreach (UnicastIPAddressInformation address in nic.GetIPProperties().UnicastAddresses)
                {
                    if (address.Address.AddressFamily == family)
                    {
                        list.Add(address.Address.ToString());
                    }
                }
            }

            // Joined with " | ", which GetLocalIp and the parameterless GetLocalIps split back
            // apart.
            return list.Count == 0 ? "N/A" : string.Join(" | ", list);
        }

        /// <summary>
        /// Asks a public service for the address it sees as the caller and trims the reply.
        /// </summary>
        private static string GetPublicIp()
        {
            try
            {
                using WebClient client = new();
                client.Encoding = Encoding.UTF8;
                string ip = client.DownloadString("https://api.ipify.org");
                return ip.Trim();
            }
            catch
            {
                return "N/A";
            }
        }

        private static string GetMacAddress()
        {
            NetworkInterface? nic = GetActiveNetworkInterface();
            // The MAC of the chosen active interface, formatted with colons.
            return nic == null ? "N/A" : FormatMac(nic.GetPhysicalAddress().ToString());
        }

        private static string GetMacAddresses()
        {
            // Interfaces with an empty physical address are dropped, as loopback and many tunnel
            // interfaces often have none. Each entry reads like "Ethernet: 00:1A:2B:3C:4D:5E".
            List<string> values = NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.GetPhysicalAddress() != null && n.GetPhysicalAddress().ToString().Length > 0)
                .Select(n => n.Name + ": " + FormatMac(n.GetPhysicalAddress().ToString()))
                .ToList();

            return values.Count == 0 ? "N/A" : string.Join(" | ", values);
        }

        /// <summary>
        /// Names of every interface, including ones that are down, joined with " | ".
        /// </summary>
        private static string GetNetworkAdapters()
        {
            return string.Join(" | ",
                NetworkInterface.GetAllNetworkInterfaces()
                    .Select(n => n.Name));
        }

        /// <summary>
        /// The active interface is the first one in enumeration order that is up, is not loopback
        /// and has at least one gateway. When several qualify, that order decides; every adapter
        /// helper queries this again on each call.
        /// </summary>
        private static NetworkInterface? GetActiveNetworkInterface()
        {
            return NetworkInterface.GetAllNetworkInterfaces()
                .FirstOrDefault(n =>
                    n.OperationalStatus == OperationalStatus.Up &&
                    n.NetworkInterfaceType != NetworkInterfaceType.Loopback &&
                    n.GetIPProperties().GatewayAddresses.Count > 0);
        }

        private static string GetActiveAdapterName()
        {
            NetworkInterface? nic = GetActiveNetworkInterface();
            return nic == null ? "N/A" : nic.Name;
        }

        private static string GetActiveAdapterDescription()
        {
            NetworkInterface? nic = GetActiveNetworkInterface();
            return nic == null ? "N/A" : nic.Description;
        }

        private static string GetActiveAdapterType()
        {
            NetworkInterface? nic = GetActiveNetworkInterface();
            return nic == null ? "N/A" : nic.NetworkInterfaceType.ToString();
        }

        private static string GetActiveAdapterStatus()
        {
            NetworkInterface? nic = GetActiveNetworkInterface();
            return nic == null ? "N/A" : nic.OperationalStatus.ToString();
        }

        private static string GetActiveAdapterSpeed()
        {
            NetworkInterface? nic = GetActiveNetworkInterface();
            // Speed is in bits per second: 1000000000 becomes "1000 Mbps".
            return nic == null ? "N/A" : Math.Round(nic.Speed / 1000000.0, 0) + " Mbps";
        }

        private static string GetSubnetMask()
        {
            NetworkInterface? nic = GetActiveNetworkInterface();

            if (nic == null)
            {
                return "N/A";
            }

            // Returns the mask of the first IPv4 address on the active interface; IPv6 addresses
            // are skipped.
            foreach (UnicastIPAddressInformation address in nic.GetIPProperties().UnicastAddresses)
            {
                if (address.Address.AddressFamily == AddressFamily.InterNetwork)
                {
                    return address.IPv4Mask.ToString();
                }
            }

            return "N/A";
        }

        private static string GetGateway()
        {
            NetworkInterface? nic = GetActiveNetworkInterface();

            if (nic == null)
            {
                return "N/A";
            }

            // The first gateway listed, which may be IPv4 or IPv6 depending on the order the
            // system reports.
            GatewayIPAddressInformation? gateway = nic.GetIPProperties().GatewayAddresses.FirstOrDefault();
            return gateway != null ? gateway.Address.ToString() : "N/A";
        }

        private static string GetDnsServers()
        {
            NetworkInterface? nic = GetActiveNetworkInterface();

            if (nic == null)
            {
                return "N/A";
            }

            // All DNS server addresses of the active interface, joined with " | ".
            List<string> dns = nic.GetIPProperties()
                .DnsAddresses
                .Select(x => x.ToString())
                .ToList();

            return dns.Count == 0 ? "N/A" : string.Join(" | ", dns);
        }

        private static string GetDhcpEnabled()
        {
            NetworkInterface? nic = GetActiveNetworkInterface();

            if (nic == null)
            {
                return "N/A";
            }

            // Reads the DHCP flag from the IPv4 properties; when those come back null the answer
            // is "N/A".
            return nic.GetIPProperties().GetIPv4Properties()?.IsDhcpEnabled.ToString() ?? "N/A";
        }

        private static string GetDhcpServer()
        {
            // Read from WMI adapter configurations, not from the interface chosen by
            // GetActiveNetworkInterface.
            return GetWmiValues("Win32_NetworkAdapterConfiguration", "DHCPServer", false);
        }

        private static string GetWifiInfo(string key)
        {
            // Runs netsh and parses its text output; an empty output means there is nothing to
            // read.
            string output = ExecuteCommand("netsh", "wlan show interfaces");

            if (string.IsNullOrWhiteSpace(output))
            {
                return "N/A";
            }

            // Splits on both CRLF and LF so the parser works with either line ending.
            string[] lines = output.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);

            foreach (string line in lines)
            {
                string clean = line.Trim();

                if (key == "State" && clean.StartsWith("State", StringComparison.OrdinalIgnoreCase))
                {
                    // Returns the text after the last colon of the first matching line: "State :
                    // connected" gives "connected".
                    return clean.Split(':').Last().Trim();
                }

                if (key == "SSID" && clean.StartsWith("SSID", StringComparison.OrdinalIgnoreCase) &&
                    !clean.StartsWith("BSSID", StringComparison.OrdinalIgnoreCase))
                {
                    // "SSID : Office" gives "Office"; a line beginning with BSSID is never taken
                    // for the SSID.
                    return clean.Split(':').Last().Trim();
                }

                if (key == "Signal" && clean.StartsWith("Signal", StringComparison.OrdinalIgnoreCase))
                {
                    // "Signal : 80%" gives "80%", percent sign included.
                    return clean.Split(':').Last().Trim();
                }

                if (key == "Authentication" && clean.StartsWith("Authentication", StringComparison.OrdinalIgnoreCase))
                {
                    return clean.Split(':').Last().Trim();
                }

                if (key == "Channel" && clean.StartsWith("Channel", StringComparison.OrdinalIgnoreCase))
                {
                    return clean.Split(':').Last().Trim();
                }
            }

            // No line matched the requested label, for example when no wireless interface is
            // listed.
            return "N/A";
        }

        private static string PingHost(string host)
        {
            // Blank input and the "N/A" placeholder from GetGateway both short-circuit, so no ping
            // is sent.
            if (string.IsNullOrWhiteSpace(host) || host == "N/A")
            {
                return "N/A";
            }

            using Ping ping = new();
            // Waits up to 1000 ms. A host that cannot be resolved makes Send throw, and TryProcess
            // turns that into an ERROR reply.
            PingReply reply = ping.Send(host, 1000);

            // A success gives the round trip, for example "12 ms"; any other result gives the
            // status name, such as "TimedOut".
            return reply.Status == IPStatus.Success
                ? reply.RoundtripTime + " ms"
                : reply.Status.ToString();
        }

        private static string GetOpenPorts()
        {
            // Distinct removes ports that listen on both IPv4 and IPv6, and sorting gives a stable
            // order such as "80 | 443 | 8080".
            List<int> ports = IPGlobalProperties.GetIPGlobalProperties()
                .GetActiveTcpListeners()
                .Select(x => x.Port)
                .Distinct()
                .OrderBy(x => x)
                .ToList();

            return ports.Count == 0 ? "N/A" : string.Join(" | ", ports);
        }

        private static string GetTcpConnections()
        {
            // Only the number of active TCP connections is returned, not their endpoints.
            return IPGlobalProperties.GetIPGlobalProperties()
                .GetActiveTcpConnections()
                .Length.ToString();
        }

        private static string GetUdpConnections()
        {
            return IPGlobalProperties.GetIPGlobalProperties()
                .GetActiveUdpListeners()
                .Length.ToString();
        }

        /// <summary>
        /// Sums one direction across all interfaces that are up; the flag chooses sent or received.
        /// </summary>
        private static string GetNetworkBytes(bool sent)
        {
            long total = 0;

            foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (nic.OperationalStatus != OperationalStatus.Up)
                {
                    continue;
                }

                IPv4InterfaceStatistics stats = nic.GetIPv4Statistics();
                // IPv4 statistics only, added up per interface since each one started.
                total += sent ? stats.BytesSent : stats.BytesReceived;
            }

            return FormatBytes(total);
        }

        private static string GetNetworkTotalBytes()
        {
            long sent = 0;
            long received = 0;

            // Same loop as GetNetworkBytes but both directions are summed before formatting.
            foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (nic.OperationalStatus != OperationalStatus.Up)
                {
                    continue;
                }

                IPv4InterfaceStatistics stats = nic.GetIPv4Statistics();
                sent += stats.BytesSent;
                received += stats.BytesReceived;
            }

            return FormatBytes(sent + received);
        }

        private static string ExecuteCommand(string fileName, string arguments)
        {
            // No shell, no window and stdout redirected so the output can be read back as text;
            // stderr is not captured.
            ProcessStartInfo startInfo = new()
            {
                FileName = fileName,
                Arguments = arguments,
                RedirectStandardOutput = true,
                UseShellExecute = false,
                CreateNoWindow = true
            };

            using Process? process = Process.Start(startInfo);

            // ReadToEnd waits until the process closes its output, so this call blocks for as long
            // as the command runs.
            return process.StandardOutput.ReadToEnd();
        }

        private static string FormatBytes(long bytes)
        {
            // Below 1024 the exact integer is returned with "B", for example "512 B".
            if (bytes < 1024)
            {
                return bytes + " B";
            }

            double value = bytes;
            string[] units = { "B", "KB", "MB", "GB", "TB" };
            int index = 0;

            // Divides by 1024 until the value drops under 1024 or the largest unit is reached:
            // 1536 becomes 1.5 KB and 5368709120 becomes 5 GB. Anything at or above 1024 TB stays
            // in TB.
            while (value >= 1024 && index < units.Length - 1)
            {
                value /= 1024;
                index++;
            }

            // Rounded to two decimals. The number is turned into text with the current culture, so
            // the decimal separator follows the machine's settings.
            return Math.Round(value, 2) + " " + units[index];
        }

        private static string FormatTimeSpan(TimeSpan time)
        {
            // Whole days come from TotalDays and the rest from the components: 27 hours gives "1d
            // 3h 0m 0s".
            return $"{(int)time.TotalDays}d {time.Hours}h {time.Minutes}m {time.Seconds}s";
        }

        private static string FormatMac(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return "N/A";
            }

            // Splits the hex string into pairs joined by colons: "001A2B3C4D5E" becomes
            // "00:1A:2B:3C:4D:5E".
            return string.Join(":", Enumerable.Range(0, value.Length / 2)
                .Select(i => value.Substring(i * 2, 2)));
        }

        private static string GetRandomEs()
        {
            // The list is rebuilt on every call; only one entry is used each time.
            string[] values =
            {
        "La precisión no es suerte, es método.",
        "Todo sistema complejo empieza con una señal simple.",
        "Si comunica, se puede diagnosticar.",
        "La mejor herramienta es la que no molesta.",
        "Un byte a tiempo evita una tarde perdida.",
        "Lo simple suele ser lo más robusto.",
        "Cada trama cuenta una historia.",
        "La automatización empieza cuando desaparece la repetición.",
        "Un buen log vale más que mil sospechas.",
        "Si no sabes qué pasa, escucha el puerto.",
        "El fallo intermitente siempre espera al viernes.",
        "No hay protocolo pequeño si para la máquina.",
        "La comunicación clara evita errores caros.",
        "El dato correcto en el momento correcto lo cambia todo.",
        "Una buena prueba ahorra una mala puesta en marcha.",
        "El cable también opina.",
        "Antes de culpar al software, mira el conector.",
        "El silencio en un puerto también es información.",
        "Nada es aleatorio hasta que lo mides.",
        "El diagnóstico empieza por mirar lo que realmente llega.",
        "La máquina no miente, pero a veces habla raro.",
        "Cada error registrado es un problema menos en el futuro.",
        "El protocolo perfecto es el que entiendes de un vistazo.",
        "La industria funciona porque alguien leyó bien una trama.",
        "No hay magia, hay señales.",
        "Un comando claro vale por diez manuales.",
        "Lo que no se registra, se olvida.",
        "La estabilidad se construye byte a byte.",
        "La comunicación industrial no perdona las suposiciones.",
        "Si funciona tres veces, aún no está probado.",
        "Un puerto abierto no siempre es una comunicación abierta.",
        "El orden en los datos evita caos en la máquina.",
        "La herramienta buena parece sencilla.",
        "La robustez se nota cuando algo falla.",
        "Un test rápido puede salvar una mañana entera.",
        "El detalle pequeño suele esconder el fallo grande.",
        "El primer paso es ver la trama.",
        "La señal correcta siempre encuentra su camino.",
        "Depurar también es escuchar.",
        "Cada protocolo tiene su carácter.",
        "La máquina responde mejor cuando se le pregunta bien.",
        "Un buen simulador evita sustos reales.",
        "Medir antes de tocar.",
        "La comunicación fiable es invisible cuando todo va bien.",
        "El error más caro es el que no se ve.",
        "La sencillez también es ingeniería.",
        "Donde hay datos, hay pistas.",
        "El puerto no falla solo; algo le ayuda.",
        "La mejor prueba es la que puedes repetir.",
        "TyrantSuite está escuchando."
            };

            Random random = new();
            // Next(Length) yields an index from 0 to Length − 1, so every entry can be picked and
            // none is out of range.
            return values[random.Next(values.Length)];
        }

        private static string GetRandomEn()
        {
            // The entries follow the same order as the Spanish list, but each call draws its own
            // index. Consecutive ES and EN answers therefore need not be the same line.
            string[] values =
            {
        "Precision is not luck, it is method.",
        "Every complex system starts with a simple signal.",
        "If it communicates, it can be diagnosed.",
        "The best tool is the one that does not get in the way.",
        "One byte on time can save a whole afternoon.",
        "Simple is often the most robust.",
        "Every frame tells a story.",
        "Automation begins when repetition disappears.",
        "A good log is worth more than a thousand guesses.",
        "When in doubt, listen to the port.",
        "The intermittent fault always waits for Friday.",
        "No protocol is small if it stops the machine.",
        "Clear communication prevents expensive mistakes.",
        "The right data at the right time changes everything.",
        "A good test saves a bad commissioning.",
        "The cable also has an opinion.",
        "Before blaming software, check the connector.",
        "Silence on a port is also information.",
        "Nothing is random until you measure it.",
        "Diagnosis starts by seeing what really arrives.",
        "The machine does not lie, but sometimes it speaks strangely.",
        "Every logged error is one less future problem.",
        "The perfect protocol is the one you understand at a glance.",
        "Industry works because someone read a frame correctly.",
        "There is no magic, only signals.",
        "A clear command is worth ten manuals.",
        "What is not logged is forgotten.",
        "Stability is built byte by byte.",
        "Industrial communication does not forgive assumptions.",
        "If it works three times, it is not tested yet.",
        "An open port is not always an open communication.",
        "Order in data prevents chaos in the machine.",
        "A good tool looks simple.",
        "Robustness is proven when something fails.",
        "A quick test can save an entire morning.",
        "The small detail often hides the big fault.",
        "The first step is to see the frame.",
        "The right signal always finds its way.",
        "Debugging is also listening.",
        "Every protocol has its own character.",
        "The machine answers better when asked properly.",
        "A good simulator avoids real surprises.",
        "Measure before touching.",
        "Reliable communication is invisible when all goes well.",
        "The most expensive error is the one you cannot see.",
        "Simplicity is also engineering.",
        "Where there is data, there are clues.",
        "The port does not fail alone; something helps it.",
        "The best test is the one you can repeat.",
        "TyrantSuite is listening."
            };

            Random random = new();
            // A new Random is created on every call and not kept between commands.
            return values[random.Next(values.Length)];
        }

        private static string GetRandomDe()
        {
            // German list in the same order as the other two, with the same per-call random pick.
            string[] values =
            {
        "Präzision ist kein Glück, sondern Methode.",
        "Jedes komplexe System beginnt mit einem einfachen Signal.",
        "Was kommuniziert, kann diagnostiziert werden.",
        "Das beste Werkzeug stört nicht.",
        "Ein Byte zur richtigen Zeit spart einen ganzen Nachmittag.",
        "Einfach ist oft am robustesten.",
        "Jedes Telegramm erzählt eine Geschichte.",
        "Automatisierung beginnt, wenn Wiederholung verschwindet.",
        "Ein gutes Log ist mehr wert als tausend Vermutungen.",
        "Wenn du unsicher bist, höre auf den Port.",
        "Der sporadische Fehler wartet immer bis Freitag.",
        "Kein Protokoll ist klein, wenn es die Maschine stoppt.",
        "Klare Kommunikation verhindert teure Fehler.",
        "Die richtigen Daten zur richtigen Zeit ändern alles.",
        "Ein guter Test verhindert eine schlechte Inbetriebnahme.",
        "Auch das Kabel hat eine Meinung.",
        "Bevor du die Software beschuldigst, prüfe den Stecker.",
        "Stille auf einem Port ist auch Information.",
        "Nichts ist zufällig, bis man es misst.",
        "Diagnose beginnt damit, zu sehen, was wirklich ankommt.",
        "Die Maschine lügt nicht, aber manchmal spricht sie seltsam.",
        "Jeder protokollierte Fehler ist ein zukünftiges Problem weniger.",
        "Das perfekte Protokoll versteht man auf einen Blick.",
        "Industrie funktioniert, weil jemand ein Telegramm richtig gelesen hat.",
        "Es gibt keine Magie, nur Signale.",
        "Ein klarer Befehl ist zehn Handbücher wert.",
        "Was nicht geloggt wird, wird vergessen.",
        "Stabilität entsteht Byte für Byte.",
        "Industrielle Kommunikation verzeiht keine Annahmen.",
        "Wenn es dreimal funktioniert, ist es noch nicht getestet.",
        "Ein offener Port ist nicht immer offene Kommunikation.",
        "Ordnung in den Daten verhindert Chaos in der Maschine.",
        "Ein gutes Werkzeug wirkt einfach.",
        "Robustheit zeigt sich, wenn etwas fehlschlägt.",
        "Ein schneller Test kann einen ganzen Morgen retten.",
        "Das kleine Detail versteckt oft den großen Fehler.",
        "Der erste Schritt ist, das Telegramm zu sehen.",
        "Das richtige Signal findet immer seinen Weg.",
        "Debuggen heißt auch zuhören.",
        "Jedes Protokoll hat seinen eigenen Charakter.",
        "Die Maschine antwortet besser, wenn man richtig fragt.",
        "Ein guter Simulator verhindert echte Überraschungen.",
        "Erst messen, dann anfassen.",
        "Zuverlässige Kommunikation ist unsichtbar, wenn alles gut läuft.",
        "Der teuerste Fehler ist der, den man nicht sieht.",
        "Einfachheit ist auch Ingenieurkunst.",
        "Wo Daten sind, gibt es Hinweise.",
        "Der Port fällt nicht allein aus; etwas hilft ihm.",
        "Der beste Test ist der, den man wiederholen kann.",
        "TyrantSuite hört zu."
            };

            Random random = new();
            // Picks one German entry uniformly; the list always has entries, so the index is
            // always valid.
            return values[random.Next(values.Length)];
        }
    }
}
