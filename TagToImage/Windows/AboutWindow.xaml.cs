/*
 * Shows the About window, filling its version label from MainWindow's version and revision
 * constants and opening clicked hyperlinks outside the application.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace TagToImage.Windows
{
    /// <summary>
    /// Interaction logic for AboutWindow.xaml.
    /// </summary>
    public partial class AboutWindow : Window
    {
        public AboutWindow()
        {
            InitializeComponent();

            // The label is set in the Loaded handler, after the XAML controls have been created by
            // InitializeComponent.
            Loaded += new RoutedEventHandler(AboutWindow_Loaded);
        }
        private void AboutWindow_Loaded(object sender, RoutedEventArgs e)
        {
            VersionLabel.Content = "Version " + MainWindow.SW_VERSION + " Rev " + MainWindow.SW_REVISION;
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // UseShellExecute set to true lets the shell open the URI with its default handler,
            // and marking the event handled stops any further navigation.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
            e.Handled = true;
        }
    }
}
