/*
 * Keeps three independent rows up to date, each made of a hex text box, a combo box and a result
 * box. Whenever a row's text or combo selection changes, its result box is set to what
 * modbusCRC.getCRC returns for that text and the combo index converted to a boolean. Typing in the
 * comment box removes the whole control from its parent.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using TyrantSuite.Class;

namespace TyrantSuite.Tools
{
    public partial class modbusRtuCRC : UserControl
    {
        public modbusRtuCRC()
        {
            InitializeComponent();

            // Handlers are attached after InitializeComponent, so the result boxes and combo boxes
            // they use already exist when they first fire.
            tbHexCommand1.TextChanged += new TextChangedEventHandler(tbHexCommand1_TextChanged);
            tbHexCommand2.TextChanged += new TextChangedEventHandler(tbHexCommand2_TextChanged);
            tbHexCommand3.TextChanged += new TextChangedEventHandler(tbHexCommand3_TextChanged);

            cbSecuence1.SelectionChanged += new SelectionChangedEventHandler(cbSecuence1_SelectionChanged);
            cbSecuence2.SelectionChanged += new SelectionChangedEventHandler(cbSecuence2_SelectionChanged);
            cbSecuence3.SelectionChanged += new SelectionChangedEventHandler(cbSecuence3_SelectionChanged);
        }

        private void tbHexCommand1_TextChanged(object sender, TextChangedEventArgs e)
        {
            //selected index 0 = false, 1 = true
            TextBox tb = (TextBox)sender;
            string hexString = tb.Text;
            // Convert.ToBoolean turns index 0 into false and any other index, including -1 for no
            // selection, into true.
            tbCRC1.Text = TyrantSuite.Class.modbusCRC.getCRC(hexString, Convert.ToBoolean(cbSecuence1.SelectedIndex));
        }

        private void tbHexCommand2_TextChanged(object sender, TextChangedEventArgs e)
        {
            //selected index 0 = false, 1 = true
            TextBox tb = (TextBox)sender;
            string hexString = tb.Text;
            tbCRC2.Text = TyrantSuite.Class.modbusCRC.getCRC(hexString, Convert.ToBoolean(cbSecuence2.SelectedIndex));
        }

        private void tbHexCommand3_TextChanged(object sender, TextChangedEventArgs e)
        {
            //selected index 0 = false, 1 = true
            TextBox tb = (TextBox)sender;
            string hexString = tb.Text;
            tbCRC3.Text = TyrantSuite.Class.modbusCRC.getCRC(hexString, Convert.ToBoolean(cbSecuence3.SelectedIndex));
        }

        private void cbSecuence1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox cb = (ComboBox)sender;
            // Recomputes from the row's current text when only the combo choice changes, so the
            // result always follows both inputs.
            tbCRC1.Text = TyrantSuite.Class.modbusCRC.getCRC(tbHexCommand1.Text, Convert.ToBoolean(cb.SelectedIndex));
        }

        private void cbSecuence2_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox cb = (ComboBox)sender;
            tbCRC2.Text = TyrantSuite.Class.modbusCRC.getCRC(tbHexCommand2.Text, Convert.ToBoolean(cb.SelectedIndex));
        }

        private void cbSecuence3_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox cb = (ComboBox)sender;
            tbCRC3.Text = TyrantSuite.Class.modbusCRC.getCRC(tbHexCommand3.Text, Convert.ToBoolean(cb.SelectedIndex));
        }

        /// <summary>
        /// Requires the parent to be a StackPanel; the cast throws with any other parent. After
        /// removal, this control no longer appears in that panel.
        /// </summary>
        private void tbComment_TextChanged(object sender, TextChangedEventArgs e)
        {
            //remove this modbusRtuCRC instance from its parent panel
            ((StackPanel)Parent).Children.Remove(this);
        }
    }
}
