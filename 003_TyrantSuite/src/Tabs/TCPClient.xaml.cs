/*
 * Implements a WPF TCP client console: the user enters an IP, port and timeout, connects, sends
 * byte payloads from telegram rows, and every transmitted or received chunk is written in colour
 * to the rtbOut log. The connect handler creates the TcpClient, takes its NetworkStream and starts
 * StartListening without awaiting it; that loop reads chunks, logs them and may write an automatic
 * reply built by TyrantSuiteCommandProcessor. The fields client, stream and
 * cancellationTokenSource are shared by the connect handler, the listening loop and the send
 * handler, and each path sets client back to null when a connection ends. Every telegram row, text
 * or file, raises StringEvent into the same send handler, which writes on the stream the loop is
 * reading. Text box handlers validate IP, port and timeout and enable Connect only while all three
 * are valid.
 */
using DiffPlex.DiffBuilder.Model;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using TyrantSuite.Class;
using TyrantSuite.Tools;
namespace TyrantSuite.Tabs
{
    /// <summary>
    /// Logica di interazione per TCPClient.xaml
    /// </summary>
    public partial class TCPClient : UserControl
    {

        /// <summary>
        /// Null while disconnected; created lazily on a Connect click and set back to null by user
        /// disconnect, failed connect, or a graceful remote close seen by the listening loop.
        /// </summary>
        private System.Net.Sockets.TcpClient? client;
        /// <summary>
        /// Obtained from client only after a connect succeeds; the listening loop reads from it and
        /// writes auto-responses to it, and TelegramSend_StringEvent writes to it from the UI.
        /// </summary>
        private System.Net.Sockets.NetworkStream? stream;
        private Task? listenTask;
        /// <summary>
        /// A new source is made for each successful connection; it is cancelled by the Disconnect
        /// path or by the loop itself after an unexpected error.
        /// </summary>
        private CancellationTokenSource? cancellationTokenSource;
        /// <summary>
        /// All log output goes through this writer bound to rtbOut; every call in this class passes
        /// false as the third argument.
        /// </summary>
        private appendNewLineColour message;
        #region Private fields
        private List<TelegramSend> listTelegram = new List<TelegramSend>();
        private List<TelegramFileSend> listTelegramFile = new List<TelegramFileSend>();
        Random rand = new Random();
        /// <summary>
        /// Snapshot of the IP and port boxes, refreshed on each Connect and Ping click and used to
        /// label TX and RX log lines.
        /// </summary>
        private string ip = string.Empty;
        private string port = string.Empty;
        #endregion
        public TCPClient()
        {
            InitializeComponent();
            message = new appendNewLineColour(rtbOut);
            // telegramSendInit clears spSend before filling it, so it must run before
            // telegramFileSendInit; in the other order the file row would be removed. The panel
            // ends with three text rows followed by one file row.
            telegramSendInit(3, spSend);
            telegramFileSendInit(1, spSend);
            ip = tbIP.Text;
            port = tbPort.Text;
            #region Button click event management
            btConnect.Click += BtConnect_Click;
            btPing.Click += btPing_Click;
            #endregion
            #region Textbox check synthax event management
            // The handlers are attached after InitializeComponent has set the initial texts, so
            // they first run on the user's first edit; until then Connect keeps its state from
            // XAML.
            tbIP.TextChanged += tbIP_TextChanged;
            tbPort.TextChanged += tbPort_TextChanged;
            tbTimeout.TextChanged += tbTimeout_TextChanged;

            #endregion

        }

        /// <summary>
        /// Sends one synchronous ICMP echo with a 32-byte zero payload and a 1000 ms timeout,
        /// blocking the caller for up to a second. Returns the round-trip time in milliseconds, or
        /// null on a PingException; other exception types are not caught here.
        /// </summary>
        public long? PingIpAddress(string ipAddress)
        {
            try
            {

                using Ping pingSender = new Ping();

                PingOptions options = new PingOptions();
                // Usa TTL di default (128 per i pacchetti IP)
                int timeout = 1000;

                // Dati da inviare nel pacchetto ICMP
                byte[] buffer = new byte[32];
                // Invia il ping specificando i dati e le opzioni
                PingReply reply = pingSender.Send(ipAddress, timeout, buffer, options);


                // Any status other than Success, for example TimedOut, yields null rather than 0,
                // so callers can tell "no reply" from a very fast reply.
                return reply.Status == IPStatus.Success ? reply.RoundtripTime : null;
            }
            catch (PingException)
            {
                return null;
            }
        }

        /// <summary>
        /// Replaces listTelegram and empties the panel, then creates n rows each labelled with a
        /// random ID; rand.Next's upper bound is exclusive, so IDs run from 1000000 to 9999998 and
        /// are not checked for duplicates.
        /// </summary>
        private void telegramSendInit(int n, StackPanel sp)
        {
            listTelegram = new List<TelegramSend>();
            sp.Children.Clear();
            for (int i = 0; i < n; i++)
            {
                listTelegram.Add(new TelegramSend($" ID : {rand.Next(1000000, 9999999)}"));
            }
            foreach (var item in listTelegram)
            {
                item.StringEvent += new TelegramSend.StringEventHandler(TelegramSend_StringEvent);
                sp.Children.Add(item);
            }


        }

        /// <summary>
        /// Unlike telegramSendInit this does not clear the panel, so its rows are appended after
        /// whatever is already there.
        /// </summary>
        private void telegramFileSendInit(int n, StackPanel sp)
        {

            listTelegramFile = new List<TelegramFileSend>();
            for (int i = 0; i < n; i++)
            {
                listTelegramFile.Add(new TelegramFileSend($" ID : {rand.Next(1000000, 9999999)}"));
            }
            foreach (var item in listTelegramFile)
            {
                // Both row types subscribe the same handler, whose signature receives the payload
                // bytes and the raising control.
                item.StringEvent += new TelegramFileSend.StringEventHandler(TelegramSend_StringEvent);
                sp.Children.Add(item);
            }
        }

        /// <summary>
        /// Started from the UI thread without ConfigureAwait, so each continuation after an await
        /// resumes on the WPF dispatcher; the Dispatcher.Invoke calls therefore run inline. It ends
        /// on cancellation, on a graceful close, on any error, or when client or stream is found
        /// null.
        /// </summary>
        private async Task StartListening(CancellationToken cancellationToken)
        {
            while (!cancellationToken.IsCancellationRequested)
            {
                try
                {
                    // The Disconnect path nulls these fields, so this check stops the loop if it
                    // wakes after a teardown.
                    if (client == null || stream == null || !client.Connected)
                        break;

                    // A read returns at most 2048 bytes, and TCP keeps no message boundaries: one
                    // long telegram can be logged as several RX entries and several short ones as
                    // a single entry.
                    var receivedBytes = new byte[2048];

                    int receivedCount = await stream.ReadAsync(
                        receivedBytes,
                        0,
                        receivedBytes.Length,
                        cancellationToken);

                    // A zero-byte read means the peer closed its side cleanly; the UI is reset
                    // first, then the client is released so the next Connect click builds a fresh
                    // one.
                    if (receivedCount == 0)
                    {
                        Application.Current.Dispatcher.Invoke(() => remoteConnectionClosed());

                        client?.Close();
                        client?.Dispose();
                        client = null;
                        stream = null;
                        break;
                    }

                    var data = receivedBytes.Take(receivedCount).ToArray();
                    // Each chunk is decoded on its own, so a multi-byte UTF-8 character split
                    // across two reads shows as replacement characters in the log.
                    var receivedMessage = Encoding.UTF8.GetString(data);

                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        message.setMessageCR(
                            $"RX ← {ip}:{port}  |  {data.Length} bytes",
                            new SolidColorBrush(Colors.Green),
                            false);

                        message.setMessageCR(
                            receivedMessage,
                            new SolidColorBrush(Colors.Pink),
                            false);

                        if (cbToHex.IsChecked.GetValueOrDefault())
                        {
                            // BitConverter.ToString gives dash-separated pairs, for example bytes
                            // 0x48 0x65 0x6C become "48-65-6C".
                            message.setMessageCR(
                                BitConverter.ToString(data),
                                new SolidColorBrush(Colors.Pink),
                                false);
                        }

                        if (cbViewReceived.IsChecked.GetValueOrDefault())
                        {
                            message.setMessageCR(
                                $"{data.Length} bytes",
                                new SolidColorBrush(Colors.Blue),
                                false);
                        }
                    });

                    // The auto-response is decided from this single chunk only; when one is built
                    // it is written with the loop's token before the next read begins.
                    if (TyrantSuiteCommandProcessor.TryBuildAutoResponse(
                        data,
                        out var responseBytes))
                    {
                        await stream.WriteAsync(
                            responseBytes,
                            0,
                            responseBytes.Length,
                            cancellationToken);

                        var responseMessage = Encoding.UTF8.GetString(responseBytes);

                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            message.setMessageCR(
                                $"TX → {ip}:{port}  |  Auto response  |  {responseBytes.Length} bytes",
                                new SolidColorBrush(Colors.Green),
                                false);

                            message.setMessageCR(
                                responseMessage,
                                new SolidColorBrush(Colors.White),
                                false);

                            if (cbToHex.IsChecked.GetValueOrDefault())
                            {
                                message.setMessageCR(
                                    BitConverter.ToString(responseBytes),
                                    new SolidColorBrush(Colors.White),
                                    false);
                            }

                            if (cbViewSent.IsChecked.GetValueOrDefault())
                            {
                                message.setMessageCR(
                                    $"{responseBytes.Length} bytes",
                                    new SolidColorBrush(Colors.Blue),
                                    false);
                            }
                        });
                    }
                }
                catch (OperationCanceledException)
                {
                    break;
                }
                catch (Exception ex)
                {
                    // Any other failure is recorded with the command processor and shown in red;
                    // cancelling the source then makes any later use of that token see the loop as
                    // ended.
                    TyrantSuiteCommandProcessor.RegisterError(ex.Message);

                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        message.setMessageCR(
                            ex.Message,
                            new SolidColorBrush(Colors.Red),
                            false);
                    });

                    cancellationTokenSource?.Cancel();
                    break;
                }
            }
        }

        /// <summary>
        /// Runs on the UI thread for every row's StringEvent. It needs non-empty data, a non-null
        /// connected client and a stream, and logs a red message and returns when any of these is
        /// missing.
        /// </summary>
        private void TelegramSend_StringEvent(byte[] s, UserControl userControl)
        {

            if (s == null || s.Length == 0)
            {
                message.setMessageCR("There is no data to send", new SolidColorBrush(Colors.Red), false);
                return;
            }
            int length = s.Length;
            if (client != null)
            {
                if (client.Connected == true)
                {
                    try
                    {
                        if (stream == null)
                        {
                            message.setMessageCR("The connection stream is not available", new SolidColorBrush(Colors.Red), false);
                            return;
                        }

                        // Synchronous write: the UI thread blocks until the socket accepts the
                        // bytes or the SendTimeout set at connect time elapses.
                        stream.Write(s, 0, length);
                        message.setMessageCR($"TX → {ip}:{port}  |  {length} bytes", new SolidColorBrush(Colors.Green), false);
                        message.setMessageCR($"{Encoding.UTF8.GetString(s)}", new SolidColorBrush(Colors.White), false);
                        if (cbToHex.IsChecked.GetValueOrDefault())
                        {
                            message.setMessageCR($"{BitConverter.ToString(s)}", new SolidColorBrush(Colors.White), false);
                        }

                        if (cbViewSent.IsChecked.GetValueOrDefault())
                        {
                            message.setMessageCR($"{length} bytes", new SolidColorBrush(Colors.Blue), false);
                        }
                    }
                    catch (TimeoutException ex)
                    {


                        message.setMessageCR($"{ex.Message}", new SolidColorBrush(Colors.Red), false);

                    }
                    catch (System.IO.IOException ex)
                    {
                        // A send timeout on a socket normally arrives as an IOException, so this
                        // branch also reports timed-out writes; other exception types are not
                        // caught here.
                        message.setMessageCR($"{ex.Message}", new SolidColorBrush(Colors.Red), false);

                    }
                }
                else
                {

                    message.setMessageCR($"The connection {ip} : {port} is not open. Open the connection before sending a telegram", new SolidColorBrush(Colors.Red), false);
                    return;
                }



            }
            else
            {

                message.setMessageCR($"The connection {ip} : {port} is not open. Open the connection before sending a telegram", new SolidColorBrush(Colors.Red), false);
                return;
            }
        }

        private bool IsValidIP(string input)
        {
            // Each octet alternative accepts 0 to 255 with up to three digits, so "007" is
            // accepted and "256" is not; only four dot-separated octets match.
            var regex = new Regex(@"^(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)$");
            return regex.IsMatch(input);
        }

        /// <summary>
        /// Connect is enabled only while the IP, port and timeout boxes are all valid.
        /// </summary>
        private bool AreBoxesValid()
        {
            // Each TextChanged handler calls this after its own box turns valid, because another
            // box may still be invalid.
            return IsValidIP(tbIP.Text) && IsValidNumber(tbPort.Text) && IsValidNumber(tbTimeout.Text);
        }

        private bool IsValidNumber(string input)
        {
            // Accepts 1 to 99999 with no leading zero; empty text and "0" fail. The same rule is
            // used for the port and the timeout in milliseconds.
            var regex = new Regex(@"^[1-9]\d{0,4}$");
            return regex.IsMatch(input);
        }

        /// <summary>
        /// true makes the IP and port boxes editable again, false locks them; the timeout box is
        /// never locked. Successful connects pass false, every path that ends a connection passes
        /// true.
        /// </summary>
        private void disableControls(bool state = true)
        {

            if (state)
            {

                tbIP.IsReadOnly = false;
                tbPort.IsReadOnly = false;


                return;
            }

            tbIP.IsReadOnly = true;
            tbPort.IsReadOnly = true;

        }

        /// <summary>
        /// Toggles the connection: if the client reports connected it tears everything down,
        /// otherwise it runs a timed connect attempt.
        /// </summary>
        private async void BtConnect_Click(object sender, RoutedEventArgs e)
        {

            Button btn = (Button)sender;
            ip = tbIP.Text;
            port = tbPort.Text;
            if (client == null)
            {

                client = new System.Net.Sockets.TcpClient();
            }

            if (client.Connected == true)
            {
                // The token is cancelled before the stream is closed, so the pending ReadAsync
                // ends with OperationCanceledException and the loop exits quietly instead of
                // reporting a closed-stream error.
                cancellationTokenSource?.Cancel();
                stream?.Close();
                stream?.Dispose();
                stream = null;

                client.Close();
                client.Dispose();
                client = null;
                btn.Content = "Connect";


                disableControls(true);
                message.setMessageCR($"Connection {ip}:{port} closed", new SolidColorBrush(Colors.Green), false);




            }
            else
            {
                try
                {
                    // Parsed inside the try, so an empty or bad timeout box is reported like any
                    // other connect failure.
                    var timerVal = int.Parse(tbTimeout.Text);
                    message.setMessageCR("Connecting → " + ip + ":" + port, new SolidColorBrush(Colors.Yellow), false);

                    using var cts = new CancellationTokenSource();
                    // The attempt races a delay cancelled after the timeout box value in
                    // milliseconds; with 3000 the connect gets three seconds.
                    cts.CancelAfter(timerVal);//Valore riportato in millisecondi

                    // These apply to synchronous socket calls such as the stream.Write in
                    // TelegramSend_StringEvent.
                    client.ReceiveTimeout = timerVal;
                    client.SendTimeout = timerVal;

                    var connectTask = client.ConnectAsync(ip, Convert.ToInt32(port));
                    // Disabled while the attempt is pending so a second click cannot start a
                    // second connect on the same client.
                    btn.IsEnabled = false;

                    // WhenAny never throws. A failed connect also completes first and wins, then
                    // GetStream on the unconnected client throws and the catch below reports that.
                    // On timeout the cancelled delay wins and the else branch runs.
                    if (await Task.WhenAny(connectTask, Task.Delay(Timeout.Infinite, cts.Token)) == connectTask)
                    {

                        stream = client.GetStream();

                        message.setMessageCR($"Connected to {ip}:{port}  |  Ready to send/receive", new SolidColorBrush(Colors.Green), false);
                        btn.Content = "Disconnect";
                        // The loop is started without awaiting, so this handler returns and the UI
                        // stays responsive while it reads.
                        cancellationTokenSource = new CancellationTokenSource();
                        listenTask = StartListening(cancellationTokenSource.Token);


                        disableControls(false);
                        btn.IsEnabled = true;
                    }
                    else
                    {

                        message.setMessageCR($"Could not establish a connection within the specified time limit", new SolidColorBrush(Colors.Red), false);
                        // Disposing the client ends the abandoned connect attempt and leaves the
                        // fields ready for a fresh try.
                        client.Close();
                        client.Dispose();
                        client = null;
                        btn.Content = "Connect";
                        btn.IsEnabled = true;
                        disableControls(true);
                    }
                }
                catch (Exception ex)
                {

                    // Reached for an unparsable timeout, an out-of-range port, or a failed connect
                    // surfacing through GetStream; the UI is reset to the disconnected state.
                    message.setMessageCR(ex.Message, new SolidColorBrush(Colors.Red), false);
                    client?.Close();
                    client?.Dispose();
                    client = null;
                    btn.Content = "Connect";
                    btn.IsEnabled = true;
                    disableControls(true);
                }


            }

        }

        /// <summary>
        /// Runs PingIpAddress on the UI thread, so the window freezes for up to one second when no
        /// reply arrives. It also refreshes the ip and port snapshot.
        /// </summary>
        private void btPing_Click(object sender, RoutedEventArgs e)
        {
            ip = tbIP.Text;
            port = tbPort.Text;
            var time = PingIpAddress(ip);
            if (time != null)
            {
                message.setMessageCR($"The ping to IP address {ip} was successful in {time} ms", new SolidColorBrush(Colors.Green), false);

            }
            else
                message.setMessageCR($"The ping to IP address {ip} did not receive a response", new SolidColorBrush(Colors.Red), false);
        }

        /// <summary>
        /// Called by the listening loop through the dispatcher when a read returns zero bytes; the
        /// loop itself releases the client after this returns.
        /// </summary>
        private void remoteConnectionClosed()
        {
            message.setMessageCR("The remote server closed the connection", new SolidColorBrush(Colors.Red), false);
            btConnect.Content = "Connect";
            disableControls(true);
        }

        private void btFileSearch_Click(object sender, RoutedEventArgs e)
        {
            string file = string.Empty;
            //Apertura finestra di dialogo
            Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog();
            openFileDialog.Filter = "TXT files (*.txt)|*.txt"; // Specifica il tipo di file consentito

            bool? result = openFileDialog.ShowDialog();





        }

        private void btClear_Click(object sender, RoutedEventArgs e)
        {
            message.Clear();
        }

        /// <summary>
        /// Saves the log as plain text, so colours are lost; the dialog suggests the name in
        /// tbFileName.
        /// </summary>
        private void btSaveLog_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.SaveFileDialog save = new Microsoft.Win32.SaveFileDialog
            {
                Filter = "Text file (*.txt)|*.txt",
                FileName = tbFileName.Text
            };
            if (save.ShowDialog() == true)
            {
                File.WriteAllText(save.FileName, new System.Windows.Documents.TextRange(
                    rtbOut.Document.ContentStart,
                    rtbOut.Document.ContentEnd).Text);
            }
        }

        #region Textbox event management
        /// <summary>
        /// Invalid input turns the box red and disables Connect at once; valid input restores the
        /// style's background and enables Connect only if all three boxes are valid.
        /// </summary>
        private void tbIP_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox textBox = (TextBox)sender;
            if (!IsValidIP(textBox.Text))
            {
                textBox.Background = new SolidColorBrush(Color.FromArgb(0xFF, 0xEF, 0x7A, 0x7A));//Red
                btConnect.IsEnabled = false;
            }
            else
            {
                textBox.ClearValue(TextBox.BackgroundProperty);
                btConnect.IsEnabled = AreBoxesValid();
            }
        }

        private void tbPort_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox textBox = (TextBox)sender;
            if (!IsValidNumber(textBox.Text))
            {
                textBox.Background = new SolidColorBrush(Color.FromArgb(0xFF, 0xEF, 0x7A, 0x7A));//Red
                btConnect.IsEnabled = false;
            }
            else
            {
                textBox.ClearValue(TextBox.BackgroundProperty);
                btConnect.IsEnabled = AreBoxesValid();
            }
        }

        private void tbTimeout_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox textBox = (TextBox)sender;
            if (!IsValidNumber(textBox.Text))
            {
                textBox.Background = new SolidColorBrush(Color.FromArgb(0xFF, 0xEF, 0x7A, 0x7A));//Red
                btConnect.IsEnabled = false;
            }
            else
            {
                textBox.ClearValue(TextBox.BackgroundProperty);
                btConnect.IsEnabled = AreBoxesValid();
            }
        }

        #endregion

        private void btHelp_Click(object sender, RoutedEventArgs e)
        {
            // The non-short-circuit | reads all three expanders. If any is collapsed all are
            // expanded, otherwise all are collapsed, so a click never leaves them mixed.
            if (!epHelp.IsExpanded | !epColors.IsExpanded | !epConf.IsExpanded)
            {

                epHelp.IsExpanded = true;
                epColors.IsExpanded = true;
                epConf.IsExpanded = true;
            }
            else
            {
                if (epHelp.IsExpanded)
                {
                    epHelp.IsExpanded = false;
                    epColors.IsExpanded = false;
                    epConf.IsExpanded = false;
                }

            }

        }

        /// <summary>
        /// Fills a fixed eight-row reference table once, when the ListView is initialized; con1
        /// equals con2 in every row, so the table shows straight-through wiring.
        /// </summary>
        private void lvWiring_Initialized(object sender, EventArgs e)
        {
            ListView lv = (ListView)sender;
            List<pin> pins = new List<pin>();
            pin? myPin = new pin() { con1 = 1, con2 = 1, colour = "White/Green", function = "Tx+" };
            pins.Add(myPin);
            myPin = new pin() { con1 = 2, con2 = 2, colour = "Green", function = "Tx-" };
            pins.Add(myPin);
            myPin = new pin() { con1 = 3, con2 = 3, colour = "White/Orange", function = "Rx+" };
            pins.Add(myPin);
            myPin = new pin() { con1 = 4, con2 = 4, colour = "Blue", function = "BDD-" };
            pins.Add(myPin);
            myPin = new pin() { con1 = 5, con2 = 5, colour = "White/Blue", function = "BDD+" };
            pins.Add(myPin);
            myPin = new pin() { con1 = 6, con2 = 6, colour = "Orange", function = "Rx-" };
            pins.Add(myPin);
            myPin = new pin() { con1 = 7, con2 = 7, colour = "White/Brown", function = "BDD+" };
            pins.Add(myPin);
            myPin = new pin() { con1 = 8, con2 = 8, colour = "Brown", function = "BDD-" };
            pins.Add(myPin);

            lv.ItemsSource = pins;
        }

        private void btAddTelegram_Click(object sender, RoutedEventArgs e)
        {
            // Rows added at runtime are wired to the same send handler as the initial ones and go
            // after every existing row, including the file row.
            var ucTelSend = new TelegramSend($" ID : {rand.Next(1000000, 9999999)}");
            ucTelSend.StringEvent += new TelegramSend.StringEventHandler(TelegramSend_StringEvent);
            listTelegram.Add(ucTelSend);
            spSend.Children.Add(ucTelSend);
            // Scrolls so the new row is visible at the bottom of the list.
            svTelegram.ScrollToEnd();
        }

        private void btAddFileTelegram_Click(object sender, RoutedEventArgs e)
        {
            // Same as the text-row case but for a file row; both kinds share spSend, so text and
            // file rows can be interleaved.
            var ucTelSend = new TelegramFileSend($" ID : {rand.Next(1000000, 9999999)}");
            ucTelSend.StringEvent += new TelegramFileSend.StringEventHandler(TelegramSend_StringEvent);
            listTelegramFile.Add(ucTelSend);
            spSend.Children.Add(ucTelSend);
            svTelegram.ScrollToEnd();
        }

    }
}
