/*
 * Fills a list view with a fixed reference table of the ASCII codes from 32 (space) through 127
 * (delete), one row per code. Each row holds the code in decimal, hexadecimal, octal and binary,
 * along with the character itself and a short description. The list is built in an Initialized
 * handler and is not changed afterwards. The nested row class is only a data holder for binding,
 * and nothing else is shared between the members.
 */
using System;
using System.Windows.Controls;

namespace TyrantSuite.Tools
{
    public partial class asciiTablePrintable : UserControl
    {
        public asciiTablePrintable()
        {
            // Builds the controls declared in the markup. The handler below is reached through an
            // event wired there, not by a call from this constructor.
            InitializeComponent();
        }

        /// <summary>
        /// Assigns a new list as the list view's items each time the event fires, replacing any
        /// earlier source. The rows run in ascending decimal order from 32 to 127 with no gaps,
        /// which is 96 rows, so a row's list index plus 32 equals its dec value.
        /// </summary>
        private void epAsciiTablePrintable_Initialized(object sender, EventArgs e)
        {
            // Every row writes one code four ways. For the row for A, dec is 65; hx "41" is 4×16 +
            // 1 = 65; oct "101" is 1×64 + 0×8 + 1 = 65; bin "01000001" is 64 + 1 = 65. Hex uses
            // two upper-case digits, octal three digits and binary eight bits, each zero-padded.
            // All four are typed by hand rather than computed, so editing one field does not
            // update the others. Rows 32 and 127 leave chr empty, so the space and delete codes
            // show no glyph and are known only by their description.
            lvAsciiTablePrintable.ItemsSource = new System.Collections.Generic.List<asciiCode>()
            {
                    new asciiCode {dec = 32, hx = "20", oct = "040", chr = "", bin = "00100000", desc="Space"},
                    new asciiCode {dec = 33, hx = "21", oct = "041", chr = "!",  bin = "00100001", desc="Exclamation mark"},
                    new asciiCode {dec = 34, hx = "22", oct = "042", chr = "\"", bin = "00100010", desc="Double quotes (or speech marks)"},
                    new asciiCode {dec = 35, hx = "23", oct = "043", chr = "#",  bin = "00100011", desc="Number"},
                    new asciiCode {dec = 36, hx = "24", oct = "044", chr = "$",  bin = "00100100", desc="Dollar"},
                    new asciiCode {dec = 37, hx = "25", oct = "045", chr = "%",  bin = "00100101", desc="Per cent sign"},
                    new asciiCode {dec = 38, hx = "26", oct = "046", chr = "&",  bin = "00100110", desc="Ampersand"},
                    new asciiCode {dec = 39, hx = "27", oct = "047", chr = "'",  bin = "00100111", desc="Single quote"},
                    new asciiCode {dec = 40, hx = "28", oct = "050", chr = "(",  bin = "00101000", desc="Open parenthesis (or open bracket)"},
                    new asciiCode {dec = 41, hx = "29", oct = "051", chr = ")",  bin = "00101001", desc="Close parenthesis (or close bracket)"},
                    new asciiCode {dec = 42, hx = "2A", oct = "052", chr = "*",  bin = "00101010", desc="Asterisk"},
                    new asciiCode {dec = 43, hx = "2B", oct = "053", chr = "+",  bin = "00101011", desc="Plus"},
                    new asciiCode {dec = 44, hx = "2C", oct = "054", chr = ",",  bin = "00101100", desc="Comma"},
                    new asciiCode {dec = 45, hx = "2D", oct = "055", chr = "-",  bin = "00101101", desc="Hyphen"},
                    new asciiCode {dec = 46, hx = "2E", oct = "056", chr = ".",  bin = "00101110", desc="Period, dot or full stop"},
                    new asciiCode {dec = 47, hx = "2F", oct = "057", chr = "/",  bin = "00101111", desc="Slash or divide"},
                    new asciiCode {dec = 48, hx = "30", oct = "060", chr = "0",  bin = "00110000", desc="Zero"},
                    new asciiCode {dec = 49, hx = "31", oct = "061", chr = "1",  bin = "00110001", desc="One"},
                    new asciiCode {dec = 50, hx = "32", oct = "062", chr = "2",  bin = "00110010", desc="Two"},
                    new asciiCode {dec = 51, hx = "33", oct = "063", chr = "3",  bin = "00110011", desc="Three"},
                    new asciiCode {dec = 52, hx = "34", oct = "064", chr = "4",  bin = "00110100", desc="Four"},
                    new asciiCode {dec = 53, hx = "35", oct = "065", chr = "5",  bin = "00110101", desc="Five"},
                    new asciiCode {dec = 54, hx = "36", oct = "066", chr = "6",  bin = "00110110", desc="Six"},
                    new asciiCode {dec = 55, hx = "37", oct = "067", chr = "7",  bin = "00110111", desc="Seven"},
                    new asciiCode {dec = 56, hx = "38", oct = "070", chr = "8",  bin = "00111000", desc="Eight"},
                    new asciiCode {dec = 57, hx = "39", oct = "071", chr = "9",  bin = "00111001", desc="Nine"},
                    new asciiCode {dec = 58, hx = "3A", oct = "072", chr = ":",  bin = "00111010", desc="Colon"},
                    new asciiCode {dec = 59, hx = "3B", oct = "073", chr = ";",  bin = "00111011", desc="Semicolon"},
                    new asciiCode {dec = 60, hx = "3C", oct = "074", chr = "<",  bin = "00111100", desc="Less than (or open angled bracket)"},
                    new asciiCode {dec = 61, hx = "3D", oct = "075", chr = "=",  bin = "00111101", desc="Equals"},
                    new asciiCode {dec = 62, hx = "3E", oct = "076", chr = ">",  bin = "00111110", desc="Greater than (or close angled bracket)"},
                    new asciiCode {dec = 63, hx = "3F", oct = "077", chr = "?",  bin = "00111111", desc="Question mark"},
                    new asciiCode {dec = 64, hx = "40", oct = "100", chr = "@",  bin = "01000000", desc="At symbol"},
                    new asciiCode {dec = 65, hx = "41", oct = "101", chr = "A",  bin = "01000001", desc="Uppercase A"},
                    new asciiCode {dec = 66, hx = "42", oct = "102", chr = "B",  bin = "01000010", desc="Uppercase B"},
                    new asciiCode {dec = 67, hx = "43", oct = "103", chr = "C",  bin = "01000011", desc="Uppercase C"},
                    new asciiCode {dec = 68, hx = "44", oct = "104", chr = "D",  bin = "01000100", desc="Uppercase D"},
                    new asciiCode {dec = 69, hx = "45", oct = "105", chr = "E",  bin = "01000101", desc="Uppercase E"},
                    new asciiCode {dec = 70, hx = "46", oct = "106", chr = "F",  bin = "01000110", desc="Uppercase F"},
                    new asciiCode {dec = 71, hx = "47", oct = "107", chr = "G",  bin = "01000111", desc="Uppercase G"},
                    new asciiCode {dec = 72, hx = "48", oct = "110", chr = "H",  bin = "01001000", desc="Uppercase H"},
                    new asciiCode {dec = 73, hx = "49", oct = "111", chr = "I",  bin = "01001001", desc="Uppercase I"},
                    new asciiCode {dec = 74, hx = "4A", oct = "112", chr = "J",  bin = "01001010", desc="Uppercase J"},
                    new asciiCode {dec = 75, hx = "4B", oct = "113", chr = "K",  bin = "01001011", desc="Uppercase K"},
                    new asciiCode {dec = 76, hx = "4C", oct = "114", chr = "L",  bin = "01001100", desc="Uppercase L"},
                    new asciiCode {dec = 77, hx = "4D", oct = "115", chr = "M",  bin = "01001101", desc="Uppercase M"},
                    new asciiCode {dec = 78, hx = "4E", oct = "116", chr = "N",  bin = "01001110", desc="Uppercase N"},
                    new asciiCode {dec = 79, hx = "4F", oct = "117", chr = "O",  bin = "01001111", desc="Uppercase O"},
                    new asciiCode {dec = 80, hx = "50", oct = "120", chr = "P",  bin = "01010000", desc="Uppercase P"},
                    new asciiCode {dec = 81, hx = "51", oct = "121", chr = "Q",  bin = "01010001", desc="Uppercase Q"},
                    new asciiCode {dec = 82, hx = "52", oct = "122", chr = "R",  bin = "01010010", desc="Uppercase R"},
                    new asciiCode {dec = 83, hx = "53", oct = "123", chr = "S",  bin = "01010011", desc="Uppercase S"},
                    new asciiCode {dec = 84, hx = "54", oct = "124", chr = "T",  bin = "01010100", desc="Uppercase T"},
                    new asciiCode {dec = 85, hx = "55", oct = "125", chr = "U",  bin = "01010101", desc="Uppercase U"},
                    new asciiCode {dec = 86, hx = "56", oct = "126", chr = "V",  bin = "01010110", desc="Uppercase V"},
                    new asciiCode {dec = 87, hx = "57", oct = "127", chr = "W",  bin = "01010111", desc="Uppercase W"},
                    new asciiCode {dec = 88, hx = "58", oct = "130", chr = "X",  bin = "01011000", desc="Uppercase X"},
                    new asciiCode {dec = 89, hx = "59", oct = "131", chr = "Y",  bin = "01011001", desc="Uppercase Y"},
                    new asciiCode {dec = 90, hx = "5A", oct = "132", chr = "Z",  bin = "01011010", desc="Uppercase Z"},
                    new asciiCode {dec = 91, hx = "5B", oct = "133", chr = "[",  bin = "01011011", desc="Opening bracket"},
                    new asciiCode {dec = 92, hx = "5C", oct = "134", chr = "\\", bin = "01011100", desc="Backslash"},
                    new asciiCode {dec = 93, hx = "5D", oct = "135", chr = "]",  bin = "01011101", desc="Closing bracket"},
                    new asciiCode {dec = 94, hx = "5E", oct = "136", chr = "^",  bin = "01011110", desc="Caret - circumflex"},
                    new asciiCode {dec = 95, hx = "5F", oct = "137", chr = "_",  bin = "01011111", desc="Underscore"},
                    new asciiCode {dec = 96, hx = "60", oct = "140", chr = "`",  bin = "01100000", desc="Grave accent"},
                    new asciiCode {dec = 97, hx = "61", oct = "141", chr = "a",  bin = "01100001", desc="Lowercase a"},
                    new asciiCode {dec = 98, hx = "62", oct = "142", chr = "b",  bin = "01100010", desc="Lowercase b"},
                    new asciiCode {dec = 99, hx = "63", oct = "143", chr = "c",  bin = "01100011", desc="Lowercase c"},
                    new asciiCode {dec = 100, hx = "64", oct = "144", chr = "d",  bin = "01100100", desc="Lowercase d"},
                    new asciiCode {dec = 101, hx = "65", oct = "145", chr = "e",  bin = "01100101", desc="Lowercase e"},
                    new asciiCode {dec = 102, hx = "66", oct = "146", chr = "f",  bin = "01100110", desc="Lowercase f"},
                    new asciiCode {dec = 103, hx = "67", oct = "147", chr = "g",  bin = "01100111", desc="Lowercase g"},
                    new asciiCode {dec = 104, hx = "68", oct = "150", chr = "h",  bin = "01101000", desc="Lowercase h"},
                    new asciiCode {dec = 105, hx = "69", oct = "151", chr = "i",  bin = "01101001", desc="Lowercase i"},
                    new asciiCode {dec = 106, hx = "6A", oct = "152", chr = "j",  bin = "01101010", desc="Lowercase j"},
                    new asciiCode {dec = 107, hx = "6B", oct = "153", chr = "k",  bin = "01101011", desc="Lowercase k"},
                    new asciiCode {dec = 108, hx = "6C", oct = "154", chr = "l",  bin = "01101100", desc="Lowercase l"},
                    new asciiCode {dec = 109, hx = "6D", oct = "155", chr = "m",  bin = "01101101", desc="Lowercase m"},
                    new asciiCode {dec = 110, hx = "6E", oct = "156", chr = "n",  bin = "01101110", desc="Lowercase n"},
                    new asciiCode {dec = 111, hx = "6F", oct = "157", chr = "o",  bin = "01101111", desc="Lowercase o"},
                    new asciiCode {dec = 112, hx = "70", oct = "160", chr = "p",  bin = "01110000", desc="Lowercase p"},
                    new asciiCode {dec = 113, hx = "71", oct = "161", chr = "q",  bin = "01110001", desc="Lowercase q"},
                    new asciiCode {dec = 114, hx = "72", oct = "162", chr = "r",  bin = "01110010", desc="Lowercase r"},
                    new asciiCode {dec = 115, hx = "73", oct = "163", chr = "s",  bin = "01110011", desc="Lowercase s"},
                    new asciiCode {dec = 116, hx = "74", oct = "164", chr = "t",  bin = "01110100", desc="Lowercase t"},
                    new asciiCode {dec = 117, hx = "75", oct = "165", chr = "u",  bin = "01110101", desc="Lowercase u"},
                    new asciiCode {dec = 118, hx = "76", oct = "166", chr = "v",  bin = "01110110", desc="Lowercase v"},
                    new asciiCode {dec = 119, hx = "77", oct = "167", chr = "w",  bin = "01110111", desc="Lowercase w"},
                    new asciiCode {dec = 120, hx = "78", oct = "170", chr = "x",  bin = "01111000", desc="Lowercase x"},
                    new asciiCode {dec = 121, hx = "79", oct = "171", chr = "y",  bin = "01111001", desc="Lowercase y"},
                    new asciiCode {dec = 122, hx = "7A", oct = "172", chr = "z",  bin = "01111010", desc="Lowercase z"},
                    new asciiCode {dec = 123, hx = "7B", oct = "173", chr = "{",  bin = "01111011", desc="Opening brace"},
                    new asciiCode {dec = 124, hx = "7C", oct = "174", chr = "|",  bin = "01111100", desc="Vertical bar"},
                    new asciiCode {dec = 125, hx = "7D", oct = "175", chr = "}",  bin = "01111101", desc="Closing brace"},
                    new asciiCode {dec = 126, hx = "7E", oct = "176", chr = "~",  bin = "01111110", desc="Equivalency sign - tilde"},
                    new asciiCode {dec = 127, hx = "7F", oct = "177", chr = "",  bin = "01111111", desc="Delete"}
            };
        }
        /// <summary>
        /// Plain data row for the table. Every value is a public auto-property, which WPF data
        /// binding reads by name. The class is nested and private, so only this control creates
        /// rows.
        /// </summary>
        class asciiCode
        {
            /// <summary>
            /// Code value as an int, from 32 to 127 in the rows built above. The other five values
            /// are strings.
            /// </summary>
            public int dec { get; set; }
            /// <summary>
            /// Hexadecimal form with two upper-case digits and no 0x prefix. For example, "7E" is
            /// 7×16 + 14 = 126.
            /// </summary>
            public String hx { get; set; }
            /// <summary>
            /// Octal form with three digits and the leading zero kept. For example, "040" is 4×8 =
            /// 32.
            /// </summary>
            public String oct { get; set; }
            /// <summary>
            /// The character itself, escaped in the source where C# needs it, as in "\"" and "\\".
            /// It is empty for 32 and 127.
            /// </summary>
            public String chr { get; set; }
            /// <summary>
            /// Binary form as eight digits. The top digit is 0 in every row here, since each value
            /// is below 128. For example, "00100000" is 32.
            /// </summary>
            public String bin { get; set; }
            /// <summary>
            /// Name shown beside the character. It is the only label for the rows whose chr is
            /// empty.
            /// </summary>
            public String desc { get; set; }
        }
    }
}
