/*
 * Runs a Modbus RTU slave on a serial port inside a WPF tab, answering read and write requests
 * from four in-memory tables of 10000 coils, discrete inputs, input registers and holding
 * registers. StartServer opens the port with the combo box settings and starts ListenLoop on a
 * pool thread. The loop gathers bytes into a frame, which ends either when the length fits the
 * function code or when a read times out, and hands the frame to ProcessIncomingRequest. That
 * method checks the CRC and the unit ID, lets BuildResponse pick a builder by function code,
 * writes the reply and logs both directions, making every UI change through the Dispatcher. The
 * tables are shared between that thread and the data rows built by responseBuilding, which the
 * write builders rebuild after each change, while StopServer cancels the loop, closes the port and
 * unlocks the settings.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32;
using System.Windows.Media;
using System.Windows.Documents;
using System.Threading;
using System.Threading.Tasks;

using TyrantSuite.RTU_Server;
using TyrantSuite.Class;
using Brushes = System.Windows.Media.Brushes;
using UserControl = System.Windows.Controls.UserControl;

namespace TyrantSuite.Tabs
{
    /// <summary>
    /// Modbus RTU Server over serial port.
    /// It reacts to incoming Modbus RTU requests.
    /// </summary>
    public partial class ModbusRTUServer : UserControl
    {
        /// <summary>
        /// ID is the unit address a request must carry to be answered. offset and lenght pick which
        /// table slots the data rows show, while function, startAdress and endAdress only feed the
        /// info text. The parameter handlers reread all of them from the controls.
        /// </summary>
        private int ID, function, offset, lenght, startAdress, endAdress;
        /// <summary>
        /// StartServer creates it and StopServer sets it to null. The listen thread checks it
        /// before each read and writes replies through it.
        /// </summary>
        private SerialPort serialPort;
        /// <summary>
        /// A new source is made on each start, and ListenLoop checks its token on every pass.
        /// StopServer cancels it, then sets the field to null.
        /// </summary>
        private CancellationTokenSource listenCancellation;
        /// <summary>
        /// btConnect uses this flag to choose between starting and stopping. The mouse-enter
        /// handler uses it to skip refreshing the port list while the server runs.
        /// </summary>
        private bool isServerRunning;

        /// <summary>
        /// This is the length of each table, so valid zero-based addresses run from 0 to 9999. The
        /// range checks in the builders compare against the array lengths.
        /// </summary>
        private const int ModbusDataSize = 10000;

        /// <summary>
        /// Coils are read by function 1 and written by functions 5 and 15.
        /// </summary>
        private readonly bool[] coil = new bool[ModbusDataSize];
        /// <summary>
        /// Discrete inputs are only read, by function 2; no request writes them.
        /// </summary>
        private readonly bool[] input = new bool[ModbusDataSize];
        /// <summary>
        /// Input registers are read by function 4 and never written by requests.
        /// </summary>
        private readonly int[] inputReg = new int[ModbusDataSize];
        /// <summary>
        /// Holding registers are read by function 3 and written by functions 6 and 16. Writes from
        /// requests pass through LimitRegisterValue.
        /// </summary>
        private readonly int[] holdingReg = new int[ModbusDataSize];

        public ModbusRTUServer()
        {
            InitializeComponent();

            // Ports are refreshed on Loaded and the server is stopped on Unloaded, so the port is
            // closed whenever the control leaves the visual tree.
            Loaded += ModbusRTUServer_Loaded;
            Unloaded += ModbusRTUServer_Unloaded;

            // All three text boxes share one delayed handler, which rereads every parameter rather
            // than only the one that changed.
            tbSlaveID.TextChanged += slaveParamChanged_TextChangedAsync;
            tbOffsetRegister.TextChanged += slaveParamChanged_TextChangedAsync;
            tbNRegister.TextChanged += slaveParamChanged_TextChangedAsync;

            cbFunction.SelectionChanged += cbFunction_SelectionChanged;

            // The tables are zeroed before setAdress runs, because setAdress ends in updateInfo,
            // which builds data rows bound to these tables.
            SetInitialData();

            // convert.StringToInt is given the allowed range for each field: unit IDs 1..247,
            // offsets 0..9999 and 1..125 rows.
            ID = convert.StringToInt(tbSlaveID, 1, 247);
            offset = convert.StringToInt(tbOffsetRegister, 0, 9999);
            lenght = convert.StringToInt(tbNRegister, 1, 125);

            setAdress(ID, cbFunction, offset, lenght);
        }

        /// <summary>
        /// Refreshes the port list again and fills the info lines once the control is in the tree.
        /// </summary>
        private void ModbusRTUServer_Loaded(object sender, RoutedEventArgs e)
        {
            RefreshComPorts();
            updateInfo();
        }

        private void ModbusRTUServer_Unloaded(object sender, RoutedEventArgs e)
        {
            // Passing false stops the server and resets the controls without writing "Server
            // stopped" to the console.
            StopServer(false);
        }

        /// <summary>
        /// Sets every slot of all four tables to false or 0 in one pass over the shared size.
        /// </summary>
        private void SetInitialData()
        {
            for (int i = 0; i < ModbusDataSize; i++)
            {
                coil[i] = false;
                input[i] = false;
                inputReg[i] = 0;
                holdingReg[i] = 0;
            }
        }

        #region BUTTONS --------------------------------------------------------

        private void btHelp_Click(object sender, RoutedEventArgs e)
        {
            // If any of the three expanders is collapsed, a click expands all of them. Only when
            // all three are open does a click collapse them all.
            if (!epHelp.IsExpanded || !epColors.IsExpanded || !epConf.IsExpanded)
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

        /// <summary>
        /// Writes the received and sent console text to a chosen .txt file, each under its own
        /// header line. Cancelling the dialog writes nothing.
        /// </summary>
        private void btSaveLog_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog _diag = new SaveFileDialog
            {
                Filter = "Text file (*.txt)|*.txt"
            };

            if (_diag.ShowDialog() == true)
            {
                // A TextRange over the whole document gives the plain text of the rich text box,
                // without its colours.
                string request = new TextRange(
                    tbRTURequest.Document.ContentStart,
                    tbRTURequest.Document.ContentEnd).Text;

                string response = new TextRange(
                    tbRTUResponse.Document.ContentStart,
                    tbRTUResponse.Document.ContentEnd).Text;

                StringBuilder sbLog = new StringBuilder();
                sbLog.AppendLine("----- RECEIVED -----");
                sbLog.AppendLine(request);
                sbLog.AppendLine("----- SENT -----");
                sbLog.AppendLine(response);

                // WriteAllText replaces any existing file at the chosen path.
                System.IO.File.WriteAllText(_diag.FileName, sbLog.ToString());
            }
        }

        private void btClear_Click(object sender, RoutedEventArgs e)
        {
            // Clearing Blocks empties both consoles, so the confirmation becomes the only line in
            // the response console.
            tbRTURequest.Document.Blocks.Clear();
            tbRTUResponse.Document.Blocks.Clear();
            AppendResponse("Console cleared", Brushes.Green);
        }

        #endregion -------------------------------------------------------------

        #region LIST VIEW ------------------------------------------------------

        /// <summary>
        /// Fills the wiring list with three fixed rows, each pairing connector pin numbers with a
        /// signal label.
        /// </summary>
        private void lvWiring_Initialized(object sender, EventArgs e)
        {
            ListView lv = (ListView)sender;

            List<pin> pins = new List<pin>
            {
                new pin { con1 = 2, con2 = 3, function = "Rx ◄ Tx" },
                new pin { con1 = 3, con2 = 2, function = "Tx ► Rx" },
                new pin { con1 = 5, con2 = 5, function = "Signal Ground" }
            };

            lv.ItemsSource = pins;
        }

        #endregion -------------------------------------------------------------

        #region TEXT BOX -------------------------------------------------------

        /// <summary>
        /// Marks typed text as handled when it contains any non-digit, so the numeric boxes accept
        /// only the digits 0-9 from typing.
        /// </summary>
        private void PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            var regex = new System.Text.RegularExpressions.Regex("[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
        }

        #endregion -------------------------------------------------------------

        #region COMBO BOX ------------------------------------------------------

        /// <summary>
        /// Fills the port list as soon as the combo box is created, before Loaded refreshes it
        /// again.
        /// </summary>
        private void cbPortsCom_Initialized(object sender, EventArgs e)
        {
            RefreshComPorts();
        }

        /// <summary>
        /// Hovering rereads the port list so newly attached ports appear. It does not do this while
        /// the server is running and the port is in use.
        /// </summary>
        private void cbPortsCom_MouseEnter(object sender, MouseEventArgs e)
        {
            if (!isServerRunning)
                RefreshComPorts();
        }

        private void btRefreshCom_Click(object sender, RoutedEventArgs e)
        {
            RefreshComPorts();
        }

        /// <summary>
        /// Rebuilds the port list in sorted order while keeping the user's choice. If the previous
        /// port still exists it stays selected; otherwise the first port is chosen, and with no
        /// ports nothing is selected. For example, if the old choice was COM3 and only COM1 and
        /// COM4 remain, COM1 is selected.
        /// </summary>
        private void RefreshComPorts()
        {
            // The text is captured before Items.Clear, because clearing the items drops the
            // current selection.
            string oldPort = cbPortsCom.Text;

            cbPortsCom.Items.Clear();

            foreach (string portName in SerialPort.GetPortNames().OrderBy(x => x))
            {
                cbPortsCom.Items.Add(portName);
            }

            if (!string.IsNullOrWhiteSpace(oldPort) && cbPortsCom.Items.Contains(oldPort))
            {
                cbPortsCom.SelectedItem = oldPort;
            }
            else if (cbPortsCom.Items.Count > 0)
            {
                cbPortsCom.SelectedIndex = 0;
            }
        }

        #endregion -------------------------------------------------------------

        #region SERVER CORE ----------------------------------------------------

        /// <summary>
        /// One button toggles the server, using isServerRunning to decide which way.
        /// </summary>
        private void btConnect_Click(object sender, RoutedEventArgs e)
        {
            if (isServerRunning)
            {
                StopServer(true);
            }
            else
            {
                StartServer();
            }
        }

        /// <summary>
        /// Configures and opens the port from the UI, locks the settings and starts the listener.
        /// Any failure, such as a busy port or non-numeric baud text, is logged, and
        /// StopServer(false) undoes any partial setup.
        /// </summary>
        private void StartServer()
        {
            try
            {
                // Returns before any port is created, so no cleanup is needed on this path.
                if (string.IsNullOrWhiteSpace(cbPortsCom.Text))
                {
                    AppendResponse("No COM port selected", Brushes.Red);
                    return;
                }

                serialPort = new SerialPort();

                serialPort.PortName = cbPortsCom.Text;
                serialPort.BaudRate = int.Parse(GetComboBoxText(cbBaudRate));
                serialPort.DataBits = int.Parse(GetComboBoxText(cbDataBits));
                serialPort.Parity = GetParity(GetComboBoxText(cbParity));
                serialPort.StopBits = GetStopBits(GetComboBoxText(cbStopBits));
                // The 100 ms read timeout also marks the end of a frame: ListenLoop treats a
                // TimeoutException with bytes buffered as a finished frame.
                serialPort.ReadTimeout = 100;
                serialPort.WriteTimeout = 500;

                serialPort.Open();

                // The running state is set only after Open succeeds, so a failed open leaves
                // isServerRunning false.
                isServerRunning = true;
                listenCancellation = new CancellationTokenSource();

                // The settings are locked while running because they are applied only once, when
                // the port opens.
                cbPortsCom.IsEnabled = false;
                cbBaudRate.IsEnabled = false;
                cbDataBits.IsEnabled = false;
                cbParity.IsEnabled = false;
                cbStopBits.IsEnabled = false;
                btRefreshCom.IsEnabled = false;
                btConnect.Content = "Stop Server";

                AppendResponse(
                    $"Server started | {serialPort.PortName} | {serialPort.BaudRate} {serialPort.Parity} {serialPort.DataBits} {serialPort.StopBits}",
                    Brushes.Green);

                tbInfoCRC.Text = "Status = Running";

                // ListenLoop runs on a thread-pool thread, so every UI update inside it goes
                // through Dispatcher.Invoke.
                Task.Run(() => ListenLoop(listenCancellation.Token));
            }
            catch (Exception ex)
            {
                // The port may already exist at this point. StopServer(false) disposes it and
                // restores the controls without a second message.
                AppendResponse($"Start error: {ex.Message}", Brushes.Red);
                StopServer(false);
            }
        }

        /// <summary>
        /// Cancels the loop first and then closes the port. Closing makes a pending ReadByte throw,
        /// and because cancellation is already requested, the loop exits without logging an error.
        /// Errors while closing are ignored, and the fields and controls are reset either way.
        /// </summary>
        private void StopServer(bool showMessage)
        {
            try
            {
                listenCancellation?.Cancel();

                if (serialPort != null)
                {
                    if (serialPort.IsOpen)
                        serialPort.Close();

                    serialPort.Dispose();
                }
            }
            catch
            {
                // Closing state doesn't matter that much.
            }

            // The fields are cleared outside the try, so the server is marked stopped even when
            // closing threw.
            serialPort = null;
            listenCancellation = null;
            isServerRunning = false;

            cbPortsCom.IsEnabled = true;
            cbBaudRate.IsEnabled = true;
            cbDataBits.IsEnabled = true;
            cbParity.IsEnabled = true;
            cbStopBits.IsEnabled = true;
            btRefreshCom.IsEnabled = true;
            btConnect.Content = "Start Server";

            tbInfoCRC.Text = "Status = Stopped";

            if (showMessage)
                AppendResponse("Server stopped", Brushes.Green);
        }

        /// <summary>
        /// Items declared as ComboBoxItem carry their text in Content. For any other item, or for
        /// typed text in an editable box, the combo's Text is used.
        /// </summary>
        private string GetComboBoxText(ComboBox comboBox)
        {
            if (comboBox.SelectedItem is ComboBoxItem item)
                return item.Content.ToString();

            return comboBox.Text;
        }

        /// <summary>
        /// Maps the parity name to the enum. Any text that does not match one of the four names,
        /// including "None", gives Parity.None.
        /// </summary>
        private Parity GetParity(string text)
        {
            switch (text)
            {
                case "Even":
                    return Parity.Even;
                case "Odd":
                    return Parity.Odd;
                case "Mark":
                    return Parity.Mark;
                case "Space":
                    return Parity.Space;
                default:
                    return Parity.None;
            }
        }

        /// <summary>
        /// Only the exact text "Two" selects two stop bits; every other value gives one stop bit.
        /// </summary>
        private StopBits GetStopBits(string text)
        {
            if (text == "Two")
                return StopBits.Two;

            return StopBits.One;
        }

        #endregion -------------------------------------------------------------

        #region RTU SERVER LISTEN ----------------------------------------------

        /// <summary>
        /// Reads one byte at a time and ends a frame in one of two ways: as soon as
        /// IsPossibleCompleteFrame sees enough bytes for the function code, or when a read times
        /// out with bytes pending. Each frame is processed on this same thread, so no bytes are
        /// read while a reply is being built and sent.
        /// </summary>
        private void ListenLoop(CancellationToken token)
        {
            List<byte> buffer = new List<byte>();

            while (!token.IsCancellationRequested)
            {
                try
                {
                    // StopServer closes the port and sets the field to null, so this check also
                    // ends the loop.
                    if (serialPort == null || !serialPort.IsOpen)
                        break;

                    int received = serialPort.ReadByte();

                    // ReadByte returns -1 only at the end of the stream, and that value is dropped
                    // instead of being added to the buffer.
                    if (received >= 0)
                    {
                        buffer.Add((byte)received);

                        if (IsPossibleCompleteFrame(buffer))
                        {
                            // The buffer is copied and cleared before processing, so the next
                            // frame starts empty.
                            byte[] frame = buffer.ToArray();
                            buffer.Clear();

                            ProcessIncomingRequest(frame);
                        }
                    }
                }
                catch (TimeoutException)
                {
                    // A timeout with an empty buffer only means the line is idle, and it is
                    // ignored. With bytes pending, whatever arrived is treated as a frame, so
                    // short or unknown frames still reach ProcessIncomingRequest, where the length
                    // and CRC checks apply.
                    if (buffer.Count > 0)
                    {
                        byte[] frame = buffer.ToArray();
                        buffer.Clear();

                        ProcessIncomingRequest(frame);
                    }
                }
                catch (Exception ex)
                {
                    // Errors after cancellation come from closing the port and are not reported.
                    // Other errors are logged, and the loop keeps running.
                    if (!token.IsCancellationRequested)
                    {
                        Dispatcher.Invoke(() =>
                        {
                            AppendResponse($"Listen error: {ex.Message}", Brushes.Red);
                            tbInfoCRC.Text = "Status = Error";
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Judges frame length from the function code in byte 1. Read requests and single-write
        /// requests take 8 bytes: unit, function, two 2-byte fields and a 2-byte CRC. For functions
        /// 15 and 16, byte 6 holds the data byte count, so the frame is 7 header bytes, plus that
        /// count, plus 2 CRC bytes; writing two registers gives a count of 4 and a 13-byte frame.
        /// Other codes also wait for 8 bytes, and a shorter frame is ended by the read timeout
        /// instead.
        /// </summary>
        private bool IsPossibleCompleteFrame(List<byte> buffer)
        {
            // Fewer than 4 bytes cannot hold a unit, a function and a CRC, so no length decision
            // is made yet.
            if (buffer.Count < 4)
                return false;

            int functionCode = buffer[1];

            if (functionCode == 1 || functionCode == 2 || functionCode == 3 || functionCode == 4)
                return buffer.Count >= 8;

            if (functionCode == 5 || functionCode == 6)
                return buffer.Count >= 8;

            if (functionCode == 15 || functionCode == 16)
            {
                // Byte 6 is not available until 7 bytes have arrived.
                if (buffer.Count < 7)
                    return false;

                int byteCount = buffer[6];
                return buffer.Count >= (9 + byteCount);
            }

            // Exception responses are client-only, not expected here.
            return buffer.Count >= 8;
        }

        /// <summary>
        /// Runs on the listener thread. It logs the raw frame, rejects a frame with a bad length or
        /// CRC by logging an error line, ignores frames for other unit IDs, and then builds, writes
        /// and logs the reply. Because of this order, a frame for another unit still shows its RX
        /// line but gets no description and no reply.
        /// </summary>
        private void ProcessIncomingRequest(byte[] request)
        {
            // The RX line is logged before any validation, so rejected frames are still visible in
            // the console.
            Dispatcher.Invoke(() => AppendRequest($"RX: {BytesToHex(request)}", Brushes.Pink));

            try
            {
                if (request.Length < 4)
                    throw new Exception("Invalid RTU frame");

                // A CRC failure throws into the catch below, which logs it; no reply is sent.
                if (!modbusCRC.IsValid(request))
                    throw new Exception("CRC error");

                int requestUnitId = request[0];
                int receivedFunction = request[1];

                // Frames addressed to other unit IDs get no answer, so several devices can share
                // one line.
                if (requestUnitId != ID)
                {
                    return;
                }

                Dispatcher.Invoke(() => AppendRequest(GetServerRequestDescription(request), Brushes.Green));

                byte[] response = BuildResponse(request, receivedFunction);

                // The reply is written on this thread. If writing fails, for example because the
                // port was closed meanwhile, the catch below logs the error.
                serialPort.Write(response, 0, response.Length);

                Dispatcher.Invoke(() =>
                {
                    AppendResponse($"TX: {BytesToHex(response)}", Brushes.White);
                    AppendResponse(GetServerResponseDescription(request, response), Brushes.Green);

                    // Shows the time of the last reply, down to the millisecond.
                    tbResponse.Text = DateTime.Now.ToString("HH:mm:ss.fff");
                    tbInfoCRC.Text = "Status = Response sent";
                });
            }
            catch (Exception ex)
            {
                Dispatcher.Invoke(() =>
                {
                    AppendResponse($"Request error: {ex.Message}", Brushes.Red);
                    tbInfoCRC.Text = "Status = Error";
                });
            }
        }

        /// <summary>
        /// Chooses the builder by function code. Any unsupported code gets exception 1 (illegal
        /// function); for example, function 0x2B is answered with 0xAB and code 1.
        /// </summary>
        private byte[] BuildResponse(byte[] request, int receivedFunction)
        {
            switch (receivedFunction)
            {
                case 1:
                    return BuildReadBoolResponse(request, coil);

                case 2:
                    return BuildReadBoolResponse(request, input);

                case 3:
                    return BuildReadRegisterResponse(request, holdingReg);

                case 4:
                    return BuildReadRegisterResponse(request, inputReg);

                case 5:
                    return BuildWriteSingleCoilResponse(request);

                case 6:
                    return BuildWriteSingleRegisterResponse(request);

                case 15:
                    return BuildWriteMultipleCoilsResponse(request);

                case 16:
                    return BuildWriteMultipleRegistersResponse(request);

                default:
                    return BuildExceptionResponse(request[0], receivedFunction, 1);
            }
        }

        /// <summary>
        /// Shared by coils (function 1) and discrete inputs (function 2). Start and quantity are
        /// big-endian 16-bit fields. A bad quantity gives exception 3, and a range past the end of
        /// the table gives exception 2. Bits are packed LSB-first: with a quantity of 10, the byte
        /// count is (10+7)/8 = 2, and address start+9 lands in response byte 4, bit 1.
        /// </summary>
        private byte[] BuildReadBoolResponse(byte[] request, bool[] sourceArray)
        {
            if (request.Length < 8)
                return BuildExceptionResponse(request[0], request[1], 3);

            int startAddress = (request[2] << 8) + request[3];
            int quantity = (request[4] << 8) + request[5];

            // Modbus spec limits: Read Coils/Discrete Inputs = max 2000 bits.
            if (quantity <= 0 || quantity > 2000)
                return BuildExceptionResponse(request[0], request[1], 3);

            // startAddress comes from two bytes, so it is never negative. The upper bound lets the
            // last slot read be 9999: start 9990 with quantity 10 passes, and quantity 11 fails.
            if (startAddress < 0 || startAddress + quantity > sourceArray.Length)
                return BuildExceptionResponse(request[0], request[1], 2);

            int byteCount = (quantity + 7) / 8;

            // A new array is all zeros, so only set bits need writing, and the unused high bits of
            // the last byte stay 0.
            byte[] response = new byte[3 + byteCount];

            response[0] = request[0];
            response[1] = request[1];
            response[2] = (byte)byteCount;

            for (int i = 0; i < quantity; i++)
            {
                int memoryPos = startAddress + i;

                if (sourceArray[memoryPos])
                {
                    int byteIndex = 3 + (i / 8);
                    int bitIndex = i % 8;

                    response[byteIndex] |= (byte)(1 << bitIndex);
                }
            }

            // The finished body is passed through modbusCRC.Append, and its result is what gets
            // written to the port.
            return modbusCRC.Append(response);
        }

        /// <summary>
        /// Serves functions 3 and 4 from the holding and input register tables. Each register
        /// becomes two bytes, high byte first: 1000 (0x03E8) is sent as 03 E8. A quantity of 3
        /// gives a byte count of 6 and a 9-byte body before modbusCRC.Append.
        /// </summary>
        private byte[] BuildReadRegisterResponse(byte[] request, int[] sourceArray)
        {
            if (request.Length < 8)
                return BuildExceptionResponse(request[0], request[1], 3);

            int startAddress = (request[2] << 8) + request[3];
            int quantity = (request[4] << 8) + request[5];

            // Modbus spec limit: Read Holding/Input Registers = max 125.
            if (quantity <= 0 || quantity > 125)
                return BuildExceptionResponse(request[0], request[1], 3);

            if (startAddress < 0 || startAddress + quantity > sourceArray.Length)
                return BuildExceptionResponse(request[0], request[1], 2);

            int byteCount = quantity * 2;

            byte[] response = new byte[3 + byteCount];

            response[0] = request[0];
            response[1] = request[1];
            response[2] = (byte)byteCount;

            for (int i = 0; i < quantity; i++)
            {
                // Table values outside 0..65535 are clamped before splitting, so no value wraps
                // into the two bytes.
                int registerValue = LimitRegisterValue(sourceArray[startAddress + i]);

                // This local offset hides the field of the same name; it is only the byte position
                // in the response.
                int offset = 3 + (i * 2);
                response[offset] = (byte)(registerValue >> 8);
                response[offset + 1] = (byte)(registerValue & 0xFF);
            }

            return modbusCRC.Append(response);
        }

        /// <summary>
        /// Write single coil accepts only the two values shown below. The reply echoes the first
        /// six request bytes: unit, function, address and value.
        /// </summary>
        private byte[] BuildWriteSingleCoilResponse(byte[] request)
        {
            if (request.Length < 8)
                return BuildExceptionResponse(request[0], request[1], 3);

            int address = (request[2] << 8) + request[3];
            int value = (request[4] << 8) + request[5];

            if (address < 0 || address >= coil.Length)
                return BuildExceptionResponse(request[0], request[1], 2);

            // Modbus spec: coil ON = 0xFF00, coil OFF = 0x0000.
            if (value == 0xFF00)
            {
                coil[address] = true;
            }
            else if (value == 0x0000)
            {
                coil[address] = false;
            }
            else
            {
                // Any other value, such as 0x0001, is refused with exception 3, and the coil is
                // left unchanged.
                return BuildExceptionResponse(request[0], request[1], 3);
            }

            // The rows are rebuilt on the UI thread before the reply is sent, so the data rows
            // show the new state first.
            RefreshServerDataMap();

            byte[] response = new byte[6];

            Buffer.BlockCopy(request, 0, response, 0, 6);

            return modbusCRC.Append(response);
        }

        /// <summary>
        /// Stores the 16-bit value as sent. Because the value comes from two bytes it is already
        /// within 0..65535, so the clamp never changes it here. The reply echoes the first six
        /// request bytes.
        /// </summary>
        private byte[] BuildWriteSingleRegisterResponse(byte[] request)
        {
            if (request.Length < 8)
                return BuildExceptionResponse(request[0], request[1], 3);

            int address = (request[2] << 8) + request[3];
            int value = (request[4] << 8) + request[5];

            if (address < 0 || address >= holdingReg.Length)
                return BuildExceptionResponse(request[0], request[1], 2);

            holdingReg[address] = LimitRegisterValue(value);

            RefreshServerDataMap();

            byte[] response = new byte[6];

            Buffer.BlockCopy(request, 0, response, 0, 6);

            return modbusCRC.Append(response);
        }

        /// <summary>
        /// The data bits start at request byte 7, right after the byte-count field. The declared
        /// byte count must match the quantity: 10 coils need (10+7)/8 = 2 bytes, and any other
        /// count gives exception 3. All checks run before any coil changes, so a rejected request
        /// changes nothing.
        /// </summary>
        private byte[] BuildWriteMultipleCoilsResponse(byte[] request)
        {
            if (request.Length < 9)
                return BuildExceptionResponse(request[0], request[1], 3);

            int startAddress = (request[2] << 8) + request[3];
            int quantity = (request[4] << 8) + request[5];
            int byteCount = request[6];

            // Modbus spec style limit: 1968 coils per request.
            if (quantity <= 0 || quantity > 1968)
                return BuildExceptionResponse(request[0], request[1], 3);

            if (byteCount != ((quantity + 7) / 8))
                return BuildExceptionResponse(request[0], request[1], 3);

            if (startAddress < 0 || startAddress + quantity > coil.Length)
                return BuildExceptionResponse(request[0], request[1], 2);

            // Modbus coil data is packed LSB-first inside each byte.
            for (int i = 0; i < quantity; i++)
            {
                int byteIndex = 7 + (i / 8);
                int bitIndex = i % 8;

                // Coil i is bit i%8 of data byte i/8; for example, coil 9 of a request is read
                // from byte 8, bit 1.
                coil[startAddress + i] = (request[byteIndex] & (1 << bitIndex)) != 0;
            }

            RefreshServerDataMap();

            byte[] response = new byte[]
            {
                request[0],
                request[1],
                request[2],
                request[3],
                request[4],
                request[5]
            };

            return modbusCRC.Append(response);
        }

        /// <summary>
        /// The register values follow the byte count, starting at byte 7, two bytes each, high byte
        /// first. The byte count must equal twice the quantity, so 3 registers need a count of 6.
        /// The table is updated only after all checks pass.
        /// </summary>
        private byte[] BuildWriteMultipleRegistersResponse(byte[] request)
        {
            if (request.Length < 9)
                return BuildExceptionResponse(request[0], request[1], 3);

            int startAddress = (request[2] << 8) + request[3];
            int quantity = (request[4] << 8) + request[5];
            int byteCount = request[6];

            // Modbus spec style limit: 123 registers per request.
            if (quantity <= 0 || quantity > 123)
                return BuildExceptionResponse(request[0], request[1], 3);

            if (byteCount != quantity * 2)
                return BuildExceptionResponse(request[0], request[1], 3);

            if (startAddress < 0 || startAddress + quantity > holdingReg.Length)
                return BuildExceptionResponse(request[0], request[1], 2);

            for (int i = 0; i < quantity; i++)
            {
                int byteIndex = 7 + (i * 2);
                int valueReceived = (request[byteIndex] << 8) + request[byteIndex + 1];

                holdingReg[startAddress + i] = LimitRegisterValue(valueReceived);
            }

            RefreshServerDataMap();

            // The reply echoes the unit, function, start address and quantity, not the values
            // written.
            byte[] response = new byte[]
            {
                request[0],
                request[1],
                request[2],
                request[3],
                request[4],
                request[5]
            };

            return modbusCRC.Append(response);
        }

        /// <summary>
        /// Builds an exception reply: the function code with its high bit set (3 becomes 0x83),
        /// followed by the exception code. The three bytes are passed through modbusCRC.Append.
        /// </summary>
        private byte[] BuildExceptionResponse(int unitId, int receivedFunction, int exceptionCode)
        {
            return modbusCRC.Append(new byte[]
            {
                (byte)unitId,
                (byte)(receivedFunction | 0x80),
                (byte)exceptionCode
            });
        }

        #endregion -------------------------------------------------------------

        #region SLAVE PARAM/INFO -----------------------------------------------

        /// <summary>
        /// Waits 300 ms after each change, then rereads all three boxes. Every keystroke starts its
        /// own delay, so fast typing triggers several rebuilds, and the last one reads the final
        /// text. The code after the await resumes on the UI thread, so it can use the controls
        /// directly.
        /// </summary>
        private async void slaveParamChanged_TextChangedAsync(object sender, TextChangedEventArgs e)
        {
            await Task.Delay(300);

            ID = convert.StringToInt(tbSlaveID, 1, 247);
            offset = convert.StringToInt(tbOffsetRegister, 0, 9999);
            lenght = convert.StringToInt(tbNRegister, 1, 125);

            setAdress(ID, cbFunction, offset, lenght);
        }

        /// <summary>
        /// Does the same rereading as the text handler but without the delay, so a new table choice
        /// applies at once.
        /// </summary>
        private void cbFunction_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ID = convert.StringToInt(tbSlaveID, 1, 247);
            offset = convert.StringToInt(tbOffsetRegister, 0, 9999);
            lenght = convert.StringToInt(tbNRegister, 1, 125);

            setAdress(ID, cbFunction, offset, lenght);
        }

        /// <summary>
        /// Maps the selected table to its 1-based Modbus reference range: coils from 1, discrete
        /// inputs from 10001, holding registers from 40001 and input registers from 30001. Index 2
        /// is holding registers with function 3, and index 3 is input registers with function 4.
        /// With index 2, offset 5 and lenght 10, the info shows start 40006 and end 40015. An index
        /// outside 0..3 leaves startAdress and function at their previous values.
        /// </summary>
        private void setAdress(int ID, ComboBox cb, int offset, int lenght)
        {
            switch (cb.SelectedIndex)
            {
                case 0:
                    startAdress = 1 + offset;
                    tbAccess.Text = "R/W";
                    tbAccess.ToolTip = "Read / Write";
                    function = 1;
                    break;

                case 1:
                    startAdress = 10001 + offset;
                    tbAccess.Text = "R";
                    tbAccess.ToolTip = "Read only";
                    function = 2;
                    break;

                case 2:
                    startAdress = 40001 + offset;
                    tbAccess.Text = "R/W";
                    tbAccess.ToolTip = "Read / Write";
                    function = 3;
                    break;

                case 3:
                    startAdress = 30001 + offset;
                    tbAccess.Text = "R";
                    tbAccess.ToolTip = "Read only";
                    function = 4;
                    break;
            }

            endAdress = startAdress + lenght - 1;

            // The parameters hide the fields of the same names, so "this." is needed to store
            // them.
            this.ID = ID;
            this.offset = offset;
            this.lenght = lenght;

            updateInfo();
        }

        /// <summary>
        /// Refreshes the four info lines and then rebuilds the data rows, so every parameter change
        /// also recreates the rows.
        /// </summary>
        private void updateInfo()
        {
            tbInfoSlaveID.Text = $"Unit ID = {ID}";
            tbInfoFunctionCode.Text = $"Function Code = {function}";
            tbInfoStartAdress.Text = $"Start Address = {startAdress}";
            tbInfoEndAdress.Text = $"End Address = {endAdress}";

            responseBuilding();
        }

        /// <summary>
        /// Builds lenght rows, starting at offset, from the table chosen in cbFunction: index 0
        /// gives coils, 1 discrete inputs, 2 holding registers and any other index input registers.
        /// Row i shows address startAdress+i and slot offset+i. Existing rows are discarded first.
        /// </summary>
        private void responseBuilding()
        {
            List<responseDataFormat> dataFormatCont = new List<responseDataFormat>();

            spDataFormat.Children.Clear();

            for (int i = 0; i < lenght; i++)
            {
                // Each row is bound to the live slot of the table the server answers from, so it
                // shows the value and an edit reaches that table.
                int index = offset + i;

                dataFormatCont.Add(cbFunction.SelectedIndex switch
                {
                    0 => new responseDataFormat(startAdress + i, function, coil, index),
                    1 => new responseDataFormat(startAdress + i, function, input, index),
                    2 => new responseDataFormat(startAdress + i, function, holdingReg, index),
                    _ => new responseDataFormat(startAdress + i, function, inputReg, index)
                });
            }

            foreach (responseDataFormat o in dataFormatCont)
            {
                spDataFormat.Children.Add(o);
            }
        }

        /// <summary>
        /// Called by the write builders on the listener thread. Dispatcher.Invoke runs the rebuild
        /// on the UI thread and blocks until it finishes, so the reply is written only afterwards.
        /// </summary>
        private void RefreshServerDataMap()
        {
            Dispatcher.Invoke(() =>
            {
                responseBuilding();
            });
        }

        /// <summary>
        /// Decodes the function, start and quantity from the request for the log, and frames under
        /// 6 bytes get a generic text. For functions 5 and 6 the second field is a value, so only
        /// the address is shown.
        /// </summary>
        private string GetServerRequestDescription(byte[] request)
        {
            if (request == null || request.Length < 6)
                return "Client request";

            int recFunctionCode = request[1];
            int recStartAdress = (request[2] << 8) + request[3];
            int recQuantity = (request[4] << 8) + request[5];

            switch (recFunctionCode)
            {
                case 1:
                    return $"Client request | Read Coils | Start: {recStartAdress} | Quantity: {recQuantity}";

                case 2:
                    return $"Client request | Read Discrete Inputs | Start: {recStartAdress} | Quantity: {recQuantity}";

                case 3:
                    return $"Client request | Read Holding Registers | Start: {recStartAdress} | Quantity: {recQuantity}";

                case 4:
                    return $"Client request | Read Input Registers | Start: {recStartAdress} | Quantity: {recQuantity}";

                case 5:
                    return $"Client request | Write Single Coil | Address: {recStartAdress}";

                case 6:
                    return $"Client request | Write Single Register | Address: {recStartAdress}";

                case 15:
                    return $"Client request | Write Multiple Coils | Start: {recStartAdress} | Quantity: {recQuantity}";

                case 16:
                    return $"Client request | Write Multiple Registers | Start: {recStartAdress} | Quantity: {recQuantity}";

                default:
                    return $"Client request | Function Code: {recFunctionCode}";
            }
        }

        /// <summary>
        /// Reports an exception reply when the response's function byte has its high bit set, for
        /// example 0x83 with code 2. Otherwise it describes the answered request using the
        /// request's own fields.
        /// </summary>
        private string GetServerResponseDescription(byte[] request, byte[] response)
        {
            if (request == null || request.Length < 6)
                return "Response sent";

            if (response == null || response.Length < 4)
                return "Invalid response";

            int recFunctionCode = request[1];

            if ((response[1] & 0x80) != 0)
            {
                int excCode = response.Length >= 3 ? response[2] : 0;
                return $"Exception response sent | Function: {recFunctionCode} | Code: {excCode}";
            }

            int recStartAdress = (request[2] << 8) + request[3];
            int recQuantity = (request[4] << 8) + request[5];

            switch (recFunctionCode)
            {
                case 1:
                    return $"Response sent | Read Coils | Start: {recStartAdress} | Quantity: {recQuantity}";

                case 2:
                    return $"Response sent | Read Discrete Inputs | Start: {recStartAdress} | Quantity: {recQuantity}";

                case 3:
                    return $"Response sent | Read Holding Registers | Start: {recStartAdress} | Quantity: {recQuantity}";

                case 4:
                    return $"Response sent | Read Input Registers | Start: {recStartAdress} | Quantity: {recQuantity}";

                case 5:
                    return $"Response sent | Write Single Coil | Address: {recStartAdress}";

                case 6:
                    return $"Response sent | Write Single Register | Address: {recStartAdress}";

                case 15:
                    return $"Response sent | Write Multiple Coils | Start: {recStartAdress} | Quantity: {recQuantity}";

                case 16:
                    return $"Response sent | Write Multiple Registers | Start: {recStartAdress} | Quantity: {recQuantity}";

                default:
                    return $"Response sent | Function Code: {recFunctionCode}";
            }
        }

        #endregion -------------------------------------------------------------

        #region HELPERS --------------------------------------------------------

        /// <summary>
        /// Clamps a value into the 16-bit unsigned range: -5 gives 0, and 70000 gives 65535.
        /// </summary>
        private int LimitRegisterValue(int value)
        {
            if (value < 0)
                return 0;

            if (value > 65535)
                return 65535;

            return value;
        }

        /// <summary>
        /// Each call wraps the request box in a new appendNewLineColour and writes one coloured
        /// line. It touches a WPF control, so it must run on the UI thread, which is why listener
        /// code reaches it through Dispatcher.Invoke.
        /// </summary>
        private void AppendRequest(string text, SolidColorBrush color)
        {
            appendNewLineColour _nlc = new appendNewLineColour(tbRTURequest);
            _nlc.setMessageCR(text, color, false);
        }

        private void AppendResponse(string text, SolidColorBrush color)
        {
            appendNewLineColour _nlc = new appendNewLineColour(tbRTUResponse);
            _nlc.setMessageCR(text, color, false);
        }

        /// <summary>
        /// Formats the bytes as two-digit uppercase hex separated by spaces; for example, {1, 3,
        /// 255} gives "01 03 FF".
        /// </summary>
        private string BytesToHex(byte[] data)
        {
            return string.Join(" ", data.Select(x => x.ToString("X2")));
        }

        #endregion -------------------------------------------------------------
    }
}
