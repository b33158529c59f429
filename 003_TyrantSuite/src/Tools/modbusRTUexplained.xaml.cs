/*
 * Fills list views on a WPF user control with fixed reference tables that explain Modbus RTU. One
 * table shows the general frame layout. For each of the function codes 01–06, 15 and 16 there is
 * an example request and response, split into one row per byte. Two Initialized handlers do all
 * the work: each builds new lists of small string-only row objects and assigns them as the
 * ItemsSource of named controls, so nothing is computed and the handlers share no state beyond
 * those controls. The handlers depend on the named list views being assigned by
 * InitializeComponent before their events fire.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;


namespace TyrantSuite.Tools
{
    /// <summary>
    /// Interaction logic for modbusRTUexplained.xaml
    /// </summary>
    public partial class modbusRTUexplained : UserControl
    {

        /// <summary>
        /// Builds the control from its XAML and wires the named list views that both Initialized
        /// handlers fill.
        /// </summary>
        public modbusRTUexplained()
        {
            // InitializeComponent creates the visual tree and assigns the x:Name fields such as
            // lvRTUFraming and lvFunction01Request. Any code added to this constructor that
            // touches those fields must come after this call, or the fields are still null and the
            // ItemsSource assignment throws NullReferenceException.
            InitializeComponent();
        }

        /// <summary>
        /// Supplies the single-row table that describes how an RTU frame is built. It ignores
        /// sender and e, so it produces the same result whichever element raises the event.
        /// </summary>
        private void epRTUFraming_Initialized(object sender, EventArgs e)
        {   
            
            // A fresh list replaces whatever ItemsSource held before. List<T> raises no
            // collection-change notifications, so adding rows to this list afterwards would not
            // refresh the view; assign a new ItemsSource instead.
            lvRTUFraming.ItemsSource = new List<framing>()
            {
                new framing()
                {
                    // Describes the frame from left to right. It begins with a silent gap of at
                    // least 3.5 character times, followed by one address byte, one function byte,
                    // N data bytes and a two-byte CRC, and it ends with another silent gap. With
                    // the usual 11-bit RTU character at 9600 baud, one character takes 11 / 9600 ≈
                    // 1.15 ms, so 3.5 characters ≈ 4.0 ms of silence.
                    start = "3.5 Char time",
                    adr = "8 Bit",
                    fun = "8 Bit",
                    data = "N * 8 Bit",
                    crc = "16 Bit",
                    end = "3.5 Char time"

                }
            };
        }

        /// <summary>
        /// Fills sixteen list views, one request and one response per function code, all typed by
        /// hand. Byte values are hex text without a prefix. The "Total Bytes" rows are instead
        /// decimal counts of the rows above them, so the two number bases must not be mixed up when
        /// editing. Multi-byte fields are listed HI before LO, while the error check is listed LO
        /// before HI, because Modbus RTU sends the CRC low byte first.
        /// </summary>
        private void epRTUFunction_Initialized(object sender, EventArgs e)
        {
            // #1
            lvFunction01Request.ItemsSource = new List<RTUfunction>()
            {
                new RTUfunction()
                {
                    // Function 01 (read coils) request to slave 0x04. The starting address 0x000A
                    // is 10 and the quantity 0x000D is 13 coils. The total of 8 is 1 address + 1
                    // function + 2 address bytes + 2 quantity bytes + 2 CRC bytes.
                    field = "Slave Address",
                    rtu = "04"
                },
                new RTUfunction()
                {
                    field = "Function",
                    rtu = "01"
                },
                new RTUfunction()
                {
                    field = "Starting Address HI",
                    rtu = "00"
                },
                new RTUfunction()
                {
                    field = "Starting Address LO",
                    rtu = "0A"
                },
                new RTUfunction()
                {
                    field = "Quantity of Coils HI",
                    rtu = "00"
                },
                new RTUfunction()
                {
                    field = "Quantity of Coils LO",
                    rtu = "0D"
                },
                new RTUfunction()
                {
                    field = "Error Check LO",
                    rtu = "DD"
                },
                new RTUfunction()
                {
                    field = "Error Check HI",
                    rtu = "98"
                },
                new RTUfunction()
                {
                    field = "Total Bytes",
                    rtu = "8"
                },
            };

                    // The byte count is 02 because 13 coils packed eight per byte need ceil(13 /
                    // 8) = 2 data bytes. The total of 7 is 1 + 1 + 1 byte count + 2 data + 2 CRC.
                    lvFunction01Response.ItemsSource = new List<RTUfunction>()
            {
                new RTUfunction()
                {
                    // A reply repeats the slave address and function code of its request; that
                    // pairing is what ties the two tables together, so both values must change
                    // together when the example is edited.
                    field = "Slave Address",
                    rtu = "04"
                },
                new RTUfunction()
                {
                    field = "Function",
                    rtu = "01"
                },
                new RTUfunction()
                {
                    field = "Byte count",
                    rtu = "02"
                },
                new RTUfunction()
                {
                    field = "Data (Coils 17...10)",
                    rtu = "0A"
                },
                new RTUfunction()
                {
                    field = "Data (Coils 27...20)",
                    rtu = "11"
                },
                new RTUfunction()
                {
                    field = "Error Check LO",
                    rtu = "B3"
                },
                new RTUfunction()
                {
                    field = "Error Check HI",
                    rtu = "50"
                },
                new RTUfunction()
                {
                    field = "Total Bytes",
                    rtu = "7"
                }
            };

            //#2
            lvFunction02Request.ItemsSource = new List<RTUfunction>()
            {
                new RTUfunction()
                {
                    // Function 02 (read discrete inputs) uses exactly the same bytes as the 01
                    // request apart from the function code. Because the CRC covers every byte
                    // before it, changing that one byte changes both error-check bytes as well.
                    field = "Slave Address",
                    rtu = "04"
                },
                new RTUfunction()
                {
                    field = "Function",
                    rtu = "02"
                },
                new RTUfunction()
                {
                    field = "Starting Address HI",
                    rtu = "00"
                },
                new RTUfunction()
                {
                    field = "Starting Address LO",
                    rtu = "0A"
                },
                new RTUfunction()
                {
                    field = "Quantity of Inputs HI",
                    rtu = "00"
                },
                new RTUfunction()
                {
                    field = "Quantity of Inputs LO",
                    rtu = "0D"
                },
                new RTUfunction()
                {
                    field = "Error Check LO",
                    rtu = "99"
                },
                new RTUfunction()
                {
                    field = "Error Check HI",
                    rtu = "98"
                },
                new RTUfunction()
                {
                    field = "Total Bytes",
                    rtu = "8"
                },
            };
            
            // Mirrors the 01 response with inputs instead of coils. The byte count is again
            // ceil(13 / 8) = 2, for a total of 7 bytes.
            lvFunction02Response.ItemsSource = new List<RTUfunction>()
            {
                new RTUfunction()
                {
                    field = "Slave Address",
                    rtu = "04"
                },
                new RTUfunction()
                {
                    field = "Function",
                    rtu = "02"
                },
                new RTUfunction()
                {
                    field = "Byte count",
                    rtu = "02"
                },
                new RTUfunction()
                {
                    field = "Data (Inputs 17...10)",
                    rtu = "0A"
                },
                new RTUfunction()
                {
                    field = "Data (Inputs 27...20)",
                    rtu = "11"
                },
                new RTUfunction()
                {
                    field = "Error Check LO",
                    rtu = "B3"
                },
                new RTUfunction()
                {
                    field = "Error Check HI",
                    rtu = "14"
                },
                new RTUfunction()
                {
                    field = "Total Bytes",
                    rtu = "7"
                }
            };

            // #3
            lvFunction03Request.ItemsSource = new List<RTUfunction>()
            {
                new RTUfunction()
                {
                    // Function 03 (read holding registers) asks slave 0x01 for 2 registers
                    // starting at address 0x0000. Like the other fixed-size requests it totals 8
                    // bytes.
                    field = "Slave Address",
                    rtu = "01"
                },
                new RTUfunction()
                {
                    field = "Function",
                    rtu = "03"
                },
                new RTUfunction()
                {
                    field = "Starting Address HI",
                    rtu = "00"
                },
                new RTUfunction()
                {
                    field = "Starting Address LO",
                    rtu = "00"
                },
                new RTUfunction()
                {
                    field = "Quantity of Registers HI",
                    rtu = "00"
                },
                new RTUfunction()
                {
                    field = "Quantity of Registers LO",
                    rtu = "02"
                },
                new RTUfunction()
                {
                    field = "Error Check LO",
                    rtu = "C4"
                },
                new RTUfunction()
                {
                    field = "Error Check HI",
                    rtu = "0B"
                },
                new RTUfunction()
                {
                    field = "Total Bytes",
                    rtu = "8"
                }
            };
            // The byte count is 04 because each register is two bytes and 2 registers were
            // requested. The data pairs read 0x0006 = 6 and 0x0005 = 5. The total of 9 is 1 + 1 +
            // 1 + 4 data + 2 CRC.
            lvFunction03Response.ItemsSource = new List<RTUfunction>()
            {
                new RTUfunction()
                {
                    // Each repeated Data HI / Data LO pair stands for one register, in the order
                    // requested. Asking for more registers adds one pair per register, raises the
                    // byte count by 2 and raises the total by 2.
                    field = "Slave Address",
                    rtu = "01"
                },
                new RTUfunction()
                {
                    field = "Function",
                    rtu = "03"
                },
                new RTUfunction()
                {
                    field = "Byte count",
                    rtu = "04"
                },
                new RTUfunction()
                {
                    field = "Data HI",
                    rtu = "00"
                },
                new RTUfunction()
                {
                    field = "Data LO",
                    rtu = "06"
                },
                new RTUfunction()
                {
                    field = "Data HI",
                    rtu = "00"
                },
                new RTUfunction()
                {
                    field = "Data LO",
                    rtu = "05"
                },
                new RTUfunction()
                {
                    field = "Error Check LO",
                    rtu = "DA"
                },
                new RTUfunction()
                {
                    field = "Error Check HI",
                    rtu = "31"
                },
                new RTUfunction()
                {
                    field = "Total Bytes",
                    rtu = "9"
                }
            };
            // #4
            lvFunction04Request.ItemsSource = new List<RTUfunction>()
            {
                new RTUfunction()
                {
                    // Function 04 (read input registers) uses the same request bytes as the 03
                    // example except for the function code. Because the CRC depends on the
                    // function code, its error-check bytes differ from the 03 request.
                    field = "Slave Address",
                    rtu = "01"
                },
                new RTUfunction()
                {
                    field = "Function",
                    rtu = "04"
                },
                new RTUfunction()
                {
                    field = "Starting Address HI",
                    rtu = "00"
                },
                new RTUfunction()
                {
                    field = "Starting Address LO",
                    rtu = "00"
                },
                new RTUfunction()
                {
                    field = "Quantity of Registers HI",
                    rtu = "00"
                },
                new RTUfunction()
                {
                    field = "Quantity of Registers LO",
                    rtu = "02"
                },
                new RTUfunction()
                {
                    field = "Error Check LO",
                    rtu = "71"
                },
                new RTUfunction()
                {
                    field = "Error Check HI",
                    rtu = "CB"
                },
                new RTUfunction()
                {
                    field = "Total Bytes",
                    rtu = "8"
                }
            };

            // Has the same shape and data as the 03 response, 9 bytes in total. Again only the
            // function byte and the CRC differ.
            lvFunction04Response.ItemsSource = new List<RTUfunction>()
            {
                new RTUfunction()
                {
                    field = "Slave Address",
                    rtu = "01"
                },
                new RTUfunction()
                {
                    field = "Function",
                    rtu = "04"
                },
                new RTUfunction()
                {
                    field = "Byte count",
                    rtu = "04"
                },
                new RTUfunction()
                {
                    field = "Data HI",
                    rtu = "00"
                },
                new RTUfunction()
                {
                    field = "Data LO",
                    rtu = "06"
                },
                new RTUfunction()
                {
                    field = "Data HI",
                    rtu = "00"
                },
                new RTUfunction()
                {
                    field = "Data LO",
                    rtu = "05"
                },
                new RTUfunction()
                {
                    field = "Error Check LO",
                    rtu = "DB"
                },
                new RTUfunction()
                {
                    field = "Error Check HI",
                    rtu = "86"
                },
                new RTUfunction()
                {
                    field = "Total Bytes",
                    rtu = "9"
                }
            };

            // #5
            lvFunction05Request.ItemsSource = new List<RTUfunction>()
            {
                new RTUfunction()
                {
                    // Function 05 (write single coil) to slave 0x11, which is 17 decimal. The coil
                    // address 0x00AC is 172. The write value FF00 means ON in Modbus, and 0000
                    // means OFF; other values are not valid for this function.
                    field = "Slave Address",
                    rtu = "11"
                },
                new RTUfunction()
                {
                    field = "Function",
                    rtu = "05"
                },
                new RTUfunction()
                {
                    field = "Coil Address HI",
                    rtu = "00"
                },
                new RTUfunction()
                {
                    field = "Coil Address LO",
                    rtu = "AC"
                },
                new RTUfunction()
                {
                    field = "Write Data HI",
                    rtu = "FF"
                },
                new RTUfunction()
                {
                    field = "Write Data LO",
                    rtu = "00"
                },
                new RTUfunction()
                {
                    field = "Error Check LO",
                    rtu = "4E"
                },
                new RTUfunction()
                {
                    field = "Error Check HI",
                    rtu = "8B"
                },
                new RTUfunction()
                {
                    field = "Total Bytes",
                    rtu = "8"
                }
            };

            // A normal reply to function 05 echoes the request byte for byte, CRC included, so
            // every row here matches the request above and the total stays 8.
            lvFunction05Response.ItemsSource = new List<RTUfunction>()
            {
                new RTUfunction()
                {
                    // Because the reply is an echo, editing any request row above means making the
                    // same edit here.
                    field = "Slave Address",
                    rtu = "11"
                },
                new RTUfunction()
                {
                    field = "Function",
                    rtu = "05"
                },
                new RTUfunction()
                {
                    field = "Coil Address HI",
                    rtu = "00"
                },
                new RTUfunction()
                {
                    field = "Coil Address LO",
                    rtu = "AC"
                },
                new RTUfunction()
                {
                    field = "Write Data HI",
                    rtu = "FF"
                },
                new RTUfunction()
                {
                    field = "Write Data LO",
                    rtu = "00"
                },
                new RTUfunction()
                {
                    field = "Error Check LO",
                    rtu = "4E"
                },
                new RTUfunction()
                {
                    field = "Error Check HI",
                    rtu = "8B"
                },
                new RTUfunction()
                {
                    field = "Total Bytes",
                    rtu = "8"
                }
            };

            // #6
            lvFunction06Request.ItemsSource = new List<RTUfunction>()
            {
                new RTUfunction()
                {
                    // Function 06 (write single register) writes the value 0x0003 = 3 into
                    // register 0x0001 on slave 0x11. It is a fixed 8-byte frame with no byte
                    // count.
                    field = "Slave Address",
                    rtu = "11"
                },
                new RTUfunction()
                {
                    field = "Function",
                    rtu = "06"
                },
                new RTUfunction()
                {
                    field = "Register Address HI",
                    rtu = "00"
                },
                new RTUfunction()
                {
                    field = "Register Address LO",
                    rtu = "01"
                },
                new RTUfunction()
                {
                    field = "Write Data HI",
                    rtu = "00"
                },
                new RTUfunction()
                {
                    field = "Write Data LO",
                    rtu = "03"
                },
                new RTUfunction()
                {
                    field = "Error Check LO",
                    rtu = "9A"
                },
                new RTUfunction()
                {
                    field = "Error Check HI",
                    rtu = "9B"
                },
                new RTUfunction()
                {
                    field = "Total Bytes",
                    rtu = "8"
                }
            };

            // Like function 05, a 06 reply is an exact echo of the request, so these rows must
            // stay identical to the request rows.
            lvFunction06Response.ItemsSource = new List<RTUfunction>()
            {
                new RTUfunction()
                {
                    field = "Slave Address",
                    rtu = "11"
                },
                new RTUfunction()
                {
                    field = "Function",
                    rtu = "06"
                },
                new RTUfunction()
                {
                    field = "Register Address HI",
                    rtu = "00"
                },
                new RTUfunction()
                {
                    field = "Register Address LO",
                    rtu = "01"
                },
                new RTUfunction()
                {
                    field = "Write Data HI",
                    rtu = "00"
                },
                new RTUfunction()
                {
                    field = "Write Data LO",
                    rtu = "03"
                },
                new RTUfunction()
                {
                    field = "Error Check LO",
                    rtu = "9A"
                },
                new RTUfunction()
                {
                    field = "Error Check HI",
                    rtu = "9B"
                },
                new RTUfunction()
                {
                    field = "Total Bytes",
                    rtu = "8"
                }
            };

            // #15

            lvFunction15Request.ItemsSource = new List<RTUfunction>()
            {
                new RTUfunction()
                {
                    // Function 15 (0x0F, write multiple coils) starts at coil 0x0013 = 19 for 10
                    // coils. The byte count is 02 because ceil(10 / 8) = 2. Here "Total Bytes" is
                    // decimal eleven (1 + 1 + 2 + 2 + 1 + 2 + 2), not hex like the slave address
                    // "11", which is 17.
                    field = "Slave Address",
                    rtu = "11"
                },
                new RTUfunction()
                {
                    field = "Function",
                    rtu = "0F"
                },
                new RTUfunction()
                {
                    field = "Coil Address HI",
                    rtu = "00"
                },
                new RTUfunction()
                {
                    field = "Coil Address LO",
                    rtu = "13"
                },
                new RTUfunction()
                {
                    field = "Quantity of Coils HI",
                    rtu = "00"
                },
                new RTUfunction()
                {
                    field = "Quantity of Coils LO",
                    rtu = "0A"
                },
                new RTUfunction()
                {
                    field = "Byte Count",
                    rtu = "02"
                },
                new RTUfunction()
                {
                    field = "Write Data HI",
                    rtu = "CD"
                },
                new RTUfunction()
                {
                    field = "Write Data LO",
                    rtu = "01"
                },
                new RTUfunction()
                {
                    field = "Error Check LO",
                    rtu = "BF"
                },
                new RTUfunction()
                {
                    field = "Error Check HI",
                    rtu = "0B"
                },
                new RTUfunction()
                {
                    field = "Total Bytes",
                    rtu = "11"
                }
            };

            // The reply echoes only the address, starting coil and quantity, and drops the byte
            // count and data. That leaves 1 + 1 + 2 + 2 + 2 = 8 bytes.
            lvFunction15Response.ItemsSource = new List<RTUfunction>()
            {
                new RTUfunction()
                {
                    // The same slave and function code as the request identify which write this
                    // reply confirms.
                    field = "Slave Address",
                    rtu = "11"
                },
                new RTUfunction()
                {
                    field = "Function",
                    rtu = "0F"
                },
                new RTUfunction()
                {
                    field = "Coil Address HI",
                    rtu = "00"
                },
                new RTUfunction()
                {
                    field = "Coil Address LO",
                    rtu = "13"
                },
                new RTUfunction()
                {
                    field = "Quantity of Coils HI",
                    rtu = "00"
                },
                new RTUfunction()
                {
                    field = "Quantity of Coils LO",
                    rtu = "0A"
                },
                new RTUfunction()
                {
                    field = "Error Check LO",
                    rtu = "26"
                },
                new RTUfunction()
                {
                    field = "Error Check HI",
                    rtu = "99"
                },
                new RTUfunction()
                {
                    field = "Total Bytes",
                    rtu = "8"
                }
            };
            // #16
            lvFunction16Request.ItemsSource = new List<RTUfunction>()
            {
                new RTUfunction()
                {
                    // Function 16 (0x10, write multiple registers) writes 2 registers starting at
                    // 0x0001. The byte count is 04 = 2 registers × 2 bytes, and the values are
                    // 0x000A = 10 and 0x0102 = 258. The total "13" is decimal: 1 + 1 + 2 + 2 + 1 +
                    // 4 + 2.
                    field = "Slave Address",
                    rtu = "11"
                },
                new RTUfunction()
                {
                    field = "Function",
                    rtu = "10"
                },
                new RTUfunction()
                {
                    field = "Starting Address HI",
                    rtu = "00"
                },
                new RTUfunction()
                {
                    field = "Starting Address LO",
                    rtu = "01"
                },
                new RTUfunction()
                {
                    field = "Quantity of Registers HI",
                    rtu = "00"
                },
                new RTUfunction()
                {
                    field = "Quantity of Registers LO",
                    rtu = "02"
                },
                new RTUfunction()
                {
                    field = "Byte Count",
                    rtu = "04"
                },
                new RTUfunction()
                {
                    field = "Data HI",
                    rtu = "00"
                },
                new RTUfunction()
                {
                    field = "Data LO",
                    rtu = "0A"
                },
                new RTUfunction()
                {
                    field = "Data HI",
                    rtu = "01"
                },
                new RTUfunction()
                {
                    field = "Data LO",
                    rtu = "02"
                },
                new RTUfunction()
                {
                    field = "Error Check LO",
                    rtu = "C6"
                },
                new RTUfunction()
                {
                    field = "Error Check HI",
                    rtu = "F0"
                },
                new RTUfunction()
                {
                    field = "Total Bytes",
                    rtu = "13"
                }
            };

            // Like the function 15 reply, this echoes only the starting address and quantity,
            // giving a fixed 8-byte frame whatever the number of registers written.
            lvFunction16Response.ItemsSource = new List<RTUfunction>()
            {
                new RTUfunction()
                {
                    field = "Slave Address",
                    rtu = "11"
                },
                new RTUfunction()
                {
                    field = "Function",
                    rtu = "10"
                },
                new RTUfunction()
                {
                    field = "Starting Address HI",
                    rtu = "00"
                },
                new RTUfunction()
                {
                    field = "Starting Address LO",
                    rtu = "01"
                },
                new RTUfunction()
                {
                    field = "Quantity of Registers HI",
                    rtu = "00"
                },
                new RTUfunction()
                {
                    field = "Quantity of Registers LO",
                    rtu = "02"
                },
                new RTUfunction()
                {
                    field = "Error Check LO",
                    rtu = "12"
                },
                new RTUfunction()
                {
                    field = "Error Check HI",
                    rtu = "98"
                },
                new RTUfunction()
                {
                    field = "Total Bytes",
                    rtu = "8"
                }
            };
        }

        /// <summary>
        /// Row type for the framing table: one string property per frame part, in transmission
        /// order. All values are display text, not numbers.
        /// </summary>
        class framing
        {
            /// <summary>
            /// Any XAML binding path that names these properties is resolved by name only at run
            /// time. Renaming one leaves its column empty instead of causing a compile error.
            /// </summary>
            public string start { get; set; }
            /// <summary>
            /// Holds the size of the address part as text.
            /// </summary>
            public string adr { get; set; }
            /// <summary>
            /// Holds the size of the function-code part as text.
            /// </summary>
            public string fun { get; set; }
            /// <summary>
            /// Holds the size of the variable-length data part as text.
            /// </summary>
            public string data { get; set; }
            /// <summary>
            /// Holds the size of the checksum part as text.
            /// </summary>
            public string crc { get; set; }
            /// <summary>
            /// Holds the length of the closing silent gap as text.
            /// </summary>
            public string end { get; set; }
        }

        /// <summary>
        /// Row type for the function tables: a label paired with the text shown for that byte.
        /// </summary>
        class RTUfunction
        {
            /// <summary>
            /// Label of the byte's role, for example "Starting Address HI".
            /// </summary>
            public string field { get; set; }
            /// <summary>
            /// Hex byte text for every row except "Total Bytes", where it holds a decimal count of
            /// the table's byte rows.
            /// </summary>
            public string rtu { get; set; }
        }
    }
}
