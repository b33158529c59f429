/*
 * Runs a Modbus TCP server inside a WPF tab, serving four 10000-entry tables (coils, discrete
 * inputs, holding registers and input registers) to network clients and showing the configured
 * slice of one table. The start button opens a TcpListener and accepts clients on the UI context.
 * Each client runs on a thread-pool task that reads MBAP frames, dispatches on the function code
 * to read or write the shared arrays, and sends back a response built from the request header.
 * Worker code reaches the controls only through Dispatcher.Invoke. The slave ID, offset and length
 * boxes are clamped and turned into display addresses that rebuild the data panel, and the slave
 * ID is also the unit ID clients must send.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Reflection.Emit;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Win32;
using TyrantSuite.Class;
using TyrantSuite.RTU_Server;
using static TyrantSuite.Tabs.ModbusRTUServer;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Color = System.Windows.Media.Color;
using FontFamily = System.Windows.Media.FontFamily;
using Path = System.IO.Path;

namespace TyrantSuite.Tabs
{
    /// <summary>
    /// Interaction logic for MosbusTCPServer.xaml
    /// </summary>
    public partial class MosbusTCPServer : UserControl
    {
        /// <summary>
        /// ID is both the displayed slave ID and the unit ID that incoming requests must carry.
        /// offset and lenght are the 0-based array start and the row count shown in the panel.
        /// startAdress and endAdress are only the display numbering computed by setAdress.
        /// </summary>
        private int ID, function, offset, lenght, startAdress, endAdress;
        /// <summary>
        /// The four data tables are read and written by client tasks on pool threads, and the panel
        /// rows are built from them on the UI thread.
        /// </summary>
        private readonly bool[] coil = new bool[ModbusDataSize];
        private readonly bool[] input = new bool[ModbusDataSize];
        private readonly int[] inputReg = new int[ModbusDataSize];
        private readonly int[] holdingReg = new int[ModbusDataSize];
        private TcpListener? tcpListener;
        private CancellationTokenSource? serverCancellationToken;
        /// <summary>
        /// Decides whether the connect button starts or stops the server. StopServer clears it, and
        /// the accept loop checks it to leave after the listener stops.
        /// </summary>
        private bool serverRunning = false;
        /// <summary>
        /// Set while UpdateSlaveTextBoxes writes the boxes, so the TextChanged and SelectionChanged
        /// handlers ignore the changes the code makes itself.
        /// </summary>
        private bool isUpdatingSlaveFields = false;
        /// <summary>
        /// Size of each table and upper bound for every address check. Request addresses must fall
        /// in 0..9999.
        /// </summary>
        const int ModbusDataSize = 10000;

        /// <summary>
        /// Wires the parameter, ping and connect handlers. The first clamp and panel build wait for
        /// Loaded, because the parameter handlers return early until the control is loaded.
        /// </summary>
        public MosbusTCPServer()
        {
            // Must run first: the handler subscriptions below need the controls it creates.
            InitializeComponent();

            tbSlaveID.TextChanged += slaveParamChanged_TextChangedAsync;
            tbOffsetRegister.TextChanged += slaveParamChanged_TextChangedAsync;
            tbNRegister.TextChanged += slaveParamChanged_TextChangedAsync;
            cbFunction.SelectionChanged += cbFunction_SelectionChanged;

            btPing.Click += btPing_Click;
            btConnect.Click += btConnect_Click;

            Loaded += MosbusTCPServer_Loaded;
            UpdateServerStatus("Stopped");
        }

        /// <summary>
        /// Runs the same clamp-then-address sequence as the parameter handlers. It then builds the
        /// panel again, although setAdress has already built it through updateInfo.
        /// </summary>
        private void MosbusTCPServer_Loaded(object sender, RoutedEventArgs e)
        {
            ReadAndLimitSlaveConfiguration();
            setAdress(ID, cbFunction, offset, lenght);
            responseBuilding();
        }

        private void cbIP_Initialized(object sender, EventArgs e)
        {
            System.Windows.Controls.ComboBox comboBox = (System.Windows.Controls.ComboBox)sender;
            comboBox.Items.Clear();

            // Optional fallback
            comboBox.Items.Add("127.0.0.1");

            foreach (NetworkInterface ni in NetworkInterface.GetAllNetworkInterfaces())
            {
                // Only real network interfaces that are UP
                if (ni.OperationalStatus != OperationalStatus.Up)
                    continue;

                foreach (UnicastIPAddressInformation ip in ni.GetIPProperties().UnicastAddresses)
                {
                    // IPv4 only
                    if (ip.Address.AddressFamily != AddressFamily.InterNetwork)
                        continue;

                    // Ignore loopback
                    if (IPAddress.IsLoopback(ip.Address))
                        continue;

                    string ipString = ip.Address.ToString();

                    // Avoid duplicates
                    if (!comboBox.Items.Contains(ipString))
                        comboBox.Items.Add(ipString);
                }
            }

            if (comboBox.Items.Count > 0)
            {
                comboBox.SelectedIndex = 0;
            }
            else
            {
                AppendResponse("No valid local IPv4 address found", Brushes.Red);
            }
            gbIP.Header = $"Server IP  ({cbIP.Items.Count} address)";
        }

        /// <summary>
        /// If any of the three expanders is collapsed, all three are opened. They close only when
        /// all three were already open.
        /// </summary>
        private void btHelp_Click(object sender, RoutedEventArgs e)
        {
            if (!epHelp.IsExpanded || !epColors.IsExpanded || !epConf.IsExpanded)
            {
                epHelp.IsExpanded = true;
                epColors.IsExpanded = true;
                epConf.IsExpanded = true;
                return;
            }

            epHelp.IsExpanded = false;
            epColors.IsExpanded = false;
            epConf.IsExpanded = false;
        }

        /// <summary>
        /// Saves the plain text of both panes into one file, request pane first under the SENT
        /// marker and response pane under RECEIVED.
        /// </summary>
        private void btSaveLog_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog dlg = new SaveFileDialog
            {
                Filter = "Text file (*.txt)|*.txt"
            };

            if (dlg.ShowDialog() == true)
            {
                string request = new System.Windows.Documents.TextRange(tbRTURequest.Document.ContentStart, tbRTURequest.Document.ContentEnd).Text;
                string response = new System.Windows.Documents.TextRange(tbRTUResponse.Document.ContentStart, tbRTUResponse.Document.ContentEnd).Text;

                StringBuilder output = new StringBuilder();
                output.AppendLine("----- SENT -----");
                output.AppendLine(request);
                output.AppendLine("----- RECEIVED -----");
                output.AppendLine(response);
                File.WriteAllText(dlg.FileName, output.ToString());
            }
        }

        private void btClear_Click(object sender, RoutedEventArgs e)
        {
            tbRTURequest.Document.Blocks.Clear();
            tbRTUResponse.Document.Blocks.Clear();

            AppendResponse("Console cleared", Brushes.Green);
        }

        /// <summary>
        /// Rejects any typed text that contains a non-digit, so the numeric boxes only receive
        /// digits from keystrokes.
        /// </summary>
        private void PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            Regex regex = new Regex("[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
        }

        /// <summary>
        /// Maps the selected table to a function code, an access label and a display start address.
        /// For example, holding registers (index 2) with offset 5 and length 10 give function 3,
        /// start 40005 and end 40015. Coils start at the bare offset and discrete inputs at 10000
        /// plus the offset. The values are stored in fields and pushed to the info labels, which
        /// also rebuilds the panel.
        /// </summary>
        private void setAdress(int ID, System.Windows.Controls.ComboBox cb, int offset, int lenght)
        {
            switch (cb.SelectedIndex)
            {
                case 0:
                    startAdress = offset;
                    tbAccess.Text = "R/W";
                    tbAccess.ToolTip = "Read and write";
                    function = 1;
                    break;
                case 1:
                    startAdress = ModbusDataSize + offset;
                    tbAccess.Text = "R";
                    tbAccess.ToolTip = "Read only";
                    function = 2;
                    break;
                case 2:
                    startAdress = 40000 + offset;
                    tbAccess.Text = "R/W";
                    tbAccess.ToolTip = "Read and write";
                    function = 3;
                    break;
                case 3:
                    startAdress = 30000 + offset;
                    tbAccess.Text = "R";
                    tbAccess.ToolTip = "Read only";
                    function = 4;
                    break;
            }
            endAdress = startAdress + lenght;
            this.ID = ID;
            this.offset = offset;
            this.lenght = lenght;
            updateInfo();
        }

        /// <summary>
        /// Each keystroke waits 300 ms and then rereads all three boxes, so rapid typing starts
        /// several passes that each apply whatever text is current when they resume.
        /// </summary>
        private async void slaveParamChanged_TextChangedAsync(object sender, TextChangedEventArgs e)
        {
            if (!IsLoaded)
                return;

            // This check runs before the await, while UpdateSlaveTextBoxes still has the flag set,
            // so the handler's own text writes do not start another pass.
            if (isUpdatingSlaveFields)
                return;

            await Task.Delay(300);
            ReadAndLimitSlaveConfiguration();
            setAdress(ID, cbFunction, offset, lenght);
        }

        private void cbFunction_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!IsLoaded)
                return;

            if (isUpdatingSlaveFields)
                return;

            ReadAndLimitSlaveConfiguration();
            setAdress(ID, cbFunction, offset, lenght);
        }

        /// <summary>
        /// Clamps the boxes to slave ID 0..247, offset 0..9999 and length 1..50, then trims the
        /// length so offset plus length stays within 10000. For example, offset 9990 with length 50
        /// becomes length 10. The corrected values are written back to the boxes.
        /// </summary>
        private void ReadAndLimitSlaveConfiguration()
        {
            ID = convert.StringToInt(tbSlaveID, 0, 247);
            offset = convert.StringToInt(tbOffsetRegister, 0, 9999);
            lenght = convert.StringToInt(tbNRegister, 0, 50);

            if (ID < 0)
                ID = 0;

            if (ID > 247)
                ID = 247;

            if (offset < 0)
                offset = 0;

            if (offset >= ModbusDataSize)
                offset = 9999;

            if (lenght <= 0)
                lenght = 1;

            if (offset + lenght > ModbusDataSize)
                lenght = ModbusDataSize - offset;

            UpdateSlaveTextBoxes();
        }

        /// <summary>
        /// Writes a box only when its text differs and puts the caret at the end. This avoids a
        /// TextChanged event for values that did not change and keeps the caret from jumping to the
        /// start.
        /// </summary>
        private void UpdateSlaveTextBoxes()
        {
            isUpdatingSlaveFields = true;

            if (tbSlaveID.Text != ID.ToString())
            {
                tbSlaveID.Text = ID.ToString();
                tbSlaveID.CaretIndex = tbSlaveID.Text.Length;
            }

            if (tbOffsetRegister.Text != offset.ToString())
            {
                tbOffsetRegister.Text = offset.ToString();
                tbOffsetRegister.CaretIndex = tbOffsetRegister.Text.Length;
            }

            if (tbNRegister.Text != lenght.ToString())
            {
                tbNRegister.Text = lenght.ToString();
                tbNRegister.CaretIndex = tbNRegister.Text.Length;
            }

            isUpdatingSlaveFields = false;
        }

        /// <summary>
        /// Shows the configured slave, function and address range, then rebuilds the data rows for
        /// the new settings.
        /// </summary>
        private void updateInfo()
        {
            tbInfoSlaveID.Text = $"Slave ID = {ID}";
            tbInfoFunctionCode.Text = $"Function Code = {function}";
            tbInfoStartAdress.Text = $"Start Address = {startAdress}";
            tbInfoEndAdress.Text = $"End Address = {endAdress}";
            responseBuilding();
        }

        private void UpdateServerStatus(string status)
        {
            tbInfoCRC.Text = "Status = " + status;
        }

        /// <summary>
        /// Replaces every row of the panel with one row per configured entry. Each row gets the
        /// selected table, its array index (offset + i) and its display address (startAdress + i).
        /// The write handlers also call it on the UI thread to show values written by clients.
        /// </summary>
        private void responseBuilding()
        {
            spDataFormat.Children.Clear();

            if (offset < 0)
                offset = 0;

            if (offset >= ModbusDataSize)
                offset = 9999;

            if (lenght <= 0)
                return;

            int configuredLength = lenght;
            // Trims the row count so arrayIndex never passes the last table entry. Offset 9995
            // with length 20 gives 5 rows.
            if (offset + configuredLength > ModbusDataSize)
                configuredLength = ModbusDataSize - offset;

            for (int i = 0; i < configuredLength; i++)
            {
                int arrayIndex = offset + i;
                int displayAddress = startAdress + i;

                // The case order matches setAdress. Index 2 pairs holding registers with code 3
                // and index 3 pairs input registers with code 4.
                switch (cbFunction.SelectedIndex)
                {
                    case 0:
                        spDataFormat.Children.Add(new responseDataFormat(displayAddress, 1, coil, arrayIndex));
                        break;

                    case 1:
                        spDataFormat.Children.Add(new responseDataFormat(displayAddress, 2, input, arrayIndex));
                        break;

                    case 2:
                        spDataFormat.Children.Add(new responseDataFormat(displayAddress, 3, holdingReg, arrayIndex));
                        break;

                    case 3:
                        spDataFormat.Children.Add(new responseDataFormat(displayAddress, 4, inputReg, arrayIndex));
                        break;
                }
            }
        }

        /// <summary>
        /// Builds the log line for a sent response. Frames shorter than the 12 bytes that hold
        /// address and quantity get a generic text. A set high bit in the response function byte
        /// marks an exception, whose code is byte 8.
        /// </summary>
        private string GetServerResponseDescription(byte[] request, byte[] response)
        {
            if (request == null || request.Length < 12)
                return "Response sent";

            if (response == null || response.Length < 8)
                return "Invalid response";

            int receivedFunction = request[7];

            if ((response[7] & 0x80) != 0)
            {
                int exceptionCode = response.Length >= 9 ? response[8] : 0;

                return $"Exception response sent | " +
                       $"Function: {receivedFunction} | " +
                       $"Code: {exceptionCode}";
            }

            // Address and quantity are big-endian words at bytes 8-9 and 10-11. For example, 00 0A
            // 00 05 gives start 10 and quantity 5. For functions 5 and 6 the second word is the
            // written value, so it is left out of those texts.
            int startAddress = (request[8] << 8) + request[9];
            int quantity = (request[10] << 8) + request[11];

            switch (receivedFunction)
            {
                case 1:
                    return $"Response sent | Read Coils | Start: {startAddress} | Quantity: {quantity}";

                case 2:
                    return $"Response sent | Read Discrete Inputs | Start: {startAddress} | Quantity: {quantity}";

                case 3:
                    return $"Response sent | Read Holding Registers | Start: {startAddress} | Quantity: {quantity}";

                case 4:
                    return $"Response sent | Read Input Registers | Start: {startAddress} | Quantity: {quantity}";

                case 5:
                    return $"Response sent | Write Single Coil | Address: {startAddress}";

                case 6:
                    return $"Response sent | Write Single Register | Address: {startAddress}";

                case 15:
                    return $"Response sent | Write Multiple Coils | Start: {startAddress} | Quantity: {quantity}";

                case 16:
                    return $"Response sent | Write Multiple Registers | Start: {startAddress} | Quantity: {quantity}";

                default:
                    return $"Response sent | Function Code: {receivedFunction}";
            }
        }

        /// <summary>
        /// Formats the same function names as the response text for the request log. The caller
        /// passes zeros when the frame was too short to hold address and quantity.
        /// </summary>
        private string GetServerRequestDescription(int receivedFunction, int requestStartAddress, int requestQuantity)
        {
            switch (receivedFunction)
            {
                case 1:
                    return $"Client request | Read Coils | Start: {requestStartAddress} | Quantity: {requestQuantity}";

                case 2:
                    return $"Client request | Read Discrete Inputs | Start: {requestStartAddress} | Quantity: {requestQuantity}";

                case 3:
                    return $"Client request | Read Holding Registers | Start: {requestStartAddress} | Quantity: {requestQuantity}";

                case 4:
                    return $"Client request | Read Input Registers | Start: {requestStartAddress} | Quantity: {requestQuantity}";

                case 5:
                    return $"Client request | Write Single Coil | Address: {requestStartAddress}";

                case 6:
                    return $"Client request | Write Single Register | Address: {requestStartAddress}";

                case 15:
                    return $"Client request | Write Multiple Coils | Start: {requestStartAddress} | Quantity: {requestQuantity}";

                case 16:
                    return $"Client request | Write Multiple Registers | Start: {requestStartAddress} | Quantity: {requestQuantity}";

                default:
                    return $"Client request | Function Code: {receivedFunction}";
            }
        }

        /// <summary>
        /// Sends one ping with a 1000 ms timeout to the address typed in the IP box. Failures that
        /// throw, such as an unparsable host, are logged instead of raised.
        /// </summary>
        private async void btPing_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                using Ping ping = new Ping();
                PingReply reply = await ping.SendPingAsync(cbIP.Text, 1000);

                if (reply.Status == IPStatus.Success)
                {
                    AppendResponse(
                        $"Ping OK: {reply.RoundtripTime} ms",
                        Brushes.Green);
                }
                else
                {
                    AppendResponse(
                        $"Ping error: {reply.Status}",
                        Brushes.Red);
                }
            }
            catch (Exception ex)
            {
                AppendResponse("Ping error: " + ex.Message, Brushes.Red);
            }
        }

        /// <summary>
        /// One button toggles the server. While the server runs, the awaited StartServerAsync call
        /// stays pending until the accept loop ends.
        /// </summary>
        private async void btConnect_Click(object sender, RoutedEventArgs e)
        {
            if (!serverRunning)
            {
                await StartServerAsync();
            }
            else
            {
                StopServer();
            }
        }
        private async Task StartServerAsync()
        {
            try
            {
                // A port that parses but lies outside the valid range makes the TcpListener
                // constructor throw, which the general catch reports below.
                if (!int.TryParse(tbPort.Text, out int port))
                {
                    AppendResponse("Invalid port", Brushes.Red);
                    return;
                }

                // Text that is not an IP address makes the server listen on all interfaces.
                if (!IPAddress.TryParse(cbIP.Text, out IPAddress? serverAddress))
                {
                    serverAddress = IPAddress.Any;
                }

                tcpListener = new TcpListener(serverAddress, port);
                tcpListener.Start();

                serverCancellationToken = new CancellationTokenSource();
                serverRunning = true;

                btConnect.Content = "Stop Server";
                cbIP.IsEnabled = false;
                tbPort.IsEnabled = false;
                UpdateServerStatus("Running");

                AppendResponse(
                    $"Server started on {serverAddress}:{port}",
                    Brushes.Green);

                // Runs the accept loop until stop. Errors raised while starting, such as a port
                // already in use, land in the catch below and restore the idle UI.
                await AcceptClientsAsync(serverCancellationToken.Token);
            }
            catch (ObjectDisposedException)   // La exception normale quan fem click Stop abans del Stop
            {
            }
            catch (Exception ex)
            {
                serverRunning = false;
                btConnect.Content = "Start Server";
                cbIP.IsEnabled = true;
                tbPort.IsEnabled = true;
                UpdateServerStatus("Error");

                AppendResponse("Server error: " + ex.Message, Brushes.Red);
            }
        }


        /// <summary>
        /// Cancelling the token closes every connected client through its registration. Stopping
        /// the listener makes the pending accept throw, and the accept loop then exits because
        /// serverRunning is false. Errors from either call are ignored so the UI always returns to
        /// the stopped state.
        /// </summary>
        private void StopServer()
        {
            try
            {
                serverCancellationToken?.Cancel();
                tcpListener?.Stop();
            }
            catch
            {
            }

            serverRunning = false;
            btConnect.Content = "Start Server";
            cbIP.IsEnabled = true;
            tbPort.IsEnabled = true;
            UpdateServerStatus("Stopped");

            AppendResponse("Server stopped", Brushes.Green);
        }

        // Accetp clients one by one and start a thread to handle them
        private async Task AcceptClientsAsync(CancellationToken token)
        {
            // Started from the click handler, so each await resumes on the UI thread. That is why
            // AppendResponse is called here without Dispatcher.Invoke.
            while (!token.IsCancellationRequested)
            {
                TcpClient client;

                try
                {
                    // Throws once StopServer stops the listener. The catch below then ends the
                    // loop, because StopServer finishes on the UI thread and clears serverRunning
                    // before this continuation runs.
                    client = await tcpListener!.AcceptTcpClientAsync();

                    AppendResponse(
                        $"Client connected: {client.Client.RemoteEndPoint}",
                        Brushes.Green);

                    // Fire-and-forget: there is no limit on clients and they are not tracked.
                    // StopServer cancels the token, and HandleClientAsync closes its client then.
                    _ = Task.Run(() => HandleClientAsync(client, token));
                }
                catch
                {
                    // While the server is still running, an accept failure is swallowed and the
                    // loop waits for the next client.
                    if (!serverRunning)
                        break;
                }
            }
        }
        // handle client requests
        private async Task HandleClientAsync(TcpClient client, CancellationToken token)
        {
            // Runs on a pool thread, so every UI update goes through Dispatcher.Invoke. One
            // request is answered before the next frame is read.
            using (client)
            {
                NetworkStream stream = client.GetStream();
                // StopServer cancels the token; closing the client then ends a pending read.
                using var stopRegistration = token.Register(client.Close);

                while (!token.IsCancellationRequested && client.Connected)
                {
                    try
                    {
                        byte[]? request = await ReadModbusTcpFrameAsync(stream);

                        // A null frame means the client closed the connection before sending a
                        // header, which ends the session normally.
                        if (request == null || request.Length == 0)
                            break;

                        Dispatcher.Invoke(() => AppendRequest("RX: " + BytesToHex(request), Brushes.Pink));

                        byte[] response = ProcessModbusTcpRequest(request);
                        // The response is written before it is logged. A write error reaches the
                        // catch, which logs it and drops the client.
                        await stream.WriteAsync(response, 0, response.Length, token);

                        Dispatcher.Invoke(() =>
                        {
                            AppendResponse(GetServerResponseDescription(request, response), Brushes.Green);
                            AppendResponse("TX: " + BytesToHex(response), Brushes.White);
                        });
                    }
                    catch (Exception ex)
                    {
                        Dispatcher.Invoke(() => AppendResponse("Client error: " + ex.Message, Brushes.Red));
                        break;
                    }
                }
            }

            // Runs after the using block has disposed the client, for both normal close and error
            // exits.
            Dispatcher.Invoke(() => AppendResponse("Client disconnected", Brushes.Green));
        }

        /// <summary>
        /// Reads one frame as a 7-byte MBAP header (transaction, protocol, length, unit ID) and
        /// then the bytes that the length field counts after the unit ID. For example, length 6
        /// means 5 more bytes: the function code and two words.
        /// </summary>
        private async Task<byte[]?> ReadModbusTcpFrameAsync(NetworkStream stream)
        {
            byte[] header = new byte[7];

            int readHeader = await ReadExactAsync(stream, header, 0, 7);

            if (readHeader == 0)
                return null;           // Client tancat

            if (readHeader != 7)
                throw new Exception("Incomplete MBAP header");

            // The length counts the unit ID plus the PDU, so the remaining byte count is length -
            // 1. A length of 1 yields a 7-byte frame, which ProcessModbusTcpRequest rejects by
            // throwing.
            int length = (header[4] << 8) + header[5];

            if (length <= 0)
                throw new Exception("Invalid Modbus length");

            byte[] pdu = new byte[length - 1];

            int readPdu = await ReadExactAsync(stream, pdu, 0, pdu.Length);

            if (readPdu != pdu.Length)
                throw new Exception("Incomplete Modbus request");

            byte[] frame = new byte[7 + pdu.Length];

            Buffer.BlockCopy(header, 0, frame, 0, 7);
            Buffer.BlockCopy(pdu, 0, frame, 7, pdu.Length);

            return frame;
        }

        /// <summary>
        /// Loops until count bytes arrive or the stream reports end of data, and returns the number
        /// actually read. No token is passed; a pending read ends when the client is closed by the
        /// token registration.
        /// </summary>
        private async Task<int> ReadExactAsync(NetworkStream stream, byte[] buffer, int offset, int count)
        {
            int totalRead = 0;

            while (totalRead < count)
            {
                int read = await stream.ReadAsync(buffer, offset + totalRead, count - totalRead);

                if (read == 0)
                    break;

                totalRead += read;
            }

            return totalRead;
        }

        private byte[] ProcessModbusTcpRequest(byte[] request)
        {
            // Modbus TCP minimum:
            // MBAP = 7 bytes
            // Function code = 1 byte

            if (request.Length < 8)
                throw new Exception("Invalid Modbus TCP request");

            // Protocol ID must be 0 and the unit ID must equal the configured slave ID. Otherwise
            // an exception frame with code 0x01 or 0x0B is returned and no table is touched.
            int protocolId = (request[2] << 8) + request[3];

            int unitId = request[6]; // Slave ID in Modbus TCP

            int receivedFunction = request[7];

            if (protocolId != 0)
            {
                return BuildExceptionResponse(request, receivedFunction, 0x01);
            }

            if (unitId != ID)
            {
                return BuildExceptionResponse(request, receivedFunction, 0x0B);
            }

            int requestStartAddress = 0;
            int requestQuantity = 0;

            // Address and quantity are read only for the request log line; each handler parses and
            // checks them again itself.
            if (request.Length >= 12)
            {
                requestStartAddress = (request[8] << 8) + request[9];
                requestQuantity = (request[10] << 8) + request[11];
            }

            Dispatcher.Invoke(() => 
                AppendRequest(GetServerRequestDescription(receivedFunction, requestStartAddress, requestQuantity), Brushes.Green));
            
            switch (receivedFunction)
            {
                case 1:
                    return ProcessReadBoolRequest(request, coil);

                case 2:
                    return ProcessReadBoolRequest(request, input);

                case 3:
                    return ProcessReadRegisterRequest(request, holdingReg);

                case 4:
                    return ProcessReadRegisterRequest(request, inputReg);

                case 5:
                    return ProcessWriteSingleCoilRequest(request);

                case 6:
                    return ProcessWriteSingleRegisterRequest(request);

                case 15:
                    return ProcessWriteMultipleCoilsRequest(request);

                case 16:
                    return ProcessWriteMultipleRegistersRequest(request);

                default:
                    return BuildExceptionResponse(request, receivedFunction, 0x01);
            }
        }

        /// <summary>
        /// Checks a 0-based request range against the tables. For example, start 9995 with quantity
        /// 10 ends at 10005, which exceeds 10000 and is rejected.
        /// </summary>
        private bool IsValidDataRange(int startAddress, int quantity)
        {
            if (startAddress < 0)
                return false;

            if (quantity <= 0)
                return false;

            if (startAddress >= ModbusDataSize)
                return false;

            if (startAddress + quantity > ModbusDataSize)
                return false;

            return true;
        }

        /// <summary>
        /// Serves function 1 or 2 from the given bool table. A bad quantity gives exception 0x03
        /// and a bad range gives 0x02.
        /// </summary>
        private byte[] ProcessReadBoolRequest(byte[] request, bool[] source)
        {
            if (request.Length < 12)
            {
                return BuildExceptionResponse(request, request[7], 0x03);
            }

            int receivedFunction = request[7];

            int requestStartAddress = (request[8] << 8) + request[9];   //Adress
            int requestQuantity = (request[10] << 8) + request[11];     //lengh

            // Capping a read at 2000 keeps the byte count at or below 250, so it fits in the
            // single count byte.
            if (requestQuantity <= 0 || requestQuantity > 2000)
            {
                return BuildExceptionResponse(request, receivedFunction, 0x03);
            }

            if (!IsValidDataRange(requestStartAddress, requestQuantity))
            {
                return BuildExceptionResponse(request, receivedFunction, 0x02);
            }

            // Rounds up to whole bytes. For example, 10 coils need 2 bytes.
            int byteCount = (requestQuantity + 7) / 8;

            byte[] data = new byte[byteCount];

            for (int i = 0; i < requestQuantity; i++)       //mapes dins el rang
            {
                int arrayIndex = requestStartAddress + i;

                if (arrayIndex >= 0 && arrayIndex < source.Length)
                {
                    if (source[arrayIndex])
                    {
                        // Packs bits least significant first. For example, the tenth requested
                        // coil (i = 9) sets bit 1 of byte 1.
                        int targetByte = i / 8;
                        int targetBit = i % 8;

                        data[targetByte] |= (byte)(1 << targetBit);
                    }
                }
            }

            Dispatcher.Invoke(() => UpdateUiFromRequest(receivedFunction, requestStartAddress, requestQuantity));

            byte[] pdu = new byte[2 + byteCount];

            pdu[0] = (byte)receivedFunction;
            pdu[1] = (byte)byteCount;

            Buffer.BlockCopy(data, 0, pdu, 2, byteCount);

            return BuildResponse(request, pdu);
        }

        /// <summary>
        /// Serves function 3 or 4 from the given int table as big-endian words.
        /// </summary>
        private byte[] ProcessReadRegisterRequest(byte[] request, int[] source)
        {
            if (request.Length < 12)
            {
                return BuildExceptionResponse(request, request[7], 0x03);
            }

            int receivedFunction = request[7];
            int requestStartAddress = (request[8] << 8) + request[9];       // Adress
            int requestQuantity = (request[10] << 8) + request[11];         // lengh

            // Capping a read at 125 registers keeps the byte count at or below 250, so it fits in
            // pdu[1].
            if (requestQuantity <= 0 || requestQuantity > 125)
            {
                return BuildExceptionResponse(request, receivedFunction, 0x03);
            }

            if (!IsValidDataRange(requestStartAddress, requestQuantity))
            {
                return BuildExceptionResponse(request, receivedFunction, 0x02);
            }
            byte[] pdu = new byte[2 + requestQuantity * 2];

            pdu[0] = (byte)receivedFunction;
            pdu[1] = (byte)(requestQuantity * 2);

            for (int i = 0; i < requestQuantity; i++)   //mapes dins el rang
            {
                int arrayIndex = requestStartAddress + i;

                int value = 0;

                if (arrayIndex >= 0 && arrayIndex < source.Length)
                {
                    value = source[arrayIndex];
                }

                // The tables hold ints, so values are clamped to 0..65535 before splitting. For
                // example, 300 is sent as 01 2C.
                if (value < 0)
                    value = 0;

                if (value > 65535)
                    value = 65535;

                int pduIndex = 2 + i * 2;

                pdu[pduIndex] = (byte)(value >> 8);
                pdu[pduIndex + 1] = (byte)(value & 0xFF);
            }
            Dispatcher.Invoke(() => UpdateUiFromRequest(receivedFunction, requestStartAddress, requestQuantity));

            return BuildResponse(request, pdu);
        }

        /// <summary>
        /// Function 5 accepts only FF00 (on) or 0000 (off); any other value gives 0x03. The normal
        /// reply repeats the request's function, address and value.
        /// </summary>
        private byte[] ProcessWriteSingleCoilRequest(byte[] request)
        {
            if (request.Length < 12)
            {
                return BuildExceptionResponse(request, request[7], 0x03);
            }

            int requestStartAddress = (request[8] << 8) + request[9];
            int coilValue = (request[10] << 8) + request[11];

            if (coilValue != 0x0000 && coilValue != 0xFF00)
            {
                return BuildExceptionResponse(request, 5, 0x03);
            }

            if (!IsValidDataRange(requestStartAddress, 1))
            {
                return BuildExceptionResponse(request, 5, 0x02);
            }

            coil[requestStartAddress] = coilValue == 0xFF00;

            Dispatcher.Invoke(() =>
            {
                UpdateUiFromRequest(5, requestStartAddress, 1);
                // Rebuilds the panel so a written coil inside the displayed range shows its new
                // state.
                responseBuilding();
            });

            return EchoWriteResponse(request);
        }

        /// <summary>
        /// Function 6 stores the two-byte value directly, so it is always within 0..65535. The
        /// address must pass the range check.
        /// </summary>
        private byte[] ProcessWriteSingleRegisterRequest(byte[] request)
        {
            if (request.Length < 12)
            {
                return BuildExceptionResponse(request, request[7], 0x03);
            }

            int requestStartAddress = (request[8] << 8) + request[9];
            int registerValue = (request[10] << 8) + request[11];

            if (!IsValidDataRange(requestStartAddress, 1))
            {
                return BuildExceptionResponse(request, 6, 0x02);
            }

            holdingReg[requestStartAddress] = registerValue;

            Dispatcher.Invoke(() =>
            {
                UpdateUiFromRequest(6, requestStartAddress, 1);
                responseBuilding();
            });

            return EchoWriteResponse(request);
        }

        /// <summary>
        /// Function 15 checks the quantity (1..1968), the range, that byte 12 equals the rounded-up
        /// byte count, and that the frame really holds that many bytes. The checks run in that
        /// order, and coils are written only after all of them pass.
        /// </summary>
        private byte[] ProcessWriteMultipleCoilsRequest(byte[] request)
        {
            if (request.Length < 13)
            {
                return BuildExceptionResponse(request, request[7], 0x03);
            }

            int requestStartAddress = (request[8] << 8) + request[9];
            int coilQuantity = (request[10] << 8) + request[11];
            int byteCount = request[12];

            int expectedByteCount = (coilQuantity + 7) / 8;

            if (coilQuantity <= 0 || coilQuantity > 1968)
            {
                return BuildExceptionResponse(request, 15, 0x03);
            }

            if (!IsValidDataRange(requestStartAddress, coilQuantity))
            {
                return BuildExceptionResponse(request, 15, 0x02);
            }

            if (byteCount != expectedByteCount)
            {
                return BuildExceptionResponse(request, 15, 0x03);
            }

            if (request.Length < 13 + byteCount)
            {
                return BuildExceptionResponse(request, 15, 0x03);
            }

            for (int i = 0; i < coilQuantity; i++)
            {
                // Coil data starts at byte 13 and is packed least significant bit first. For
                // example, coil i = 10 is bit 2 of byte 14.
                int requestByte = 13 + (i / 8);
                int requestBit = i % 8;

                bool value = (request[requestByte] & (1 << requestBit)) != 0;

                int arrayIndex = requestStartAddress + i;

                if (arrayIndex >= 0 && arrayIndex < coil.Length)
                {
                    coil[arrayIndex] = value;
                }
            }
            Dispatcher.Invoke(() =>
            {
                UpdateUiFromRequest(15, requestStartAddress, coilQuantity);
                responseBuilding();
            });

            // The reply carries only the function code with the start address and quantity copied
            // from the request.
            byte[] pdu = new byte[5];

            pdu[0] = 15;
            pdu[1] = request[8];
            pdu[2] = request[9];
            pdu[3] = request[10];
            pdu[4] = request[11];

            return BuildResponse(request, pdu);
        }

        /// <summary>
        /// Function 16 needs a byte count of exactly twice the quantity (at most 246 for the
        /// 123-register cap) and enough frame bytes before any register changes.
        /// </summary>
        private byte[] ProcessWriteMultipleRegistersRequest(byte[] request)
        {
            if (request.Length < 13)
            {
                return BuildExceptionResponse(request, request[7], 0x03);
            }

            int requestStartAddress = (request[8] << 8) + request[9];
            int registerQuantity = (request[10] << 8) + request[11];
            int byteCount = request[12];

            if (registerQuantity <= 0 || registerQuantity > 123)
            {
                return BuildExceptionResponse(request, 16, 0x03);
            }

            if (!IsValidDataRange(requestStartAddress, registerQuantity))
            {
                return BuildExceptionResponse(request, 16, 0x02);
            }

            if (byteCount != registerQuantity * 2)
            {
                return BuildExceptionResponse(request, 16, 0x03);
            }

            if (request.Length < 13 + byteCount)
            {
                return BuildExceptionResponse(request, 16, 0x03);
            }

            for (int i = 0; i < registerQuantity; i++)
            {
                int requestIndex = 13 + (i * 2);

                // Each register is a big-endian word. For example, bytes 01 2C store 300.
                int value = (request[requestIndex] << 8) + request[requestIndex + 1];

                int arrayIndex = requestStartAddress + i;

                if (arrayIndex >= 0 && arrayIndex < holdingReg.Length)
                {
                    holdingReg[arrayIndex] = value;
                }
            }
            Dispatcher.Invoke(() =>
            {
                UpdateUiFromRequest(16, requestStartAddress, registerQuantity);
                responseBuilding();
            });

            byte[] pdu = new byte[5];

            pdu[0] = 16;
            pdu[1] = request[8];
            pdu[2] = request[9];
            pdu[3] = request[10];
            pdu[4] = request[11];

            return BuildResponse(request, pdu);
        }
        /// <summary>
        /// For functions 5 and 6, the normal reply is the request PDU itself: function code,
        /// address word and value word.
        /// </summary>
        private byte[] EchoWriteResponse(byte[] request)
        {
            byte[] pdu = new byte[5];

            pdu[0] = request[7];
            pdu[1] = request[8];
            pdu[2] = request[9];
            pdu[3] = request[10];
            pdu[4] = request[11];

            return BuildResponse(request, pdu);
        }

        /// <summary>
        /// Wraps a PDU in an MBAP header that copies the request's transaction ID and unit ID, so
        /// the client can match the reply.
        /// </summary>
        private byte[] BuildResponse(byte[] request, byte[] pdu)
        {
            byte[] response = new byte[7 + pdu.Length];

            response[0] = request[0];   // Transaction ID
            response[1] = request[1];

            response[2] = 0x00;         // Protocol ID
            response[3] = 0x00;

            // Matches the length rule used when reading. A 2-byte exception PDU gives length 3 and
            // a 9-byte response.
            int pduLength = 1 + pdu.Length; // Unit ID + PDU

            response[4] = (byte)(pduLength >> 8);
            response[5] = (byte)(pduLength & 0xFF);

            response[6] = request[6];   // Unit ID

            Buffer.BlockCopy(pdu, 0, response, 7, pdu.Length);

            return response;
        }

        /// <summary>
        /// Marks the function code with the high bit. For example, function 3 becomes 0x83,
        /// followed by the one-byte exception code.
        /// </summary>
        private byte[] BuildExceptionResponse(byte[] request, int receivedFunction, byte exceptionCode)
        {
            byte[] pdu = new byte[2];

            pdu[0] = (byte)(receivedFunction | 0x80);
            pdu[1] = exceptionCode;

            return BuildResponse(request, pdu);
        }

        /// <summary>
        /// Overwrites the info labels that updateInfo fills with the last request's function, start
        /// and quantity. They stay that way until the slave settings change again.
        /// </summary>
        private void UpdateUiFromRequest(int receivedFunction, int requestStartAddress, int requestQuantity)
        {
            tbInfoSlaveID.Text = $"Slave ID = {ID}";
            tbInfoFunctionCode.Text = $"Function Code = {receivedFunction}";
            tbInfoStartAdress.Text = $"Request Start Address = {requestStartAddress}";
            tbInfoEndAdress.Text = $"Request Quantity = {requestQuantity}";

            UpdateServerStatus("Request received");

        }

        /// <summary>
        /// Maps each read or write function code to the combo index of its table, in the order
        /// setAdress uses. Unknown codes give -1.
        /// </summary>
        private int FunctionToSelectedIndex(int receivedFunction)
        {
            switch (receivedFunction)
            {
                case 1:
                case 5:
                case 15:
                    return 0; // Coils

                case 2:
                    return 1; // Discrete Inputs

                case 3:
                case 6:
                case 16:
                    return 2; // Holding Registers

                case 4:
                    return 3; // Input Registers

                default:
                    return -1;
            }
        }

        /// <summary>
        /// Touches a control, so it has to run on the UI thread. Pool-thread callers wrap it in
        /// Dispatcher.Invoke.
        /// </summary>
        private void AppendRequest(string text, SolidColorBrush color)
        {
            appendNewLineColour ResultMsg = new appendNewLineColour(tbRTURequest);
            ResultMsg.setMessageCR(text, color, false);
        }

        private void AppendResponse(string text, SolidColorBrush color)
        {
            appendNewLineColour ResultMsg = new appendNewLineColour(tbRTUResponse);
            ResultMsg.setMessageCR(text, color, false);
        }
        /// <summary>
        /// For example, bytes 00 0A become "00 0A".
        /// </summary>
        private string BytesToHex(byte[] data)
        {
            return BitConverter.ToString(data).Replace("-", " ");
        }

        private void cbPortsCom_Initialized(object sender, EventArgs e)
        {
            System.Windows.Controls.ComboBox comboBox = (System.Windows.Controls.ComboBox)sender;  //PortName
            string[] ports = SerialPort.GetPortNames();

            comboBox.Items.Clear();
            foreach (string port in ports)
            {
                comboBox.Items.Add(port);
            }
            if (comboBox.Items.Count > 0)
            {
                comboBox.SelectedIndex = 0;
            }
        }
        /// <summary>
        /// Lists the serial ports again each time the pointer enters the box and selects the first
        /// one, so an earlier choice is reset.
        /// </summary>
        private void cbPortsCom_MouseEnter(object sender, MouseEventArgs e)
        {
            System.Windows.Controls.ComboBox comboBox = (System.Windows.Controls.ComboBox)sender;  //PortName
            string[] ports = SerialPort.GetPortNames();

            comboBox.Items.Clear();
            foreach (string port in ports)
            {
                comboBox.Items.Add(port);
            }
            if (comboBox.Items.Count > 0)
            {
                comboBox.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Binds eight fixed pin rows to the wiring list.
        /// </summary>
        private void lvWiring_Initialized(object sender, EventArgs e)
        {
            ListView lvWiring = (ListView)sender;

            List<pin> myPins = new List<pin>();
            myPins.Add(new pin { con1 = 1, con2 = 1, colour = "White/Green", function = "Tx+" });
            myPins.Add(new pin { con1 = 2, con2 = 2, colour = "Green", function = "Tx-" });
            myPins.Add(new pin { con1 = 3, con2 = 3, colour = "White/Orange", function = "Rx+" });
            myPins.Add(new pin { con1 = 4, con2 = 4, colour = "Blue", function = "BDD-" });
            myPins.Add(new pin { con1 = 5, con2 = 5, colour = "White/Blue", function = "BDD+" });
            myPins.Add(new pin { con1 = 6, con2 = 6, colour = "Orange", function = "Rx-" });
            myPins.Add(new pin { con1 = 7, con2 = 7, colour = "White/Brown", function = "BDD+" });
            myPins.Add(new pin { con1 = 8, con2 = 8, colour = "Brown", function = "BDD-" });

            lvWiring.ItemsSource = myPins;
        }
    }
}
