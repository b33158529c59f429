using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace TyrantSuite.Tools
{
    /// <summary>
    /// One telegram row: Send raises StringEvent with the text of the box as UTF-8 bytes.
    /// </summary>
    public partial class TelegramSend : UserControl
    {
        public delegate void StringEventHandler(byte[] s, UserControl userControl);

        /// <summary>
        /// The tabs add CR and LF where they offer them, and reject an empty payload themselves.
        /// </summary>
        public event StringEventHandler? StringEvent;

        public TelegramSend(string id)
        {
            InitializeComponent();
            gbId.Header = id;
        }

        private void btSend_Click(object sender, RoutedEventArgs e)
        {
            StringEvent?.Invoke(Encoding.UTF8.GetBytes(tbTelegram.Text), this);
        }
    }
}
