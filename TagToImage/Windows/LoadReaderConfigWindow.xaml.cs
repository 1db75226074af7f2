using System.Windows;
using System.Windows.Controls;

namespace TagToImage.Windows
{
    /// <summary>
    /// Interaction logic for LoadReaderConfigWindow.xaml: lists the saved reader configurations and
    /// applies the chosen one to the reader.
    /// </summary>
    public partial class LoadReaderConfigWindow : Window
    {
        Configuration config;
        MainWindow mainWin;
        ReaderItem reader;

        public LoadReaderConfigWindow(Configuration config, MainWindow mainWin, ReaderItem reader)
        {
            InitializeComponent();
            this.config = config;
            this.mainWin = mainWin;
            this.reader = reader;
            this.ConfigList.DataContext = this.config.ReaderConfigs;
        }

        private void ConfigList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            LoadConfigButton.IsEnabled = ConfigList.SelectedItem != null;
        }

        /// <summary>
        /// LoadReaderConfig ignores a configuration saved for another antenna count.
        /// </summary>
        private void LoadConfigButton_Click(object sender, RoutedEventArgs e)
        {
            if (ConfigList.SelectedItem != null)
            {
                reader.LoadReaderConfig(ConfigList.SelectedItem as ReaderConfig, mainWin);
                this.Close();
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
