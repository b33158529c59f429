/*
 * Converts text between formats live as the user types, passing the input, the two selected combo
 * box indexes and the Caesar and Vigenère options to converter.Convert and showing its result.
 * Changes to the input, the options or the destination rerun the conversion. Changing the source
 * format clears the input instead, and that clear reruns the conversion through the input handler.
 * Indexes 7 and 8 reveal the Caesar and Vigenère option panels, matching the order of FormatHints,
 * which also supplies the example label.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;

using TyrantSuite.Convers;

namespace TyrantSuite.Tools
{
    public partial class multiConverter : UserControl
    {
        // Index → example string shown in lbFormat
        private static readonly string[] FormatHints = new string[]
        {
            "TyrantSuite",                                      // 0  ASCII
            "4D 65 72 6C 69 6E",                                // 1  HEX
            "01001101 01100101 01110010 01101100 01101001 01101110", // 2  BINARY
            "77 101 114 108 105 110",                           // 3  DECIMAL
            "115 145 162 154 151 156",                          // 4  OCTAL
            "LXXVII CI CXIV CVIII CV CX",                       // 5  ROMAN
            "Zreyva",                                           // 6  REVERSE
            "Phuolq  (shift=3)",                                // 7  CAESAR
            "Wipvml  (key=key)",                                // 8  VIGENERE
            "TWVybGlu",                                         // 9  BASE64
            "51148471b778017b70ba6f85a452dd17",                 // 10 MD5
            "537d8ba2e150854fe9977b5a99ee189a07cdd6a7  (SHA-1)",  // 11 SHA1
            "74e6fbb572af72246abf610d8e268ae53e6599972c571117503dc4537b982b69  (SHA-256)", // 12 SHA256
        };

        public multiConverter()
        {
            InitializeComponent();
        }

        private void tbTextInput_TextChanged(object sender, TextChangedEventArgs e)
        {
            RunConvert();
            UpdateCounters();
        }

        private void tbTextOutput_TextChanged(object sender, TextChangedEventArgs e)
        {
            UpdateCounters();
        }

        private void tbExtraOption_TextChanged(object sender, TextChangedEventArgs e)
        {
            RunConvert();
        }

        private void cbSelection_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateExtraOptions();
            UpdateFormatHint();
            // Setting Text to empty raises tbTextInput_TextChanged only when the box held text,
            // and that handler runs the conversion and the counters.
            if (tbTextInput != null) tbTextInput.Text = string.Empty;
        }

        private void cbDestiny_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateExtraOptions();
            RunConvert();
            UpdateCounters();
        }

        private void RunConvert()
        {
            // Handlers can fire while InitializeComponent is still creating controls, before every
            // named field is set, so work is skipped until all four exist.
            if (tbTextInput == null || tbTextOutput == null ||
                cbSelection == null || cbDestiny == null) return;

            int selection = cbSelection.SelectedIndex;
            int destiny   = cbDestiny.SelectedIndex;

            // A blank or non-numeric shift falls back to 3, so "abc" gives 3 while "-2" gives -2.
            int caesarShift = int.TryParse(tbCaesarShift?.Text, out int s) ? s : 3;
            string vigKey   = string.IsNullOrWhiteSpace(tbVigenereKey?.Text) ? "key" : tbVigenereKey.Text;

            converter c = new converter();
            try
            {
                tbTextOutput.Text = c.Convert(tbTextInput.Text, selection, destiny, caesarShift, vigKey);
            }
            catch
            {
                // Any exception from Convert replaces the output with this message, which the
                // output counter then counts like normal text.
                tbTextOutput.Text = "[Invalid input for selected format]";
            }
        }

        private void UpdateExtraOptions()
        {
            if (grCaesar == null || grVigenere == null) return;

            int sel = cbSelection?.SelectedIndex ?? 0;
            int dst = cbDestiny?.SelectedIndex  ?? 0;

            bool showCaesar   = (sel == 7) || (dst == 7);
            bool showVigenere = (sel == 8) || (dst == 8);

            grCaesar.Visibility   = showCaesar   ? Visibility.Visible : Visibility.Collapsed;
            grVigenere.Visibility = showVigenere  ? Visibility.Visible : Visibility.Collapsed;
        }

        private void UpdateFormatHint()
        {
            if (lbFormat == null || cbSelection == null) return;
            int idx = cbSelection.SelectedIndex;
            // Indexes outside the hint table, including -1 when nothing is selected, leave the
            // previous example text unchanged.
            if (idx >= 0 && idx < FormatHints.Length)
                lbFormat.Content = "Example ► " + FormatHints[idx];
        }

        private void UpdateCounters()
        {
            if (tbCharInput == null || tbCharOutput == null) return;
            // A missing text box counts as 0 characters.
            tbCharInput.Text  = $"Input Chars = {tbTextInput?.Text.Length ?? 0}";
            tbCharOutput.Text = $"Output Chars = {tbTextOutput?.Text.Length ?? 0}";
        }
    }
}
