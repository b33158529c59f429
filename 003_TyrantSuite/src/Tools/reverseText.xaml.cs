using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace TyrantSuite.Tools
{
    /// <summary>
    /// Interaction logic for reverseText.xaml
    /// </summary>
    public partial class reverseText : UserControl
    {
        public reverseText()
        {
            InitializeComponent();
        }

        #region Controls Methods

        /// <summary>
        /// tbTextInput TextChanged
        /// </summary>
        private void tbTextInput_TextChanged(object sender, TextChangedEventArgs e)
        {
            //set textbox
            TextBox tbInput = (TextBox)sender;

            //convert input text with method
            tbTextOutput.Text = Reverse(tbInput.Text);

            //method call
            updateCounters();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Character counters method
        /// </summary>
        private void updateCounters()
        {
            // Both lengths count UTF-16 chars, so the two counters always show the same number.
            tbCharInput.Text = "Input Chars = " + tbTextInput.Text.Length.ToString();
            tbCharOutput.Text = "Output Chars = " + tbTextOutput.Text.Length.ToString();
        }

        #endregion

        #region Reverse Method

        /// <summary>
        /// String reverse Method
        /// </summary>
        /// <param name="s">String to change</param>
        public static string Reverse(string s)
        {
            //get chars from string
            char[] chars = s.ToCharArray();

            //reverse the array
            Array.Reverse(chars);

            //a character outside the basic plane is a surrogate pair, which the reverse leaves
            //low-high: put each pair back in order
            for (int i = 0; i + 1 < chars.Length; i++)
            {
                if (char.IsLowSurrogate(chars[i]) && char.IsHighSurrogate(chars[i + 1]))
                {
                    (chars[i], chars[i + 1]) = (chars[i + 1], chars[i]);
                    i++;
                }
            }

            //create a string with the reverse array
            return new String(chars);
        }

        #endregion
    }
}
