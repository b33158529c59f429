using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace TyrantSuite.Tools
{
    /// <summary>
    /// One file telegram row: Send raises StringEvent with the bytes of the chosen file.
    /// </summary>
    public partial class TelegramFileSend : UserControl
    {
        public delegate void StringEventHandler(byte[] s, UserControl userControl);

        public event StringEventHandler? StringEvent;

        public TelegramFileSend(string id)
        {
            InitializeComponent();
            gbId.Header = id;
        }

        private void btFileSearch_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog();
            openFileDialog.Filter = "TXT files (*.txt)|*.txt";

            if (openFileDialog.ShowDialog() == true)
                tbFilePath.Text = openFileDialog.FileName;
        }

        /// <summary>
        /// A path that names no file gives an empty payload, which the tabs report as nothing to
        /// send.
        /// </summary>
        private void btSend_Click(object sender, RoutedEventArgs e)
        {
            byte[] data = File.Exists(tbFilePath.Text) ? File.ReadAllBytes(tbFilePath.Text) : Array.Empty<byte>();
            StringEvent?.Invoke(data, this);
        }
    }
}
