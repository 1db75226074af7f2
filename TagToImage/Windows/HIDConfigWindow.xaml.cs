/*
 * Edits a list of up to 16 command/argument pairs and reads or writes them in a block of 32 reader
 * configuration registers from 128 to 159; pair p uses register 128+2p for its command and
 * 128+2p+1 for its argument. With a ReaderItem, reads and writes are requested asynchronously, and
 * completion is detected by counting the success and failure events. With a HidReaderItem,
 * GetConfigRegister and SetConfigRegister are called synchronously. Command numbers 0 to 4 are
 * stored as register values 16, 32, 48, 64 and 80, and a list shorter than 16 is closed with a
 * 0xF0 marker pair. The busy flag stops a second read or write from starting until the current one
 * finishes.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using ReaderManagement;

namespace TagToImage.Windows
{
    /// <summary>
    /// Interaction logic for HIDConfigWindow.xaml
    /// </summary>
    public partial class HIDConfigWindow : Window
    {
        
        /// <summary>
        /// The editable list bound to CommandList; both the Add button handler and UpdateButtons
        /// cap its count at 16.
        /// </summary>
        private ObservableCollection<HIDConfigPair> commands = new ObservableCollection<HIDConfigPair>();

        /// <summary>
        /// Staging area for a register read. Pairs are filled slot by slot, then CopyTempToList
        /// moves the leading set ones into commands. Its length, 16, is also the list limit.
        /// </summary>
        private HIDConfigPair[] tempConfigs = new HIDConfigPair[16];

        private HidReaderItem hidReaderItem;

        /// <summary>
        /// Counts read completions, successful or failed; the read is finished when this reaches
        /// 32, one per requested register.
        /// </summary>
        private int readResponseCount;

        /// <summary>
        /// Set by the Read and Write buttons and cleared when the operation completes; while it is
        /// set, both buttons return at once.
        /// </summary>
        private bool busy;

        /// <summary>
        /// Counts the outstanding asynchronous writes down from the number expected; the status is
        /// shown when it reaches zero.
        /// </summary>
        private int waitForWriteCount;

        private ReaderItem readerItem;
        
        public HIDConfigWindow(ReaderItem readerItem)
        {
            InitializeComponent();

            this.readerItem = readerItem;
            hidReaderItem = null;

            // These handlers are removed again in the Closed handler, so the reader stops calling
            // into this window once it is closed.
            readerItem.Reader.readConfigRegisterSuccessful += Reader_readConfigRegisterSuccessful;
            readerItem.Reader.readConfigRegisterFailed += Reader_readConfigRegisterFailed;
            readerItem.Reader.writeConfigRegisterFailed += Reader_writeConfigRegisterFailed;
            readerItem.Reader.writeConfigRegisterSuccessful += Reader_writeConfigRegisterSuccessful;

            CommandList.DataContext = commands;

            Loaded += HIDConfigWindow_Loaded;
            Closed += HIDConfigWindow_Closed;
        }

        private void HIDConfigWindow_Loaded(object sender, RoutedEventArgs e)
        {
            UpdateButtons();
        }

        /// <summary>
        /// Used with a HidReaderItem, whose register calls return synchronously, so no reader
        /// events are subscribed and no Closed cleanup is hooked here.
        /// </summary>
        public HIDConfigWindow(HidReaderItem hidReaderItem)
        {
            InitializeComponent();

            readerItem = null;
            this.hidReaderItem = hidReaderItem;

            CommandList.DataContext = commands;
        }

        private void HIDConfigWindow_Closed(object sender, EventArgs e)
        {
            readerItem.Reader.readConfigRegisterSuccessful -= Reader_readConfigRegisterSuccessful;
            readerItem.Reader.readConfigRegisterFailed -= Reader_readConfigRegisterFailed;
            readerItem.Reader.writeConfigRegisterFailed -= Reader_writeConfigRegisterFailed;
            readerItem.Reader.writeConfigRegisterSuccessful -= Reader_writeConfigRegisterSuccessful;
        }

        private void ReadHIDConfigRegister()
        {
            // Reads pairs in order until a command register holds a value other than 16, 32, 48,
            // 64 or 80, such as the 0xF0 end marker. That pair is left with IsSet false, so
            // CopyTempToList stops there.
            for (int p = 0; p < tempConfigs.Length; p++) {
                tempConfigs[p] = new HIDConfigPair();

                // Read command
                byte content = hidReaderItem.Reader.GetConfigRegister((byte)(128 + p * 2));

                // Command n is stored as (n+1)<<4, so register value 48 means command 2.
                if (content == 16) {
                    tempConfigs[p].Command = 0;
                }
                else if (content == 32) {
                    tempConfigs[p].Command = 1;
                }
                else if (content == 48) {
                    tempConfigs[p].Command = 2;
                }
                else if (content == 64) {
                    tempConfigs[p].Command = 3;
                }
                else if (content == 80) {
                    tempConfigs[p].Command = 4;
                }
                else {
                    busy = false;
                    StatusLabel.Content = "Read OK";
                    CopyTempToList();
                    return;
                }

                // Read argument
                tempConfigs[p].Argument = hidReaderItem.Reader.GetConfigRegister((byte)(128 + p * 2 + 1));
            }

            busy = false;
            StatusLabel.Content = "Read OK";
            CopyTempToList();
        }

        /// <summary>
        /// writeFailed is set when any SetConfigRegister call returns false.
        /// </summary>
        private void WriteHIDConfigRegister()
        {
            // Every pair and the end marker are still attempted after a failure; the flag only
            // decides the final status text.
            bool writeFailed = false;
            byte content = 0;

            // Copy and write the commands
            for (int p = 0; p < commands.Count; p++) {
                // Write the command data
                if (commands[p].Command == 0) {
                    content = 16;
                }
                else if (commands[p].Command == 1) {
                    content = 32;
                }
                else if (commands[p].Command == 2) {
                    content = 48;
                }
                else if (commands[p].Command == 3) {
                    content = 64;
                }
                else if (commands[p].Command == 4) {
                    content = 80;
                }

                // Write command
                if (!hidReaderItem.Reader.SetConfigRegister((byte)(128 + p * 2), content)) {
                    writeFailed = true;
                }

                // Write argument
                if (!hidReaderItem.Reader.SetConfigRegister((byte)(128 + p * 2 + 1), commands[p].Argument)) {
                    writeFailed = true;
                }
            }

            // Add the end command - if it is the max listed commands, then there is no need
            if (commands.Count != 16) {
                // Write fourbit 15 (F)
                if (!hidReaderItem.Reader.SetConfigRegister((byte)(128 + commands.Count * 2), 15 << 4)) {
                    writeFailed = true;
                }

                // Write second match argument for HID device - must be null
                if (!hidReaderItem.Reader.SetConfigRegister((byte)(128 + commands.Count * 2 + 1), 0)) {
                    writeFailed = true;
                }
            }

            if (!writeFailed) {
                StatusLabel.Content = "Write OK";
            }
            else {
                StatusLabel.Content = "Write ERROR";
            }

            // Synchronous writes have all returned by this point, so the operation ends here.
            busy = false;
        }

        private void AddCommandButton_Click(object sender, RoutedEventArgs e)
        {
            // Same limit of 16 as the register block; UpdateButtons also disables the Add button
            // at that count.
            if (commands.Count < 16) {
                commands.Add(new HIDConfigPair());
            }

            UpdateButtons();
        }

        private void ClearListButton_Click(object sender, RoutedEventArgs e)
        {
            // Clears only the edited list; registers on the reader change only through Write.
            commands.Clear();

            StatusLabel.Content = "";

            UpdateButtons();
        }

        private void WriteCommandsButton_Click(object sender, RoutedEventArgs e)
        {
            if (busy == false)
                busy = true;
            else
                return;

            StatusLabel.Content = "Writing";

            // readerItem is non-null only when the ReaderItem constructor was used, so this test
            // picks the asynchronous path.
            if (readerItem != null) {
                WriteNewHidConfig();
            }
            else {
                WriteHIDConfigRegister();
            }
        }

        private void ReadBlockCommandButton_Click(object sender, RoutedEventArgs e)
        {
            if (busy == false)
                busy = true;
            else
                return;

            StatusLabel.Content = "Reading";

            if (readerItem != null) {
                // The counter and staging slots are reset before the request, so this read's
                // responses fill fresh pairs. Any slot whose command register is not recognized
                // stays unset.
                readResponseCount = 0;
                for (int p = 0; p < tempConfigs.Length; p++) {
                    tempConfigs[p] = new HIDConfigPair();
                }
                // Requests all 32 registers of the block in one call; the handlers below count one
                // event per register.
                readerItem.Reader.ReadConfigRegister(new byte[] { 128, 129, 130, 131, 132, 133, 134, 135, 136, 137, 138, 139, 140, 141, 142, 
                    143, 144, 145, 146, 147, 148, 149, 150, 151, 152, 153, 154, 155, 156, 157, 158, 159 });
            }
            else { // HID Reader mode
                ReadHIDConfigRegister();
            }
        }

        private void RemoveCommandButton_Click(object sender, RoutedEventArgs e)
        {
            if (CommandList.SelectedItem != null) {
                // Remembered so the selection stays at the same position after removal. Example:
                // removing index 2 of three items leaves two, so 2 is not below 2 and index 1 is
                // selected instead.
                int tempIndex = CommandList.SelectedIndex;

                commands.Remove(CommandList.SelectedItem as HIDConfigPair);

                // Select the index if the selected item is not the last one in the list
                if (tempIndex < CommandList.Items.Count) {
                    CommandList.SelectedIndex = tempIndex;
                }
                else if (tempIndex - 1 >= 0 && tempIndex - 1 < CommandList.Items.Count) {
                    CommandList.SelectedIndex = tempIndex - 1;
                }

                UpdateButtons();
            }
        }

        /// <summary>
        /// Even registers hold commands and odd ones hold arguments. Both map to a pair index by
        /// halving the offset: register 132 gives (132-128)/2 = 2, and register 133 gives
        /// (133-129)/2 = 2. A command value outside 16 to 80 sets nothing, which leaves that pair
        /// unset.
        /// </summary>
        private void Reader_readConfigRegisterSuccessful(object sender, ReadRegisterEventArgs e)
        {
            // Check if it is a command or argument
            if ((e.Register & 0x01) == 0) {
                // It is a command
                if (e.Content == 16) {
                    tempConfigs[(e.Register - 128) / 2].Command = 0;
                }
                else if (e.Content == 32) {
                    tempConfigs[(e.Register - 128) / 2].Command = 1;
                }
                else if (e.Content == 48) {
                    tempConfigs[(e.Register - 128) / 2].Command = 2;
                }
                else if (e.Content == 64) {
                    tempConfigs[(e.Register - 128) / 2].Command = 3;
                }
                else if (e.Content == 80) {
                    tempConfigs[(e.Register - 128) / 2].Command = 4;
                }
            }
            else {
                // It is an argument
                tempConfigs[(e.Register - 129) / 2].Argument = e.Content;
            }

            // Register that a response has been received
            readResponseCount++;

            // Check if all responses have been received
            if (readResponseCount == tempConfigs.Length * 2) {
                // Completion relies on 32 events per read, successes and failures combined,
                // matching the 32 registers requested.
                CopyTempToList();

                StatusLabel.Content = "Read OK";
                busy = false;
            }
        }

        private void Reader_readConfigRegisterFailed(object sender, EventArgs e)
        {
            // A failed register still counts toward the 32, so the read still completes; a failed
            // command register leaves its pair unset.
            readResponseCount++;

            if (readResponseCount == tempConfigs.Length * 2) {
                CopyTempToList();

                StatusLabel.Content = "Read ERROR";
                busy = false;
            }
        }

        /// <summary>
        /// Copies the leading pairs up to the first one with IsSet false, so pairs after a gap are
        /// dropped: if slot 3 is unset, only slots 0 to 2 appear. The pair objects themselves go
        /// into the list; the next read replaces the slots with new objects.
        /// </summary>
        private void CopyTempToList()
        {
            commands.Clear();

            for (int p = 0; p < tempConfigs.Length; p++) {
                if (!tempConfigs[p].IsSet) {
                    break;
                }
                else {
                    commands.Add(tempConfigs[p]);
                }
            }
        }

        private void Reader_writeConfigRegisterSuccessful(object sender, EventArgs e)
        {
            // Shares the countdown with the failure handler; whichever event brings it to zero
            // sets the status.
            waitForWriteCount--;

            if (waitForWriteCount == 0) {
                StatusLabel.Content = "Write OK";
                busy = false;
            }
        }

        private void Reader_writeConfigRegisterFailed(object sender, EventArgs e)
        {
            waitForWriteCount--;

            if (waitForWriteCount == 0) {
                StatusLabel.Content = "Write ERROR";
                busy = false;
            }
        }

        /// <summary>
        /// Queues one asynchronous write per register and sets waitForWriteCount to the number of
        /// writes expected, which the write handlers count down. Example: 3 commands give 3*2+2 = 8
        /// writes, registers 128 to 133 for the pairs and 134 and 135 for the end marker; 16
        /// commands fill 128 to 159 with 32 writes and no marker.
        /// </summary>
        private void WriteNewHidConfig()
        {
            if (commands.Count == 0) {
                // An empty list is written as a zero command and a zero argument at registers 128
                // and 129, so two completions are awaited.
                waitForWriteCount = 2;
                readerItem.Reader.WriteConfigRegister(128, 0);
                readerItem.Reader.WriteConfigRegister(129, 0);
            }
            else {
                // Add two for the End match command
                if (commands.Count == 16)
                    waitForWriteCount = 32;
                else
                    waitForWriteCount = commands.Count * 2 + 2;

                // Copy and write the commands
                for (int p = 0; p < commands.Count; p++) {
                    // Write the command data
                    if (commands[p].Command == 0) {
                        // Same encoding as on read: command n is written as (n+1)<<4, so command 0
                        // becomes 16.
                        readerItem.Reader.WriteConfigRegister((byte)(128 + p * 2), 16);
                    }
                    else if (commands[p].Command == 1) {
                        readerItem.Reader.WriteConfigRegister((byte)(128 + p * 2), 32);
                    }
                    else if (commands[p].Command == 2) {
                        readerItem.Reader.WriteConfigRegister((byte)(128 + p * 2), 48);
                    }
                    else if (commands[p].Command == 3) {
                        readerItem.Reader.WriteConfigRegister((byte)(128 + p * 2), 64);
                    }
                    else if (commands[p].Command == 4) {
                        readerItem.Reader.WriteConfigRegister((byte)(128 + p * 2), 80);
                    }

                    // Write argument
                    readerItem.Reader.WriteConfigRegister((byte)(128 + p * 2 + 1), commands[p].Argument);
                }

                // Add the end command - if it is the max listed commands, then there is no need
                if (commands.Count != 16) {
                    // Write fourbit 15 (F)
                    readerItem.Reader.WriteConfigRegister((byte)(128 + commands.Count * 2), 15 << 4);

                    // Write second match argument for HID device - must be null
                    readerItem.Reader.WriteConfigRegister((byte)(128 + commands.Count * 2 + 1), 0);
                }
            }
        }

        private void MoveUpCommandButton_Click(object sender, RoutedEventArgs e)
        {
            // An index of -1 means nothing is selected, and index 0 has nothing above it.
            if (CommandList.SelectedIndex <= 0)
                return;

            commands.Move(CommandList.SelectedIndex, CommandList.SelectedIndex - 1);
        }

        private void MoveDownCommandButton_Click(object sender, RoutedEventArgs e)
        {
            // Guards against both no selection (-1) and the last item, which has nothing below it.
            if (CommandList.SelectedIndex < 0 || CommandList.SelectedIndex >= commands.Count - 1)
                return;

            commands.Move(CommandList.SelectedIndex, CommandList.SelectedIndex + 1);
        }

        private void CommandList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateButtons();
        }

        /// <summary>
        /// Enables Move Up, Move Down and Remove from the current selection, and Add from the list
        /// size. With the last of several items selected, for example, Move Down is disabled and
        /// Move Up is enabled.
        /// </summary>
        private void UpdateButtons()
        {
            if (CommandList.SelectedItem != null) {
                                     
                MoveDownCommandButton.IsEnabled = true;
                MoveUpCommandButton.IsEnabled = true;
                RemoveCommandButton.IsEnabled = true;

                if (CommandList.SelectedIndex == 0) {
                    MoveUpCommandButton.IsEnabled = false;
                }

                if (CommandList.SelectedIndex == CommandList.Items.Count - 1) {
                    MoveDownCommandButton.IsEnabled = false;
                }

                if (commands.Count == tempConfigs.Length)
                    AddCommandButton.IsEnabled = false;
                else
                    AddCommandButton.IsEnabled = true;
            }
            else {
                MoveDownCommandButton.IsEnabled = false;
                MoveUpCommandButton.IsEnabled = false;
                RemoveCommandButton.IsEnabled = false;
                
                if (commands.Count == tempConfigs.Length)
                    AddCommandButton.IsEnabled = false;
                else
                    AddCommandButton.IsEnabled = true;
            }
        }

        /// <summary>
        /// Handles a separator combo box whose Tag is the pair it edits. A choice writes that
        /// character's code into the pair's Argument, then resets the selection to -1 so the same
        /// choice can be picked again. Setting SelectedIndex raises this handler again with -1,
        /// which falls into the empty case.
        /// </summary>
        private void SeparatorSel_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (sender == null || !(sender is ComboBox) || (sender as ComboBox).Tag == null || !((sender as ComboBox).Tag is HIDConfigPair)) {
                return;
            }

            switch ((sender as ComboBox).SelectedIndex) {
                default:
                    (sender as ComboBox).SelectedIndex = -1;
                    break;
                case 0: // Enter
                    ((sender as ComboBox).Tag as HIDConfigPair).Argument = 13; // ASCII 13 - Enter
                    (sender as ComboBox).SelectedIndex = -1;
                    break;
                case 1: // Space
                    ((sender as ComboBox).Tag as HIDConfigPair).Argument = 32; // ASCII 32 - Space
                    (sender as ComboBox).SelectedIndex = -1;
                    break;
                case 2: // Tab
                    ((sender as ComboBox).Tag as HIDConfigPair).Argument = 9; // ASCII 9 - Tab
                    (sender as ComboBox).SelectedIndex = -1;
                    break;
                case 3: // Comma
                    ((sender as ComboBox).Tag as HIDConfigPair).Argument = 44; // ASCII 44 - Comma
                    (sender as ComboBox).SelectedIndex = -1;
                    break;
                case 4: // Semi-Colon
                    ((sender as ComboBox).Tag as HIDConfigPair).Argument = 59; // ASCII 59 - Semi-Colon
                    (sender as ComboBox).SelectedIndex = -1;
                    break;
                case 5: // Dash
                    ((sender as ComboBox).Tag as HIDConfigPair).Argument = 45; // ASCII 45 - Dash
                    (sender as ComboBox).SelectedIndex = -1;
                    break;
                case -1:
                    break;
            }
        }
    }
}
