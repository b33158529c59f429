/*
 * Runs a Modbus TCP client tab. The text and function-code handlers read and clamp the request
 * boxes into the unitId, functionCode, startAddress and quantity fields. A frame with an MBAP
 * header is built from those fields and from four local 10000-entry data arrays, sent over one
 * TcpClient stream, and the checked response is written back into the same arrays. Those arrays
 * are also handed to the four data panels and read by the Received Data grid, so panels, frames
 * and the grid share one copy of the tables. ReadRequestValues must run before anything that uses
 * the request fields, and Send runs it again through ReadAndValidateRequest.
 */
using Microsoft.Win32;
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using TyrantSuite.Class;
using TyrantSuite.RTU_Client;

namespace TyrantSuite.Tabs
{
    public partial class ModbusTCPClient : UserControl
    {
        /// <summary>
        /// Request parameters as last parsed and clamped by ReadRequestValues; the frame builders,
        /// descriptions and response handlers read these fields rather than the text boxes.
        /// </summary>
        private int unitId = 0;
        private int functionCode = 1;
        private int startAddress = 0;
        private int quantity = 1;
        private int writeValue = 0;
        /// <summary>
        /// Incremented by each request builder before use; only its low 16 bits reach the frame, so
        /// after 65535 the id on the wire wraps to 0 while the int keeps counting.
        /// </summary>
        private int transactionId = 0;

        /// <summary>
        /// Set together by btConnect_Click and cleared together by DisconnectTcp;
        /// btSendRequest_Click requires both, plus isConnected, before any exchange.
        /// </summary>
        private TcpClient tcpClient;
        private NetworkStream networkStream;
        private Random rnd = new Random();
        private bool isConnected = false;

        /// <summary>
        /// Local copy of the four Modbus tables, indexed by the 0-based raw address 0..9999; the
        /// same array objects are passed to the panel controls and responses write into them in
        /// place. ModbusDataSize is a const, so it can size these arrays although it is declared
        /// below.
        /// </summary>
        private bool[] coil = new bool[ModbusDataSize];
        private bool[] input = new bool[ModbusDataSize];
        private int[] inputReg = new int[ModbusDataSize];
        private int[] holdingReg = new int[ModbusDataSize];
        private const int ModbusDataSize = 10000;
        /// <summary>
        /// Raised while UpdateRequestTextBoxes writes the clamped values back, so the TextChanged
        /// handler does not re-parse its own output.
        /// </summary>
        private bool isUpdatingRequestFields = false;

        public ModbusTCPClient()
        {
            // Must run first: the named controls used below exist only after the XAML has been
            // loaded.
            InitializeComponent();
            Loaded += ModbusTCPClient_Loaded;

            // Each offset combo rebuilds one panel at its base address plus index*100.
            cbOffsetCoil.SelectionChanged += cbOffsetCoil_SelectionChanged;
            cbOffsetInput.SelectionChanged += cbOffsetInput_SelectionChanged;
            cbOffsetInputReg.SelectionChanged += cbOffsetInputReg_SelectionChanged;
            cbOffsetInputHolding.SelectionChanged += cbOffsetHoldingReg_SelectionChanged;

            cbFunctionCode.SelectionChanged += cbFunctionCode_SelectionChanged;

            // The three request boxes share one handler; until the control is loaded it returns at
            // once, so the box writes made later in this constructor do not trigger it.
            tbUnitID.TextChanged += RequestParameterChanged_TextChanged;
            tbStartAddress.TextChanged += RequestParameterChanged_TextChanged;
            tbQuantity.TextChanged += RequestParameterChanged_TextChanged;


            // Writes false and 0 into the four arrays before the panels are first built; freshly
            // allocated arrays already hold these defaults.
            SetMapRegister();

            // Each panel starts at offset 0 of its address base: 0 for coils, 10000 for discrete
            // inputs, 30000 for input registers and 40000 for holding registers; the offset
            // handlers and RefreshClientDataMap use the same bases.
            coilBuilding(0, coil);
            inputBuilding(ModbusDataSize + 0, input);
            inputRegBuilding(30000 + 0, inputReg);
            holdingRegBuilding(40000 + 0, holdingReg);

            // Parses and clamps the boxes once so the info line shows valid values before the
            // Loaded handler runs.
            ReadRequestValues();
            UpdateAccess();
            UpdateInfo("Disconnected");

            // Disconnect and Send stay off until btConnect_Click succeeds.
            btDisconnect.IsEnabled = false;
            btSendRequest.IsEnabled = false;
        }

        private void SetMapRegister()
        {
            for (int i = 0; i < 9999; i++)
            {
                coil[i] = false;
                input[i] = false;
                inputReg[i] = 0;
                holdingReg[i] = 0;
            }
        }

        /// <summary>
        /// Toggles the three expanders as a group: if any one is collapsed all three are expanded,
        /// and they collapse only when all three are already open.
        /// </summary>
        private void btHelp_Click(object sender, RoutedEventArgs e)
        {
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
        /// Writes the plain text of the request and response consoles to the chosen .txt file under
        /// SENT and RECEIVED markers; File.WriteAllText replaces any existing file, and nothing is
        /// written when the dialog is cancelled.
        /// </summary>
        private void btSaveLog_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.Filter = "Text file (*.txt)|*.txt";

            if (saveFileDialog.ShowDialog() == true)
            {
                // A TextRange over the whole FlowDocument flattens the coloured paragraphs into
                // plain text.
                string requestText = new TextRange(
                    tbRTURequest.Document.ContentStart,
                    tbRTURequest.Document.ContentEnd
                ).Text;

                string responseText = new TextRange(
                    tbRTUResponse.Document.ContentStart,
                    tbRTUResponse.Document.ContentEnd
                ).Text;

                StringBuilder sb = new StringBuilder();
                sb.AppendLine("----- SENT -----");
                sb.AppendLine(requestText);
                sb.AppendLine("----- RECEIVED -----");
                sb.AppendLine(responseText);

                File.WriteAllText(saveFileDialog.FileName, sb.ToString());
            }
        }

        /// <summary>
        /// Empties both consoles, then logs a confirmation line to the response console so it does
        /// not stay blank.
        /// </summary>
        private void btClear_Click(object sender, RoutedEventArgs e)
        {
            tbRTURequest.Document.Blocks.Clear();
            tbRTUResponse.Document.Blocks.Clear();
            AppendResponse("Console cleared", Brushes.Green);
        }

        /// <summary>
        /// Input filter for the numeric boxes: typed text containing any non-digit is marked
        /// handled, which stops it from being inserted.
        /// </summary>
        private void PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            Regex regex = new Regex("[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
        }

        // =========================
        // MODBUS CONTROL LOGIC
        // =========================

        private void RequestParameterChanged_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Before Loaded, the constructor and ModbusTCPClient_Loaded do the syncing themselves.
            if (!IsLoaded)
                return;

            // Skips the echo of UpdateRequestTextBoxes' own writes; without this guard each
            // clamped write-back would re-enter this handler.
            if (isUpdatingRequestFields)
                return;

            // An emptied box is left empty while the user types the new number; Send reads it
            // again and clamps it then.
            if (((TextBox)sender).Text.Length == 0)
                return;

            // Re-parses and clamps, then refreshes the info line and the preview for the new
            // range; e.g. typing 300 into Quantity with Read Holding Registers selected is clamped
            // to 125 and written back to the box.
            ReadRequestValues();
            UpdateInfo("Ready");
            BuildReceivedDataPreview();
        }

        /// <summary>
        /// Changing the function re-applies the limits of the new code, flips the R/W marker and
        /// the quantity lock, and brings the matching data tab to the front.
        /// </summary>
        private void cbFunctionCode_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!IsLoaded)
                return;

            ReadRequestValues();
            UpdateAccess();
            SelectClientDataTabByFunction();
            UpdateInfo("Ready");
            BuildReceivedDataPreview();
        }

        /// <summary>
        /// Offset index n shows the coil panel from address n*100; e.g. index 3 starts the panel at
        /// 300.
        /// </summary>
        private void cbOffsetCoil_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox comboBox = (ComboBox)sender;
            int index = comboBox.SelectedIndex;
            int start = index * 100;

            coilBuilding(start, coil);
        }

        private void cbOffsetInput_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox comboBox = (ComboBox)sender;
            int index = comboBox.SelectedIndex;
            // Discrete input panel addresses sit on a base of ModbusDataSize, so index 2 gives
            // 10200.
            int start = index * 100 + ModbusDataSize;

            inputBuilding(start, input);
        }

        private void cbOffsetInputReg_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox comboBox = (ComboBox)sender;
            int index = comboBox.SelectedIndex;
            // Input register panel base is 30000, so index 1 gives 30100.
            int start = index * 100 + 30000;

            inputRegBuilding(start, inputReg);
        }

        private void cbOffsetHoldingReg_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox comboBox = (ComboBox)sender;
            int index = comboBox.SelectedIndex;
            // Holding register panel base is 40000, so index 4 gives 40400.
            int start = index * 100 + 40000;

            holdingRegBuilding(start, holdingReg);
        }

        /// <summary>
        /// Replaces the coil panel contents with 20 sendDataCoil controls constructed at start,
        /// start+10, ..., start+190, each given the shared coil array; e.g. start 300 gives
        /// controls at 300 through 490.
        /// </summary>
        private void coilBuilding(int start, bool[] values)
        {
            List<sendDataCoil> myList = new List<sendDataCoil>();
            // Clearing first keeps a rebuild from adding a second set of controls after the old
            // ones.
            spCoil.Children.Clear();

            for (int i = 0; i < 20; i++)
            {
                myList.Add(new sendDataCoil(start + i * 10, values));
            }

            foreach (var control in myList)
            {
                spCoil.Children.Add(control);
            }
        }

        /// <summary>
        /// Same layout as coilBuilding for the discrete input panel; start already carries the
        /// 10000 base.
        /// </summary>
        private void inputBuilding(int start, bool[] values)
        {
            List<sendDataInput> myList = new List<sendDataInput>();
            spInput.Children.Clear();

            for (int i = 0; i < 20; i++)
            {
                myList.Add(new sendDataInput(start + i * 10, values));
            }

            foreach (var control in myList)
            {
                spInput.Children.Add(control);
            }
        }

        /// <summary>
        /// Same layout as coilBuilding for the input register panel; start already carries the
        /// 30000 base.
        /// </summary>
        private void inputRegBuilding(int start, int[] values)
        {
            List<sendDataInputReg> myList = new List<sendDataInputReg>();
            spInputReg.Children.Clear();

            for (int i = 0; i < 20; i++)
            {
                myList.Add(new sendDataInputReg(start + i * 10, values));
            }

            foreach (var control in myList)
            {
                spInputReg.Children.Add(control);
            }
        }

        /// <summary>
        /// Same layout as coilBuilding for the holding register panel; start already carries the
        /// 40000 base.
        /// </summary>
        private void holdingRegBuilding(int start, int[] values)
        {
            List<sendDataHoldingReg> myList = new List<sendDataHoldingReg>();
            spHoldingReg.Children.Clear();

            for (int i = 0; i < 20; i++)
            {
                myList.Add(new sendDataHoldingReg(start + i * 10, values));
            }

            foreach (var control in myList)
            {
                spHoldingReg.Children.Add(control);
            }
        }

        /// <summary>
        /// Rebuilds all four panels at each combo's current offset so they pick up the array
        /// changes a response made; ModbusDataSize*3 and *4 are the same 30000 and 40000 bases the
        /// constructor uses, so holding index 2 gives 40200.
        /// </summary>
        private void RefreshClientDataMap()
        {
            coilBuilding(cbOffsetCoil.SelectedIndex * 100, coil);
            inputBuilding(ModbusDataSize + cbOffsetInput.SelectedIndex * 100, input);
            inputRegBuilding(ModbusDataSize * 3 + cbOffsetInputReg.SelectedIndex * 100, inputReg);
            holdingRegBuilding(ModbusDataSize * 4 + cbOffsetInputHolding.SelectedIndex * 100, holdingReg);
        }

        /// <summary>
        /// Runs each time WPF raises Loaded, when IsLoaded is true and the change handlers start
        /// reacting; it repeats the constructor's sync, also selects the data tab and builds the
        /// preview.
        /// </summary>
        private void ModbusTCPClient_Loaded(object sender, RoutedEventArgs e)
        {
            // Sync UI with the state configured in the constructor
            ReadRequestValues();
            UpdateAccess();
            SelectClientDataTabByFunction();
            UpdateInfo("Ready");

            // Build the Received Data preview using the current map state
            BuildReceivedDataFromCurrentArray();
        }

        /// <summary>
        /// Rebuilds the Received Data grid for startAddress through startAddress+quantity-1,
        /// reading the local array that matches functionCode. Rows are capped at 125 for every
        /// function, so a 2000-coil read shows only its first 125. Values come from the arrays, not
        /// from the last frame, so the grid shows whatever the arrays hold at call time.
        /// </summary>
        private void BuildReceivedDataFromCurrentArray()
        {
            // Guards calls made before the grid exists.
            if (spReceivedData == null)
                return;

            spReceivedData.Children.Clear();

            // quantity has already been clamped by ReadRequestValues; the 1..125 bound here
            // applies to the display only.
            int readCount = quantity;

            if (readCount <= 0)
                readCount = 1;

            if (readCount > 125)
                readCount = 125;

            for (int offset = 0; offset < readCount; offset++)
            {
                int rawAddress = startAddress + offset;
                int displayAddress = GetDisplayAddress(rawAddress);

                string hexValue = "";
                string formatValue = "";

                // An address outside the map gives a row with empty hex and value cells; so does a
                // functionCode with no case, such as 0.
                if (rawAddress >= 0 && rawAddress < ModbusDataSize)
                {
                    switch (functionCode)
                    {
                        // Coil functions, the read and both writes, show the coil table as
                        // 0001/0000 and True/False.
                        case 1:
                        case 5:
                        case 15:
                            hexValue = coil[rawAddress] ? "0001" : "0000";
                            formatValue = coil[rawAddress] ? "True" : "False";
                            break;

                        case 2:
                            hexValue = input[rawAddress] ? "0001" : "0000";
                            formatValue = input[rawAddress] ? "True" : "False";
                            break;

                        // Holding registers are ints locally, so they are clamped to 0..65535
                        // before X4 formatting; e.g. 4660 gives hex 1234 and value 4660, and -5
                        // shows as 0000 and 0.
                        case 3:
                        case 6:
                        case 16:
                            int holdingValue = holdingReg[rawAddress];

                            if (holdingValue < 0)
                                holdingValue = 0;

                            if (holdingValue > 65535)
                                holdingValue = 65535;

                            hexValue = holdingValue.ToString("X4");
                            formatValue = holdingValue.ToString();
                            break;

                        // Input registers get the same clamping and formatting as holding
                        // registers.
                        case 4:
                            int inputValue = inputReg[rawAddress];

                            if (inputValue < 0)
                                inputValue = 0;

                            if (inputValue > 65535)
                                inputValue = 65535;

                            hexValue = inputValue.ToString("X4");
                            formatValue = inputValue.ToString();
                            break;
                    }
                }

                spReceivedData.Children.Add(
                    CreateReceivedDataRow(displayAddress, hexValue, formatValue));
            }
        }

        /// <summary>
        /// Delegates to BuildReceivedDataFromCurrentArray; the text handlers, the function handler
        /// and write responses call this name.
        /// </summary>
        private void BuildReceivedDataPreview()
        {
            BuildReceivedDataFromCurrentArray();
        }

        /// <summary>
        /// Builds one six-column row: address, data-type combo, a fixed Big Endian label, hex,
        /// formatted value and an empty ASCII cell, with fixed widths 90/190/190/140/140 and the
        /// last column taking the remaining width.
        /// </summary>
        private Grid CreateReceivedDataRow(int address, string hexValue, string formatValue)
        {
            Grid row = new Grid();
            row.Margin = new Thickness(0, 0, 0, 2);

            row.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(90) });
            row.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(190) });
            row.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(190) });
            row.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(140) });
            row.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(140) });
            row.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });

            TextBox txtAddress = CreateReadOnlyCell(address.ToString());
            ComboBox cbType = CreateReceivedDataTypeComboBox();
            TextBox txtEndian = CreateReadOnlyCell("Big Endian");
            TextBox txtHex = CreateReadOnlyCell(hexValue);
            TextBox txtFormat = CreateReadOnlyCell(formatValue);
            TextBox txtAscii = CreateReadOnlyCell(string.Empty);

            // Bit functions get a single disabled Boolean entry; register functions get four
            // interpretations whose order matches the selectedIndex cases in
            // GetFormattedReceivedValue.
            if (functionCode == 1 || functionCode == 2 || functionCode == 5 || functionCode == 15)
            {
                cbType.Items.Add("Boolean");
                cbType.SelectedIndex = 0;
                cbType.IsEnabled = false;
            }
            else
            {
                cbType.Items.Add("16-bit unsigned integer");
                cbType.Items.Add("16-bit signed integer");
                cbType.Items.Add("HEX");
                cbType.Items.Add("Binary");
                cbType.SelectedIndex = 0;
            }

            // Tag carries the value cell and the original hex string so the type handler can
            // reformat without finding the row again. The handler is attached after SelectedIndex
            // is set, so the initial selection does not fire it and the value cell keeps
            // formatValue.
            cbType.Tag = new Tuple<TextBox, string>(txtFormat, hexValue);
            cbType.SelectionChanged += ReceivedDataType_SelectionChanged;

            Grid.SetColumn(txtAddress, 0);
            Grid.SetColumn(cbType, 1);
            Grid.SetColumn(txtEndian, 2);
            Grid.SetColumn(txtHex, 3);
            Grid.SetColumn(txtFormat, 4);
            Grid.SetColumn(txtAscii, 5);

            row.Children.Add(txtAddress);
            row.Children.Add(cbType);
            row.Children.Add(txtEndian);
            row.Children.Add(txtHex);
            row.Children.Add(txtFormat);
            row.Children.Add(txtAscii);

            return row;
        }

        private ComboBox CreateReceivedDataTypeComboBox()
        {
            ComboBox cb = new ComboBox();

            cb.FontSize = 12;
            cb.Margin = new Thickness(0, 0, 4, 0);
            cb.VerticalContentAlignment = VerticalAlignment.Center;

            return cb;
        }

        /// <summary>
        /// Read-only and not focusable, so grid cells can be neither edited nor tabbed into.
        /// </summary>
        private TextBox CreateReadOnlyCell(string text)
        {
            TextBox tb = new TextBox();

            tb.Text = text;
            tb.FontSize = 12;
            tb.IsReadOnly = true;
            tb.Focusable = false;
            tb.Margin = new Thickness(0, 0, 4, 0);
            tb.TextAlignment = TextAlignment.Center;
            tb.VerticalContentAlignment = VerticalAlignment.Center;

            return tb;
        }

        /// <summary>
        /// Maps a 0-based raw address to the numbering shown in the grid, using the same bases as
        /// the panels: raw 5 shows as 5 for coils, 10005 for discrete inputs, 30005 for input
        /// registers and 40005 for holding registers; an unknown function leaves it unchanged.
        /// </summary>
        private int GetDisplayAddress(int rawAddress)
        {
            if (functionCode == 1 || functionCode == 5 || functionCode == 15)
            {
                return rawAddress;
            }

            if (functionCode == 2)
            {
                return ModbusDataSize + rawAddress;
            }

            if (functionCode == 4)
            {
                return 30000 + rawAddress;
            }

            if (functionCode == 3 || functionCode == 6 || functionCode == 16)
            {
                return 40000 + rawAddress;
            }

            return rawAddress;
        }

        /// <summary>
        /// Success line after a reply; it reports the requested quantity, not a count taken from
        /// the response.
        /// </summary>
        private string GetResponseOkDescription()
        {
            switch (functionCode)
            {
                case 1:
                    return $"Read OK | {quantity} coils received";

                case 2:
                    return $"Read OK | {quantity} discrete inputs received";

                case 3:
                    return $"Read OK | {quantity} holding registers received";

                case 4:
                    return $"Read OK | {quantity} input registers received";

                case 5:
                    return "Write OK | Single coil written";

                case 6:
                    return "Write OK | Single register written";

                case 15:
                    return $"Write OK | {quantity} coils written";

                case 16:
                    return $"Write OK | {quantity} registers written";

                default:
                    return "Response OK";
            }
        }

        /// <summary>
        /// Parses the three boxes into the fields and clamps them: unit 0..255, start 0..9999,
        /// quantity at least 1 and at most the per-function cap, then trims quantity so the range
        /// stays inside the map. A box that fails to parse, such as an empty one, yields 0 from
        /// TryParse and is then clamped. Ends by writing the clamped values back to the boxes.
        /// </summary>
        private void ReadRequestValues()
        {
            int.TryParse(tbUnitID.Text, out unitId);
            int.TryParse(tbStartAddress.Text, out startAddress);
            int.TryParse(tbQuantity.Text, out quantity);

            // 0 here means no recognised combo selection; no per-function cap applies then.
            functionCode = GetSelectedFunctionCode();

            if (unitId < 0)
                unitId = 0;

            if (unitId > 255)
                unitId = 255;

            if (startAddress < 0)
                startAddress = 0;

            if (startAddress >= ModbusDataSize)
                startAddress = ModbusDataSize - 1;

            if (quantity <= 0)
                quantity = 1;

            // Caps follow the Modbus PDU limits: single writes carry one item, reads up to 2000
            // bits or 125 registers, multiple writes up to 1968 coils or 123 registers, which
            // keeps the one-byte byte count of a write frame at 246 or less.
            if (functionCode == 5 || functionCode == 6)
            {
                quantity = 1;
            }
            else if (functionCode == 1 || functionCode == 2)
            {
                if (quantity > 2000)
                    quantity = 2000;
            }
            else if (functionCode == 3 || functionCode == 4)
            {
                if (quantity > 125)
                    quantity = 125;
            }
            else if (functionCode == 15)
            {
                if (quantity > 1968)
                    quantity = 1968;
            }
            else if (functionCode == 16)
            {
                if (quantity > 123)
                    quantity = 123;
            }

            // Example: start 9990 with quantity 20 becomes quantity 10, covering 9990..9999.
            if (startAddress + quantity > ModbusDataSize)
            {
                quantity = ModbusDataSize - startAddress;
            }

            UpdateRequestTextBoxes();
        }

        /// <summary>
        /// Writes back only the boxes whose text differs, so a value that is already valid leaves
        /// the user's caret alone; a changed box gets its caret moved to the end.
        /// </summary>
        private void UpdateRequestTextBoxes()
        {
            // Held true for the duration of the writes so RequestParameterChanged_TextChanged
            // ignores the TextChanged events they raise.
            isUpdatingRequestFields = true;

            if (tbUnitID.Text != unitId.ToString())
            {
                tbUnitID.Text = unitId.ToString();
                tbUnitID.CaretIndex = tbUnitID.Text.Length;
            }

            if (tbStartAddress.Text != startAddress.ToString())
            {
                tbStartAddress.Text = startAddress.ToString();
                tbStartAddress.CaretIndex = tbStartAddress.Text.Length;
            }

            if (tbQuantity.Text != quantity.ToString())
            {
                tbQuantity.Text = quantity.ToString();
                tbQuantity.CaretIndex = tbQuantity.Text.Length;
            }

            isUpdatingRequestFields = false;
        }

        /// <summary>
        /// Gate before Send: re-reads the boxes, then checks function, unit, range and per-function
        /// limits, logging the first failure in red and returning false; on success the info line
        /// shows Ready.
        /// </summary>
        private bool ReadAndValidateRequest()
        {
            ReadRequestValues();

            // GetSelectedFunctionCode returns 0 when the combo selection is not one of its eight
            // entries.
            if (functionCode == 0)
            {
                AppendResponse("Invalid Function Code", Brushes.Red);
                return false;
            }

            if (unitId < 0 || unitId > 255)
            {
                AppendResponse("Unit ID must be between 0 and 255", Brushes.Red);
                return false;
            }

            if (startAddress < 0 || startAddress >= ModbusDataSize)
            {
                AppendResponse($"Start Address must be between 0 and {ModbusDataSize - 1}", Brushes.Red);
                return false;
            }

            if (quantity <= 0)
            {
                AppendResponse("Quantity must be greater than 0", Brushes.Red);
                return false;
            }

            if (!ValidateModbusLimits())
                return false;

            if (startAddress + quantity > ModbusDataSize)
            {
                AppendResponse($"Address range exceeds data map size ({ModbusDataSize})", Brushes.Red);
                return false;
            }

            UpdateInfo("Ready");

            return true;
        }

        /// <summary>
        /// Maps combo index 0..7 to function codes 1-6, 15 and 16; any other index, including -1
        /// for no selection, gives 0.
        /// </summary>
        private int GetSelectedFunctionCode()
        {
            if (cbFunctionCode.SelectedIndex == 0) return 1;  // Read Coils
            if (cbFunctionCode.SelectedIndex == 1) return 2;  // Read Discrete Inputs
            if (cbFunctionCode.SelectedIndex == 2) return 3;  // Read Holding Registers
            if (cbFunctionCode.SelectedIndex == 3) return 4;  // Read Input Registers
            if (cbFunctionCode.SelectedIndex == 4) return 5;  // Write Single Coil
            if (cbFunctionCode.SelectedIndex == 5) return 6;  // Write Single Register
            if (cbFunctionCode.SelectedIndex == 6) return 15; // Write Multiple Coils
            if (cbFunctionCode.SelectedIndex == 7) return 16; // Write Multiple Registers

            return 0;
        }

        /// <summary>
        /// Checks quantity against each function's cap and the end of the map, logging a red
        /// message for the first one exceeded; for single writes it sets quantity to 1 instead of
        /// failing.
        /// </summary>
        private bool ValidateModbusLimits()
        {
            if (functionCode == 1 || functionCode == 2)
            {
                if (quantity > 2000)
                {
                    AppendResponse("Max quantity for coils / inputs is 2000", Brushes.Red);
                    return false;
                }
            }

            if (functionCode == 3 || functionCode == 4)
            {
                if (quantity > 125)
                {
                    AppendResponse("Max quantity for registers is 125", Brushes.Red);
                    return false;
                }
            }

            if (functionCode == 5 || functionCode == 6)
            {
                quantity = 1;
            }

            if (functionCode == 15 && quantity > 1968)
            {
                AppendResponse("Max quantity for multiple coils is 1968", Brushes.Red);
                return false;
            }

            if (functionCode == 16 && quantity > 123)
            {
                AppendResponse("Max quantity for multiple registers is 123", Brushes.Red);
                return false;
            }

            if (startAddress + quantity > ModbusDataSize)
            {
                AppendResponse($"Address range exceeds data map size ({ModbusDataSize})", Brushes.Red);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Shows W for the four write functions and R otherwise; single writes pin quantity to 1
        /// and disable its box, and the other functions re-enable it.
        /// </summary>
        private void UpdateAccess()
        {
            if (functionCode == 5 || functionCode == 6 || functionCode == 15 || functionCode == 16)
            {
                tbAccess.Text = "W";
                tbAccess.ToolTip = "Write";
            }
            else
            {
                tbAccess.Text = "R";
                tbAccess.ToolTip = "Read only";
            }

            if (functionCode == 5 || functionCode == 6)
            {
                quantity = 1;
                tbQuantity.Text = "1";
                tbQuantity.IsEnabled = false;
                tbQuantity.ToolTip = "Single write functions always use quantity 1";
            }
            else
            {
                tbQuantity.IsEnabled = true;
                tbQuantity.ToolTip = null;
            }
        }

        /// <summary>
        /// Brings the tab for the table the function touches to the front; function 0 leaves the
        /// tab unchanged.
        /// </summary>
        private void SelectClientDataTabByFunction()
        {
            if (functionCode == 1 || functionCode == 5 || functionCode == 15)
            {
                tabClientData.SelectedItem = tiCoils;
            }
            else if (functionCode == 2)
            {
                tabClientData.SelectedItem = tiInputs;
            }
            else if (functionCode == 4)
            {
                tabClientData.SelectedItem = tiInputRegisters;
            }
            else if (functionCode == 3 || functionCode == 6 || functionCode == 16)
            {
                tabClientData.SelectedItem = tiHoldingRegisters;
            }
        }

        /// <summary>
        /// Refreshes the info labels from the request fields as they stand plus the given status
        /// word, so callers run ReadRequestValues first when the boxes may have changed.
        /// </summary>
        private void UpdateInfo(string status)
        {
            tbInfoSlaveID.Text = $"Unit ID = {unitId}";
            tbInfoFunctionCode.Text = $"Function Code = {functionCode}";
            tbInfoStartAdress.Text = $"Start Address = {startAddress}";
            tbInfoEndAdress.Text = $"Quantity = {quantity}";
            tbInfoCRC.Text = "Status = " + status;
        }

        /// <summary>
        /// Each call builds a fresh appendNewLineColour around the request console and passes it
        /// the text and brush.
        /// </summary>
        private void AppendRequest(string text, SolidColorBrush color)
        {
            appendNewLineColour helper = new appendNewLineColour(tbRTURequest);
            helper.setMessageCR(text, color, false);
        }

        private void AppendResponse(string text, SolidColorBrush color)
        {
            appendNewLineColour helper = new appendNewLineColour(tbRTUResponse);
            helper.setMessageCR(text, color, false);
        }

        /// <summary>
        /// Space-separated two-digit uppercase hex; e.g. bytes 0x00, 0x01, 0xFF give 00 01 FF.
        /// </summary>
        private string BytesToHex(byte[] data)
        {
            return string.Join(" ", data.Select(x => x.ToString("X2")));
        }
        // =========================
        // MODBUS TCP CLIENT LOGIC
        // =========================

        private async void btPing_Click(object sender, RoutedEventArgs e)
        {
            // Pings the address in the IP box with a 1000 ms timeout; a failure comes back either
            // as a non-Success status or as an exception, such as for an unresolvable host, and
            // both are logged in red.
            try
            {
                using Ping p = new Ping();
                // The using declaration disposes the Ping when the method exits.
                PingReply r = await p.SendPingAsync(tbIP.Text, 1000);

                if (r.Status == IPStatus.Success)
                    AppendResponse($"Ping OK: {r.RoundtripTime} ms", Brushes.Green);
                else
                    AppendResponse($"Ping error: {r.Status}", Brushes.Red);
            }
            catch (Exception ex)
            {
                AppendResponse("Ping error: " + ex.Message, Brushes.Red);
            }
        }

        /// <summary>
        /// Opens the TCP connection to the IP and port boxes. On success the stream is kept for all
        /// later exchanges and the buttons switch so that Disconnect and Send become available; any
        /// exception from the attempt closes the client and leaves the tab in the Disconnected
        /// state.
        /// </summary>
        private async void btConnect_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                int port;

                // A non-numeric port stops here, before any socket is created.
                if (!int.TryParse(tbPort.Text, out port))
                {
                    AppendResponse("Invalid port", Brushes.Red);
                    return;
                }

                tcpClient = new TcpClient();
                await tcpClient.ConnectAsync(tbIP.Text, port);
                // The stream is taken once here and shared by SendAndReceiveModbusFrame and
                // ReadExactAsync.
                networkStream = tcpClient.GetStream();

                isConnected = true;

                btConnect.IsEnabled = false;
                btDisconnect.IsEnabled = true;
                btSendRequest.IsEnabled = true;

                UpdateInfo("Connected");
                AppendResponse($"Connected to {tbIP.Text}:{port}", Brushes.Green);
            }
            catch (Exception ex)
            {
                isConnected = false;
                tcpClient?.Close();
                tcpClient = null;
                AppendResponse("Connection error: " + ex.Message, Brushes.Red);
                UpdateInfo("Disconnected");
            }
        }

        private void btDisconnect_Click(object sender, RoutedEventArgs e)
        {
            DisconnectTcp();
        }

        /// <summary>
        /// Tears down the stream and the client, ignoring errors from Close so the state reset and
        /// button toggles below always run; the null-conditional calls let it run when either is
        /// already null.
        /// </summary>
        private void DisconnectTcp()
        {
            try
            {
                networkStream?.Close();
                tcpClient?.Close();
            }
            catch { }

            networkStream = null;
            tcpClient = null;
            isConnected = false;

            btConnect.IsEnabled = true;
            btDisconnect.IsEnabled = false;
            btSendRequest.IsEnabled = false;

            UpdateInfo("Disconnected");
            AppendResponse("Disconnected", Brushes.Green);
        }

        /// <summary>
        /// Runs one request/response exchange: check the connection, re-read and validate the
        /// fields, build the frame, which advances transactionId, log it, send and await the reply,
        /// then log and apply it. Any exception, including a Modbus exception reply or a function
        /// mismatch raised by ProcessModbusResponse, is logged in red and the connection is left
        /// open.
        /// </summary>
        private async void btSendRequest_Click(object sender, RoutedEventArgs e)
        {
            if (!isConnected || tcpClient == null || networkStream == null)
            {
                AppendResponse("Not connected", Brushes.Red);
                return;
            }

            // Validation re-reads the boxes, so the frame uses what is on screen now rather than
            // what was parsed at the last edit.
            if (!ReadAndValidateRequest())
                return;

            try
            {
                // Built before logging, so the description and the TX line show the same field
                // values the frame used.
                byte[] request = BuildModbusRequest();

                AppendRequest(GetRequestDescription(), Brushes.Green);
                AppendRequest("TX: " + BytesToHex(request), Brushes.White);

                // The await leaves the UI thread free. The request box is disabled meanwhile, so no
                // second exchange starts on the same stream and the function, start and quantity
                // that check and store the response stay those of the request.
                gbRequest.IsEnabled = false;
                byte[] response = await SendAndReceiveModbusFrame(request);

                AppendResponse("RX: " + BytesToHex(response), Brushes.Pink);

                ProcessModbusResponse(response);

                AppendResponse(GetResponseOkDescription(), Brushes.Green);
                UpdateInfo("Response OK");
            }
            catch (Exception ex)
            {
                AppendResponse("Modbus error: " + ex.Message, Brushes.Red);
                UpdateInfo("Error");
            }
            finally
            {
                // Re-enabled on every path, failures included.
                gbRequest.IsEnabled = true;
            }
        }

        /// <summary>
        /// One-line summary logged before TX; single-write lines show the local value at
        /// startAddress, which is the value the frame builder sends.
        /// </summary>
        private string GetRequestDescription()
        {
            switch (functionCode)
            {
                case 1: return $"Read Coils | Start: {startAddress} | Quantity: {quantity}";
                case 2: return $"Read Discrete Inputs | Start: {startAddress} | Quantity: {quantity}";
                case 3: return $"Read Holding Registers | Start: {startAddress} | Quantity: {quantity}";
                case 4: return $"Read Input Registers | Start: {startAddress} | Quantity: {quantity}";
                case 5: return $"Write Single Coil | Address: {startAddress} | Value: {coil[startAddress]}";
                case 6: return $"Write Single Register | Address: {startAddress} | Value: {holdingReg[startAddress]}";
                case 15: return $"Write Multiple Coils | Start: {startAddress} | Quantity: {quantity}";
                case 16: return $"Write Multiple Registers | Start: {startAddress} | Quantity: {quantity}";
                default: return "Unknown Modbus request";
            }
        }

        /// <summary>
        /// Dispatches on functionCode to the matching builder; each builder increments
        /// transactionId, so every sent frame carries a new id. Any other code throws, and
        /// btSendRequest_Click logs the message.
        /// </summary>
        private byte[] BuildModbusRequest()
        {
            if (functionCode == 1 || functionCode == 2 || functionCode == 3 || functionCode == 4)
                return BuildReadRequest();

            if (functionCode == 5)
                return BuildWriteSingleCoilRequest();

            if (functionCode == 6)
                return BuildWriteSingleRegisterRequest();

            if (functionCode == 15)
                return BuildWriteMultipleCoilsRequest();

            if (functionCode == 16)
                return BuildWriteMultipleRegistersRequest();

            throw new Exception("Unsupported function code");
        }

        /// <summary>
        /// Fixed 12-byte frame for functions 1-4: MBAP header (transaction id, protocol id 0,
        /// length 6 counting unit id, function, address and quantity, then unit id), followed by
        /// the big-endian start address and quantity. Example: id 1, unit 1, function 3, start 0,
        /// quantity 10 gives 00 01 00 00 00 06 01 03 00 00 00 0A.
        /// </summary>
        private byte[] BuildReadRequest()
        {
            transactionId++;

            byte[] request = new byte[]
            {
        (byte)(transactionId >> 8), (byte)(transactionId & 0xFF),
        0x00, 0x00,
        0x00, 0x06,
        (byte)unitId,
        (byte)functionCode,
        (byte)(startAddress >> 8), (byte)(startAddress & 0xFF),
        (byte)(quantity >> 8), (byte)(quantity & 0xFF)
            };

            return request;
        }

        /// <summary>
        /// Function 5 frame; the coil's local state at startAddress is sent as FF 00 for on and 00
        /// 00 for off, the two values function 5 defines.
        /// </summary>
        private byte[] BuildWriteSingleCoilRequest()
        {
            transactionId++;

            bool value = coil[startAddress];

            byte[] request = new byte[]
            {
        (byte)(transactionId >> 8), (byte)(transactionId & 0xFF),
        0x00, 0x00,
        0x00, 0x06,
        (byte)unitId,
        0x05,
        (byte)(startAddress >> 8), (byte)(startAddress & 0xFF),
        value ? (byte)0xFF : (byte)0x00,
        0x00
            };

            return request;
        }

        /// <summary>
        /// Function 6 frame carrying holdingReg[startAddress]; the int is clamped to 0..65535 so
        /// its two bytes hold the whole value.
        /// </summary>
        private byte[] BuildWriteSingleRegisterRequest()
        {
            transactionId++;

            int value = holdingReg[startAddress];

            if (value < 0)
                value = 0;

            if (value > 65535)
                value = 65535;

            byte[] request = new byte[]
            {
        (byte)(transactionId >> 8), (byte)(transactionId & 0xFF),
        0x00, 0x00,
        0x00, 0x06,
        (byte)unitId,
        0x06,
        (byte)(startAddress >> 8), (byte)(startAddress & 0xFF),
        (byte)(value >> 8), (byte)(value & 0xFF)
            };

            return request;
        }

        /// <summary>
        /// Function 15 frame: header, address, quantity and a one-byte byte count, then the coils
        /// packed eight per byte with the lowest address in bit 0. Example: quantity 10 gives
        /// byteCount (10+7)/8 = 2, length field 9 and a 15-byte array, and coil startAddress+9 sets
        /// bit 1 of byte 14.
        /// </summary>
        private byte[] BuildWriteMultipleCoilsRequest()
        {
            transactionId++;

            int byteCount = (quantity + 7) / 8;
            // Length counts everything after itself: unit id, function, two address bytes, two
            // quantity bytes and the byte count make 7, plus the data bytes.
            int lengthField = 7 + byteCount;

            byte[] request = new byte[13 + byteCount];

            request[0] = (byte)(transactionId >> 8);
            request[1] = (byte)(transactionId & 0xFF);
            request[2] = 0x00;
            request[3] = 0x00;
            request[4] = (byte)(lengthField >> 8);
            request[5] = (byte)(lengthField & 0xFF);
            request[6] = (byte)unitId;
            request[7] = 0x0F;
            request[8] = (byte)(startAddress >> 8);
            request[9] = (byte)(startAddress & 0xFF);
            request[10] = (byte)(quantity >> 8);
            request[11] = (byte)(quantity & 0xFF);
            request[12] = (byte)byteCount;

            // The data bytes start at zero from the array allocation, so only coils that are set
            // need an OR.
            for (int i = 0; i < quantity; i++)
            {
                int address = startAddress + i;

                if (address >= 0 && address < coil.Length)
                {
                    if (coil[address])
                    {
                        int byteIndex = 13 + (i / 8);
                        int bitIndex = i % 8;

                        request[byteIndex] |= (byte)(1 << bitIndex);
                    }
                }
            }

            return request;
        }

        /// <summary>
        /// Function 16 frame: laid out like function 15, but each register takes two big-endian
        /// bytes. Example: quantity 3 gives byteCount 6, length 13 and a 19-byte frame, and a
        /// register value of 300 is written as 01 2C.
        /// </summary>
        private byte[] BuildWriteMultipleRegistersRequest()
        {
            transactionId++;

            int byteCount = quantity * 2;
            int lengthField = 7 + byteCount;

            byte[] request = new byte[13 + byteCount];

            request[0] = (byte)(transactionId >> 8);
            request[1] = (byte)(transactionId & 0xFF);
            request[2] = 0x00;
            request[3] = 0x00;
            request[4] = (byte)(lengthField >> 8);
            request[5] = (byte)(lengthField & 0xFF);
            request[6] = (byte)unitId;
            request[7] = 0x10;
            request[8] = (byte)(startAddress >> 8);
            request[9] = (byte)(startAddress & 0xFF);
            request[10] = (byte)(quantity >> 8);
            request[11] = (byte)(quantity & 0xFF);
            request[12] = (byte)byteCount;

            for (int i = 0; i < quantity; i++)
            {
                int address = startAddress + i;
                int value = 0;

                if (address >= 0 && address < holdingReg.Length)
                    value = holdingReg[address];

                if (value < 0)
                    value = 0;

                if (value > 65535)
                    value = 65535;

                int pos = 13 + i * 2;

                request[pos] = (byte)(value >> 8);
                request[pos + 1] = (byte)(value & 0xFF);
            }

            return request;
        }

        /// <summary>
        /// Writes the frame, then reads the reply in two steps: the 7-byte MBAP header, whose
        /// length field gives how many bytes follow, then those bytes minus the unit id already
        /// read. Returns header and body joined; a peer that closes mid-reply causes a short read
        /// and an exception here.
        /// </summary>
        private async Task<byte[]> SendAndReceiveModbusFrame(byte[] request)
        {
            await networkStream.WriteAsync(request, 0, request.Length);

            byte[] header = new byte[7];

            int read = await ReadExactAsync(header, 0, 7);

            if (read != 7)
                throw new Exception("Incomplete MBAP header");

            // Example: length bytes 00 05 mean the unit id plus 4 PDU bytes, so 4 more bytes are
            // read and the full reply is 11 bytes.
            int length = (header[4] << 8) + header[5];

            // Zero would make the body size -1; a length of 1 gives an empty body, which
            // ProcessModbusResponse then rejects as too short.
            if (length <= 0)
                throw new Exception("Invalid Modbus length");

            byte[] pdu = new byte[length - 1];

            read = await ReadExactAsync(pdu, 0, pdu.Length);

            if (read != pdu.Length)
                throw new Exception("Incomplete Modbus response");

            byte[] full = new byte[7 + pdu.Length];

            Buffer.BlockCopy(header, 0, full, 0, 7);
            Buffer.BlockCopy(pdu, 0, full, 7, pdu.Length);

            return full;
        }

        /// <summary>
        /// Loops until count bytes have arrived, since one ReadAsync can return fewer; a 0 return
        /// means the peer closed, and the short total is returned for the caller to check.
        /// </summary>
        private async Task<int> ReadExactAsync(byte[] buffer, int offset, int count)
        {
            int totalRead = 0;

            while (totalRead < count)
            {
                int read = await networkStream.ReadAsync(buffer, offset + totalRead, count - totalRead);

                if (read == 0)
                    break;

                totalRead += read;
            }

            return totalRead;
        }

        /// <summary>
        /// Checks the reply against the current request and stores its data. Byte 7 is the function
        /// code, and its 0x80 bit marks an exception reply with the code in byte 8. On a match the
        /// data goes into the array for that function, then all four panels are rebuilt.
        /// </summary>
        private void ProcessModbusResponse(byte[] response)
        {
            if (response.Length < 8)
                throw new Exception("Response too short");

            byte responseFunctionCode = response[7];

            // Example: a reply function byte of 0x83 with byte 8 equal to 02 is reported as Modbus
            // exception code: 2.
            if ((responseFunctionCode & 0x80) != 0)
            {
                if (response.Length < 9)
                    throw new Exception("Invalid Modbus exception response");

                int exceptionCode = response[8];
                throw new Exception($"Modbus exception code: {exceptionCode}");
            }

            // A different non-exception function code is rejected before anything is stored.
            if (responseFunctionCode != functionCode)
                throw new Exception("Function code mismatch");

            if (functionCode == 1)
                ProcessBoolResponse(response, coil);
            else if (functionCode == 2)
                ProcessBoolResponse(response, input);
            else if (functionCode == 3)
                ProcessRegisterResponse(response, holdingReg);
            else if (functionCode == 4)
                ProcessRegisterResponse(response, inputReg);
            else if (functionCode == 5 || functionCode == 6 || functionCode == 15 || functionCode == 16)
                ProcessWriteResponse(response);

            RefreshClientDataMap();
        }

        /// <summary>
        /// Unpacks bits from byte 9 on, lowest address in bit 0, writing quantity values into
        /// targetArray from startAddress, then rebuilds the Received Data grid; the declared byte
        /// count must fit inside the received frame.
        /// </summary>
        private void ProcessBoolResponse(byte[] response, bool[] targetArray)
        {
            if (response.Length < 9)
                throw new Exception("Invalid bool response");

            int byteCount = response[8];

            if (response.Length < 9 + byteCount)
                throw new Exception("Invalid bool byte count");

            List<bool> values = new List<bool>();

            for (int i = 0; i < quantity; i++)
            {
                // Example: item 10 is bit 2 of byte 10.
                int byteIndex = 9 + (i / 8);
                int bitIndex = i % 8;

                bool value = (response[byteIndex] & (1 << bitIndex)) != 0;

                int address = startAddress + i;

                if (address >= 0 && address < targetArray.Length)
                {
                    targetArray[address] = value;
                }

                values.Add(value);
            }
            // Update the Received Data tab with the actual Modbus response
            BuildReceivedDataFromCurrentArray();
        }

        /// <summary>
        /// The register count comes from the reply's byte count, not from quantity: byte count 6
        /// stores three values at startAddress through startAddress+2, each big-endian, so bytes 01
        /// 2C become 300.
        /// </summary>
        private void ProcessRegisterResponse(byte[] response, int[] targetArray)
        {
            if (response.Length < 9)
                throw new Exception("Invalid register response");

            int byteCount = response[8];

            if (response.Length < 9 + byteCount)
                throw new Exception("Invalid register byte count");

            int registerCount = byteCount / 2;

            List<int> values = new List<int>();

            for (int i = 0; i < registerCount; i++)
            {
                int pos = 9 + (i * 2);
                int value = (response[pos] << 8) + response[pos + 1];

                int address = startAddress + i;

                if (address >= 0 && address < targetArray.Length)
                {
                    targetArray[address] = value;
                }

                values.Add(value);
            }
            // Update the Received Data tab with the actual Modbus response
            BuildReceivedDataFromCurrentArray();
        }

        /// <summary>
        /// Write replies echo the address and either the value (functions 5 and 6) or the quantity
        /// (15 and 16) in bytes 8-11; they are only logged, and the local arrays stay unchanged.
        /// </summary>
        private void ProcessWriteResponse(byte[] response)
        {
            if (response.Length < 12)
                throw new Exception("Invalid write response");

            int address = (response[8] << 8) + response[9];
            int value = (response[10] << 8) + response[11];

            AppendResponse($"Write response | Address: {address} | Value/Quantity: {value}",
                Brushes.White);

            //Refresh Received Data tab after write response
            BuildReceivedDataPreview();
        }

        /// <summary>
        /// Fills the wiring list with eight fixed pin entries, each with equal con1 and con2
        /// numbers and a colour and function string, and binds the list as the ListView's item
        /// source.
        /// </summary>
        private void lvWiring_Initialized(object sender, EventArgs e)
        {
            ListView lv = (ListView)sender;
            List<pin> lp = new List<pin>();
            lp.Add(new pin { con1 = 1, con2 = 1, colour = "White/Green", function = "Tx+" });
            lp.Add(new pin { con1 = 2, con2 = 2, colour = "Green", function = "Tx-" });
            lp.Add(new pin { con1 = 3, con2 = 3, colour = "White/Orange", function = "Rx+" });
            lp.Add(new pin { con1 = 4, con2 = 4, colour = "Blue", function = "BDD-" });
            lp.Add(new pin { con1 = 5, con2 = 5, colour = "White/Blue", function = "BDD+" });
            lp.Add(new pin { con1 = 6, con2 = 6, colour = "Orange", function = "Rx-" });
            lp.Add(new pin { con1 = 7, con2 = 7, colour = "White/Brown", function = "BDD+" });
            lp.Add(new pin { con1 = 8, con2 = 8, colour = "Brown", function = "BDD-" });
            lv.ItemsSource = lp;
        }

        /// <summary>
        /// Reformats the row's value cell when its type changes, using the hex string that
        /// CreateReceivedDataRow stored in Tag; a null Tag leaves the cell as it is.
        /// </summary>
        private void ReceivedDataType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox cb = (ComboBox)sender;

            if (cb.Tag == null)
                return;

            Tuple<TextBox, string> tagData = (Tuple<TextBox, string>)cb.Tag;
            TextBox txtFormat = tagData.Item1;
            string hexValue = tagData.Item2;

            txtFormat.Text = GetFormattedReceivedValue(hexValue, cb.SelectedIndex);
        }

        /// <summary>
        /// Parses the hex string as an unsigned 16-bit value and renders it according to the type
        /// index; blank or unparsable input gives an empty string. Example: FFFE gives 65534, -2,
        /// FFFE or 1111111111111110.
        /// </summary>
        private string GetFormattedReceivedValue(string hexValue, int selectedIndex)
        {
            if (string.IsNullOrWhiteSpace(hexValue))
                return string.Empty;

            // Removes an optional 0x prefix and any spaces, so both 0x1234 and 12 34 parse as 1234
            // hex.
            hexValue = hexValue.Replace("0x", "")
                                .Replace("0X", "")
                                .Replace(" ", "")
                                .Trim();

            if (!ushort.TryParse(hexValue,
                                 NumberStyles.HexNumber,
                                 CultureInfo.InvariantCulture,
                                 out ushort originalValue))
            {
                return string.Empty;
            }

            switch (selectedIndex)
            {
                case 0: // 16-bit unsigned integer
                    return originalValue.ToString();

                case 1: // 16-bit signed integer
                    // The cast reads the same 16 bits as two's complement, so 8000 hex gives
                    // -32768.
                    return ((short)originalValue).ToString();

                case 2: // HEX
                    return originalValue.ToString("X4");

                case 3: // Binary
                    return Convert.ToString(originalValue, 2).PadLeft(16, '0');

                default:
                    return originalValue.ToString();
            }
        }
    }
}
