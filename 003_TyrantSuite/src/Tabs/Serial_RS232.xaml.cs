/*
 * A WPF tab that works as an RS-232 terminal. The combo boxes feed updateConf, which copies a
 * complete port setting into the selected* fields. btOpen_Click builds a new SerialPort from those
 * fields, subscribes DataReceivedHandler and locks the settings until ClosePort runs. Telegram
 * controls raise StringEvent with raw bytes, and TelegramSend_StringEvent appends CR/LF, writes
 * them to the port and logs them in the sent box. Incoming bytes arrive on the port's event thread
 * and are shown through the dispatcher. They may also trigger an automatic reply built by
 * TyrantSuiteCommandProcessor.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using Microsoft.Win32;
using TyrantSuite.Class;
using TyrantSuite.Tools;

namespace TyrantSuite.Tabs
{
    public partial class Serial_RS232 : UserControl
    {
        /// <summary>
        /// One generator serves every telegram ID; Next(1000000, 9999999) excludes the upper bound,
        /// so IDs run from 1000000 to 9999998.
        /// </summary>
        private readonly Random rand = new Random();

        /// <summary>
        /// Text and file telegram controls sit in the same spSend panel, but each kind is tracked
        /// in its own list.
        /// </summary>
        private List<TelegramSend> listTelegram;
        private List<TelegramFileSend> listTelegramFile;

        /// <summary>
        /// Null whenever no port is open; a fresh instance is built on each open and disposed on
        /// close or on a failed open.
        /// </summary>
        private SerialPort port;

        /// <summary>
        /// Writers for the received (left) and sent logs; both are used from the UI thread,
        /// including via the dispatcher in DataReceivedHandler.
        /// </summary>
        private readonly appendNewLineColour messageReceived;
        private readonly appendNewLineColour messageSent;

        /// <summary>
        /// Written only by updateConf and only as a complete set; an incomplete selection leaves
        /// the previous values in place.
        /// </summary>
        private int selectedBaud;
        private Parity selectedParity;
        private int selectedDataBits;
        private StopBits selectedStop;
        private string selectedPort = string.Empty;
        // Read from tbResponse when the port opens; the box is read-only while it is open.
        private int responseDelay;

        /// <summary>
        /// Keys are the Tag strings of the parity ComboBoxItems; a tag missing here makes the
        /// indexer in updateConf throw KeyNotFoundException.
        /// </summary>
        private readonly Dictionary<string, Parity> ParityValues = new()
        {
            { "None", Parity.None },
            { "Odd", Parity.Odd },
            { "Even", Parity.Even },
            { "Mark", Parity.Mark },
            { "Space", Parity.Space }
        };

        /// <summary>
        /// Two keys lead to OnePointFive, so either tag spelling in the stop-bit list resolves.
        /// </summary>
        private readonly Dictionary<string, StopBits> StopValues = new()
        {
            { "One", StopBits.One },
            { "One Point five", StopBits.OnePointFive },
            { "OnePointFive", StopBits.OnePointFive },
            { "Two", StopBits.Two }
        };

        public Serial_RS232()
        {
            // Must run first: every control referenced below is created here.
            InitializeComponent();

            messageReceived = new appendNewLineColour(this.rtbOutReceived);
            messageSent = new appendNewLineColour(this.rtbOutSent);

            // Text telegrams go in first because telegramSendInit clears spSend; run after the
            // file telegram, it would remove that control from the panel.
            telegramSendInit(3, spSend);
            telegramFileSendInit(1, spSend);

            // Handlers are attached after InitializeComponent, so selections made while loading do
            // not reach updateConf; the explicit call below covers them.
            cbPortsCom.SelectionChanged += PortConf_SelectionChanged;
            cbBauds.SelectionChanged += PortConf_SelectionChanged;
            cbDataBits.SelectionChanged += PortConf_SelectionChanged;
            cbStop.SelectionChanged += PortConf_SelectionChanged;
            cbParity.SelectionChanged += PortConf_SelectionChanged;
            cbHandshake.SelectionChanged += PortConf_SelectionChanged;

            tbTimeout.TextChanged += tbTimes_TextChanged;
            tbDelay.TextChanged += tbTimes_TextChanged;
            tbResponse.TextChanged += tbTimes_TextChanged;

            updateConf();

            btOpen.Loaded += btOpen_Loaded;
        }

        /// <summary>
        /// Replaces the list and empties the panel, so the panel ends up with exactly n new text
        /// telegrams, each wired to the shared send handler.
        /// </summary>
        private void telegramSendInit(int n, StackPanel sp)
        {
            listTelegram = new List<TelegramSend>();
            sp.Children.Clear();

            for (int i = 0; i < n; i++)
            {
                TelegramSend telegramSend = new TelegramSend($" ID : {rand.Next(1000000, 9999999)}");
                telegramSend.StringEvent += TelegramSend_StringEvent;

                listTelegram.Add(telegramSend);
                sp.Children.Add(telegramSend);
            }
        }

        /// <summary>
        /// Unlike telegramSendInit, it appends to the panel without clearing it.
        /// </summary>
        private void telegramFileSendInit(int n, StackPanel sp)
        {
            listTelegramFile = new List<TelegramFileSend>();

            for (int i = 0; i < n; i++)
            {
                TelegramFileSend telegramSend = new TelegramFileSend($" ID : {rand.Next(1000000, 9999999)}");
                telegramSend.StringEvent += TelegramSend_StringEvent;

                listTelegramFile.Add(telegramSend);
                sp.Children.Add(telegramSend);
            }
        }

        /// <summary>
        /// Send path for both telegram kinds. Empty input is ignored and a closed port is only
        /// reported. Otherwise the bytes gain CR/LF, are written synchronously and are logged as
        /// text, as optional hex and as an optional byte count. Any failure, including unparsable
        /// timeout or delay text, is logged in red instead of propagating.
        /// </summary>
        private void TelegramSend_StringEvent(byte[] s, UserControl userControl)
        {
            if (s == null || s.Length == 0)
                return;

            if (port == null || !port.IsOpen)
            {
                messageSent.setMessageCR(
                    "The configured port is not open",
                    new SolidColorBrush(System.Windows.Media.Colors.Red),
                    false);
                return;
            }

            try
            {
                byte[] payload = AddSpecialChars(s);

                // tbTimeout is read-only while the port is open, so this normally repeats the
                // value set at open.
                port.WriteTimeout = Convert.ToInt32(tbTimeout.Text);
                port.Write(payload, 0, payload.Length);

                messageSent.setMessageCR(
                    $"TX → {port.PortName}  |  {payload.Length} bytes",
                    new SolidColorBrush(System.Windows.Media.Colors.Green),
                    false);

                // Shown as UTF-8, so bytes that are not valid UTF-8 appear as replacement
                // characters; the hex line shows the exact bytes, e.g. "48-69-0D-0A".
                messageSent.setMessageCR(
                    Encoding.UTF8.GetString(payload),
                    new SolidColorBrush(System.Windows.Media.Colors.White),
                    false);

                if (cbToHex.IsChecked == true)
                {
                    messageSent.setMessageCR(
                        BitConverter.ToString(payload),
                        new SolidColorBrush(System.Windows.Media.Colors.White),
                        false);
                }

                if (cbViewSent.IsChecked == true)
                {
                    messageSent.setMessageCR(
                        $"{payload.Length} bytes",
                        new SolidColorBrush(System.Windows.Media.Colors.Blue),
                        false);
                }

                // Blocks the thread that raised StringEvent, so back-to-back sends are spaced by
                // at least tbDelay milliseconds.
                int delay = Convert.ToInt32(tbDelay.Text);

                if (delay > 0)
                    Thread.Sleep(delay);
            }
            catch (TimeoutException ex)
            {
                // Write raises TimeoutException when the bytes cannot be sent within WriteTimeout.
                messageSent.setMessageCR(
                    ex.Message,
                    new SolidColorBrush(System.Windows.Media.Colors.Red),
                    false);
            }
            catch (Exception ex)
            {
                messageSent.setMessageCR(
                    ex.Message,
                    new SolidColorBrush(System.Windows.Media.Colors.Red),
                    false);
            }
        }

        /// <summary>
        /// Returns a new array and leaves source untouched. Example: bytes 41 42 with both boxes
        /// checked give 41 42 0D 0A, with CR always before LF.
        /// </summary>
        private byte[] AddSpecialChars(byte[] source)
        {
            var result = source.ToList();

            if (cbSendCR.IsChecked == true)
                result.Add(13);

            if (cbSendLF.IsChecked == true)
                result.Add(10);

            return result.ToArray();
        }

        /// <summary>
        /// All-or-nothing: any missing selection or blank tag returns before a field is assigned.
        /// Baud and data bits are parsed from the item Content, so non-numeric content throws
        /// FormatException to the caller.
        /// </summary>
        private void updateConf()
        {
            if (cbPortsCom.SelectedItem == null)
                return;

            if (cbBauds.SelectedItem is not ComboBoxItem selectedBaudItem)
                return;

            if (cbDataBits.SelectedItem is not ComboBoxItem selectedDataBitsItem)
                return;

            if (cbParity.SelectedItem is not ComboBoxItem selectedParityItem)
                return;

            if (cbStop.SelectedItem is not ComboBoxItem selectedStopItem)
                return;

            // Port items are the plain strings added from GetPortNames, so ToString yields the
            // port name.
            string selectedPortText = cbPortsCom.SelectedItem.ToString() ?? string.Empty;
            string selectedParityTag = selectedParityItem.Tag?.ToString() ?? string.Empty;
            string selectedStopTag = selectedStopItem.Tag?.ToString() ?? string.Empty;

            if (string.IsNullOrWhiteSpace(selectedPortText))
                return;

            if (string.IsNullOrWhiteSpace(selectedParityTag))
                return;

            if (string.IsNullOrWhiteSpace(selectedStopTag))
                return;

            selectedPort = selectedPortText;
            selectedBaud = Convert.ToInt32(selectedBaudItem.Content);
            selectedDataBits = Convert.ToInt32(selectedDataBitsItem.Content);
            selectedParity = ParityValues[selectedParityTag];
            selectedStop = StopValues[selectedStopTag];
        }

        /// <summary>
        /// Passing false locks the settings; the default true unlocks them. Text boxes become
        /// read-only rather than disabled, which also stops tbTimes_TextChanged from firing while
        /// the port is open.
        /// </summary>
        private void disableControls(bool enabled = true)
        {
            cbPortsCom.IsEnabled = enabled;
            cbBauds.IsEnabled = enabled;
            cbDataBits.IsEnabled = enabled;
            cbStop.IsEnabled = enabled;
            cbParity.IsEnabled = enabled;
            cbHandshake.IsEnabled = enabled;
            cbMode.IsEnabled = enabled;

            tbTimeout.IsReadOnly = !enabled;
            tbDelay.IsReadOnly = !enabled;
            tbResponse.IsReadOnly = !enabled;
        }

        /// <summary>
        /// Accepts one to five ASCII digits, "0" through "99999". Empty text, signs and spaces
        /// fail, and a value that passes always fits an Int32.
        /// </summary>
        private bool IsValidNumber(string input)
        {
            Regex regex = new Regex("^[0-9]{1,5}$");
            return regex.IsMatch(input);
        }

        /// <summary>
        /// Saves both logs as plain text, received first. WriteAllText overwrites an existing file,
        /// and its exceptions are not caught here.
        /// </summary>
        private void btSaveLog_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog dlg = new SaveFileDialog
            {
                Filter = "Text file (*.txt)|*.txt",
                FileName = tbFileName.Text
            };

            if (dlg.ShowDialog() == true)
            {
                string receivedText = new TextRange(
                    rtbOutReceived.Document.ContentStart,
                    rtbOutReceived.Document.ContentEnd).Text;

                string sentText = new TextRange(
                    rtbOutSent.Document.ContentStart,
                    rtbOutSent.Document.ContentEnd).Text;

                StringBuilder logContent = new StringBuilder();
                logContent.AppendLine("----- RECEIVED -----");
                logContent.AppendLine(receivedText);
                logContent.AppendLine("----- SENT -----");
                logContent.AppendLine(sentText);

                System.IO.File.WriteAllText(dlg.FileName, logContent.ToString());
            }
        }

        private void btClear_Click(object sender, RoutedEventArgs e)
        {
            messageReceived.Clear();
            messageSent.Clear();
        }

        /// <summary>
        /// Fills the port list and selects the first name in the order the system reports. The
        /// group header shows the count.
        /// </summary>
        private void cbPortsCom_Initialized(object sender, EventArgs e)
        {
            ComboBox combo = (ComboBox)sender;
            string[] ports = SerialPort.GetPortNames();

            combo.Items.Clear();

            foreach (string portName in ports)
            {
                combo.Items.Add(portName);
            }

            if (combo.Items.Count > 0)
            {
                combo.SelectedIndex = 0;
                gbPort.Header = $"Port COM  ({combo.Items.Count} ports)";
            }
            else
            {
                gbPort.Header = "Port COM  (0 ports)";
            }
        }

        private void btRefreshPorts_Click(object sender, RoutedEventArgs e)
        {
            RefreshPorts();
        }

        /// <summary>
        /// Keeps the current port selected if it still exists, otherwise picks the first one.
        /// Clearing the items raises SelectionChanged with no selection, and updateConf simply
        /// returns in that case.
        /// </summary>
        private void RefreshPorts()
        {
            string currentPort = cbPortsCom.SelectedItem?.ToString() ?? string.Empty;

            cbPortsCom.Items.Clear();

            foreach (string portName in SerialPort.GetPortNames())
            {
                cbPortsCom.Items.Add(portName);
            }

            if (cbPortsCom.Items.Count > 0)
            {
                if (!string.IsNullOrWhiteSpace(currentPort) && cbPortsCom.Items.Contains(currentPort))
                    cbPortsCom.SelectedItem = currentPort;
                else
                    cbPortsCom.SelectedIndex = 0;

                // Refreshing while a port is open changes only selectedPort; the open port keeps
                // its own name, which ClosePort reports.
                gbPort.Header = $"Port COM  ({cbPortsCom.Items.Count} ports)";
                btOpen.IsEnabled = true;
            }
            else
            {
                gbPort.Header = "Port COM  (0 ports)";
                btOpen.IsEnabled = false;
            }

            // Brings the selected* fields in line with the final selection after the list was
            // rebuilt.
            updateConf();
        }

        private void btHelp_Click(object sender, RoutedEventArgs e)
        {
            // If any of the three expanders is collapsed, all are expanded; only when all are
            // already open does a click collapse them.
            if (epHelp.IsExpanded == false || epColors.IsExpanded == false || epConf.IsExpanded == false)
            {
                epHelp.IsExpanded = true;
                epColors.IsExpanded = true;
                epConf.IsExpanded = true;
            }
            else
            {
                epHelp.IsExpanded = false;
                epColors.IsExpanded = false;
                epConf.IsExpanded = false;
            }
        }

        private void lvWiring_Initialized(object sender, EventArgs e)
        {
            ListView list = (ListView)sender;

            // Fixed wiring table: pin 2 joins pin 3 and pin 3 joins pin 2 between the two
            // connectors, while 5 joins 5 for ground.
            List<pin> items = new List<pin>
            {
                new pin { con1 = 2, con2 = 3, function = "Rx ◄ Tx" },
                new pin { con1 = 3, con2 = 2, function = "Tx ► Rx" },
                new pin { con1 = 5, con2 = 5, function = "Signal Ground" }
            };

            list.ItemsSource = items;
        }

        /// <summary>
        /// Same wiring as telegramSendInit but without clearing the panel; the view scrolls so the
        /// new control can be seen.
        /// </summary>
        private void btAddTelegram_Click(object sender, RoutedEventArgs e)
        {
            TelegramSend telegramSend = new TelegramSend($" ID : {rand.Next(1000000, 9999999)}");
            telegramSend.StringEvent += TelegramSend_StringEvent;

            listTelegram.Add(telegramSend);
            spSend.Children.Add(telegramSend);

            svTelegram.ScrollToEnd();
        }

        private void btAddFileTelegram_Click(object sender, RoutedEventArgs e)
        {
            TelegramFileSend telegramSend = new TelegramFileSend($" ID : {rand.Next(1000000, 9999999)}");
            telegramSend.StringEvent += TelegramSend_StringEvent;

            listTelegramFile.Add(telegramSend);
            spSend.Children.Add(telegramSend);

            svTelegram.ScrollToEnd();
        }

        private void PortConf_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            updateConf();
        }

        /// <summary>
        /// Toggles the port. Clicking while open closes it and unlocks the settings. Otherwise the
        /// port is built from freshly read settings and handshake, timeouts and responseDelay are
        /// taken from the boxes. DataReceived is subscribed before Open, so data arriving right
        /// after opening is handled. Any exception (bad name, port in use, unparsable text) is
        /// logged, and the half-built port is disposed and nulled so the next click starts clean.
        /// </summary>
        private void btOpen_Click(object sender, RoutedEventArgs e)
        {
            Button btn = (Button)sender;

            if (port != null && port.IsOpen)
            {
                // The button and controls are reset even if ClosePort only logged an error.
                ClosePort();
                btn.Content = "Open";
                disableControls(true);
                return;
            }

            try
            {
                updateConf();

                port = new SerialPort(
                    selectedPort,
                    selectedBaud,
                    selectedParity,
                    selectedDataBits,
                    selectedStop);

                port.Handshake = GetSelectedHandshake();
                port.ReadTimeout = Convert.ToInt32(tbTimeout.Text);
                port.WriteTimeout = Convert.ToInt32(tbTimeout.Text);
                responseDelay = Convert.ToInt32(tbResponse.Text);
                // This also takes the ReadTimeout above into account, though DataReceivedHandler
                // only reads bytes already buffered.
                port.DataReceived += DataReceivedHandler;

                messageReceived.setMessageCR(
                    "Attempting to connect to RS232 port with the following configuration",
                    new SolidColorBrush(System.Windows.Media.Colors.Yellow),
                    false);

                messageReceived.setMessageCR(
                    $"Port : {selectedPort}, Baud : {selectedBaud}, Parity : {selectedParity}, DataBits : {selectedDataBits}, StopBits : {selectedStop}, Handshake : {port.Handshake}",
                    new SolidColorBrush(System.Windows.Media.Colors.Yellow),
                    false);

                port.Open();

                if (port.IsOpen)
                {
                    messageReceived.setMessageCR(
                        $"Port {selectedPort} opened  |  {selectedBaud} baud  |  {selectedDataBits}N{selectedStop}  |  Parity: {selectedParity}  |  Handshake: {port.Handshake}",
                        new SolidColorBrush(System.Windows.Media.Colors.Green),
                        false);

                    messageReceived.setMessageCR(
                        $"Ready to receive data on {selectedPort}",
                        new SolidColorBrush(System.Windows.Media.Colors.Green),
                        false);

                    btn.Content = "Close";
                    disableControls(false);
                }
                else
                {
                    messageReceived.setMessageCR(
                        "NOT Connected!",
                        new SolidColorBrush(System.Windows.Media.Colors.Red),
                        false);
                }
            }
            catch (Exception ex)
            {
                messageReceived.setMessageCR(
                    ex.Message,
                    new SolidColorBrush(System.Windows.Media.Colors.Red),
                    false);

                if (port != null)
                {
                    port.Dispose();
                    port = null;
                }
            }
        }

        /// <summary>
        /// The handler is detached before Close, so the port raises no new DataReceived calls into
        /// this control afterwards. The name is captured first because the object is disposed
        /// before the message is written. If Close or Dispose throws, port stays assigned and the
        /// error is logged.
        /// </summary>
        private void ClosePort()
        {
            try
            {
                if (port == null)
                    return;

                string currentPortName = port.PortName;

                port.DataReceived -= DataReceivedHandler;

                if (port.IsOpen)
                    port.Close();

                port.Dispose();
                port = null;

                messageReceived.setMessageCR(
                    $"Port {currentPortName} closed",
                    new SolidColorBrush(System.Windows.Media.Colors.Green),
                    false);
            }
            catch (Exception ex)
            {
                messageReceived.setMessageCR(
                    ex.Message,
                    new SolidColorBrush(System.Windows.Media.Colors.Red),
                    false);
            }
        }

        private void btOpen_Loaded(object sender, RoutedEventArgs e)
        {
            // Open starts disabled when no port was found during initialization.
            btOpen.IsEnabled = cbPortsCom.Items.Count > 0;
        }

        /// <summary>
        /// Matches the exact Content text: "RTS / CTS" gives RequestToSend and "XON / XOFF" gives
        /// XOnXOff. Any other text, or no selection, falls back to None.
        /// </summary>
        private Handshake GetSelectedHandshake()
        {
            var selectedItem = cbHandshake.SelectedItem as ComboBoxItem;

            if (selectedItem == null)
                return Handshake.None;

            string value = selectedItem.Content?.ToString() ?? string.Empty;

            if (value == "RTS / CTS")
                return Handshake.RequestToSend;

            if (value == "XON / XOFF")
                return Handshake.XOnXOff;

            return Handshake.None;
        }

        /// <summary>
        /// The red background marks an invalid value, and Open stays disabled while any box shows
        /// it. The port refuses a write timeout of 0, so 0 is invalid in the timeout box.
        /// </summary>
        private void tbTimes_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox tb = (TextBox)sender;
            // Checked against tbTimeout whichever box changed, so editing the delay box cannot
            // re-enable Open while the timeout is 0 or invalid.
            bool timeoutValid = IsValidNumber(tbTimeout.Text) && Convert.ToInt32(tbTimeout.Text) > 0;

            // Examples: "0" in tbTimeout is red, "0" in tbDelay is fine, and "123456" in any box
            // fails the five-digit rule. Only the sender's colour changes.
            if (!IsValidNumber(tb.Text) || (tb == tbTimeout && !timeoutValid))
            {
                tb.Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 239, 122, 122));
                btOpen.IsEnabled = false;
            }
            else
            {
                tb.ClearValue(TextBox.BackgroundProperty);
                // Open is re-enabled only when ports exist and all three boxes hold valid values.
                btOpen.IsEnabled = cbPortsCom.Items.Count > 0 && timeoutValid &&
                    IsValidNumber(tbDelay.Text) && IsValidNumber(tbResponse.Text);
            }
        }

        /// <summary>
        /// Runs on the SerialPort's event thread, not the UI thread. Each call takes only the bytes
        /// buffered at that moment, so one message may arrive over several calls. Each chunk is
        /// displayed and passed to TryBuildAutoResponse on its own.
        /// </summary>
        private void DataReceivedHandler(object sender, SerialDataReceivedEventArgs e)
        {
            // Uses sender rather than the port field, which ClosePort may set to null on the UI
            // thread meanwhile.
            SerialPort serialPort = (SerialPort)sender;

            try
            {
                int nBytes = serialPort.BytesToRead;

                if (nBytes <= 0)
                    return;

                // Every event gets its own array, so each queued display lambda shows the bytes of
                // its own event.
                byte[] data = new byte[nBytes];
                serialPort.Read(data, 0, data.Length);

                string receivedMessage = Encoding.UTF8.GetString(data);

                // BeginInvoke does not wait for the UI thread, so a Close on the UI thread while
                // data arrives cannot leave the two threads waiting on each other.
                Application.Current.Dispatcher.BeginInvoke(() =>
                {
                    messageReceived.setMessageCR(
                        $"RX ← {serialPort.PortName}  |  {data.Length} bytes",
                        new SolidColorBrush(System.Windows.Media.Colors.Green),
                        false);

                    messageReceived.setMessageCR(
                        receivedMessage,
                        new SolidColorBrush(System.Windows.Media.Colors.Pink),
                        false);

                    if (cbToHex.IsChecked == true)
                    {
                        messageReceived.setMessageCR(
                            BitConverter.ToString(data),
                            new SolidColorBrush(System.Windows.Media.Colors.Pink),
                            false);
                    }

                    if (cbViewReceived.IsChecked == true)
                    {
                        messageReceived.setMessageCR(
                            $"{data.Length} bytes",
                            new SolidColorBrush(System.Windows.Media.Colors.Blue),
                            false);
                    }
                });

                // The response delay holds this receiving thread, not the window. The auto
                // response is written only after it has elapsed.
                if (responseDelay > 0)
                    Thread.Sleep(responseDelay);

                if (TyrantSuiteCommandProcessor.TryBuildAutoResponse(data, out byte[] responseBytes))
                {
                    // Written from this receiving thread with the port's WriteTimeout; a timeout
                    // ends up in the catch below.
                    serialPort.Write(responseBytes, 0, responseBytes.Length);

                    string responseMessage = Encoding.UTF8.GetString(responseBytes);

                    Application.Current.Dispatcher.BeginInvoke(() =>
                    {
                        messageSent.setMessageCR(
                            $"TX → {serialPort.PortName}  |  Auto response  |  {responseBytes.Length} bytes",
                            new SolidColorBrush(System.Windows.Media.Colors.Green),
                            false);

                        messageSent.setMessageCR(
                            responseMessage,
                            new SolidColorBrush(System.Windows.Media.Colors.White),
                            false);

                        if (cbToHex.IsChecked == true)
                        {
                            messageSent.setMessageCR(
                                BitConverter.ToString(responseBytes),
                                new SolidColorBrush(System.Windows.Media.Colors.White),
                                false);
                        }

                        if (cbViewSent.IsChecked == true)
                        {
                            messageSent.setMessageCR(
                                $"{responseBytes.Length} bytes",
                                new SolidColorBrush(System.Windows.Media.Colors.Blue),
                                false);
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                // Errors go to the command processor as well as to the received log; the log entry
                // is queued through the dispatcher because this is not the UI thread.
                TyrantSuiteCommandProcessor.RegisterError(ex.Message);

                Application.Current.Dispatcher.BeginInvoke(() =>
                {
                    messageReceived.setMessageCR(
                        ex.Message,
                        new SolidColorBrush(System.Windows.Media.Colors.Red),
                        false);
                });
            }
        }
    }
}
