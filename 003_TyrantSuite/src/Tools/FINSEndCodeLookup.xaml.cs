/*
 * Shows a text description for a hexadecimal end code as the user types it, and fills a list view
 * with a fixed reference table of common codes. The lookup and the table share no state.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using TyrantSDK.Fins;

namespace TyrantSuite.Tools
{
    public partial class finsEndCodeLookup : UserControl
    {
        public finsEndCodeLookup()
        {
            InitializeComponent();
        }

        private void tbEndCode_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Trim drops outer whitespace, then every "0x" or "0X" anywhere in the text is
            // removed, so " 0x1103 " becomes "1103".
            var cleaned = tbEndCode.Text.Trim().Replace("0x", "").Replace("0X", "");
            if (string.IsNullOrWhiteSpace(cleaned))
            { tbEndCodeResult.Text = ""; return; }
            try
            {
                // Base-16 parse: "1103" gives 0x1103, which is 4355. Text above FFFF or with
                // non-hex characters throws, and the catch shows "Invalid code".
                var code = Convert.ToUInt16(cleaned, 16);
                // Only a parsed code reaches Describe, and anything Describe throws lands in the
                // same catch.
                tbEndCodeResult.Text = TyrantSDK.Fins.FinsEndCode.Describe(code);
            }
            catch { tbEndCodeResult.Text = "Invalid code"; }
        }

        private void lvEndCodes_Initialized(object sender, EventArgs e)
        {
            // Hard-coded rows, not built from Describe, so the two can differ unless both are
            // edited together.
            lvEndCodes.ItemsSource = new List<FinsEndCodeRow>
            {
                new FinsEndCodeRow { Code = "0000", Description = "Normal completion" },
                new FinsEndCodeRow { Code = "0204", Description = "Busy" },
                new FinsEndCodeRow { Code = "0205", Description = "Response timeout" },
                new FinsEndCodeRow { Code = "0401", Description = "Undefined command" },
                new FinsEndCodeRow { Code = "1001", Description = "Command too long" },
                new FinsEndCodeRow { Code = "1003", Description = "Elements/data count mismatch" },
                new FinsEndCodeRow { Code = "1101", Description = "Area classification missing" },
                new FinsEndCodeRow { Code = "1103", Description = "Address range error" },
                new FinsEndCodeRow { Code = "1104", Description = "Address range exceeded" },
                new FinsEndCodeRow { Code = "2101", Description = "Read-only / write not possible" },
                new FinsEndCodeRow { Code = "2203", Description = "PLC in PROGRAM mode" },
                new FinsEndCodeRow { Code = "2205", Description = "PLC in MONITOR mode" },
                new FinsEndCodeRow { Code = "2206", Description = "PLC in RUN mode" },
            };
        }

        /// <summary>
        /// Each value is a public property so WPF data binding can read it, and each defaults to an
        /// empty string rather than null.
        /// </summary>
        private class FinsEndCodeRow
        {
            public string Code { get; set; } = "";
            public string Description { get; set; } = "";
        }
    }
}
