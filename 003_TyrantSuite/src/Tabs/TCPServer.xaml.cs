/*
 * Runs a TCP listener on a chosen local IPv4 address and port, logs all traffic into three
 * coloured text logs, and sends telegram payloads to every connected client. The connect button
 * starts the listener on the UI thread, then a background ServerThread accepts clients, records
 * each in connectedClients under clientsLock and in the clientData view, and starts one
 * HandleClient thread per client. HandleClient reads incoming chunks, logs them through the
 * dispatcher, and answers with an auto response or, when that yields nothing, an optional echo.
 * Sends from the telegram controls go through TelegramSend_StringEvent, which writes to a snapshot
 * of the client list. Stopping sets server to null before closing the clients, so the accept loop
 * stops listing new ones.
 */
#region Usings

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Win32;
using TyrantSuite.Class;
using TyrantSuite.Tools;

#endregion

namespace TyrantSuite.Tabs
{
    public partial class TCPServer : UserControl
    {
        #region Private fields

        /// <summary>
        /// Telegram controls created by the init methods and the add buttons; each one is
        /// subscribed to TelegramSend_StringEvent.
        /// </summary>
        private List<TelegramSend> listTelegram = new();
        private List<TelegramFileSend> listTelegramFile = new();
        /// <summary>
        /// Background thread running the accept loop; a new one replaces it each time listening
        /// starts.
        /// </summary>
        private Thread? serverThread;
        /// <summary>
        /// Source of the IDs shown on telegram controls; Next(1000000, 9999999) excludes the upper
        /// bound, so IDs range from 1000000 to 9999998.
        /// </summary>
        private Random rand = new Random();
        /// <summary>
        /// Loggers for the sent, received and server-info boxes; they are created in the
        /// constructor, and every later use with ! relies on that order.
        /// </summary>
        private appendNewLineColour? messageSent;
        private appendNewLineColour? messageReceived;
        private appendNewLineColour? messageServerInfo;
        /// <summary>
        /// Guards connectedClients, which the UI thread, the accept thread and each client thread
        /// all change.
        /// </summary>
        private readonly object clientsLock = new();
        /// <summary>
        /// Open client sockets; the accept loop adds to it, while broadcast failures, stopping and
        /// each client's own exit remove from it.
        /// </summary>
        private List<TcpClient> connectedClients = new();
        /// <summary>
        /// Non-null only while listening; ServerThread also polls this field as its stop signal.
        /// </summary>
        private TcpListener? server;
        /// <summary>
        /// Rows bound to lvConnectedClients; changed only on the UI thread, directly or through
        /// Dispatcher.Invoke, and matched on address and port text when a client leaves.
        /// </summary>
        private ObservableCollection<ClientData> clientData = new();
        /// <summary>
        /// Address and port last read from the UI; the UI thread and the server thread both use
        /// them in log messages.
        /// </summary>
        private string ip = string.Empty;
        private string port = string.Empty;

        #endregion

        #region TCPServer

        /// <summary>
        /// One row per accepted client: IPAddress is the remote address, Endpoint the remote port
        /// as text, TimeSpam the local accept time formatted HH:mm:ss.fff.
        /// </summary>
        public class ClientData
        {
            public string TimeSpam { get; set; } = string.Empty;
            public string IPAddress { get; set; } = string.Empty;
            public string Endpoint { get; set; } = string.Empty;
        }

        public TCPServer()
        {
            InitializeComponent();
            messageSent = new(rtbOutSent);
            messageReceived = new(rtbOutReceived);
            messageServerInfo = new(rtbInfo);
            // telegramSendInit clears spSend, so it must run before telegramFileSendInit, which
            // only appends; the panel then holds three generated telegrams followed by one file
            // telegram.
            telegramSendInit(3, spSend);
            telegramFileSendInit(1, spSend);
            // Read once here so a broadcast attempted before any listen still has a port to show
            // in its error message.
            port = tbPort.Text;
            btPing.Click += btPing_Click;
            tbPort.TextChanged += tbPort_TextChanged;
        }

        /// <summary>
        /// Sends one ICMP echo with a 32-byte zero buffer and a one-second timeout, blocking the
        /// caller for up to that long. For example, a reply in 3 ms returns 3; a timeout or any
        /// other non-success status returns null, as does a PingException.
        /// </summary>
        public long? PingIpAddress(string ipAddress)
        {
            try
            {
                using var ping = new Ping();
                var options = new PingOptions();
                const int timeout = 1000;
                var reply = ping.Send(ipAddress, timeout, new byte[32], options);
                return reply.Status == IPStatus.Success ? reply.RoundtripTime : null;
            }
            catch (PingException)
            {
                return null;
            }
        }

        /// <summary>
        /// Initialize the uc for send telegrams (auto-generate), The default of send TelegramSend
        /// </summary>
        /// <param name="n"></param>
        /// <param name="sp"></param>
        private void telegramSendInit(int n, StackPanel sp)
        {
            // A fresh list and a cleared panel mean any telegrams added earlier are dropped from
            // both before n new ones are created.
            listTelegram = new();
            sp.Children.Clear();
            for (int i = 0; i < n; i++)
                listTelegram.Add(new TelegramSend($" ID : {rand.Next(1000000, 9999999)}"));

            foreach (var telegram in listTelegram)
            {
                telegram.StringEvent += TelegramSend_StringEvent;
                sp.Children.Add(telegram);
            }
        }

        /// <summary>
        /// Initialize the uc for send telegrams (from file), The default of send TelegramFileSend
        /// </summary>
        /// <param name="n"></param>
        /// <param name="sp"></param>
        private void telegramFileSendInit(int n, StackPanel sp)
        {
            // Unlike telegramSendInit, the panel is not cleared here, so the file telegrams are
            // appended after whatever sp already holds.
            listTelegramFile = new();
            for (int i = 0; i < n; i++)
                listTelegramFile.Add(new TelegramFileSend($" ID : {rand.Next(1000000, 9999999)}"));

            foreach (var telegram in listTelegramFile)
            {
                telegram.StringEvent += TelegramSend_StringEvent;
                sp.Children.Add(telegram);
            }
        }

        /// <summary>
        /// Both telegram kinds share this handler, and data is the payload they raise.
        /// </summary>
        private void TelegramSend_StringEvent(byte[] data, UserControl userControl)
        {
            // A null or empty payload is only logged; nothing is written to any client.
            if (data == null || data.Length == 0)
            {
                messageSent!.setMessageCR("There is no data to send", new SolidColorBrush(Colors.Red), false);
                return;
            }

            // The lock covers the empty check and the copy, and each removal below takes it
            // again. Every connected client receives the same bytes.
            List<TcpClient> clients;
            lock (clientsLock)
            {
                if (connectedClients.Count <= 0)
                {
                    messageSent!.setMessageCR("There are no clients connected to the server " + ip + " : " + port, new SolidColorBrush(Colors.Red), false);
                    return;
                }
                // Writes happen on this copy outside the lock, so a client thread removing itself
                // meanwhile does not disturb the loop.
                clients = connectedClients.ToList();
            }

            int dataLength = data.Length;

            foreach (var client in clients)
            {
                try
                {
                    // A client that reports itself disconnected is taken off the list here;
                    // closing it is left to the finally block of its HandleClient thread.
                    if (!client.Connected)
                    {
                        lock (clientsLock)
                        {
                            connectedClients.Remove(client);
                        }

                        continue;
                    }

                    var stream = client.GetStream();
                    // A non-writable stream is skipped but the client stays in the list for later
                    // sends.
                    if (!stream.CanWrite)
                    {
                        messageSent!.setMessageCR("The client stream is not writable", new SolidColorBrush(Colors.Red), false);
                        continue;
                    }

                    // This handler reads checkboxes directly without the dispatcher, so it must be
                    // raised on the UI thread, and this Write blocks that thread until the bytes
                    // are handed to the socket.
                    stream.Write(data, 0, dataLength);

                    // The endpoint is checked after the write, so a client without an IP endpoint
                    // has already received the bytes before it is closed and dropped.
                    if (client.Client.RemoteEndPoint is not IPEndPoint remoteEndpoint)
                    {
                        messageSent!.setMessageCR("Client endpoint is not available", new SolidColorBrush(Colors.Red), false);
                        lock (clientsLock)
                        {
                            connectedClients.Remove(client);
                        }
                        client.Close();
                        client.Dispose();
                        continue;
                    }

                    // Each send logs a header, the UTF-8 text, optionally the hex form (the bytes
                    // for "Hi" give "48-69"), and optionally the byte count.
                    messageSent!.setMessageCR($"TX → {remoteEndpoint}  |  {dataLength} bytes", new SolidColorBrush(Colors.Green), false);
                    messageSent!.setMessageCR(Encoding.UTF8.GetString(data), new SolidColorBrush(Colors.White), false);
                    if (cbToHex.IsChecked == true)
                        messageSent!.setMessageCR(BitConverter.ToString(data), new SolidColorBrush(Colors.White), false);
                    if (cbViewSent.IsChecked == true)
                        messageSent!.setMessageCR($"{dataLength} bytes", new SolidColorBrush(Colors.Blue), false);
                }
                catch (IOException ioEx)
                {
                    // A failure on one client closes and drops only that client; the loop carries
                    // on with the remaining ones.
                    messageSent!.setMessageCR(ioEx.Message, new SolidColorBrush(Colors.Red), false);
                    lock (clientsLock)
                    {
                        connectedClients.Remove(client);
                    }
                    client.Close();
                    client.Dispose();
                }
                catch (Exception ex)
                {
                    messageSent!.setMessageCR(ex.Message, new SolidColorBrush(Colors.Red), false);
                    lock (clientsLock)
                    {
                        connectedClients.Remove(client);
                    }
                    client.Close();
                    client.Dispose();
                }
            }
        }

        /// <summary>
        /// Checks if the specified string is a valid port number
        /// </summary>
        private bool IsValidNumber(string input)
        {
            // int.TryParse allows surrounding spaces and a sign, so " 80" and "+80" pass, while
            // "0", "70000" and "8o" fail.
            if (!int.TryParse(input, out var port))
                return false;

            return port is >= 1 and <= 65535;
        }

        /// <summary>
        /// Sets the ui controls state to enabled or disabled
        /// </summary>
        private void disableControls(bool state = true)
        {
            // true unlocks the IP choice and port box for editing; false locks them while the
            // server is listening.
            if (state)
            {
                cbIP.IsHitTestVisible = true;
                tbPort.IsReadOnly = false;
            }
            else
            {
                cbIP.IsHitTestVisible = false;
                tbPort.IsReadOnly = true;
            }
        }

        /// <summary>
        /// One button toggles the server: with a listener present it stops everything, otherwise it
        /// starts one. The button stays disabled while either path runs.
        /// </summary>
        private void btConnect_Click(object sender, RoutedEventArgs e)
        {
            var btSocket = (Button)sender;
            btSocket.IsEnabled = false;

            // cbIP_Initialized adds its items as strings, so this cast yields the selected address
            // text.
            ip = cbIP.SelectedItem as string ?? string.Empty;
            port = tbPort.Text;

            if (string.IsNullOrWhiteSpace(ip))
            {
                messageServerInfo!.setMessageCR("No IP address selected", new SolidColorBrush(Colors.Red), false);
                return;
            }

            // Stop path. server becomes null before the clients close, which is what the accept
            // loop checks; stopping the listener also makes its blocked AcceptTcpClient throw, and
            // that exception is swallowed in ServerThread.
            if (server != null)
            {
                messageServerInfo!.setMessageCR($"Server {ip}:{port} stopped", new SolidColorBrush(Colors.Green), false);
                server.Stop();
                server = null;

                List<TcpClient> clientsSnapshot;

                lock (clientsLock)
                {
                    // The list is copied and emptied under the lock, and the sockets are closed
                    // outside it; each close ends that client's read, and its HandleClient finally
                    // block then finds nothing left to remove.
                    clientsSnapshot = connectedClients.ToList();
                    connectedClients.Clear();
                }

                foreach (var client in clientsSnapshot)
                {
                    client.Close();
                    client.Dispose();
                }

                // Empties the list once more after the closes, so the list is left empty when this
                // path returns.
                lock (clientsLock)
                {
                    connectedClients.Clear();
                }
                // The rows are cleared here on the UI thread, so the HandleClient finally blocks
                // that run afterwards find no matching row.
                clientData.Clear();
                lvConnectedClients.ItemsSource = clientData;
                btSocket.Content = "Listen";
                disableControls(true);
                btSocket.IsEnabled = true;
            }
            else
            {
                try
                {
                    if (!IPAddress.TryParse(ip, out var ipParse))
                    {
                        messageServerInfo!.setMessageCR("Invalid IP address", new SolidColorBrush(Colors.Red), false);
                        return;
                    }

                    // tbPort_TextChanged already limits the port to 1 to 65535 before the button
                    // can be used; this parse only guards the conversion.
                    if (!int.TryParse(port, out var portConnect))
                    {
                        messageServerInfo!.setMessageCR("Invalid port number", new SolidColorBrush(Colors.Red), false);
                        return;
                    }

                    // Start runs here, so a bind failure such as a port already in use is raised in
                    // this catch and the button stays on Listen.
                    server = new TcpListener(ipParse, portConnect);
                    server.Start();
                    messageServerInfo!.setMessageCR($"Starting server on {ip}:{port}…", new SolidColorBrush(Colors.Yellow), false);
                    // A background thread does not keep the process alive when the application
                    // exits.
                    serverThread = new Thread(ServerThread)
                    {
                        IsBackground = true
                    };
                    serverThread.Start();
                    messageServerInfo!.setMessageCR($"Server listening on {ip}:{port}  |  Waiting for clients", new SolidColorBrush(Colors.Green), false);
                    disableControls(false);
                    btSocket.Content = "Close";
                }
                catch (Exception ex)
                {
                    // Start failures are written to the received log and leave the button on
                    // Listen with the controls unlocked.
                    messageReceived!.setMessageCR(ex.Message, new SolidColorBrush(Colors.Red), false);
                    server?.Stop();
                    server = null;
                    btSocket.Content = "Listen";
                    disableControls(true);
                }
                finally
                {
                    btSocket.IsEnabled = true;
                }
            }
        }

        /// <summary>
        /// Accept loop on the background thread. It ends when Stop makes AcceptTcpClient throw a
        /// SocketException or ObjectDisposedException, which are swallowed; any other exception is
        /// logged.
        /// </summary>
        private void ServerThread()
        {
            try
            {
                // The listener is held in a local so Accept never calls through a field that
                // another thread sets to null; the field is then used only as the stop flag.
                var backgroundServer = server;
                if (backgroundServer == null)
                    return;

                // Dispatcher.Invoke is synchronous, so the accept loop waits until the UI has
                // logged the message.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    messageServerInfo!.setMessageCR($"Server started on {ip}:{port}  |  Ready to accept connections", new SolidColorBrush(Colors.Green), false);
                });

                while (server != null)
                {
                    // Blocks until a client connects or the listener is stopped.
                    var client = backgroundServer.AcceptTcpClient();
                    // A client accepted while the server stops is closed, not listed.
                    if (server == null || client.Client.RemoteEndPoint is not IPEndPoint remoteEndpoint)
                    {
                        client.Close();
                        client.Dispose();
                        continue;
                    }

                    var clientThread = new Thread(() => HandleClient(client))
                    {
                        IsBackground = true
                    };

                    lock (clientsLock)
                    {
                        connectedClients.Add(client);
                    }

                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        // The count shown includes the client just added under the lock above.
                        messageReceived!.setMessageCR($"Client connected  |  {remoteEndpoint}  |  Total clients: {connectedClients.Count}", new SolidColorBrush(Colors.Green), false);
                        clientData.Add(new ClientData
                        {
                            IPAddress = remoteEndpoint.Address.ToString(),
                            Endpoint = remoteEndpoint.Port.ToString(),
                            TimeSpam = DateTime.Now.ToString("HH:mm:ss.fff")
                        });
                        lvConnectedClients.ItemsSource = clientData;
                    });

                    // Started only once the client is listed, so a client that disconnects at
                    // once is removed from the list and the view, not left in them.
                    clientThread.Start();
                }
            }
            catch (SocketException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
            catch (Exception ex)
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    messageReceived!.setMessageCR(ex.Message, new SolidColorBrush(Colors.Red), false);
                });
            }
        }

        private void HandleClient(TcpClient client)
        {
            // The endpoint is captured once before the loop so the finally block can still match
            // this client's row after the socket is gone.
            if (client.Client.RemoteEndPoint is not IPEndPoint remoteEndpoint)
            {
                client.Close();
                client.Dispose();
                return;
            }

            try
            {
                // The using disposes the stream on exit; the finally block below also closes the
                // client itself.
                using var networkStream = client.GetStream();
                // Each Read returns at most 1024 bytes, so a 3000-byte message can arrive as
                // chunks such as 1024, 1024 and 952, each logged and answered on its own.
                var buffer = new byte[1024];

                while (client.Connected)
                {
                    // Blocks until data arrives; a return of 0 means the peer closed the
                    // connection in an orderly way.
                    var bytesRead = networkStream.Read(buffer, 0, buffer.Length);
                    if (bytesRead == 0)
                    {
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            messageReceived!.setMessageCR($"The client with {remoteEndpoint} closed the connection", new SolidColorBrush(Colors.Green), false);
                        });
                        break;
                    }

                    // Only the bytes read are copied, because the reused buffer may still hold
                    // older bytes beyond bytesRead. A multibyte UTF-8 character split across two
                    // chunks decodes to replacement characters in the log.
                    var receivedBytes = buffer.Take(bytesRead).ToArray();
                    var receivedMessage = Encoding.UTF8.GetString(receivedBytes);

                    // The log is written synchronously, so the next Read waits until the UI has
                    // shown this chunk.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        messageReceived!.setMessageCR($"RX ← {remoteEndpoint}  |  {bytesRead} bytes", new SolidColorBrush(Colors.Green), false);
                        messageReceived!.setMessageCR(receivedMessage, new SolidColorBrush(Colors.Pink), false);
                        if (cbToHex.IsChecked == true)
                            messageReceived!.setMessageCR(BitConverter.ToString(receivedBytes), new SolidColorBrush(Colors.Pink), false);
                        if (cbViewReceived.IsChecked == true)
                            messageReceived!.setMessageCR($"{bytesRead} bytes", new SolidColorBrush(Colors.Blue), false);
                        });

                    // An auto response takes precedence: when one is built, the echo and redirect
                    // checkboxes are not consulted for this chunk.
                    if (TyrantSuiteCommandProcessor.TryBuildAutoResponse(receivedBytes, out var autoResponseBytes))
                    {
                        networkStream.Write(autoResponseBytes, 0, autoResponseBytes.Length);
                        string responseMessage = Encoding.UTF8.GetString(autoResponseBytes);

                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            messageSent!.setMessageCR($"TX → {remoteEndpoint}  |  Auto response  |  {autoResponseBytes.Length} bytes", new SolidColorBrush(Colors.Green), false);
                            messageSent!.setMessageCR(responseMessage, new SolidColorBrush(Colors.White), false);
                            if (cbToHex.IsChecked == true)
                                messageSent!.setMessageCR(BitConverter.ToString(autoResponseBytes), new SolidColorBrush(Colors.White), false);
                            if (cbViewSent.IsChecked == true)
                                messageSent!.setMessageCR($"{autoResponseBytes.Length} bytes", new SolidColorBrush(Colors.Blue), false);
                        });
                    }
                    else
                    {
                        // Checkbox states belong to the UI thread, so they are read through the
                        // dispatcher into locals before this thread acts on them.
                        bool echoEnabled = false;
                        bool redirectUdpEnabled = false;
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            echoEnabled = cbEcho.IsChecked == true;
                            redirectUdpEnabled = cbRedirectUDP.IsChecked == true;
                        });

                        if (echoEnabled)
                        {
                            // Echo writes the exact chunk just received back to the same client.
                            networkStream.Write(receivedBytes, 0, receivedBytes.Length);

                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                messageSent!.setMessageCR($"TX → {remoteEndpoint}  |  Echo  |  {receivedBytes.Length} bytes", new SolidColorBrush(Colors.Green), false);
                                messageSent!.setMessageCR(receivedMessage, new SolidColorBrush(Colors.White), false);
                                if (cbToHex.IsChecked == true)
                                    messageSent!.setMessageCR(BitConverter.ToString(receivedBytes), new SolidColorBrush(Colors.White), false);
                                if (cbViewSent.IsChecked == true)
                                    messageSent!.setMessageCR($"{receivedBytes.Length} bytes", new SolidColorBrush(Colors.Blue), false);
                            });
                        }

                        if (redirectUdpEnabled)
                        {
                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                messageServerInfo!.setMessageCR("Redirect to UDP is enabled, but UDP redirection is not implemented yet", new SolidColorBrush(Colors.Yellow), false);
                            });
                        }
                    }
                }
            }
            catch (IOException ex)
            {
                // Read and write failures end the loop and are logged; an ObjectDisposedException
                // from a client closed elsewhere ends it silently.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    messageReceived!.setMessageCR(ex.Message, new SolidColorBrush(Colors.Red), false);
                });
            }
            catch (SocketException ex)
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    messageReceived!.setMessageCR(ex.Message, new SolidColorBrush(Colors.Red), false);
                });
            }
            catch (ObjectDisposedException)
            {
            }
            finally
            {
                // Runs on every exit path; List.Remove on a client already dropped by the stop or
                // broadcast code simply returns false.
                lock (clientsLock)
                {
                    connectedClients.Remove(client);
                }

                Application.Current.Dispatcher.Invoke(() =>
                {
                    // The row is found by remote address and port text, the same values stored
                    // when the client was accepted.
                    var clientToRemove = clientData.FirstOrDefault(p =>
                        p.IPAddress == remoteEndpoint.Address.ToString() && p.Endpoint == remoteEndpoint.Port.ToString());
                    if (clientToRemove != null)
                    {
                        clientData.Remove(clientToRemove);
                    }
                    lvConnectedClients.ItemsSource = clientData;
                });

                client.Close();
                client.Dispose();
            }
        }

        /// <summary>
        /// Runs on the UI thread, so the window stays unresponsive for up to the one-second ping
        /// timeout; the result goes to the received log.
        /// </summary>
        private void btPing_Click(object sender, RoutedEventArgs e)
        {
            port = tbPort.Text;
            string ipAddress = cbIP.SelectedItem as string ?? string.Empty;
            if (string.IsNullOrWhiteSpace(ipAddress))
            {
                messageReceived!.setMessageCR("No IP address selected", new SolidColorBrush(Colors.Red), false);
                return;
            }

            var pingTime = PingIpAddress(ipAddress);
            if (pingTime != null)
                messageReceived!.setMessageCR($"The ping to IP address {ipAddress} was successful in {pingTime} ms", new SolidColorBrush(Colors.Green), false);
            else
                messageReceived!.setMessageCR($"The ping to IP address {ipAddress} did not receive a response", new SolidColorBrush(Colors.Red), false);
        }

        /// <summary>
        /// Lists loopback first, then each distinct non-loopback IPv4 unicast address of every
        /// interface that is up. One active adapter with one IPv4 address gives two items and a
        /// header ending in "(2 address)".
        /// </summary>
        private void cbIP_Initialized(object sender, EventArgs e)
        {
            var ipcb = (ComboBox)sender;
            ipcb.Items.Clear();
            ipcb.Items.Add("127.0.0.1");

            var interfaces = NetworkInterface.GetAllNetworkInterfaces();
            foreach (var ni in interfaces)
            {
                if (ni.OperationalStatus == OperationalStatus.Up)
                {
                    var ipProps = ni.GetIPProperties();
                    // This loop variable ip is the interface's address entry and hides the ip
                    // field inside the loop.
                    foreach (var ip in ipProps.UnicastAddresses)
                    {
                        if (ip.Address.AddressFamily == AddressFamily.InterNetwork)
                        {
                            if (!IPAddress.IsLoopback(ip.Address))
                            {
                                string ipAddress = ip.Address.ToString();
                                if (!ipcb.Items.Contains(ipAddress))
                                {
                                    ipcb.Items.Add(ipAddress);
                                }
                            }
                        }
                    }
                }
            }

            // Index 0 is always the loopback entry, so listening on loopback is the default.
            ipcb.SelectedIndex = 0;
            gbIP.Header = $"IP  ({ipcb.Items.Count} address)";
        }

        /// <summary>
        /// Clears only the three logs; the connection state and client list are untouched.
        /// </summary>
        private void btClear_Click(object sender, RoutedEventArgs e)
        {
            messageSent!.Clear();
            messageReceived!.Clear();
            messageServerInfo!.Clear();
        }

        /// <summary>
        /// The file name box supplies the default name, and the chosen file is overwritten in full.
        /// </summary>
        private void btSaveLog_Click(object sender, RoutedEventArgs e)
        {
            var save = new SaveFileDialog
            {
                Filter = "Text file (*.txt)|*.txt",
                FileName = tbFileName.Text
            };
            if (save.ShowDialog() == true)
            {
                // TextRange.Text yields plain text only, so the colours are not saved. Received
                // first, then sent, then the server info.
                string received = new System.Windows.Documents.TextRange(rtbOutReceived.Document.ContentStart, rtbOutReceived.Document.ContentEnd).Text;
                string sent = new System.Windows.Documents.TextRange(rtbOutSent.Document.ContentStart, rtbOutSent.Document.ContentEnd).Text;
                string info = new System.Windows.Documents.TextRange(rtbInfo.Document.ContentStart, rtbInfo.Document.ContentEnd).Text;
                File.WriteAllText(save.FileName, $"--- RECEIVED DATA ---{Environment.NewLine}{received}{Environment.NewLine}--- SENT DATA ---{Environment.NewLine}{sent}{Environment.NewLine}--- SERVER INFO ---{Environment.NewLine}{info}");
            }
        }

        /// <summary>
        /// Invalid text turns the box red and disables the listen button; valid text restores the
        /// dark background and re-enables it.
        /// </summary>
        private void tbPort_TextChanged(object sender, TextChangedEventArgs e)
        {
            var tb = (TextBox)sender;
            if (!IsValidNumber(tb.Text))
            {
                tb.Background = new SolidColorBrush(Color.FromArgb(255, 239, 122, 122));
                // While listening the port box is read-only, so its text cannot change and this
                // cannot disable the Close button.
                btConnect.IsEnabled = false;
            }
            else
            {
                tb.Background = new SolidColorBrush(Color.FromArgb(255, 51, 51, 51));
                btConnect.IsEnabled = true;
            }
        }

        /// <summary>
        /// Acts as a toggle: if any of the three expanders is collapsed all three are expanded,
        /// otherwise all three are collapsed.
        /// </summary>
        private void btHelp_Click(object sender, RoutedEventArgs e)
        {
            if (!epHelp.IsExpanded | !epColors.IsExpanded | !epConf.IsExpanded)
            {
                epHelp.IsExpanded = true;
                epColors.IsExpanded = true;
                epConf.IsExpanded = true;
            }
            else
            if (epHelp.IsExpanded)
            {
                epHelp.IsExpanded = false;
                epColors.IsExpanded = false;
                epConf.IsExpanded = false;
            }
        }

        /// <summary>
        /// Fills the wiring list with eight fixed rows, each pairing equal con1 and con2 values
        /// with a colour and function label.
        /// </summary>
        private void lvWiring_Initialized(object sender, EventArgs e)
        {
            var lv = (ListView)sender;
            var list = new List<pin>();

            list.Add(new pin { con1 = 1, con2 = 1, colour = "White/Green", function = "Tx+" });
            list.Add(new pin { con1 = 2, con2 = 2, colour = "Green", function = "Tx-" });
            list.Add(new pin { con1 = 3, con2 = 3, colour = "White/Orange", function = "Rx+" });
            list.Add(new pin { con1 = 4, con2 = 4, colour = "Blue", function = "BDD-" });
            list.Add(new pin { con1 = 5, con2 = 5, colour = "White/Blue", function = "BDD+" });
            list.Add(new pin { con1 = 6, con2 = 6, colour = "Orange", function = "Rx-" });
            list.Add(new pin { con1 = 7, con2 = 7, colour = "White/Brown", function = "BDD+" });
            list.Add(new pin { con1 = 8, con2 = 8, colour = "Brown", function = "BDD-" });

            lv.ItemsSource = list;
        }

        #endregion

        /// <summary>
        /// Adds one generated telegram at the end of spSend, subscribed to the same broadcast
        /// handler, and scrolls so it is visible.
        /// </summary>
        private void btAddTelegram_Click(object sender, RoutedEventArgs e)
        {
            var telegram = new TelegramSend($" ID : {rand.Next(1000000, 9999999)}");
            telegram.StringEvent += TelegramSend_StringEvent;
            listTelegram.Add(telegram);
            spSend.Children.Add(telegram);
            svTelegram.ScrollToEnd();
        }

        /// <summary>
        /// Same as adding a generated telegram but for the file kind; the panel keeps both kinds in
        /// creation order.
        /// </summary>
        private void btAddFileTelegram_Click(object sender, RoutedEventArgs e)
        {
            var telegram = new TelegramFileSend($" ID : {rand.Next(1000000, 9999999)}");
            telegram.StringEvent += TelegramSend_StringEvent;
            listTelegramFile.Add(telegram);
            spSend.Children.Add(telegram);
            svTelegram.ScrollToEnd();
        }
    }
}
