/*
 * Replaces every occurrence of the find text with the replacement text when the button is clicked,
 * and updates the character counters for both boxes on each text change.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace TyrantSuite.Tools
{
    /// <summary>
    /// Interaction logic for replaceText.xaml
    /// </summary>
    public partial class replaceText : UserControl
    {
        public replaceText()
        {
            InitializeComponent();
        }

        #region Controls Methods

        /// <summary>
        /// tbTextInput TextChanged
        /// </summary>
        private void tbTextInput_TextChanged(object sender, TextChangedEventArgs e)
        {
            updateCounters();
        }

        /// <summary>
        /// tbTextOutput TextChanged
        /// </summary>
        private void tbTextOutput_TextChanged(object sender, TextChangedEventArgs e)
        {
            updateCounters();
        }

        #endregion

        #region Button Methods

        /// <summary>
        /// string replace button method  
        /// </summary>
        private void btFindAndReplace_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The match is ordinal and case-sensitive. An empty find string makes Replace
                // throw, which the catch reports in a message box, leaving the previous output
                // untouched.
                tbTextOutput.Text = tbTextInput.Text.Replace(tbFind.Text, tbReplace.Text);
            }
            catch(Exception ex)
            {
                MessageBox.Show(ex.Message, "Replace Text tool Error", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Character counters method
        /// </summary>
        private void updateCounters()
        {
            // The output counter also updates when Replace writes the result, through
            // tbTextOutput_TextChanged.
            tbCharInput.Text = "Input Chars = " + tbTextInput.Text.Length.ToString();
            tbCharOutput.Text = "Output Chars = " + tbTextOutput.Text.Length.ToString();
        }

        #endregion
    }
}
