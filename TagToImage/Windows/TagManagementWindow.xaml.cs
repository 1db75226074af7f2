/*
 * Window for managing the list of tag configurations held in the main window's Configuration. It
 * adds tags by UID after validation and a duplicate check, and removes the selected tag while
 * keeping a nearby item selected. It sets or clears per-tag and default images through file
 * dialogs, and saves or reloads the tag configurations, showing the boolean result in a message
 * box. A grey italic placeholder in the UID box is swapped in and out as focus changes. When
 * closed, it clears the main window's reference to it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ReaderManagement;
using Microsoft.Win32;
using System.Windows.Media;
using System.ComponentModel;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace TagToImage.Windows
{
    /// <summary>
    /// Interaction logic for TagManagementWindow.xaml
    /// </summary>
    public partial class TagManagementWindow : Window
    {
        private MainWindow mainWin;

        public TagManagementWindow(MainWindow mainWin)
        {
            InitializeComponent();
            this.mainWin = mainWin;
            // The list box shows the collection itself, so removing an entry from it updates the
            // list and its Items count.
            TagListBox.DataContext = this.mainWin.Config.TagConfigs;

            this.Closed += new EventHandler(TagManagementWindow_Closed);
        }

        void TagManagementWindow_Closed(object sender, EventArgs e)
        {
            mainWin.tagManagementWin = null;
        }

        private void AddNewTag_Click(object sender, RoutedEventArgs e)
        {
            // Upper-casing first means the validation and the exact duplicate comparison treat
            // "ab12cd34" and "AB12CD34" as the same UID.
            String s = NewUidTextBox.Text.ToUpperInvariant();
            if (RfidReader.IsValidUid(s))
            {
                foreach (TagConfig tc in mainWin.Config.TagConfigs) 
                {
                    if (tc.Uid == s)
                    {
                        MessageBox.Show("The specified UID is already in the list", "Error while adding new Tag", MessageBoxButton.OK, MessageBoxImage.Error);
                        return;
                    }
                }
                TagConfig t = new TagConfig(s, null, true);
                // The new config is linked in the main window first and only then inserted at its
                // sorted position.
                mainWin.LinkTagItem(t);
                mainWin.Config.AddTagConfigSorted(t);
            }
            else 
            {
                MessageBox.Show("Please verify the specified tag UID\nIt should only contain 0-9, A, B, C, D, E, F\nand have a length between 8 and 20", "Error while adding new Tag", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void AddUnknownTags_Click(object sender, RoutedEventArgs e)
        {
            mainWin.SaveAllTagConfigs();
        }

        private void RemoveSelectedTag_Click(object sender, RoutedEventArgs e)
        {
            if (TagListBox.SelectedItem != null)
            {
                // The selected config is reset before it leaves the collection. The selection is
                // then restored. Removing index 2 of 5 leaves 4 items and reselects index 2, the
                // following item. Removing index 4 of 5 fails the first test (4 < 4) and selects
                // 3. Removing the only item ends with SelectedIndex -1, meaning no selection.
                int oldIndex = TagListBox.SelectedIndex;
                (TagListBox.SelectedItem as TagConfig).Reset();
                mainWin.Config.TagConfigs.Remove(TagListBox.SelectedItem as TagConfig);
                if (oldIndex < TagListBox.Items.Count)
                {
                    TagListBox.SelectedIndex = oldIndex;
                }
                else if (oldIndex - 1< TagListBox.Items.Count)
                {
                    TagListBox.SelectedIndex = oldIndex - 1;
                }
            }
        }

        private void ChangeTagImage_Click(object sender, RoutedEventArgs e)
        {
            if (TagListBox.SelectedItem != null)
            {
                // The dialog's Tag carries the selected TagConfig, so the FileOk handler knows
                // which config to update.
                OpenFileDialog op = new OpenFileDialog();
                op.Title = "Select image";
                Assembly myAssembly = System.Reflection.Assembly.GetEntryAssembly();
                String folder = System.IO.Path.GetDirectoryName(myAssembly.Location);
                op.Tag = TagListBox.SelectedItem as TagConfig;
                // Browsing starts in the folder that holds the application's executable.
                op.InitialDirectory = folder;
                op.Filter = "All images|*.jpg;*.gif;*.bmp;*.png|JPEG images|*.jpg;*.jpeg|GIF images|*.gif|PNG images|*.png|Bitmaps|*.bmp";

                // FileOk fires only when the user confirms a file, so cancelling leaves the image
                // unchanged. The ShowDialog result is not used.
                op.FileOk += new System.ComponentModel.CancelEventHandler(openImageDialogFileOK);
                op.ShowDialog();
            }
        }

        void openImageDialogFileOK(Object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Reads back the config stored on the dialog and assigns it the chosen file path.
            TagConfig t = (sender as OpenFileDialog).Tag as TagConfig;
            t.ImageUri = (sender as OpenFileDialog).FileName;
        }

        private void RemoveTagImage_Click(object sender, RoutedEventArgs e)
        {
            // Clears only the selected tag's own image; does nothing when nothing is selected.
            if (TagListBox.SelectedItem != null)
            {
                (TagListBox.SelectedItem as TagConfig).ImageUri = "";
            }
        }

        /// <summary>
        /// Same dialog setup as for a single tag, but the chosen file becomes the
        /// configuration-wide default image.
        /// </summary>
        private void ChangeDefaultTagImage_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog op = new OpenFileDialog();
            op.Title = "Select image";
            Assembly myAssembly = System.Reflection.Assembly.GetEntryAssembly();
            String folder = System.IO.Path.GetDirectoryName(myAssembly.Location);
            op.InitialDirectory = folder;
            op.Filter = "All images|*.jpg;*.gif;*.bmp;*.png|JPEG images|*.jpg;*.jpeg|GIF images|*.gif|PNG images|*.png|Bitmaps|*.bmp";

            op.FileOk += new System.ComponentModel.CancelEventHandler(openDefaultTagImageDialogFileOK);
            op.ShowDialog();
        }

        void openDefaultTagImageDialogFileOK(Object sender, System.ComponentModel.CancelEventArgs e)
        {
            mainWin.Config.DefaultImageUri = (sender as OpenFileDialog).FileName;
        }

        private void RemoveDefaultTagImage_Click(object sender, RoutedEventArgs e)
        {
            mainWin.Config.DefaultImageUri = "";
        }

        private void WriteTagConfigsToFile_Click(object sender, RoutedEventArgs e)
        {
            // WriteTagConfigs reports success as a bool, which picks the message shown.
            if (mainWin.Config.WriteTagConfigs()) MessageBox.Show("Tag configurations successfully saved to disc", "Save tag configurations", MessageBoxButton.OK, MessageBoxImage.Information);
            else MessageBox.Show("An error occured while saving the tag configurations", "Save tag configurations", MessageBoxButton.OK, MessageBoxImage.Error);
        }

        private void ReloadTagConfigsFromFile_Click(object sender, RoutedEventArgs e)
        {
            // ReadTagConfigs also returns a bool, which selects the success or error message.
            if (mainWin.Config.ReadTagConfigs()) MessageBox.Show("Tag configurations successfully loaded from disc", "Load tag configurations", MessageBoxButton.OK, MessageBoxImage.Information);
            else MessageBox.Show("An error occured while loading the tag configurations", "Load tag configurations", MessageBoxButton.OK, MessageBoxImage.Error);
        }

        private void NewUidTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            // Only the exact placeholder text is cleared, so anything the user typed is kept when
            // focus returns.
            if (NewUidTextBox.Text == "Enter new UID")
            {
                NewUidTextBox.Text = "";
                NewUidTextBox.FontStyle = FontStyles.Normal;
                NewUidTextBox.Foreground = Brushes.Black;
            }
        }

        private void NewUidTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // An empty box gets the placeholder back, shown in grey italics.
            if (NewUidTextBox.Text == "")
            {
                NewUidTextBox.Text = "Enter new UID";
                NewUidTextBox.FontStyle = FontStyles.Italic;
                NewUidTextBox.Foreground = Brushes.Gray;
            }
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
