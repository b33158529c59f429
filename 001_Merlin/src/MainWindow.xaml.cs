using System;
using System.Windows;
using System.Windows.Controls;
using TyrantSuite.Menu;
using TyrantSuite.Tools;

namespace Merlin
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Each tool menu item holds the type of its UserControl in Tag. The tool gets a window of
        /// its own with a fixed size, so tools that fill their host, such as Compare text, have a
        /// height to fill.
        /// </summary>
        private void Tool_Click(object sender, RoutedEventArgs e)
        {
            MenuItem item = (MenuItem)sender;

            new Window
            {
                Title = item.Header.ToString(),
                Content = Activator.CreateInstance((Type)item.Tag),
                Owner = this,
                Width = 900,
                Height = 650
            }.Show();
        }

        private void IpScanner_Click(object sender, RoutedEventArgs e)
        {
            new IpScanner { Owner = this }.Show();
        }

        private void About_Click(object sender, RoutedEventArgs e)
        {
            new about { Owner = this }.ShowDialog();
        }
    }
}
