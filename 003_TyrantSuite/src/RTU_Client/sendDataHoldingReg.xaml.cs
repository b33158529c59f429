using System;
using System.Text.RegularExpressions;
using System.Windows.Controls;

namespace TyrantSuite.RTU_Client {
    public partial class sendDataHoldingReg : UserControl {
        private const int DefaultMaxValue = 65535; // 16-bit

        /// <summary>
        /// Ten holding registers from address on. The tab builds them from 40000, so address 40010
        /// shows values[10] to values[19]. The array is kept by reference, so FC06 and FC16 send
        /// what the boxes show.
        /// </summary>
        public sendDataHoldingReg(int address, int[] values) {
            InitializeComponent();
            gbAddress.Header = address;

            for (int i = 0; i < ugValues.Children.Count; i++) {
                TextBox tb = (TextBox)ugValues.Children[i];
                int index = address - 40000 + i;

                tb.Text = values[index].ToString();
                // Only digits can be typed. Text that does not parse leaves the stored value as it
                // is, and the value is stored clamped to 0..65535.
                tb.PreviewTextInput += (sender, e) => e.Handled = Regex.IsMatch(e.Text, "[^0-9]");
                tb.TextChanged += (sender, e) => {
                    if (int.TryParse(tb.Text, out int value))
                        values[index] = Math.Clamp(value, 0, DefaultMaxValue);
                };
            }
        }
    }
}
