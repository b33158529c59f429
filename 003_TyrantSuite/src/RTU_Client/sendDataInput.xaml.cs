using System.Windows.Controls;

namespace TyrantSuite.RTU_Client {
    public partial class sendDataInput : UserControl {
        /// <summary>
        /// Ten discrete inputs from address on. The tab builds them from 10000, so address 10010
        /// shows values[10] to values[19].
        /// </summary>
        public sendDataInput(int address, bool[] values) {
            InitializeComponent();
            gbAddress.Header = address;
            sendDataCoil.setCells(ugValues, values, address - 10000);
        }
    }
}
