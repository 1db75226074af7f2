/*
 * Dialog that adds a reader configuration, made of a name and an antenna count, to the shared
 * Configuration. Every text change re-runs IsValidInput to enable or disable the save button.
 * Saving checks the input again and rejects a name that another reader configuration already uses,
 * compared without regard to case. On success the new ReaderConfig is appended and the window
 * closes.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows;

namespace TagToImage.Windows
{
    /// <summary>
    /// Interaction logic for AddReaderConfigWindow.xaml
    /// </summary>
    public partial class AddReaderConfigWindow : Window
    {
        Regex intRegex = new Regex(@"^-?\d+$");
        Regex uIntRegex = new Regex(@"^\d+$");
        Regex doubleRegex = new Regex(@"^\d+(,\d+)?$");
        /// <summary>
        /// Holds the result of the most recent regex check; IsValidInput overwrites it on each
        /// call.
        /// </summary>
        Match match;

        private Configuration config;

        public AddReaderConfigWindow(Configuration config)
        {
            InitializeComponent();
            this.config = config;
        }

        private void AntTextBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            SaveConfigButton.IsEnabled = IsValidInput();
        }

        private void NameTextBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            SaveConfigButton.IsEnabled = IsValidInput();
        }

        private void SaveConfigButton_Click(object sender, RoutedEventArgs e)
        {
            if (IsValidInput())
            {
                bool nameAlreadyExists = false;
                foreach (ReaderConfig rc in config.ReaderConfigs)
                {
                    // The comparison ignores case, so "Reader1" and "reader1" count as the same
                    // name.
                    if (rc.Id.Equals(NameTextBox.Text, System.StringComparison.OrdinalIgnoreCase))
                    {
                        nameAlreadyExists = true;
                        break;
                    }
                }
                if (!nameAlreadyExists)
                {
                    // The conversion cannot fail here, because IsValidInput has just confirmed
                    // that the text parses to a value from 1 to 256.
                    config.ReaderConfigs.Add(new ReaderConfig(NameTextBox.Text, Convert.ToInt32(AntTextBox.Text)));
                    Close();
                }
                else
                {
                    MessageBox.Show("The selected name is not available\nAnother backup with the same name already exist", "Name not available", MessageBoxButton.OK);
                }
            }
        }

        private bool IsValidInput()
        {
            int antennaCount;
            match = uIntRegex.Match(AntTextBox.Text);
            // The regex allows digits only, so signs and spaces fail. TryParse still guards
            // against overflow, since "99999999999" matches the regex but does not fit an int. The
            // parsed count must then lie between 1 and 256.
            if (!match.Success || !int.TryParse(AntTextBox.Text, out antennaCount) || antennaCount < 1 || antennaCount > 256)
            {
                return false;
            }
            // Any non-empty name passes, including one made only of spaces.
            if (NameTextBox.Text.Length == 0)
            {
                return false;
            }
            return true;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
