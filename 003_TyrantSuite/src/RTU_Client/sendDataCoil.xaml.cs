using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace TyrantSuite.RTU_Client {
    public partial class sendDataCoil : UserControl {
        /// <summary>
        /// Ten coils from address on. Coils start at 0, so the first box is values[address]. The
        /// array is kept by reference, so FC05 and FC15 send what the boxes show.
        /// </summary>
        public sendDataCoil(int address, bool[] values) {
            InitializeComponent();
            gbAddress.Header = address;
            setCells(ugValues, values, address);
        }

        /// <summary>
        /// Shows values[baseIndex] to values[baseIndex + 9] in the ten check boxes and writes every
        /// click straight back into the array. sendDataInput uses it too.
        /// </summary>
        internal static void setCells(UniformGrid cells, bool[] values, int baseIndex) {
            for (int i = 0; i < cells.Children.Count; i++) {
                CheckBox cb = (CheckBox)cells.Children[i];
                int index = baseIndex + i;

                cb.IsChecked = values[index];
                cb.Click += (sender, e) => values[index] = cb.IsChecked == true;
            }
        }
    }
}
