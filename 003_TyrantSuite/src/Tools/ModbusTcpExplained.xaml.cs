/*
 * Fills the read-only tables of a Modbus TCP reference panel with fixed example data when their
 * elements initialize. One handler sets the single-row frame layout table. The other builds a
 * request and a response byte list for each of the function codes 01, 03, 06 and 16, with one row
 * per byte. Values in the tcp column are two-digit hexadecimal bytes, except the closing Total
 * Bytes row, which is a decimal count of the rows above it. No state is shared and nothing is
 * recomputed after load, so changing a frame means editing its literal rows by hand and keeping
 * Length and Total Bytes in step.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace TyrantSuite.Tools
{
    /// <summary>
    /// Interaction logic for modbusTCPexplained.xaml
    /// </summary>
    public partial class modbusTCPexplained : UserControl
    {
        public modbusTCPexplained()
        {
            InitializeComponent();
        }

        /// <summary>
        /// One row of the frame layout table, where each property holds display text for the width
        /// of one header or PDU field rather than a number, so nothing parses it.
        /// </summary>
        private class TCPFraming
        {
            public string transId { get; set; }
            public string protId { get; set; }
            public string length { get; set; }
            public string unitId { get; set; }
            public string fun { get; set; }
            public string data { get; set; }
        }

        /// <summary>
        /// Gives the layout list view exactly one row: a 7-byte header (2 + 2 + 2 + 1) followed by
        /// the function byte and N data bytes.
        /// </summary>
        private void epTCPFraming_Initialized(object sender, EventArgs e)
        {
            lvTCPFraming.ItemsSource = new List<TCPFraming>
            {
                new TCPFraming(){transId = "2 Bytes", protId = "2 Bytes (0x0000)", length = "2 Bytes", unitId = "1 Byte", fun = "8 Bit", data = "N * 8 Bit" }
            };
        }

        /// <summary>
        /// Pairs a field label with its byte written as two hex digits, and the same shape serves
        /// every request and response table.
        /// </summary>
        private class TCPFunction
        {
            public string field { get; set; }
            public string tcp { get; set; }
        }

        /// <summary>
        /// Builds all eight example frames. Each list runs the header bytes first, in transmission
        /// order with the high byte before the low byte, then the function code and its data, then
        /// a Total Bytes row. Length LO counts the bytes after the Length field, unit identifier
        /// included, so Total Bytes equals 6 plus Length, here 6 + 6 = 12.
        /// </summary>
        private void epTCPFunction_Initialized(object sender, EventArgs e)
        {
            // Read coils request for 13 coils (0x0D) starting at address 0x000A, so Length 06 =
            // unit 1 + function 1 + address 2 + quantity 2.
            lvTCPFunction01Request.ItemsSource = new List<TCPFunction>
            {
                new TCPFunction(){field="Transaction Identifier HI",tcp="00"},
                new TCPFunction(){field="Transaction Identifier LO",tcp="01"},
                new TCPFunction(){field="Protocol Identifier HI",tcp="00"},
                new TCPFunction(){field="Protocol Identifier LO",tcp="00"},
                new TCPFunction(){field="Length HI",tcp="00"},
                new TCPFunction(){field="Length LO",tcp="06"},
                new TCPFunction(){field="Unit Identifier",tcp="04"},
                new TCPFunction(){field="Function",tcp="01"},
                new TCPFunction(){field="Starting Address HI",tcp="00"},
                new TCPFunction(){field="Starting Address LO",tcp="0A"},
                new TCPFunction(){field="Quantity of Coils HI",tcp="00"},
                new TCPFunction(){field="Quantity of Coils LO",tcp="0D"},
                new TCPFunction(){field="Total Bytes",tcp="12"},
            };
            // The response echoes transaction 0001 and unit 04. Thirteen coils need 2 data bytes,
            // one bit per coil rounded up to whole bytes, so Byte Count is 02, Length is 1 + 1 + 1
            // + 2 = 5, and the frame totals 11 bytes.
            lvTCPFunction01Response.ItemsSource = new List<TCPFunction>
            {
                new TCPFunction(){field="Transaction Identifier HI",tcp="00"},
                new TCPFunction(){field="Transaction Identifier LO",tcp="01"},
                new TCPFunction(){field="Protocol Identifier HI",tcp="00"},
                new TCPFunction(){field="Protocol Identifier LO",tcp="00"},
                new TCPFunction(){field="Length HI",tcp="00"},
                new TCPFunction(){field="Length LO",tcp="05"},
                new TCPFunction(){field="Unit Identifier",tcp="04"},
                new TCPFunction(){field="Function",tcp="01"},
                new TCPFunction(){field="Byte Count",tcp="02"},
                new TCPFunction(){field="Data (Coils 17...10)",tcp="0A"},
                new TCPFunction(){field="Data (Coils 27...20)",tcp="11"},
                new TCPFunction(){field="Total Bytes",tcp="11"},
            };
            // Read holding registers request for 2 registers from address 0. Length and total
            // match the function 01 request because both carry a 2-byte address and a 2-byte
            // quantity.
            lvTCPFunction03Request.ItemsSource = new List<TCPFunction>
            {
                new TCPFunction(){field="Transaction Identifier HI",tcp="00"},
                new TCPFunction(){field="Transaction Identifier LO",tcp="01"},
                new TCPFunction(){field="Protocol Identifier HI",tcp="00"},
                new TCPFunction(){field="Protocol Identifier LO",tcp="00"},
                new TCPFunction(){field="Length HI",tcp="00"},
                new TCPFunction(){field="Length LO",tcp="06"},
                new TCPFunction(){field="Unit Identifier",tcp="01"},
                new TCPFunction(){field="Function",tcp="03"},
                new TCPFunction(){field="Starting Address HI",tcp="00"},
                new TCPFunction(){field="Starting Address LO",tcp="00"},
                new TCPFunction(){field="Quantity of Registers HI",tcp="00"},
                new TCPFunction(){field="Quantity of Registers LO",tcp="02"},
                new TCPFunction(){field="Total Bytes",tcp="12"},
            };
            // Each register is 16 bits sent high byte first, so 2 registers take Byte Count 04.
            // Length is 1 + 1 + 1 + 4 = 7 and the frame is 6 + 7 = 13 bytes; register 1 reads
            // 0x0006 and register 2 reads 0x0005.
            lvTCPFunction03Response.ItemsSource = new List<TCPFunction>
            {
                new TCPFunction(){field="Transaction Identifier HI",tcp="00"},
                new TCPFunction(){field="Transaction Identifier LO",tcp="01"},
                new TCPFunction(){field="Protocol Identifier HI",tcp="00"},
                new TCPFunction(){field="Protocol Identifier LO",tcp="00"},
                new TCPFunction(){field="Length HI",tcp="00"},
                new TCPFunction(){field="Length LO",tcp="07"},
                new TCPFunction(){field="Unit Identifier",tcp="01"},
                new TCPFunction(){field="Function",tcp="03"},
                new TCPFunction(){field="Byte Count",tcp="04"},
                new TCPFunction(){field="Data HI (Reg 1)",tcp="00"},
                new TCPFunction(){field="Data LO (Reg 1)",tcp="06"},
                new TCPFunction(){field="Data HI (Reg 2)",tcp="00"},
                new TCPFunction(){field="Data LO (Reg 2)",tcp="05"},
                new TCPFunction(){field="Total Bytes",tcp="13"},
            };
            // Write single register, sending value 0x0003 to register 0x0001 on unit 0x11. Only
            // one value is sent, so there is no quantity or byte count field.
            lvTCPFunction06Request.ItemsSource = new List<TCPFunction>
            {
                new TCPFunction(){field="Transaction Identifier HI",tcp="00"},
                new TCPFunction(){field="Transaction Identifier LO",tcp="01"},
                new TCPFunction(){field="Protocol Identifier HI",tcp="00"},
                new TCPFunction(){field="Protocol Identifier LO",tcp="00"},
                new TCPFunction(){field="Length HI",tcp="00"},
                new TCPFunction(){field="Length LO",tcp="06"},
                new TCPFunction(){field="Unit Identifier",tcp="11"},
                new TCPFunction(){field="Function",tcp="06"},
                new TCPFunction(){field="Register Address HI",tcp="00"},
                new TCPFunction(){field="Register Address LO",tcp="01"},
                new TCPFunction(){field="Write Data HI",tcp="00"},
                new TCPFunction(){field="Write Data LO",tcp="03"},
                new TCPFunction(){field="Total Bytes",tcp="12"},
            };
            // The response copies the request row for row, since a successful function 06 reply
            // echoes the address and value written.
            lvTCPFunction06Response.ItemsSource = new List<TCPFunction>
            {
                new TCPFunction(){field="Transaction Identifier HI",tcp="00"},
                new TCPFunction(){field="Transaction Identifier LO",tcp="01"},
                new TCPFunction(){field="Protocol Identifier HI",tcp="00"},
                new TCPFunction(){field="Protocol Identifier LO",tcp="00"},
                new TCPFunction(){field="Length HI",tcp="00"},
                new TCPFunction(){field="Length LO",tcp="06"},
                new TCPFunction(){field="Unit Identifier",tcp="11"},
                new TCPFunction(){field="Function",tcp="06"},
                new TCPFunction(){field="Register Address HI",tcp="00"},
                new TCPFunction(){field="Register Address LO",tcp="01"},
                new TCPFunction(){field="Write Data HI",tcp="00"},
                new TCPFunction(){field="Write Data LO",tcp="03"},
                new TCPFunction(){field="Total Bytes",tcp="12"},
            };
            // Write multiple registers, where function 0x10 is 16 decimal. Two registers need Byte
            // Count 04 and four data bytes, so Length is 1 + 1 + 2 + 2 + 1 + 4 = 11, shown as 0B,
            // and the frame is 17 bytes.
            lvTCPFunction16Request.ItemsSource = new List<TCPFunction>
            {
                new TCPFunction(){field="Transaction Identifier HI",tcp="00"},
                new TCPFunction(){field="Transaction Identifier LO",tcp="01"},
                new TCPFunction(){field="Protocol Identifier HI",tcp="00"},
                new TCPFunction(){field="Protocol Identifier LO",tcp="00"},
                new TCPFunction(){field="Length HI",tcp="00"},
                new TCPFunction(){field="Length LO",tcp="0B"},
                new TCPFunction(){field="Unit Identifier",tcp="11"},
                new TCPFunction(){field="Function",tcp="10"},
                new TCPFunction(){field="Starting Address HI",tcp="00"},
                new TCPFunction(){field="Starting Address LO",tcp="01"},
                new TCPFunction(){field="Quantity of Registers HI",tcp="00"},
                new TCPFunction(){field="Quantity of Registers LO",tcp="02"},
                new TCPFunction(){field="Byte Count",tcp="04"},
                new TCPFunction(){field="Data HI (Reg 1)",tcp="00"},
                new TCPFunction(){field="Data LO (Reg 1)",tcp="0A"},
                new TCPFunction(){field="Data HI (Reg 2)",tcp="01"},
                new TCPFunction(){field="Data LO (Reg 2)",tcp="02"},
                new TCPFunction(){field="Total Bytes",tcp="17"},
            };
            // The reply returns only the starting address and quantity written, without the data,
            // so it drops back to Length 06 and 12 bytes.
            lvTCPFunction16Response.ItemsSource = new List<TCPFunction>
            {
                new TCPFunction(){field="Transaction Identifier HI",tcp="00"},
                new TCPFunction(){field="Transaction Identifier LO",tcp="01"},
                new TCPFunction(){field="Protocol Identifier HI",tcp="00"},
                new TCPFunction(){field="Protocol Identifier LO",tcp="00"},
                new TCPFunction(){field="Length HI",tcp="00"},
                new TCPFunction(){field="Length LO",tcp="06"},
                new TCPFunction(){field="Unit Identifier",tcp="11"},
                new TCPFunction(){field="Function",tcp="10"},
                new TCPFunction(){field="Starting Address HI",tcp="00"},
                new TCPFunction(){field="Starting Address LO",tcp="01"},
                new TCPFunction(){field="Quantity of Registers HI",tcp="00"},
                new TCPFunction(){field="Quantity of Registers LO",tcp="02"},
                new TCPFunction(){field="Total Bytes",tcp="12"},
            };
        }
    }
}
