/*
 * Shows a list of reader configurations and lets the user edit each antenna's selection flag, free
 * position and grid cell, then writes the edits back into the objects held by the passed-in
 * Configuration. Picking a list entry calls UpdateDetailDisplay, which rebuilds the selection box
 * and two grids of labels and text boxes from the chosen ReaderConfig. Save runs CheckInput first,
 * which trims and colours every field, and copies values into the antennas only when all fields
 * pass. Both save and validation find the text boxes by their position among the grid children, so
 * the order in which the display adds them must not change.
 */
namespace TagToImage.Windows {
    using System;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Text.RegularExpressions;
    
    /// <summary>
    /// Interaction logic for ReaderConfigWindow.xaml
    /// </summary>
    public partial class ReaderConfigWindow : Window {

        /// <summary>
        /// Scratch result reused by CheckInput; each check overwrites it just before reading it.
        /// </summary>
        Match match;
        private Regex intRegex = new Regex("^-?\\d+$");
        private Regex uIntRegex = new Regex("^\\d+$");
        /// <summary>
        /// Accepts digits with an optional comma fraction, such as "12" or "12,5"; a point or a
        /// minus sign fails, so positions can never be negative.
        /// </summary>
        private Regex doubleRegex = new Regex("^\\d+(,\\d+)?$");
        /// <summary>
        /// Positions are shown and read with a comma fraction, as doubleRegex expects, whatever
        /// the system culture.
        /// </summary>
        private NumberFormatInfo commaDecimal = new NumberFormatInfo() { NumberDecimalSeparator = "," };
        /// <summary>
        /// Background for a field that failed CheckInput; stdInput marks a field that passed or is
        /// empty.
        /// </summary>
        public SolidColorBrush errorInput = Brushes.LightPink; 
        public SolidColorBrush stdInput = Brushes.White;

        private Configuration config;

        /// <summary>
        /// The list's DataContext is the configuration's own reader list, so the selected item is
        /// the live ReaderConfig that Save writes into.
        /// </summary>
        public ReaderConfigWindow(Configuration config) {
            InitializeComponent();
            this.config = config;
            this.ConfigList.DataContext = this.config.ReaderConfigs;            
        }

        private void ConfigList_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            UpdateDetailDisplay();
            // Save and Remove act on the selected item, so they are only enabled while one exists.
            SaveConfButton.IsEnabled = this.ConfigList.SelectedItem != null;
            RemoveConfButton.IsEnabled = this.ConfigList.SelectedItem != null;
        }

        /// <summary>
        /// Blanks every detail field and disables the panels; used when nothing is selected in the
        /// list.
        /// </summary>
        public void ResetDetailDisplay() {
            this.NameDisplay.Text = "";
            this.AntCountDisplay.Text = "";
            this.SelAntDisplay.Items.Clear();
            this.SelAntDisplay.IsEnabled = false;
            this.AntPosDisplayBorder.IsEnabled = false;
            this.AntPosDisplayGrid.RowDefinitions.Clear();
            this.AntPosDisplayGrid.Children.Clear();
            this.AntGridPosDisplayBorder.IsEnabled = false;
            this.AntGridPosDisplayGrid.RowDefinitions.Clear();
            this.AntGridPosDisplayGrid.Children.Clear();
        }

        /// <summary>
        /// Rebuilds the whole detail area from the selected ReaderConfig, so switching entries
        /// discards any unsaved text typed into the boxes.
        /// </summary>
        public void UpdateDetailDisplay() {
            if (this.ConfigList.SelectedItem == null) {
                this.ResetDetailDisplay();
                return;
            }
            // The antenna count shown here is read back by Save to confirm the grids still match
            // the configuration.
            this.NameDisplay.Text = (this.ConfigList.SelectedItem as ReaderConfig).Id;
            this.AntCountDisplay.Text = (this.ConfigList.SelectedItem as ReaderConfig).Antennas.Count.ToString();
            this.SelAntDisplay.Items.Clear();
            this.SelAntDisplay.IsEnabled = true;
            this.AntPosDisplayBorder.IsEnabled = true;
            this.AntPosDisplayGrid.RowDefinitions.Clear();
            this.AntPosDisplayGrid.Children.Clear();
            this.AntGridPosDisplayBorder.IsEnabled = true;
            this.AntGridPosDisplayGrid.RowDefinitions.Clear();
            this.AntGridPosDisplayGrid.Children.Clear();

            foreach (AntennaConfig ant in (this.ConfigList.SelectedItem as ReaderConfig).Antennas) {
                // Row index is the one-based antenna number minus one, so antenna 1 lands in row
                // 0.
                int index = ant.Number - 1;

                ComboBoxItem item = new ComboBoxItem();
                item.Content = "Antenna " + ant.Number;
                CheckBox box = new CheckBox();
                box.Content = item;
                box.IsChecked = ant.IsSelected;
                // Checkboxes are added in antenna list order, which lets Save pair item i with
                // antenna i.
                this.SelAntDisplay.Items.Add(box);

                // Antenna Position
                RowDefinition antPosRowDefinition = new RowDefinition();
                // Auto height makes each row size to its content; the value 1 has no effect with
                // Auto.
                antPosRowDefinition.Height = new GridLength(1, GridUnitType.Auto);
                this.AntPosDisplayGrid.RowDefinitions.Add(antPosRowDefinition);

                // Antenna number
                TextBlock antNumberTextBlock = new TextBlock();
                antNumberTextBlock.Text = "ANT" + ant.Number + ": ";
                antNumberTextBlock.VerticalAlignment = VerticalAlignment.Center;
                antNumberTextBlock.Margin = new Thickness(5, 2, 1, 2);
                Grid.SetRow(antNumberTextBlock, index);
                Grid.SetColumn(antNumberTextBlock, 0);
                // Each antenna adds exactly four children per grid, in this order: number label
                // (child 0), separator (1), left box (2), top box (3). Save and CheckInput reach
                // the boxes as children 4i+2 and 4i+3, which differs from the column numbers set
                // here.
                this.AntPosDisplayGrid.Children.Add(antNumberTextBlock);

                // Separator
                TextBlock antPosSeparatorTextBlock = new TextBlock();
                antPosSeparatorTextBlock.Text = " : ";
                antPosSeparatorTextBlock.VerticalAlignment = VerticalAlignment.Center;
                antPosSeparatorTextBlock.Margin = new Thickness(2);
                Grid.SetRow(antPosSeparatorTextBlock, index);
                Grid.SetColumn(antPosSeparatorTextBlock, 2);
                this.AntPosDisplayGrid.Children.Add(antPosSeparatorTextBlock);

                // Left position value
                TextBox antLeftTextBox = new TextBox();
                // Formatted with the comma separator so the text round-trips through doubleRegex;
                // 12.5 is shown as "12,5". Antennas without a position show an empty box.
                antLeftTextBox.Text = ant.HasPosition ? ant.PositionLeft.ToString(commaDecimal) : "";
                antLeftTextBox.VerticalAlignment = VerticalAlignment.Center;
                antLeftTextBox.Margin = new Thickness(2);
                // Caps typed length for the position value at ten characters.
                antLeftTextBox.MaxLength = 10;
                Grid.SetRow(antLeftTextBox, index);
                Grid.SetColumn(antLeftTextBox, 1);
                this.AntPosDisplayGrid.Children.Add(antLeftTextBox);

                // Top position value
                TextBox antTopTextBox = new TextBox();
                antTopTextBox.Text = ant.HasPosition ? ant.PositionTop.ToString(commaDecimal) : "";
                antTopTextBox.VerticalAlignment = VerticalAlignment.Center;
                antTopTextBox.Margin = new Thickness(1, 2, 5, 2);
                antTopTextBox.MaxLength = 10;
                Grid.SetRow(antTopTextBox, index);
                Grid.SetColumn(antTopTextBox, 3);
                this.AntPosDisplayGrid.Children.Add(antTopTextBox);

                // Antenna Position on Grid
                RowDefinition antGridPosRowDefinition = new RowDefinition();
                antGridPosRowDefinition.Height = new GridLength(1, GridUnitType.Auto);
                this.AntGridPosDisplayGrid.RowDefinitions.Add(antGridPosRowDefinition);

                // Antenna number
                TextBlock antGridNumberTextBlock = new TextBlock();
                antGridNumberTextBlock.Text = "ANT" + ant.Number + ": ";
                antGridNumberTextBlock.VerticalAlignment = VerticalAlignment.Center;
                antGridNumberTextBlock.Margin = new Thickness(5, 2, 1, 2);
                Grid.SetRow(antGridNumberTextBlock, index);
                Grid.SetColumn(antGridNumberTextBlock, 0);
                this.AntGridPosDisplayGrid.Children.Add(antGridNumberTextBlock);

                // Separator
                TextBlock antGridPosSeparatorTextBlock = new TextBlock();
                antGridPosSeparatorTextBlock.Text = " : ";
                antGridPosSeparatorTextBlock.VerticalAlignment = VerticalAlignment.Center;
                antGridPosSeparatorTextBlock.Margin = new Thickness(2);
                Grid.SetRow(antGridPosSeparatorTextBlock, index);
                Grid.SetColumn(antGridPosSeparatorTextBlock, 2);
                this.AntGridPosDisplayGrid.Children.Add(antGridPosSeparatorTextBlock);

                // Left position value
                TextBox antGridLeftTextBox = new TextBox();
                // Grid cells are stored zero-based but shown one-based, so a stored 0 appears as
                // "1".
                antGridLeftTextBox.Text = ant.HasPositionOnGrid ? (ant.GridPositionLeft + 1).ToString() : "";
                antGridLeftTextBox.VerticalAlignment = VerticalAlignment.Center;
                antGridLeftTextBox.Margin = new Thickness(2);
                // Three characters limit grid input to at most 999, which keeps the later
                // Convert.ToInt32 calls in range.
                antGridLeftTextBox.MaxLength = 3;
                Grid.SetRow(antGridLeftTextBox, index);
                Grid.SetColumn(antGridLeftTextBox, 1);
                this.AntGridPosDisplayGrid.Children.Add(antGridLeftTextBox);

                // Top position value
                TextBox antGridTopTextBox = new TextBox();
                antGridTopTextBox.Text = ant.HasPositionOnGrid ? (ant.GridPositionTop + 1).ToString() : "";
                antGridTopTextBox.VerticalAlignment = VerticalAlignment.Center;
                antGridTopTextBox.Margin = new Thickness(1, 2, 5, 2);
                antGridTopTextBox.MaxLength = 3;
                Grid.SetRow(antGridTopTextBox, index);
                Grid.SetColumn(antGridTopTextBox, 3);
                this.AntGridPosDisplayGrid.Children.Add(antGridTopTextBox);

            }
        }

        private void RemoveConfButton_Click(object sender, RoutedEventArgs e) {
            if (this.ConfigList.SelectedItem != null) {

                // The entry just before the removed one; removing index 3 aims at index 2
                // afterwards.
                int index = this.ConfigList.SelectedIndex-1;

                this.config.ReaderConfigs.Remove(this.ConfigList.SelectedItem as ReaderConfig);
                
                if (this.config.ReaderConfigs.Count > 0) {
                    // Select nearest position in the list
                    if (index < 0) {
                        // Removing the first entry gives -1, so the new first entry is selected
                        // instead.
                        this.ConfigList.SelectedIndex = 0;
                    } else if (index >= this.ConfigList.Items.Count) {
                        // Clamps the target to the last remaining entry.
                        this.ConfigList.SelectedIndex = this.ConfigList.Items.Count-1;
                    } else {
                        this.ConfigList.SelectedIndex = index;
                    }
                }           
            }
        }

        /// <summary>
        /// Validation runs before any value is written, so a failing field leaves every antenna of
        /// the configuration unchanged.
        /// </summary>
        private void SaveConfButton_Click(object sender, RoutedEventArgs e) {
            if (this.ConfigList.SelectedItem != null) {
                if (this.CheckInput()) {
                    ReaderConfig readerConfig = this.ConfigList.SelectedItem as ReaderConfig;
                    // Values are only copied when the displayed antenna count still equals the
                    // configuration's count, which keeps the child index arithmetic aligned with
                    // the antenna list.
                    if (readerConfig.Antennas.Count == Convert.ToInt32(this.AntCountDisplay.Text)) {
                        for (int i = 0; i < readerConfig.Antennas.Count; i++) {
                            // An empty box becomes NaN; otherwise the comma text is parsed, so
                            // "7,25" becomes 7.25.
                            readerConfig.Antennas[i].PositionLeft = (this.AntPosDisplayGrid.Children[(4 * i) + 2] as TextBox).Text.Length > 0 ? Convert.ToDouble((this.AntPosDisplayGrid.Children[(4 * i) + 2] as TextBox).Text, commaDecimal) : double.NaN;
                            readerConfig.Antennas[i].PositionTop = (this.AntPosDisplayGrid.Children[(4 * i) + 3] as TextBox).Text.Length > 0 ? Convert.ToDouble((this.AntPosDisplayGrid.Children[(4 * i) + 3] as TextBox).Text, commaDecimal) : double.NaN;
                            // Double.Equals treats NaN as equal to NaN, unlike ==, so this test
                            // detects the empty case. CheckInput already forces both boxes to be
                            // filled or both empty, so the left value alone decides HasPosition.
                            if (readerConfig.Antennas[i].PositionLeft.Equals(double.NaN)) {
                                readerConfig.Antennas[i].HasPosition = false;
                            } else {
                                readerConfig.Antennas[i].HasPosition = true;
                            }
                            // Converts the one-based user entry back to zero-based storage: "3" is
                            // saved as 2, and an empty box becomes NaN.
                            readerConfig.Antennas[i].GridPositionLeft = (this.AntGridPosDisplayGrid.Children[(4 * i) + 2] as TextBox).Text.Length > 0 ? Convert.ToInt32((this.AntGridPosDisplayGrid.Children[(4 * i) + 2] as TextBox).Text) - 1 : double.NaN;
                            readerConfig.Antennas[i].GridPositionTop = (this.AntGridPosDisplayGrid.Children[(4 * i) + 3] as TextBox).Text.Length > 0 ? Convert.ToInt32((this.AntGridPosDisplayGrid.Children[(4 * i) + 3] as TextBox).Text) - 1 : double.NaN;
                            // As with the free position, the left value alone decides the flag
                            // because both grid boxes are checked to be filled together.
                            if (readerConfig.Antennas[i].GridPositionLeft.Equals(double.NaN)) {
                                readerConfig.Antennas[i].HasPositionOnGrid = false;
                            } else {
                                readerConfig.Antennas[i].HasPositionOnGrid = true;
                            }
                            // Only an explicitly ticked box counts; a null IsChecked is treated as
                            // not selected.
                            readerConfig.Antennas[i].IsSelected = ((this.SelAntDisplay.Items[i] as CheckBox).IsChecked == true);
                        }
                    }
                    MessageBox.Show("All changes have been applied successfully", "Changes applied", MessageBoxButton.OK);
                } else {
                    MessageBox.Show("One or more input fields contain erroneous values", "Verify input", MessageBoxButton.OK);
                }
            }
        }

        /// <summary>
        /// Trims every position box in place, sets each background to the error or normal brush,
        /// and returns true only when no field failed. Empty fields are valid on their own.
        /// </summary>
        private bool CheckInput() {
            bool hasError = false;
            // One row definition exists per antenna, so this walks each antenna's four boxes.
            for (int i = 0; i < this.AntPosDisplayGrid.RowDefinitions.Count; i++) {
                (this.AntPosDisplayGrid.Children[(4 * i) + 2] as TextBox).Text = (this.AntPosDisplayGrid.Children[(4 * i) + 2] as TextBox).Text.Trim();
                (this.AntPosDisplayGrid.Children[(4 * i) + 3] as TextBox).Text = (this.AntPosDisplayGrid.Children[(4 * i) + 3] as TextBox).Text.Trim();
                (this.AntGridPosDisplayGrid.Children[(4 * i) + 2] as TextBox).Text = (this.AntGridPosDisplayGrid.Children[(4 * i) + 2] as TextBox).Text.Trim();
                (this.AntGridPosDisplayGrid.Children[(4 * i) + 3] as TextBox).Text = (this.AntGridPosDisplayGrid.Children[(4 * i) + 3] as TextBox).Text.Trim();

                match = doubleRegex.Match((this.AntPosDisplayGrid.Children[(4 * i) + 2] as TextBox).Text);
                if ((this.AntPosDisplayGrid.Children[(4 * i) + 2] as TextBox).Text.Length > 0) {
                    // The || short-circuits, so the number is only parsed once the regex has
                    // matched. A value passes when it fits the comma format and does not exceed
                    // GridConfig.MAXANTPOSXY.
                    if (!match.Success || Convert.ToDouble(match.Value, commaDecimal) > GridConfig.MAXANTPOSXY) {
                        (this.AntPosDisplayGrid.Children[(4 * i) + 2] as TextBox).Background = errorInput;
                        hasError = true;
                    } else {
                        (this.AntPosDisplayGrid.Children[(4 * i) + 2] as TextBox).Background = stdInput;
                    }
                } else {
                    (this.AntPosDisplayGrid.Children[(4 * i) + 2] as TextBox).Background = stdInput;
                }
                match = doubleRegex.Match((this.AntPosDisplayGrid.Children[(4 * i) + 3] as TextBox).Text);
                if ((this.AntPosDisplayGrid.Children[(4 * i) + 3] as TextBox).Text.Length > 0) {
                    if (!match.Success || Convert.ToDouble(match.Value, commaDecimal) > GridConfig.MAXANTPOSXY) {
                        (this.AntPosDisplayGrid.Children[(4 * i) + 3] as TextBox).Background = errorInput;
                        hasError = true;
                    } else {
                        (this.AntPosDisplayGrid.Children[(4 * i) + 3] as TextBox).Background = stdInput;
                    }
                } else {
                    (this.AntPosDisplayGrid.Children[(4 * i) + 3] as TextBox).Background = stdInput;
                }
                // Exclusive or flags a half-filled pair. With left "5" and top empty, both boxes
                // turn pink even though "5" passed its own check.
                if ((this.AntPosDisplayGrid.Children[(4 * i) + 2] as TextBox).Text.Length == 0 ^ (this.AntPosDisplayGrid.Children[(4 * i) + 3] as TextBox).Text.Length == 0) {
                    (this.AntPosDisplayGrid.Children[(4 * i) + 2] as TextBox).Background = errorInput;
                    (this.AntPosDisplayGrid.Children[(4 * i) + 3] as TextBox).Background = errorInput;
                    hasError = true;
                }

                match = uIntRegex.Match((this.AntGridPosDisplayGrid.Children[(4 * i) + 2] as TextBox).Text);
                if ((this.AntGridPosDisplayGrid.Children[(4 * i) + 2] as TextBox).Text.Length > 0) {
                    // Grid entries must be whole numbers from 1 to GridConfig.MAXGRIDDIM. "0"
                    // fails the lower bound, and "-2" fails uIntRegex.
                    if (!match.Success || Convert.ToInt32(match.Value) > GridConfig.MAXGRIDDIM || Convert.ToInt32(match.Value) < 1) {
                        (this.AntGridPosDisplayGrid.Children[(4 * i) + 2] as TextBox).Background = errorInput;
                        hasError = true;
                    } else {
                        (this.AntGridPosDisplayGrid.Children[(4 * i) + 2] as TextBox).Background = stdInput;
                    }
                } else {
                    (this.AntGridPosDisplayGrid.Children[(4 * i) + 2] as TextBox).Background = stdInput;
                }
                match = uIntRegex.Match((this.AntGridPosDisplayGrid.Children[(4 * i) + 3] as TextBox).Text);
                if ((this.AntGridPosDisplayGrid.Children[(4 * i) + 3] as TextBox).Text.Length > 0) {
                    if (!match.Success || Convert.ToInt32(match.Value) > GridConfig.MAXGRIDDIM || Convert.ToInt32(match.Value) < 1) {
                        (this.AntGridPosDisplayGrid.Children[(4 * i) + 3] as TextBox).Background = errorInput;
                        hasError = true;
                    } else {
                        (this.AntGridPosDisplayGrid.Children[(4 * i) + 3] as TextBox).Background = stdInput;
                    }
                } else {
                    (this.AntGridPosDisplayGrid.Children[(4 * i) + 3] as TextBox).Background = stdInput;
                }
                // Same pairing rule for the grid cell: both boxes filled or both empty.
                if ((this.AntGridPosDisplayGrid.Children[(4 * i) + 2] as TextBox).Text.Length == 0 ^ (this.AntGridPosDisplayGrid.Children[(4 * i) + 3] as TextBox).Text.Length == 0) {
                    (this.AntGridPosDisplayGrid.Children[(4 * i) + 2] as TextBox).Background = errorInput;
                    (this.AntGridPosDisplayGrid.Children[(4 * i) + 3] as TextBox).Background = errorInput;
                    hasError = true;
                }

            }
            // Every field has been coloured by now, so all errors show at once rather than only
            // the first.
            return !hasError;
        }

        /// <summary>
        /// Clears any selection at once, so the combo box serves only as a drop-down holder for the
        /// antenna checkboxes and never keeps a chosen item.
        /// </summary>
        private void SelAntDisplay_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            if (this.SelAntDisplay.SelectedIndex != -1) {
                this.SelAntDisplay.SelectedIndex = -1;
            }
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e) {
            this.Close();
        }

        private void NewConfButton_Click(object sender, RoutedEventArgs e) {
            // The dialog receives the same Configuration, so any reader it adds goes into the list
            // shown here.
            AddReaderConfigWindow addReaderConfigWindow = new AddReaderConfigWindow(config);
            addReaderConfigWindow.ResizeMode = ResizeMode.NoResize;
            // ShowDialog is modal and blocks this handler until the add window closes.
            addReaderConfigWindow.ShowDialog();


        }

    }
}
