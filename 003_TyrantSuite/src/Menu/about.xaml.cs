/*
 * Shows an About window with application details, the operating system, the runtime and the
 * process bitness, and fills a theme list when the window loads. The constructor reads the
 * environment values into fields and fills the text blocks once. The copy handler reuses those
 * fields, so its clipboard text matches what the window shows. The other handlers open external
 * pages in the default browser or close the window.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using WPF.Themes;
using TyrantSuite.Class;

namespace TyrantSuite.Menu {
    public partial class about : Window {
        private string _os = "";
        private string _runtime = "";
        private string _process = "";

        public about() {
            InitializeComponent();
            LoadInformation();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e) {
            // The theme list is filled on the Loaded event and not in the constructor, so it runs
            // once the window is about to be shown.
            themes.ItemsSource = ThemeManager.GetThemes();
        }

        private void LoadInformation() {
            // These three values are stored in fields because Copy_Click builds its clipboard text
            // from them later.
            _os = RuntimeInformation.OSDescription;
            _runtime = RuntimeInformation.FrameworkDescription;
            _process = Environment.Is64BitProcess ? "64-bit process" : "32-bit process";

            tbAppName.Text = "Application: Tyrant Suite";
            tbVersion.Text = "Version: " + AppInfo.Version;
            tbArchitecture.Text = "Architecture: x64";
            tbLicense.Text = "License: Freeware";
            tbDeveloper.Text = "Developer: Alex Sample";

            tbOs.Text = "Operating system: " + _os;
            tbRuntime.Text = "Runtime: " + _runtime;
            tbProcess.Text = "Process: " + _process;

            // Selects the first library entry so that one is already selected when the window
            // opens.
            lbDll.SelectedIndex = 0;
        }

        private void Libraries_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            if (lbDll.SelectedItem is ListBoxItem item) {
                // A selected item with no Tag clears the details box instead of leaving the
                // previous library's text.
                tbLibraryDetails.Text = item.Tag?.ToString() ?? "";
            }
        }

        private void Support_Click(object sender, RoutedEventArgs e) {
            OpenUrl("https://www.support.example/bugs.html");
        }

        private void LinkedIn_Click(object sender, RoutedEventArgs e) {
            OpenUrl("https://profile.example/alex-sample/");
        }

        private void Copy_Click(object sender, RoutedEventArgs e) {
            string text =
                "Tyrant Suite\n" +
                $"Version: {AppInfo.Version}\n" +
                "Architecture: x64\n" +
                "License: Freeware\n" +
                "Developer: Alex Sample\n" +
                $"Operating system: {_os}\n" +
                $"Runtime: {_runtime}\n" +
                $"Process: {_process}";

            Clipboard.SetText(text);

            MessageBox.Show(
                "Information copied to clipboard.",
                "Tyrant Suite",
                MessageBoxButton.OK,
                MessageBoxImage.Information);
        }

        private void Close_Click(object sender, RoutedEventArgs e) {
            Close();
        }

        private static void OpenUrl(string url) {
            // UseShellExecute must be true so the shell opens the URL with its default handler;
            // without it, Process.Start treats the string as a program file to run.
            Process.Start(new ProcessStartInfo {
                FileName = url,
                UseShellExecute = true
            });
        }
    }
}
