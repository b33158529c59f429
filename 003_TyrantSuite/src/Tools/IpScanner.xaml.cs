/*
 * Sweeps a range of IPv4 addresses for hosts that answer ping and lists each one with its MAC
 * address, a vendor name and a hostname. Picking an adapter fills the start and end boxes from
 * that adapter's network and broadcast addresses. Search_Click then passes the window and a
 * cancellation token to searchIP.Search, which reads those boxes and writes progress, title and
 * rows straight back into the window's controls. Search pings every address concurrently for the
 * first 80% of the progress bar. It then reads the system ARP cache once and looks up each
 * responder in turn for the last 20%.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using TyrantSuite.Class;
using WPF.Themes;

namespace TyrantSuite.Tools
{
    public partial class IpScanner : Window
    {
        /// <summary>
        /// Holds the token source for the search in progress. Each Search_Click cancels the old one
        /// before replacing it, and Stop_Click cancels the current one.
        /// </summary>
        private CancellationTokenSource? _cts;

        public IpScanner()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            themes.ItemsSource = ThemeManager.GetThemes();
            // Runs after the window has loaded, so cbAdapter exists and setting its selection can
            // fill the range boxes at once.
            LoadAdapters();
        }

        private void LoadAdapters()
        {
            // Builds one entry per IPv4 unicast address on every interface that is up and not
            // loopback. An adapter with two IPv4 addresses therefore gives two entries, each with
            // its own mask.
            var entries = NetworkInterface.GetAllNetworkInterfaces()
                .Where(nic => nic.OperationalStatus == OperationalStatus.Up
                           && nic.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .SelectMany(nic => nic.GetIPProperties().UnicastAddresses
                    .Where(a => a.Address.AddressFamily == AddressFamily.InterNetwork)
                    .Select(a => new AdapterEntry
                    {
                        Label   = $"{nic.Name}  ({a.Address})",
                        Address = a.Address,
                        Mask    = a.IPv4Mask
                    }))
                .ToList();

            // The manual entry has no address or mask, so selecting it leaves the range boxes
            // untouched. It sits at index 0, and index 1, the first real adapter, is preselected
            // whenever one exists.
            entries.Insert(0, new AdapterEntry { Label = "(Manual range)" });
            cbAdapter.ItemsSource = entries;
            cbAdapter.SelectedIndex = entries.Count > 1 ? 1 : 0;
        }

        private void cbAdapter_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbAdapter.SelectedItem is not AdapterEntry entry || entry.Address == null || entry.Mask == null)
                return;

            byte[] ip   = entry.Address.GetAddressBytes();
            byte[] mask = entry.Mask.GetAddressBytes();
            byte[] net  = new byte[4];
            byte[] bcast = new byte[4];
            for (int i = 0; i < 4; i++)
            {
                net[i]   = (byte)(ip[i] & mask[i]);
                bcast[i] = (byte)(net[i] | ~mask[i]);
            }
            net[3] = (byte)(net[3] + 1); //first host (skip network address)

            tbStart.Text = new IPAddress(net).ToString();
            tbEnd.Text   = new IPAddress(bcast).ToString();
        }

        private async void Search_Click(object sender, RoutedEventArgs e)
        {
            // Cancels any search still running before the source is replaced, so the earlier
            // search stops at its next cancellation check.
            _cts?.Cancel();
            _cts = new CancellationTokenSource();

            btSearch.IsEnabled = false;
            btStop.IsEnabled   = true;
            Title = "Tyrant IP Scanner  (scanning...)";

            // Search catches its own cancellation and returns, so the buttons are restored after a
            // stop as well as after a finished sweep.
            await searchIP.Search(this, _cts.Token);

            btSearch.IsEnabled = true;
            btStop.IsEnabled   = false;
        }

        private void Stop_Click(object sender, RoutedEventArgs e) => _cts?.Cancel();
        private void Close_Click(object sender, RoutedEventArgs e) => Close();

        private void tbStartEnd_TextChanged(object sender, TextChangedEventArgs e)
        {
            //btSearch may not exist yet during InitializeComponent
            if (btSearch == null) return;
            var re = new System.Text.RegularExpressions.Regex(@"^(\d{1,3}\.){3}\d{1,3}$");
            btSearch.IsEnabled = re.IsMatch(tbStart.Text) && re.IsMatch(tbEnd.Text);
        }

        /// <summary>
        /// Item type for the adapter combo box. Address and Mask are null only for the manual-range
        /// entry, which is what makes cbAdapter_SelectionChanged skip it.
        /// </summary>
        private class AdapterEntry
        {
            public string Label { get; set; } = "";
            public IPAddress? Address { get; set; }
            public IPAddress? Mask { get; set; }
        }
    }

    internal static class searchIP
    {
        /// <summary>
        /// Sets controls directly between awaits and sends ping progress through the Dispatcher. It
        /// returns early, leaving the bar at 0%, if either box fails to parse.
        /// </summary>
        public static async Task Search(IpScanner scanner, CancellationToken token)
        {
            // Creates a fresh collection for each search and binds it to the list, so rows from an
            // earlier run disappear and new rows appear one by one as devices resolve.
            var items = new ObservableCollection<device>();
            scanner.lvNetwork.ItemsSource = items;

            scanner.pbProgress.Value = 0;
            scanner.tbProgress.Text  = "0%";

            if (!IPAddress.TryParse(scanner.tbStart.Text, out var startAddr) ||
                !IPAddress.TryParse(scanner.tbEnd.Text,   out var endAddr))
                return;

            byte[] sa = startAddr.GetAddressBytes();
            byte[] ea = endAddr.GetAddressBytes();
            int total = ea[3] - sa[3] + 1;
            int done  = 0;

            void UpdateProgress(int pct)
            {
                scanner.pbProgress.Value = pct;
                scanner.tbProgress.Text  = $"{pct}%";
            }

            // Uses a concurrent bag because pings finish concurrently. It holds only the addresses
            // that replied, in the order they completed.
            var found = new ConcurrentBag<string>();

            void OnPingComplete()
            {
                // Interlocked.Increment keeps the count exact across concurrent completions, and
                // the count is scaled to 0–80. For example, the 127th of 254 completions gives 127
                // * 80 / 254 = 40%.
                int pct = (int)((Interlocked.Increment(ref done) * 80.0) / total);
                scanner.Dispatcher.InvokeAsync(() => UpdateProgress(pct));
            }

            var tasks = new List<Task>();
            // Starts every ping before awaiting any of them, so the whole range is probed at the
            // same time rather than one address after another.
            for (int last = sa[3]; last <= ea[3]; last++)
            {
                IPAddress addr = new IPAddress(new[] { sa[0], sa[1], sa[2], (byte)last });
                tasks.Add(PingAsync(addr.ToString(), found, OnPingComplete));
            }

            try
            {
                // WaitAsync lets the token end the wait, but it does not cancel the pings
                // themselves; those finish within their own timeout.
                await Task.WhenAll(tasks).WaitAsync(token);
            }
            catch (OperationCanceledException)
            {
                // Reports how many hosts replied before the stop. The list stays empty because
                // rows are added only in the resolve phase.
                scanner.Title = $"Tyrant IP Scanner  (stopped — {found.Count} found)";
                return;
            }

            // Sets the bar to exactly 80 once every ping has finished, marking the start of the
            // resolve phase.
            await scanner.Dispatcher.InvokeAsync(() => UpdateProgress(80));

            if (found.IsEmpty)
            {
                UpdateProgress(100);
                scanner.Title = "Tyrant IP Scanner  (0 devices found)";
                return;
            }

            // Pauses before reading the ARP cache so entries created by the pings just sent can
            // appear in it. A stop during this pause reports 0 resolved because nothing has been
            // looked up yet.
            try { await Task.Delay(600, token); }
            catch (OperationCanceledException)
            {
                scanner.Title = $"Tyrant IP Scanner  (stopped — 0 resolved)";
                return;
            }

            var arpTable = ReadArpCache();
            // Reads the vendor checkbox once, so changing it mid-search has no effect until the
            // next search.
            bool getVendor = scanner.cbVendor.IsChecked == true;
            var foundList = found.OrderBy(x => System.Version.Parse(x)).ToList();
            int resolved = 0;

            foreach (string ip in foundList)
            {
                // Checks for cancellation once per device, so a stop takes effect only after the
                // current vendor and hostname lookups have finished.
                if (token.IsCancellationRequested)
                {
                    scanner.Title = $"Tyrant IP Scanner  (stopped — {items.Count} devices found)";
                    return;
                }

                // A responder with no usable ARP entry gets the text "not found", which
                // GetVendorAsync treats as having no vendor.
                string mac = arpTable.TryGetValue(ip, out var m) ? m : "not found";
                string vendor = await GetVendorAsync(mac, getVendor);
                string hostname = await ResolveHostnameAsync(ip);
                resolved++;
                // Maps resolution onto the remaining 80–100. With 4 devices found, the 2nd gives
                // 80 + 2 * 20 / 4 = 90.
                int pct = 80 + (int)((resolved * 20.0) / foundList.Count);

                await scanner.Dispatcher.InvokeAsync(() =>
                {
                    items.Add(new device { IP = ip, Type = hostname, MAC = mac, Vendor = vendor });
                    scanner.Title = $"Tyrant IP Scanner  ({items.Count} devices found)";
                    UpdateProgress(pct);
                });
            }

            UpdateProgress(100);
        }

        /// <summary>
        /// One client is shared by all online vendor lookups. Its 6-second timeout bounds each
        /// request, and a timeout is swallowed so the vendor is simply left empty.
        /// </summary>
        private static readonly HttpClient _http = new()
        {
            Timeout = TimeSpan.FromSeconds(6)
        };

        //one online lookup at a time, since so many devices are resolved in a row
        static readonly System.Threading.SemaphoreSlim _sem = new(1, 1);

        /// <summary>
        /// Reverse lookup used for the Type column. It returns an empty string when the name that
        /// comes back is just the IP itself or when the lookup throws, so a failed lookup never
        /// ends the search.
        /// </summary>
        private static async Task<string> ResolveHostnameAsync(string ip)
        {
            try
            {
                var entry = await Dns.GetHostEntryAsync(ip);
                return entry.HostName != ip ? entry.HostName : string.Empty;
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Adds the address to found only on a Success reply within 1500 ms, and swallows any
        /// error. onComplete runs in finally, so every target counts toward progress whatever the
        /// outcome.
        /// </summary>
        private static async Task PingAsync(string ip, ConcurrentBag<string> found, Action onComplete)
        {
            try
            {
                using var ping = new Ping();
                var reply = await ping.SendPingAsync(ip, 1500);
                if (reply.Status == IPStatus.Success)
                    found.Add(ip);
            }
            catch { }
            finally
            {
                onComplete();
            }
        }

        /// <summary>
        /// Called twice by ReadArpCache: first with a zero pointer so pdwSize receives the buffer
        /// size needed, then with a buffer of that size. A return of 0 means success.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("iphlpapi.dll", ExactSpelling = true)]
        private static extern int GetIpNetTable(nint pTable, ref int pdwSize, bool bOrder);

        /// <summary>
        /// Managed layout of one ARP row: index, hardware-address length, an 8-byte address buffer,
        /// IPv4 address and entry type. Field order and sizes must match the native row, or the
        /// offset arithmetic in ReadArpCache reads the wrong bytes.
        /// </summary>
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential)]
        private struct MIB_IPNETROW
        {
            public int dwIndex;
            public int dwPhysAddrLen;
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 8)]
            public byte[] bPhysAddr;
            public int dwAddr;
            public int dwType;
        }

        private static Dictionary<string, string> ReadArpCache()
        {
            var table = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            int size = 0;
            GetIpNetTable(IntPtr.Zero, ref size, false);

            // The size covers the leading row count plus all rows. If the second call does not
            // return 0, for example because the table grew in between, an empty table is returned.
            IntPtr ptr = System.Runtime.InteropServices.Marshal.AllocHGlobal(size);
            try
            {
                if (GetIpNetTable(ptr, ref size, false) != 0) return table;

                //first int = row count
                int count = System.Runtime.InteropServices.Marshal.ReadInt32(ptr);
                // Rows follow the 4-byte count, and each row is 24 bytes here (four ints plus 8
                // bytes). Row i therefore starts at 4 + 24 * i, so row 2 starts at offset 52.
                int rowSize = System.Runtime.InteropServices.Marshal.SizeOf<MIB_IPNETROW>();

                for (int i = 0; i < count; i++)
                {
                    IntPtr rowPtr = IntPtr.Add(ptr, 4 + i * rowSize);
                    var row = System.Runtime.InteropServices.Marshal.PtrToStructure<MIB_IPNETROW>(rowPtr);

                    // Keeps only rows whose hardware address is 6 bytes long; only the first 6
                    // bytes of the 8-byte buffer are formatted.
                    if (row.dwPhysAddrLen != 6) continue; //skip non-ethernet

                    // The int was read from memory in native byte order and GetBytes writes it
                    // back the same way, so the bytes stay in stored order. That yields the same
                    // first-octet-first dotted form that the ping phase uses as keys.
                    byte[] ipBytes = BitConverter.GetBytes(row.dwAddr);
                    string ip = $"{ipBytes[0]}.{ipBytes[1]}.{ipBytes[2]}.{ipBytes[3]}";
                    string mac = string.Join("-", row.bPhysAddr.Take(6).Select(b => b.ToString("X2")));

                    // Skips broadcast and all-zero hardware addresses. A later row for the same IP
                    // overwrites an earlier one.
                    if (mac != "FF-FF-FF-FF-FF-FF" && mac != "00-00-00-00-00-00")
                        table[ip] = mac;
                }
            }
            finally
            {
                System.Runtime.InteropServices.Marshal.FreeHGlobal(ptr);
            }

            return table;
        }

        //uses the built-in OUI list first (no rate limit),
        //falls back to maclookup.app only for unknown OUIs
        private static async Task<string> GetVendorAsync(string mac, bool queryOnline)
        {
            // Matches the placeholder set by Search exactly, so a device with no ARP entry is
            // never looked up.
            if (mac == "not found") return string.Empty;

            string local = GetLocalVendor(mac);
            if (!string.IsNullOrWhiteSpace(local)) return local;

            //unknown OUI - fall back to online lookup
            if (!queryOnline) return string.Empty;

            // Together with the 500 ms delay inside it, the semaphore keeps online requests from
            // all callers at least half a second apart. Release is in finally so an error cannot
            // leave the semaphore held.
            await _sem.WaitAsync();
            try
            {
                await Task.Delay(500);
                string cleanMac = mac.Replace("-", ":");
                // Converts the dash-separated MAC to colon form for the request path. A response
                // body of "*" is treated as no vendor, as is any failed status.
                string apiUrl = $"https://api.maclookup.app/v2/macs/{cleanMac}/company/name";

                var response = await _http.GetAsync(apiUrl);
                if (response.IsSuccessStatusCode)
                {
                    string vendor = (await response.Content.ReadAsStringAsync()).Trim();
                    return vendor == "*" ? string.Empty : vendor;
                }
            }
            catch { }
            finally { _sem.Release(); }

            return string.Empty;
        }

        //common industrial/OT and IT OUIs
        private static string GetLocalVendor(string mac)
        {
            // The key is the first three octets in "XX-XX-XX" form, upper-cased so lowercase input
            // also matches. Input shorter than 8 characters, or a prefix missing from the table,
            // gives an empty string, which sends GetVendorAsync to the online lookup.
            if (mac.Length < 8) return string.Empty;

            //first 3 octets = OUI, "XX-XX-XX"
            return mac.Substring(0, 8).ToUpper() switch
            {
                //-- Siemens -------------------------------------------------
                "50-00-84" or "00-0E-8C" or "28-63-36" or "AC-64-17" or
                "88-3F-99" or "20-A8-B9" or "20-87-56" or "40-EC-F8" or
                "D4-F5-27" or "10-DF-FC" or "00-0B-A3" or "EC-1C-5D" or
                "38-4B-24" or "00-1B-1B" or "00-01-E3" or "08-00-06"    => "Siemens AG",
                "E0-DC-A0" or "8C-F3-19"                                 => "Siemens Industrial Automation (Chengdu)",
                "00-11-06"                                               => "Siemens NV (Belgium)",
                "B4-B1-5A"                                               => "Siemens AG Energy Management",
                "68-1F-D8"                                               => "Siemens Industry Inc.",
                "00-1F-F8"                                               => "Siemens AG Drive Technologies",
                "68-3E-02"                                               => "Siemens AG Digital Factory",
                "70-38-11"                                               => "Siemens Mobility",
                "30-13-89"                                               => "Siemens AG Automations & Drives",
                "DC-05-75"                                               => "Siemens Energy Automation",
                "24-ED-FD"                                               => "Siemens Canada",
                "00-40-43" or "00-0F-BB"                                 => "Nokia Siemens Networks",
                "00-30-05"                                               => "Fujitsu Siemens Computers",

                //-- Allen-Bradley / Rockwell --------------------------------
                "00-00-BC" or "00-01-AF" or "00-0C-10" or "7C-C7-09" or
                "08-00-22"                                               => "Rockwell Automation / Allen-Bradley",

                //-- Schneider Electric --------------------------------------
                "00-80-F4" or "00-E0-98" or "0C-E2-65"                  => "Schneider Electric",

                //-- ABB -----------------------------------------------------
                "00-30-DA" or "00-40-C8"                                 => "ABB",

                //-- Phoenix Contact -----------------------------------------
                "00-A0-45"                                               => "Phoenix Contact",

                //-- WAGO ----------------------------------------------------
                "00-30-DE"                                               => "WAGO Kontakttechnik",

                //-- Beckhoff ------------------------------------------------
                "00-01-05"                                               => "Beckhoff Automation",

                //-- Omron ---------------------------------------------------
                "00-00-A7" or "00-20-D2"                                 => "Omron",

                //-- Mitsubishi Electric -------------------------------------
                "00-00-3A" or "00-0C-7A"                                 => "Mitsubishi Electric",

                //-- Moxa ----------------------------------------------------
                "00-90-E8"                                               => "Moxa Technologies",

                //-- Hirschmann / Belden -------------------------------------
                "00-08-F4"                                               => "Hirschmann / Belden",

                //-- B&R -----------------------------------------------------
                "00-60-65"                                               => "B&R Automation",

                //-- Cisco ---------------------------------------------------
                "00-00-0C" or "00-01-64" or "00-0A-8A" or "00-0D-28" or
                "00-1A-A2" or "40-55-39"                                 => "Cisco Systems",

                //-- HP / HPE ------------------------------------------------
                "00-0A-57" or "00-17-A4" or "3C-D9-2B" or "94-57-A5"   => "HP / HPE",

                //-- Dell ----------------------------------------------------
                "00-14-22" or "18-DB-F2" or "F8-CA-B8"                  => "Dell",

                _                                                        => string.Empty
            };
        }
    }
}
