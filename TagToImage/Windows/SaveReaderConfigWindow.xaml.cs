/*
 * Dialog that stores the given reader's settings under a user-chosen name in the Configuration's
 * ReaderConfigs list. Names are trimmed and compared without regard to case. A name clash asks
 * whether to overwrite, and answering Yes replaces the existing entry in place.
 */
using System.Windows;
using System.Windows.Controls;
using ReaderManagement;

namespace TagToImage.Windows
{
    /// <summary>
    /// Interaction logic for SaveReaderConfigWindow.xaml
    /// </summary>
    public partial class SaveReaderConfigWindow : Window
    {
        Configuration config;
        ReaderItem reader;

        public SaveReaderConfigWindow(Configuration config, ReaderItem reader)
        {
            InitializeComponent();
            this.config = config;
            this.reader = reader;
        }

        private void SaveConfigButton_Click(object sender, RoutedEventArgs e)
        {
            // First verify name
            if (NameTextBox.Text.Trim().Length != 0)
            {
                bool alreadyPresent = false;
                foreach (ReaderConfig readerConfig in config.ReaderConfigs)
                {
                    // OrdinalIgnoreCase makes "Reader1" and "READER1" count as the same name.
                    if (NameTextBox.Text.Trim().Equals(readerConfig.Id, System.StringComparison.OrdinalIgnoreCase))
                    {
                        alreadyPresent = true;
                    }
                }

                // The new ReaderConfig is built from the reader before the clash is resolved, so
                // it is created even when the user then declines to overwrite.
                ReaderConfig newConfig = ReaderConfig.CreateReaderConfig(NameTextBox.Text.Trim(), false, null, reader);

                if (!alreadyPresent)
                {
                    config.ReaderConfigs.Add(newConfig);
                    this.Close();
                }
                else
                {
                    if (MessageBox.Show("Overwrite existing backup ?", "Name not available", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                    {
                        bool replaced = false;
                        // Replaces only the first entry whose Id matches, keeping its index in the
                        // list. The Add fallback runs only if this second scan finds no match.
                        for (int idx = 0; idx < config.ReaderConfigs.Count; idx++)
                        {
                            if (NameTextBox.Text.Trim().Equals(config.ReaderConfigs[idx].Id, System.StringComparison.OrdinalIgnoreCase))
                            {
                                config.ReaderConfigs[idx] = newConfig;
                                replaced = true;
                                break;
                            }
                        }
                        if (!replaced)
                        {
                            config.ReaderConfigs.Add(newConfig);
                        }
                        this.Close();
                    }
                    else
                    {
                        // On No the window stays open with the name selected, so it can be edited.
                        NameTextBox.SelectAll();
                        NameTextBox.Focus();
                    }
                }
            }
        }

        private void NameTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Checks the untrimmed text, so a name of only spaces enables the button even though
            // the click handler ignores it after trimming.
            if (NameTextBox.Text.Length == 0)
            {
                SaveConfigButton.IsEnabled = false;
            }
            else
            {
                SaveConfigButton.IsEnabled = true;
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
