/*
 * Edits a block of ten consecutive input-register values inside a shared int array. The block
 * starts at the element for the given address minus 30000. The constructor fills ten text boxes
 * from that slice. Each box then writes its value back into the same array on every valid edit,
 * clamped to 0..65535. The box name gives the position inside the block, so tbValue1 to tbValue10
 * must keep those names for the write-back to reach the right element.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows.Controls;
using System.Windows.Input;

namespace TyrantSuite.RTU_Client {
    public partial class sendDataInputReg : UserControl {
        /// <summary>
        /// Upper clamp for a stored value: 65535 is the largest unsigned 16-bit number.
        /// </summary>
        private const int DefaultMaxValue = 65535; // 16-bit

        private int address;
        /// <summary>
        /// Holds the caller's array itself, not a copy, so edits in this control are written
        /// straight into the caller's data.
        /// </summary>
        private int[] valuesInt;

        public sendDataInputReg(int address, int[] values) {
            InitializeComponent();
            setEvents();

            // valuesInt must be assigned before setValues runs, because setValues reads from it.
            valuesInt = values;
            setAddress(address);
            setValues();
        }

        // Subscribe validation and TextChanged events for all TextBoxes
        private void setEvents() {
            tbValue1.PreviewTextInput += PreviewTextInput;
            tbValue2.PreviewTextInput += PreviewTextInput;
            tbValue3.PreviewTextInput += PreviewTextInput;
            tbValue4.PreviewTextInput += PreviewTextInput;
            tbValue5.PreviewTextInput += PreviewTextInput;
            tbValue6.PreviewTextInput += PreviewTextInput;
            tbValue7.PreviewTextInput += PreviewTextInput;
            tbValue8.PreviewTextInput += PreviewTextInput;
            tbValue9.PreviewTextInput += PreviewTextInput;
            tbValue10.PreviewTextInput += PreviewTextInput;

            tbValue1.TextChanged += TextChanged;
            tbValue2.TextChanged += TextChanged;
            tbValue3.TextChanged += TextChanged;
            tbValue4.TextChanged += TextChanged;
            tbValue5.TextChanged += TextChanged;
            tbValue6.TextChanged += TextChanged;
            tbValue7.TextChanged += TextChanged;
            tbValue8.TextChanged += TextChanged;
            tbValue9.TextChanged += TextChanged;
            tbValue10.TextChanged += TextChanged;
        }

        // Updates group header with first address of this block
        public void setAddress(int address) {
            this.address = address;
            gbAddress.Header = address;
        }

        public void setValues() {
            // Address 30000 maps to array index 0. For example, address 30010 reads elements 10
            // through 19. An address below 30000, or an array shorter than baseIndex + 10, makes
            // these reads throw.
            int baseIndex = address - 30000;

            setTag(tbValue1, valuesInt[baseIndex + 0]);
            setTag(tbValue2, valuesInt[baseIndex + 1]);
            setTag(tbValue3, valuesInt[baseIndex + 2]);
            setTag(tbValue4, valuesInt[baseIndex + 3]);
            setTag(tbValue5, valuesInt[baseIndex + 4]);
            setTag(tbValue6, valuesInt[baseIndex + 5]);
            setTag(tbValue7, valuesInt[baseIndex + 6]);
            setTag(tbValue8, valuesInt[baseIndex + 7]);
            setTag(tbValue9, valuesInt[baseIndex + 8]);
            setTag(tbValue10, valuesInt[baseIndex + 9]);
        }

        // Shows value in its TextBox
        public void setTag(TextBox tb, int value) {
            // This sets the group header colour, not the box; it is repeated for every value but
            // has the same effect each time.
            gbAddress.Foreground = System.Windows.Media.Brushes.White;
            tb.Text = value.ToString();
        }

        private void PreviewTextInput(object sender, TextCompositionEventArgs e) {
            if (!(sender is TextBox tb))
                return;

            // If TextBox is empty, the first character is not filtered.
            if (tb.Text.Length > 0) {
                Regex regex = new Regex("[^0-9]+");
                // The regex matches any non-digit, so input such as "-" or "a" is blocked once the
                // box holds text.
                e.Handled = regex.IsMatch(e.Text);
            }
        }

        // Saves value from TextBox directly into valuesInt.
        // Name must be: tbValue1, tbValue2, etc.
        private void TextChanged(object sender, TextChangedEventArgs e) {
            if (!(sender is TextBox tb))
                return;

            // Text that does not parse, such as empty text or a letter typed as the first
            // character, leaves the stored value unchanged.
            if (!int.TryParse(tb.Text, out int value))
                return;

            if (value < 0)
                value = 0;

            if (value > DefaultMaxValue)
                value = DefaultMaxValue;

            // Takes the position from the control name: "tbValue7" becomes 7.
            int.TryParse(tb.Name.Replace("tbValue", string.Empty), out int valuePosition);

            // For example, address 30020 and tbValue7 give index 20 + 6 = 26.
            int index = address - 30000 + (valuePosition - 1);

            // Guards the write so that an address outside the array does not throw while the user
            // types.
            if (index < 0 || index >= valuesInt.Length)
                return;

            valuesInt[index] = value;
        }
    }
}
