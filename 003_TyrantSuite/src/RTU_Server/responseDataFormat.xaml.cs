/*
 * Edits one value held at a given index of a shared int or bool array, through a hex box and a
 * second box whose format is chosen in a combo box. Every constructor stores its arguments and
 * then calls CommonInit, which builds the format list and wires the handlers; the array
 * constructors then show the stored value. An edit in either box is parsed, clamped to 16 bits and
 * written into the array, and then the other box is rewritten. The isLoading flag is set whenever
 * the code itself changes text or the format list, so the handlers ignore those changes.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace TyrantSuite.RTU_Server {
    public partial class responseDataFormat : UserControl {
        private int address;
        /// <summary>
        /// A type of 1, 2, 5 or 15 limits the format list to Boolean, just as a bool array does.
        /// </summary>
        private int type;

        private int index;

        private int[] intArray;
        private bool[] boolArray;

        /// <summary>
        /// While true, the TextChanged and SelectionChanged handlers return at once.
        /// </summary>
        private bool isLoading;

        /// <summary>
        /// With no array, nothing is loaded, and the edit handlers return early because both arrays
        /// are null.
        /// </summary>
        public responseDataFormat(int address, int type) {
            InitializeComponent();

            this.address = address;
            this.type = type;

            CommonInit();
        }

        public responseDataFormat(int address, int type, int[] intArray, int index) {
            InitializeComponent();

            this.address = address;
            this.type = type;

            this.intArray = intArray;
            this.index = index;

            // The arrays are set before CommonInit because ConfigureFormatOptions checks boolArray
            // to choose the format list.
            CommonInit();
            LoadIntValue();
        }

        public responseDataFormat(int address, int type, bool[] boolArray, int index) {
            InitializeComponent();

            this.address = address;
            this.type = type;

            this.boolArray = boolArray;
            this.index = index;

            CommonInit();
            LoadBoolValue();
        }

        private void CommonInit() {
            tbAdress.Text = address.ToString();

            cbSwap.IsEnabled = false;
            cbSwap.ToolTip = "Only used for 32-bit values or bigger";

            ConfigureFormatOptions();

            tbHexValue.TextChanged += tbHexValue_TextChanged;
            tbFormatValue.TextChanged += tbFormatValue_TextChanged;

            tbFormatValue.PreviewTextInput += tbFormatValue_PreviewTextInput;
            // Pasted text is checked one character at a time with the same rule as typed input.
            DataObject.AddPastingHandler(tbFormatValue, tbFormatValue_Pasting);

            cbFormat.SelectionChanged += cbFormat_SelectionChanged;
        }

        private void tbFormatValue_PreviewTextInput(object sender, TextCompositionEventArgs e) {
            e.Handled = !IsTextAllowedForCurrentFormat(e.Text);
        }

        private void tbFormatValue_Pasting(object sender, DataObjectPastingEventArgs e) {
            // Pasted data that is not text is rejected outright.
            if (!e.DataObject.GetDataPresent(typeof(string))) {
                e.CancelCommand();
                return;
            }

            string pastedText = (string)e.DataObject.GetData(typeof(string));

            foreach (char c in pastedText) {
                if (!IsTextAllowedForCurrentFormat(c.ToString())) {
                    e.CancelCommand();
                    return;
                }
            }
        }

        private bool IsTextAllowedForCurrentFormat(string text) {
            if (string.IsNullOrEmpty(text))
                return false;

            foreach (char c in text) {
                // Where Boolean is offered it is the only item, at index 0, so it is found by name.
                switch ((string)cbFormat.SelectedItem == "Boolean" ? 4 : cbFormat.SelectedIndex) {
                    case 0: // 16-bit unsigned integer
                        if (c < '0' || c > '9')
                            return false;
                        break;

                    case 1: // 16-bit signed integer
                        // A '-' is accepted anywhere here; short.TryParse in
                        // tbFormatValue_TextChanged then rejects text such as "1-2".
                        if ((c < '0' || c > '9') && c != '-')
                            return false;
                        break;

                    case 2: // HEX
                        if (!((c >= '0' && c <= '9') ||
                              (c >= 'A' && c <= 'F') ||
                              (c >= 'a' && c <= 'f')))
                            return false;
                        break;

                    case 3: // Binary
                        if (c != '0' && c != '1')
                            return false;
                        break;

                    case 4: // Boolean
                        // Only single letters from "true" and "false" are checked, so a word such
                        // as "tales" passes this filter; tbFormatValue_TextChanged decides the
                        // actual value.
                        if (!(c == '0' ||
                              c == '1' ||
                              char.ToLowerInvariant(c) == 't' ||
                              char.ToLowerInvariant(c) == 'r' ||
                              char.ToLowerInvariant(c) == 'u' ||
                              char.ToLowerInvariant(c) == 'e' ||
                              char.ToLowerInvariant(c) == 'f' ||
                              char.ToLowerInvariant(c) == 'a' ||
                              char.ToLowerInvariant(c) == 'l' ||
                              char.ToLowerInvariant(c) == 's'))
                            return false;
                        break;
                }
            }

            return true;
        }

        private void ConfigureFormatOptions() {
            // Clearing and refilling the list raises SelectionChanged, which the flag suppresses.
            isLoading = true;

            cbFormat.Items.Clear();

            if (boolArray != null || type == 1 || type == 2 || type == 5 || type == 15) {
                cbFormat.Items.Add("Boolean");
                cbFormat.SelectedIndex = 0;
                cbFormat.IsEnabled = false;
            }
            else {
                cbFormat.Items.Add("16-bit unsigned integer");
                cbFormat.Items.Add("16-bit signed integer");
                cbFormat.Items.Add("HEX");
                cbFormat.Items.Add("Binary");

                cbFormat.SelectedIndex = 0;
                cbFormat.IsEnabled = true;
            }

            isLoading = false;
        }

        private void LoadIntValue() {
            if (intArray == null) return;
            if (index < 0 || index >= intArray.Length) return;

            int value = intArray[index];

            // Stored values outside 0..65535 are clamped for display only; the array is not
            // changed here.
            if (value < 0) value = 0;
            if (value > 65535) value = 65535;

            SetValueToControls(value);
        }

        private void LoadBoolValue() {
            if (boolArray == null) return;
            if (index < 0 || index >= boolArray.Length) return;

            SetBoolToControls(boolArray[index]);
        }

        private void tbHexValue_TextChanged(object sender, TextChangedEventArgs e) {
            if (isLoading) return;

            // Strips a prefix and spaces, so "0x00 FF" becomes "00FF".
            string text = tbHexValue.Text
                .Replace("0x", "")
                .Replace("0X", "")
                .Replace(" ", "")
                .Trim();

            if (boolArray != null) {
                // Only "1" or "0001" mean true; any other text, including empty text, stores
                // false.
                bool boolValue = text == "1" || text == "0001";
                SaveBoolValue(boolValue);
                return;
            }

            if (intArray == null) return;
            if (string.IsNullOrWhiteSpace(text)) return;
            // More than four hex digits cannot fit 16 bits, so the edit is ignored and the stored
            // value is kept. Leading zeros are not counted, so a digit typed after the padded
            // "0001" gives "0012".
            if (text.TrimStart('0').Length > 4) return;

            if (!ushort.TryParse(
                    text,
                    NumberStyles.HexNumber,
                    CultureInfo.InvariantCulture,
                    out ushort hexValue))
                return;

            SaveIntValue(hexValue);

            isLoading = true;

            // Rewrites the box padded to four digits. For example, typing "ff" stores 255 and
            // shows "00FF", with the caret moved to the end.
            tbHexValue.Text = hexValue.ToString("X4");

            switch (cbFormat.SelectedIndex) {
                case 0:
                    tbFormatValue.Text = hexValue.ToString();
                    break;

                case 1:
                    // Reads the same 16 bits as signed, so 0xFFFF shows as -1.
                    tbFormatValue.Text = ((short)hexValue).ToString();
                    break;

                case 2:
                    tbFormatValue.Text = hexValue.ToString("X4");
                    break;

                case 3:
                    // For example, 5 shows as "0000000000000101".
                    tbFormatValue.Text = Convert.ToString(hexValue, 2).PadLeft(16, '0');
                    break;
            }

            tbHexValue.CaretIndex = tbHexValue.Text.Length;
            tbFormatValue.CaretIndex = tbFormatValue.Text.Length;

            isLoading = false;
        }

        private void tbFormatValue_TextChanged(object sender, TextChangedEventArgs e) {
            if (isLoading) return;

            string formatText = tbFormatValue.Text.Trim();

            if (boolArray != null) {
                // True only for "1", "0001" or "true" in any letter case; everything else stores
                // false.
                bool boolValue =
                    formatText == "1" ||
                    formatText == "0001" ||
                    formatText.Equals("true", StringComparison.OrdinalIgnoreCase);

                SaveBoolValue(boolValue);
                return;
            }

            if (intArray == null) return;
            if (string.IsNullOrWhiteSpace(formatText)) return;

            ushort value;

            switch (cbFormat.SelectedIndex) {
                case 0: // 16-bit unsigned integer
                    if (!ushort.TryParse(
                            formatText,
                            NumberStyles.Integer,
                            CultureInfo.InvariantCulture,
                            out ushort unsignedValue))
                        return;

                    value = unsignedValue;
                    break;

                case 1: // 16-bit signed integer
                    if (!short.TryParse(
                            formatText,
                            NumberStyles.Integer,
                            CultureInfo.InvariantCulture,
                            out short shortValue))
                        return;

                    // Keeps the bit pattern, so -1 is stored as 65535 (0xFFFF).
                    value = unchecked((ushort)shortValue);
                    break;

                case 2: // HEX
                    formatText = formatText
                        .Replace("0x", "")
                        .Replace("0X", "")
                        .Replace(" ", "")
                        .Trim();

                    if (formatText.TrimStart('0').Length > 4)
                        return;

                    if (!ushort.TryParse(
                            formatText,
                            NumberStyles.HexNumber,
                            CultureInfo.InvariantCulture,
                            out ushort hexValue))
                        return;

                    value = hexValue;
                    break;

                case 3: // Binary
                    formatText = formatText.Replace(" ", "").Trim();

                    // More than 16 digits cannot fit, so the edit is ignored.
                    if (formatText.Length > 16)
                        return;

                    foreach (char c in formatText) {
                        if (c != '0' && c != '1')
                            return;
                    }

                    value = Convert.ToUInt16(formatText, 2);
                    break;

                default:
                    return;
            }

            SaveIntValue(value);

            isLoading = true;

            // Only the hex box is rewritten; the format box keeps the user's text so the caret
            // stays where they are typing.
            tbHexValue.Text = value.ToString("X4");
            tbHexValue.CaretIndex = tbHexValue.Text.Length;

            isLoading = false;
        }

        private void cbFormat_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            if (isLoading) return;

            if (intArray == null) return;
            if (index < 0 || index >= intArray.Length) return;

            // Shows the stored value again in the newly chosen format.
            SetValueToControls(intArray[index]);
        }

        private void SaveIntValue(int value) {
            // Callers have already checked that intArray is not null.
            if (index < 0 || index >= intArray.Length) return;

            if (value < 0) value = 0;
            if (value > 65535) value = 65535;

            intArray[index] = value;
        }

        private void SaveBoolValue(bool value) {
            if (index < 0 || index >= boolArray.Length) return;

            // The value is saved first; then both boxes are rewritten with the standard text
            // "0001" or "True".
            boolArray[index] = value;

            SetBoolToControls(value);
        }

        private void SetValueToControls(int value) {
            if (value < 0) value = 0;
            if (value > 65535) value = 65535;

            isLoading = true;

            tbHexValue.Text = value.ToString("X4");

            switch (cbFormat.SelectedIndex) {
                case 0:
                    tbFormatValue.Text = value.ToString();
                    break;

                case 1:
                    // Casting through ushort keeps the bits, so 40000 shows as -25536.
                    tbFormatValue.Text = ((short)(ushort)value).ToString();
                    break;

                case 2:
                    tbFormatValue.Text = value.ToString("X4");
                    break;

                case 3:
                    tbFormatValue.Text = Convert.ToString(value, 2).PadLeft(16, '0');
                    break;

                default:
                    // An unexpected selection falls back to plain decimal.
                    tbFormatValue.Text = value.ToString();
                    break;
            }

            tbHexValue.CaretIndex = tbHexValue.Text.Length;
            tbFormatValue.CaretIndex = tbFormatValue.Text.Length;

            isLoading = false;
        }

        private void SetBoolToControls(bool value) {
            isLoading = true;

            // Boolean values always show as "0000" or "0001" in the hex box and as "True" or
            // "False" in the format box.
            tbHexValue.Text = value ? "0001" : "0000";
            tbFormatValue.Text = value ? "True" : "False";

            tbHexValue.CaretIndex = tbHexValue.Text.Length;
            tbFormatValue.CaretIndex = tbFormatValue.Text.Length;

            isLoading = false;
        }
    }
}
