/*
 * Lets the user edit the reader types held by a Manager. The list is copied into a local
 * collection and edited there through add, modify, remove and reorder buttons. Apply clears the
 * manager's list, re-adds the local entries in displayed order and writes them to file; Cancel
 * closes without changing the manager. Button states and the inputs follow the selected row, where
 * -1 means no selection.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using ReaderManagement;

namespace TagToImage.Windows
{
    public partial class ReaderTypesConfigWindow : Window
    {
        /// <summary>
        /// Working copy exposed as ReaderTypeCollection; edits reach the manager only in
        /// OnApplyClick.
        /// </summary>
        private ObservableCollection<ReaderType> readerTypesCollection = new ObservableCollection<ReaderType>();
        private Manager myManager;

        public ReaderTypesConfigWindow(Manager myManager)
        {
            this.myManager = myManager;

            // The list is filled before InitializeComponent, so anything bound to it while the
            // window is built already sees the entries.
            foreach (ReaderType readerType in myManager.GetReaderTypes())
            {
                this.readerTypesCollection.Add(readerType);
            }
            this.InitializeComponent();
        }

        public ObservableCollection<ReaderType> ReaderTypeCollection
        {
            get { return this.readerTypesCollection; }
        }

        private void ReaderTypesDisplaySelectionChanged(object sender, RoutedEventArgs e)
        {
            this.RefreshButtons();
            this.RefreshDataInput();
        }

        /// <summary>
        /// Does nothing until the window has loaded. Example with three rows and row 2 selected:
        /// Top and Up are enabled, Down and Bottom are disabled, Modify and Remove are enabled, and
        /// Add is disabled because a row is selected.
        /// </summary>
        private void RefreshButtons()
        {
            if (this.IsLoaded)
            {
                this.MoveElementToTopButton.IsEnabled = ReaderTypesDisplay.SelectedIndex != -1 && ReaderTypesDisplay.SelectedIndex != 0;
                this.MoveElementUpButton.IsEnabled = ReaderTypesDisplay.SelectedIndex != -1 && ReaderTypesDisplay.SelectedIndex != 0;
                this.MoveElementDownButton.IsEnabled = ReaderTypesDisplay.SelectedIndex != -1 && ReaderTypesDisplay.SelectedIndex != ReaderTypesDisplay.Items.Count - 1;
                this.MoveElementToBottomButton.IsEnabled = ReaderTypesDisplay.SelectedIndex != -1 && ReaderTypesDisplay.SelectedIndex != ReaderTypesDisplay.Items.Count - 1;
                this.ModifyElement.IsEnabled = ReaderTypesDisplay.SelectedIndex != -1;
                this.RemoveElement.IsEnabled = ReaderTypesDisplay.SelectedIndex != -1;
                this.AddElement.IsEnabled = ReaderTypesDisplay.SelectedIndex == -1 && SearchStringInput.Text.Trim().Length != 0 && NameInput.Text.Trim().Length != 0;
            }
        }

        private void RefreshDataInput()
        {
            // The selected index is used directly as an index into ReaderTypeCollection, which
            // assumes the list shows the collection in the same order.
            if (ReaderTypesDisplay.SelectedIndex != -1)
            {
                //fill data inputs with selected element data
                ReaderType selReaderType = ReaderTypeCollection[ReaderTypesDisplay.SelectedIndex];
                NameInput.Text = selReaderType.Name;
                SearchStringInput.Text = selReaderType.SearchString;
                AllowSoundPlayCheckBox.IsChecked = selReaderType.AllowSoundPlay;
                AllowHfPowerSetCheckBox.IsChecked = selReaderType.AllowHfPowerSet;
            }
            else
            {
                //delete contents of data inputs
                NameInput.Text = "";
                SearchStringInput.Text = "";
                AllowSoundPlayCheckBox.IsChecked = false;
                AllowHfPowerSetCheckBox.IsChecked = false;
            }
        }

        private void ModifyElementClick(object sender, RoutedEventArgs e)
        {
            int indexToMod = ReaderTypesDisplay.SelectedIndex;

            //remove leading/trailing whitespace
            string inputName = NameInput.Text.Trim();
            string inputString = SearchStringInput.Text.Trim();

            if (indexToMod != -1 && inputName.Length > 0 && inputString.Length > 0)
            {
                NameInput.Text = inputName;
                SearchStringInput.Text = inputString;

                // A new ReaderType replaces the old one instead of editing it. It is built from
                // the trimmed inputs and the checkboxes before the selection changes.
                ReaderType newReaderType = new ReaderType(inputName, inputString, AllowSoundPlayCheckBox.IsChecked == true, AllowHfPowerSetCheckBox.IsChecked == true);

                //deselect first, then mark the element as selected again
                ReaderTypesDisplay.SelectedIndex = -1;
                this.readerTypesCollection[indexToMod] = newReaderType;
                ReaderTypesDisplay.SelectedIndex = indexToMod;
            }
        }

        private void RemoveElementClick(object sender, RoutedEventArgs e)
        {
            int indexToRemove = ReaderTypesDisplay.SelectedIndex;

            if (indexToRemove != -1)
            {
                ReaderTypesDisplay.SelectedIndex = -1;
                readerTypesCollection.RemoveAt(indexToRemove);
                // Selects the row that moved into the removed slot, or the previous row when the
                // last row was removed. Removing row 2 of 3 selects row 1; removing the only row
                // gives -1.
                ReaderTypesDisplay.SelectedIndex = indexToRemove < readerTypesCollection.Count ? indexToRemove : indexToRemove - 1;
            }
        }

        private void AddElementClick(object sender, RoutedEventArgs e)
        {
            if (NameInput.Text.Trim().Length != 0 && SearchStringInput.Text.Trim().Length != 0)
            {
                //Beginning and trailing whitespace is removed.
                NameInput.Text = NameInput.Text.Trim();
                SearchStringInput.Text = SearchStringInput.Text.Trim();

                // New entries are appended at the end, with no check for duplicate names or search
                // strings.
                readerTypesCollection.Add(new ReaderType(NameInput.Text, SearchStringInput.Text, AllowSoundPlayCheckBox.IsChecked == true, AllowHfPowerSetCheckBox.IsChecked == true));
            }
        }

        private void MoveElementToTopClick(object sender, RoutedEventArgs e)
        {
            MoveElement(ReaderTypesDisplay.SelectedIndex, 0);
        }

        private void MoveElementUpClick(object sender, RoutedEventArgs e)
        {
            MoveElement(ReaderTypesDisplay.SelectedIndex, ReaderTypesDisplay.SelectedIndex - 1);
        }

        private void MoveElementDownClick(object sender, RoutedEventArgs e)
        {
            MoveElement(ReaderTypesDisplay.SelectedIndex, ReaderTypesDisplay.SelectedIndex + 1);
        }

        private void MoveElementToBottomClick(object sender, RoutedEventArgs e)
        {
            MoveElement(ReaderTypesDisplay.SelectedIndex, readerTypesCollection.Count - 1);
        }

        /// <summary>
        /// Moves the item at fromIndex to toIndex. Out-of-range or equal indices do nothing, for
        /// example Up on row 0 asks for -1. Since toIndex is below Count before the removal, the
        /// Insert stays valid and at most appends.
        /// </summary>
        private void MoveElement(int fromIndex, int toIndex)
        {
            if (fromIndex < 0 || fromIndex >= readerTypesCollection.Count || toIndex < 0 || toIndex >= readerTypesCollection.Count || fromIndex == toIndex)
            {
                return;
            }
            ReaderTypesDisplay.SelectedIndex = -1;

            ReaderType item = readerTypesCollection[fromIndex];
            readerTypesCollection.RemoveAt(fromIndex);
            readerTypesCollection.Insert(toIndex, item);
            ReaderTypesDisplay.SelectedIndex = toIndex;
        }

        private void OnCancelClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// The window stays open, so the user can keep editing and apply again.
        /// </summary>
        private void OnApplyClick(object sender, RoutedEventArgs e)
        {
            myManager.ClearReaderTypesList();

            foreach (ReaderType readerType in this.ReaderTypeCollection)
            {
                myManager.AddReaderType(readerType);
            }
            myManager.WriteReaderTypesToFile();
        }

        /// <summary>
        /// With both inputs non-blank, Add is enabled when no row is selected and Modify is enabled
        /// otherwise. If either input is blank, both are disabled.
        /// </summary>
        private void InputTextChanged(object sender, TextChangedEventArgs e)
        {
            if (SearchStringInput.Text.Trim().Length != 0 && NameInput.Text.Trim().Length != 0)
            {
                if (ReaderTypesDisplay.SelectedIndex == -1)
                {
                    this.AddElement.IsEnabled = true;
                    return;
                }
                ModifyElement.IsEnabled = true;
                return;
            }
            AddElement.IsEnabled = false;
            ModifyElement.IsEnabled = false;
        }
    }
}
