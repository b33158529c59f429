/*
 * A WPF tab that sends UDP datagrams typed into telegram panels and listens on a local port for
 * incoming ones, logging both directions into two coloured text logs. Each telegram panel raises
 * StringEvent with its bytes, and TelegramSend_StringEvent checks the remote IP and port, adds the
 * optional CR/LF and sends through a short-lived socket. btListen_Click toggles a bound UdpClient
 * and starts ReceiveUdpAsync, which logs each datagram and then answers it with an auto response,
 * an echo or nothing. The udpClient field is non-null only while listening, and both the toggle
 * and the receive loop rely on that.
 */
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using TyrantSuite.Class;
using TyrantSuite.Tools;

namespace TyrantSuite.Tabs
{
    /// <summary>
    /// Interaction logic for UDPClient.xaml
    /// </summary>
    public partial class UDPClient : UserControl
    {
        /// <summary>
        /// The telegram controls in the order they were created; each one has
        /// TelegramSend_StringEvent attached as its StringEvent handler.
        /// </summary>
        private List<TelegramSend> listTelegram = new List<TelegramSend>();
        private List<TelegramFileSend> listTelegramFile = new List<TelegramFileSend>();
        /// <summary>
        /// Shared generator for the panel IDs. Next(1000000, 9999999) excludes its upper bound, so
        /// IDs run from 1000000 to 9999998 and two panels can receive the same ID.
        /// </summary>
        private Random rand = new Random();
        /// <summary>
        /// Non-null exactly while the listener is running; btListen_Click uses that to decide
        /// between starting and stopping.
        /// </summary>
        private UdpClient? udpClient;
        private CancellationTokenSource? cancellationTokenSource;
        private Task? receiveTask;
        private appendNewLineColour messageSent;
        private appendNewLineColour messageReceived;
        /// <summary>
        /// These copies are refreshed from the text boxes each time they are used, so they only
        /// hold the last value read.
        /// </summary>
        private string remoteIp = string.Empty;
        private string remotePort = string.Empty;
        private string localPort = string.Empty;

        public UDPClient()
        {
            // Must run first, because the log writers and telegram panels below use rtbOutSent,
            // rtbOutReceived and spSend, which it creates.
            InitializeComponent();
            messageSent = new appendNewLineColour(rtbOutSent);
            messageReceived = new appendNewLineColour(rtbOutReceived);
            // Order matters: telegramSendInit clears spSend and telegramFileSendInit does not, so
            // this order gives three text panels followed by one file panel.
            telegramSendInit(3, spSend);
            telegramFileSendInit(1, spSend);
        }

        /// <summary>
        /// Replaces the text telegram list with n new panels and empties the StackPanel first, so
        /// calling it again also removes any file panels already in it.
        /// </summary>
        private void telegramSendInit(int n, StackPanel sp)
        {
            listTelegram = new List<TelegramSend>();
            sp.Children.Clear();
            for (int i = 0; i < n; i++)
            {
                listTelegram.Add(new TelegramSend($" ID : {rand.Next(1000000, 9999999)}"));
            }

            foreach (TelegramSend item in listTelegram)
            {
                item.StringEvent += TelegramSend_StringEvent;
                sp.Children.Add(item);
            }
        }

        /// <summary>
        /// Appends n file panels after whatever spSend already holds; unlike telegramSendInit it
        /// does not clear the panel.
        /// </summary>
        private void telegramFileSendInit(int n, StackPanel sp)
        {
            listTelegramFile = new List<TelegramFileSend>();
            for (int i = 0; i < n; i++)
            {
                listTelegramFile.Add(new TelegramFileSend($" ID : {rand.Next(1000000, 9999999)}"));
            }

            foreach (TelegramFileSend item in listTelegramFile)
            {
                item.StringEvent += TelegramSend_StringEvent;
                sp.Children.Add(item);
            }
        }

        /// <summary>
        /// Shared handler for both panel types; the userControl argument is not used, so every
        /// panel sends to the same remote endpoint from the text boxes.
        /// </summary>
        private void TelegramSend_StringEvent(byte[] data, UserControl userControl)
        {
            // Checks run in a fixed order: empty data, then the IP, then the port. The first
            // failure logs a red line and returns without sending.
            if (data == null || data.Length == 0)
            {
                messageSent.setMessageCR(
                    "There is no data to send",
                    new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Red),
                    false
                );
                return;
            }

            remoteIp = tbRemoteIP.Text;
            remotePort = tbRemotePort.Text;

            // IPAddress.TryParse accepts literal IPv4 or IPv6 addresses only, so a host name is
            // rejected here even though the ping button accepts one.
            if (!IPAddress.TryParse(remoteIp, out IPAddress? targetAddress))
            {
                messageSent.setMessageCR(
                    "Invalid remote IP address",
                    new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Red),
                    false
                );
                return;
            }

            // Port 0 and values above 65535 fail IsValidPort, and text that is not a number fails
            // TryParse, so both give the same message.
            if (!int.TryParse(remotePort, out int targetPort) || !IsValidPort(targetPort))
            {
                messageSent.setMessageCR(
                    "Invalid remote port",
                    new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Red),
                    false
                );
                return;
            }

            // CR and LF are added after the empty-data check, so a panel with no data never sends
            // just the line endings.
            byte[] dataToSend = AddSpecialChars(data);

            try
            {
                using UdpClient txClient = new UdpClient();
                txClient.Send(
                    dataToSend,
                    dataToSend.Length,
                    new IPEndPoint(targetAddress, targetPort));

                messageSent.setMessageCR(
                    $"TX → {remoteIp}:{targetPort}  |  UDP datagram  |  {dataToSend.Length} bytes",
                    new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Green),
                    false
                );

                // The bytes are logged as UTF-8 text; bytes that are not valid UTF-8 appear as
                // replacement characters, so the hex line is the exact record.
                messageSent.setMessageCR(
                    System.Text.Encoding.UTF8.GetString(dataToSend),
                    new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.White),
                    false
                );

                if (cbToHex.IsChecked == true)
                {
                    // BitConverter.ToString writes each byte as two hex digits joined by dashes,
                    // e.g. bytes 0x41 0x0D 0x0A become "41-0D-0A".
                    messageSent.setMessageCR(
                        BitConverter.ToString(dataToSend),
                        new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.White),
                        false
                    );
                }

                if (cbViewSent.IsChecked == true)
                {
                    messageSent.setMessageCR(
                        $"{dataToSend.Length} bytes",
                        new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Blue),
                        false
                    );
                }
            }
            catch (Exception ex)
            {
                messageSent.setMessageCR(
                    ex.Message,
                    new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Red),
                    false
                );
            }
        }

        /// <summary>
        /// Copies the payload and appends CR (13) and then LF (10) if their checkboxes are ticked.
        /// For example, "A" with both ticked becomes 0x41 0x0D 0x0A, three bytes, and with only LF
        /// ticked becomes 0x41 0x0A.
        /// </summary>
        private byte[] AddSpecialChars(byte[] data)
        {
            List<byte> dataList = data.ToList();

            if (cbCR.IsChecked == true)
                dataList.Add(13);

            if (cbLF.IsChecked == true)
                dataList.Add(10);

            return dataList.ToArray();
        }

        /// <summary>
        /// Runs until the socket is closed or a fatal error occurs. Each datagram is logged first
        /// and then gets at most one reply: the auto response if one applies, otherwise an echo
        /// when that box is ticked.
        /// </summary>
        private async Task ReceiveUdpAsync(CancellationToken cancellationToken)
        {
            // Captured once, so setting the field to null when stopping does not affect a loop in
            // progress; closing this same instance is what ends it.
            UdpClient? currentClient = this.udpClient;
            if (currentClient == null)
                return;

            // The token is checked only between datagrams, because ReceiveAsync is not given it; a
            // stop while waiting ends the loop through the disposal exception instead.
            while (!cancellationToken.IsCancellationRequested)
            {
                try
                {
                    UdpReceiveResult result = await currentClient.ReceiveAsync();
                    byte[] data = result.Buffer;
                    string receivedMessage = System.Text.Encoding.UTF8.GetString(data);

                    // The controls and log boxes belong to the UI thread, so every log write and
                    // checkbox read goes through the dispatcher.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        messageReceived.setMessageCR(
                            $"RX ← {result.RemoteEndPoint}  |  UDP datagram  |  {data.Length} bytes",
                            new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Green),
                            false
                        );

                        messageReceived.setMessageCR(
                            receivedMessage,
                            new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Pink),
                            false
                        );

                        if (cbToHex.IsChecked == true)
                        {
                            messageReceived.setMessageCR(
                                BitConverter.ToString(data),
                                new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Pink),
                                false
                            );
                        }

                        if (cbViewReceived.IsChecked == true)
                        {
                            messageReceived.setMessageCR(
                                $"{data.Length} bytes",
                                new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Blue),
                                false
                            );
                        }
                    });

                    // A datagram that gets an auto response is answered to its sender's endpoint
                    // from the listening socket, and continue skips the echo so it is never
                    // answered twice.
                    if (TyrantSuiteCommandProcessor.TryBuildAutoResponse(data, out byte[] responseBytes))
                    {
                        currentClient.Send(responseBytes, responseBytes.Length, result.RemoteEndPoint);
                        string responseMessage = System.Text.Encoding.UTF8.GetString(responseBytes);

                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            messageSent.setMessageCR(
                                $"TX → {result.RemoteEndPoint}  |  Auto response  |  {responseBytes.Length} bytes",
                                new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Green),
                                false
                            );

                            messageSent.setMessageCR(
                                responseMessage,
                                new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.White),
                                false
                            );

                            if (cbToHex.IsChecked == true)
                            {
                                messageSent.setMessageCR(
                                    BitConverter.ToString(responseBytes),
                                    new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.White),
                                    false
                                );
                            }

                            if (cbViewSent.IsChecked == true)
                            {
                                messageSent.setMessageCR(
                                    $"{responseBytes.Length} bytes",
                                    new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Blue),
                                    false
                                );
                            }
                        });
                        continue;
                    }

                    // cbEcho is read on the UI thread; Invoke blocks until the lambda has run, so
                    // the flag is set before the test below.
                    bool echoEnabled = false;
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        echoEnabled = cbEcho.IsChecked == true;
                    });

                    if (echoEnabled)
                    {
                        // The echo returns the received bytes unchanged, with no CR or LF added,
                        // to the sender's endpoint.
                        currentClient.Send(data, data.Length, result.RemoteEndPoint);

                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            messageSent.setMessageCR(
                                $"TX → {result.RemoteEndPoint}  |  Echo  |  {data.Length} bytes",
                                new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Green),
                                false
                            );

                            messageSent.setMessageCR(
                                receivedMessage,
                                new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.White),
                                false
                            );

                            if (cbToHex.IsChecked == true)
                            {
                                messageSent.setMessageCR(
                                    BitConverter.ToString(data),
                                    new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.White),
                                    false
                                );
                            }

                            if (cbViewSent.IsChecked == true)
                            {
                                messageSent.setMessageCR(
                                    $"{data.Length} bytes",
                                    new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Blue),
                                    false
                                );
                            }
                        });
                    }
                }
                catch (ObjectDisposedException)
                {
                    break;
                }
                catch (SocketException ex) when (ex.SocketErrorCode == SocketError.ConnectionReset)
                {
                    // A reply sent to a closed port comes back as a reset on the next receive.
                    // The listener itself is fine, so it goes on receiving.
                    continue;
                }
                catch (SocketException)
                {
                    break;
                }
                catch (Exception ex)
                {
                    // Unexpected errors are handed to the command processor and shown in red, then
                    // the loop stops.
                    TyrantSuiteCommandProcessor.RegisterError(ex.Message);
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        messageReceived.setMessageCR(
                            ex.Message,
                            new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Red),
                            false
                        );
                    });
                    break;
                }
            }
        }

        /// <summary>
        /// Toggles listening. The button is disabled while this runs and re-enabled in finally on
        /// every path, including the early returns.
        /// </summary>
        private void btListen_Click(object sender, RoutedEventArgs e)
        {
            Button button = (Button)sender;
            button.IsEnabled = false;

            try
            {
                if (udpClient != null)
                {
                    // Cancel first, then close: closing makes the pending receive throw, and the
                    // loop leaves through its ObjectDisposedException or SocketException handler.
                    cancellationTokenSource?.Cancel();
                    udpClient.Close();
                    udpClient.Dispose();
                    udpClient = null;
                    button.Content = "Listen";
                    disableControls(true);

                    messageReceived.setMessageCR(
                        "UDP listener stopped",
                        new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Green),
                        false
                    );
                    return;
                }

                localPort = tbLocalPort.Text;
                // On an invalid port nothing has been created yet, so it returns with udpClient
                // still null and the button still reading "Listen".
                if (!int.TryParse(localPort, out int listenPort) || !IsValidPort(listenPort))
                {
                    messageReceived.setMessageCR(
                        "Invalid local port",
                        new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Red),
                        false
                    );
                    return;
                }

                // Binding fails here, for example when the port is already in use; the catch then
                // logs the message and restores the stopped state.
                udpClient = new UdpClient(listenPort);
                cancellationTokenSource = new CancellationTokenSource();
                // Not awaited: the loop starts on the UI thread, runs until its first await and
                // then continues in the background while this handler returns.
                receiveTask = ReceiveUdpAsync(cancellationTokenSource.Token);

                button.Content = "Close";
                // Passing false makes the local port box read-only, so the port cannot be changed
                // while it is bound.
                disableControls(false);

                messageReceived.setMessageCR(
                    $"UDP listener active on port {listenPort}  |  Waiting for datagrams",
                    new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Green),
                    false
                );
            }
            catch (Exception ex)
            {
                messageReceived.setMessageCR(
                    ex.Message,
                    new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Red),
                    false
                );
                // The null-conditional calls cover both cases: the bind failed before udpClient
                // was assigned, or a later step threw after it was.
                udpClient?.Close();
                udpClient?.Dispose();
                udpClient = null;
                button.Content = "Listen";
                disableControls(true);
            }
            finally
            {
                button.IsEnabled = true;
            }
        }

        /// <summary>
        /// Pings whatever is in the remote IP box and reports the result in the received log, not
        /// the sent log.
        /// </summary>
        private void btPing_Click(object sender, RoutedEventArgs e)
        {
            remoteIp = tbRemoteIP.Text;
            // The pattern match unwraps the nullable result, so a reply time of 0 ms still counts
            // as success and only null counts as no response.
            if (PingIpAddress(remoteIp) is long result)
            {
                messageReceived.setMessageCR(
                    $"The ping to IP address {remoteIp} was successful in {result} ms",
                    new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Green),
                    false
                );
            }
            else
            {
                messageReceived.setMessageCR(
                    "The ping to IP address " + remoteIp + " did not receive a response",
                    new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Red),
                    false
                );
            }
        }

        /// <summary>
        /// Returns the round-trip time in milliseconds, or null on any non-success status or any
        /// exception, such as an unresolvable name or an empty string. The string can be a host
        /// name as well as an address.
        /// </summary>
        public long? PingIpAddress(string ipAddress)
        {
            try
            {
                using Ping ping = new Ping();
                PingOptions pingOptions = new PingOptions();
                // Waits up to 1000 ms for one reply and sends a 32-byte all-zero payload.
                int timeout = 1000;
                byte[] buffer = new byte[32];
                PingReply pingReply = ping.Send(ipAddress, timeout, buffer, pingOptions);
                return pingReply.Status == IPStatus.Success ? pingReply.RoundtripTime : null;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Valid UDP ports for this tab are 1 to 65535 inclusive; 0 is rejected.
        /// </summary>
        private bool IsValidPort(int port)
        {
            return port >= 1 && port <= 65535;
        }

        /// <summary>
        /// True means editable (not read-only) and false means locked. The local port box is the
        /// only control it changes.
        /// </summary>
        private void disableControls(bool state = true)
        {
            tbLocalPort.IsReadOnly = !state;
        }

        private void btClear_Click(object sender, RoutedEventArgs e)
        {
            messageSent.Clear();
            messageReceived.Clear();
        }

        /// <summary>
        /// Saves one text file with the received log first and the sent log second, each under its
        /// own header line. Only the plain text is written; the colours are lost.
        /// </summary>
        private void btSaveLog_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog save = new SaveFileDialog
            {
                Filter = "Text file (*.txt)|*.txt"
            };
            if (save.ShowDialog() == true)
            {
                string receivedText = new System.Windows.Documents.TextRange(
                    rtbOutReceived.Document.ContentStart,
                    rtbOutReceived.Document.ContentEnd).Text;
                string sentText = new System.Windows.Documents.TextRange(
                    rtbOutSent.Document.ContentStart,
                    rtbOutSent.Document.ContentEnd).Text;
                string content = $"--- RECEIVED DATA ---{Environment.NewLine}{receivedText}{Environment.NewLine}--- SENT DATA ---{Environment.NewLine}{sentText}";
                System.IO.File.WriteAllText(save.FileName, content);
            }
        }

        private void btHelp_Click(object sender, RoutedEventArgs e)
        {
            // The non-short-circuit | tests all three expanders. If any one is collapsed, all
            // three are opened; otherwise all three are open and get collapsed.
            if (epHelp.IsExpanded == false | epColors.IsExpanded == false | epConf.IsExpanded == false)
            {
                epHelp.IsExpanded = true;
                epColors.IsExpanded = true;
                epConf.IsExpanded = true;
            }
            else
            {
                if (epHelp.IsExpanded == true)
                {
                    epHelp.IsExpanded = false;
                    epColors.IsExpanded = false;
                    epConf.IsExpanded = false;
                }
            }
        }

        /// <summary>
        /// Fills the wiring list once, when the ListView is initialised. It has eight rows and each
        /// row uses the same pin number at both ends.
        /// </summary>
        private void lvWiring_Initialized(object sender, EventArgs e)
        {
            ListView lv = (ListView)sender;
            List<pin> pinList = new List<pin>();
            pinList.Add(new pin { con1 = 1, con2 = 1, colour = "White/Green", function = "Tx+" });
            pinList.Add(new pin { con1 = 2, con2 = 2, colour = "Green", function = "Tx-" });
            pinList.Add(new pin { con1 = 3, con2 = 3, colour = "White/Orange", function = "Rx+" });
            pinList.Add(new pin { con1 = 4, con2 = 4, colour = "Blue", function = "BDD-" });
            pinList.Add(new pin { con1 = 5, con2 = 5, colour = "White/Blue", function = "BDD+" });
            pinList.Add(new pin { con1 = 6, con2 = 6, colour = "Orange", function = "Rx-" });
            pinList.Add(new pin { con1 = 7, con2 = 7, colour = "White/Brown", function = "BDD+" });
            pinList.Add(new pin { con1 = 8, con2 = 8, colour = "Brown", function = "BDD-" });
            lv.ItemsSource = pinList;
        }

        /// <summary>
        /// Adds one text panel at the end of spSend, after any file panels, with the same send
        /// handler, then scrolls so the new panel is visible.
        /// </summary>
        private void btAddTelegram_Click(object sender, RoutedEventArgs e)
        {
            TelegramSend telegram = new TelegramSend($" ID : {rand.Next(1000000, 9999999)}");
            telegram.StringEvent += TelegramSend_StringEvent;
            listTelegram.Add(telegram);
            spSend.Children.Add(telegram);
            svTelegram.ScrollToEnd();
        }

        /// <summary>
        /// Same as the text-panel button but with a file panel, which goes into the same StackPanel
        /// and shares the send handler.
        /// </summary>
        private void btAddFileTelegram_Click(object sender, RoutedEventArgs e)
        {
            TelegramFileSend telegram = new TelegramFileSend($" ID : {rand.Next(1000000, 9999999)}");
            telegram.StringEvent += TelegramSend_StringEvent;
            listTelegramFile.Add(telegram);
            spSend.Children.Add(telegram);
            svTelegram.ScrollToEnd();
        }
    }
}
