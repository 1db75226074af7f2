/*
 * Handles the main window's menu, context-menu and view-mode events and builds the tag memory
 * grid. Most reader commands first check ReaderSelected and then forward to SelectedReader.Reader,
 * and most window commands open a dialog that gets Config, the selected reader or this window.
 * CreateMemGrid rebuilds MemGrid from one of three sources: the selected tray tag, the tag
 * selected in a list view, or the selected reader's TagMemory. UpdateMemGrid only reformats the
 * labels that already exist. The view Checked/Unchecked pairs pass the selected tag's Uid between
 * views through LastSelectedUid, and the three thumbnail sliders share size fields that are kept
 * in step while global resizing is on.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Media;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using Microsoft.Win32;
using ReaderManagement;
using TagToImage.Properties;
using ComboBox = System.Windows.Controls.ComboBox;
using MessageBox = System.Windows.MessageBox;

namespace TagToImage
{
    /// <summary>
    /// Interaktionslogik für MainWindow.xaml
    /// </summary>
    public partial class MainWindow : System.Windows.Window, INotifyPropertyChanged
    {
        #region MenuStrip actions

		#region File

		#region Background Image

		private void RemoveDisplayBackgroundImage_Click(object sender, RoutedEventArgs e){
			this.Config.DisplayBackgroundImage = "";
		}

		#endregion

		private void MenuAddTestReader_Click(object sender, RoutedEventArgs e) {
			this.manager.AddTestReader("Test reader", false, false, 96, 500, false);
		}

		/// <summary>
		/// Fills MemGrid from one of three sources. With MemGridTag checked and a tray tag
		/// selected, it reuses or rebuilds text boxes bound to that tag's MemCollection. With
		/// MemGridTag checked and no tray tag, it shows read-only labels for the tag selected in a
		/// list view. With MemGridTag not checked, it builds text boxes bound to the selected
		/// reader's TagMemory. Column 0 is an empty auto-width column, so cell (x, y) sits in grid
		/// column y + 1.
		/// </summary>
		private void CreateMemGrid() {
			// Detaching the old text boxes first means that cells kept for reuse, or cells about
			// to be dropped, no longer point at the previous tag's memory items.
			for(int x = 0; x < this.MemGrid.Children.Count; x++){
				if(this.MemGrid.Children[x] is TextBox){
					((TextBox)this.MemGrid.Children[x]).DataContext = null;
				}
			}

			if(this.MemGridTag.IsChecked == true){                
				if(this.TrayDisplay.SelectedItem != null && ((TrayItem)this.TrayDisplay.SelectedItem).Tag != null){
					TagItem ti = ((TrayItem)this.TrayDisplay.SelectedItem).Tag;
					if(ti.MemCollection != null){
						// Rebuilds only when the shape differs, and the spare column 0 explains
						// the "- 1". An 8x4 memory needs 8 rows and 5 columns; if the grid already
						// has that shape, its 32 text boxes are kept and only rebound below.
						if(ti.MemCollection.GetLength(0) != this.MemGrid.RowDefinitions.Count || ti.MemCollection.GetLength(1) != this.MemGrid.ColumnDefinitions.Count - 1){
							this.MemGrid.Children.Clear();
							this.MemGrid.RowDefinitions.Clear();
							this.MemGrid.ColumnDefinitions.Clear();

							for(int x = 0; x < ti.MemCollection.GetLength(0); x++){
								RowDefinition gridRow = new RowDefinition();
								gridRow.Height = new GridLength(1, GridUnitType.Auto);
								this.MemGrid.RowDefinitions.Add(gridRow);
							}
							ColumnDefinition colIdx = new ColumnDefinition();
							colIdx.Width = new GridLength(1, GridUnitType.Auto);
							this.MemGrid.ColumnDefinitions.Add(colIdx);
							for(int x = 0; x < ti.MemCollection.GetLength(1); x++){
								ColumnDefinition gridCol = new ColumnDefinition();
								gridCol.Width = new GridLength(1, GridUnitType.Star);
								this.MemGrid.ColumnDefinitions.Add(gridCol);
							}
							for(int x = 0; x < ti.MemCollection.GetLength(0); x++){
								for(int y = 0; y < ti.MemCollection.GetLength(1); y++){
									TextBox t = new TextBox();
									Grid.SetRow(t, x);
									Grid.SetColumn(t, y + 1);
									this.MemGrid.Children.Add(t);
								}
							}
						}
						// Looks cells up by the index x * columns + y, which relies on the text
						// boxes having been added row by row with no other children. With 4
						// columns, cell (2, 3) is child 11.
						for(int x = 0; x < ti.MemCollection.GetLength(0); x++){
							for(int y = 0; y < ti.MemCollection.GetLength(1); y++){
								((TextBox)this.MemGrid.Children[x * ti.MemCollection.GetLength(1) + y]).DataContext = ti.MemCollection[x, y];
							}
						}

					}
					else{
						this.MemGrid.Children.Clear();
						this.MemGrid.RowDefinitions.Clear();
						this.MemGrid.ColumnDefinitions.Clear();
					}
				}
				else{
					// Without a tray tag, the grid is cleared and rebuilt from the tag selected in
					// a list view. DefaultDisplay is checked first, then DetailDisplay, then
					// FreeViewDisplay.
					this.MemGrid.Children.Clear();
					this.MemGrid.RowDefinitions.Clear();
					this.MemGrid.ColumnDefinitions.Clear();
					TagItem ti = null;
					if(DefaultDisplay.SelectedItem != null){
						ti = (TagItem)DefaultDisplay.SelectedItem;
					}
					else if(DetailDisplay.SelectedItem != null){
						ti = (TagItem)DetailDisplay.SelectedItem;
					}
					else if(FreeViewDisplay.SelectedItem != null){
						// Uses "as" here because FreeViewDisplay's selection may not be a TagItem;
						// a non-tag selection leaves ti null.
						ti = FreeViewDisplay.SelectedItem as TagItem;
					}
					// The grid was already cleared above, so with no selection it stays empty.
					if(ti == null) return;
					if(ti.MemCollection != null){
						for(int x = 0; x < ti.MemCollection.GetLength(0); x++){
							RowDefinition gridRow = new RowDefinition();
							gridRow.Height = new GridLength(1, GridUnitType.Auto);
							this.MemGrid.RowDefinitions.Add(gridRow);
						}
						ColumnDefinition colIdx = new ColumnDefinition();
						colIdx.Width = new GridLength(1, GridUnitType.Auto);
						this.MemGrid.ColumnDefinitions.Add(colIdx);
						for(int x = 0; x < ti.MemCollection.GetLength(1); x++){
							ColumnDefinition gridCol = new ColumnDefinition();
							gridCol.Width = new GridLength(1, GridUnitType.Star);
							this.MemGrid.ColumnDefinitions.Add(gridCol);
						}
						// Uses labels, not text boxes, so this memory is read-only. Each label
						// keeps its TagMemoryItem in Tag, so UpdateMemGrid can change the format
						// without rebuilding the grid.
						for(int x = 0; x < ti.MemCollection.GetLength(0); x++){
							for(int y = 0; y < ti.MemCollection.GetLength(1); y++){
								Label t = new Label();
								t.Tag = ti.MemCollection[x, y];
								if(this.AsciiView.IsChecked == true){
									// In ASCII view, bytes below 32 (control codes) show as
									// character 0 and other bytes as their character. For example,
									// 65 shows "A" and 10 shows character 0.
									if(ti.MemCollection[x, y].Element < 32){
										t.Content = Convert.ToChar(0).ToString();
									}
									else{
										t.Content = Convert.ToChar(ti.MemCollection[x, y].Element).ToString();
									}
								}
								else if(this.HexView.IsChecked == true){
									if(ti.MemCollection[x, y].Element == 0){
										t.Content = "0x00";
									}
									else{
										// Hex view writes two uppercase digits after a 0x prefix.
										// For example, 10 gives "0x0A" and 255 gives "0xFF".
										t.Content = "0x" + string.Format("{0:x2}", ti.MemCollection[x, y].Element).ToUpper();
									}
								}
								else{
									// When neither ASCII nor hex is checked, the raw Element value
									// is the content and is shown as a decimal number.
									t.Content = ti.MemCollection[x, y].Element;
								}
								Grid.SetRow(t, x);
								Grid.SetColumn(t, y + 1);
								this.MemGrid.Children.Add(t);
							}
						}
						return;
					}
				}
			}
			else{
				// Reader branch: the grid is rebuilt on every call, and each text box's
				// DataContext is the reader's TagMemoryItem, so edits reach TagMemory and
				// MenuWriteTagMemory_Click then sends them.
				this.MemGrid.Children.Clear();
				this.MemGrid.RowDefinitions.Clear();
				this.MemGrid.ColumnDefinitions.Clear();
				if(this.ReaderSelected && this.SelectedReader.TagMemory != null){
					for(int x = 0; x < this.SelectedReader.TagMemory.GetLength(0); x++){
						RowDefinition gridRow = new RowDefinition();
						gridRow.Height = new GridLength(1, GridUnitType.Auto);
						this.MemGrid.RowDefinitions.Add(gridRow);
					}
					ColumnDefinition colIdx = new ColumnDefinition();
					colIdx.Width = new GridLength(1, GridUnitType.Auto);
					this.MemGrid.ColumnDefinitions.Add(colIdx);
					for(int x = 0; x < this.SelectedReader.TagMemory.GetLength(1); x++){
						ColumnDefinition gridCol = new ColumnDefinition();
						gridCol.Width = new GridLength(1, GridUnitType.Star);
						this.MemGrid.ColumnDefinitions.Add(gridCol);
					}
					for(int x = 0; x < this.SelectedReader.TagMemory.GetLength(0); x++){
						for(int y = 0; y < this.SelectedReader.TagMemory.GetLength(1); y++){
							TextBox t = new TextBox();
							t.DataContext = this.SelectedReader.TagMemory[x, y];
							Grid.SetRow(t, x);
							Grid.SetColumn(t, y + 1);
							this.MemGrid.Children.Add(t);
						}
					}
				}
			}
		}

		/// <summary>
		/// Reformats existing labels in place for the current view type, using the TagMemoryItem
		/// stored in each label's Tag. Only the list-selection branch of CreateMemGrid creates
		/// labels, so text boxes are skipped. The early return fires only on an explicit false, so
		/// a null IsChecked still runs the loop.
		/// </summary>
		private void UpdateMemGrid() {
			if(this.MemGridTag.IsChecked == false){ return; }
			for(int x = 0; x < this.MemGrid.Children.Count; x++){
				if(this.MemGrid.Children[x] is Label){
					if(this.AsciiView.IsChecked == true){
						if(((TagMemoryItem)((Label)this.MemGrid.Children[x]).Tag).Element < 32){
							((Label)this.MemGrid.Children[x]).Content = Convert.ToChar(0).ToString();
						}
						else{
							((Label)this.MemGrid.Children[x]).Content = Convert.ToChar(((TagMemoryItem)((Label)this.MemGrid.Children[x]).Tag).Element).ToString();
						}
					}
					else if(this.HexView.IsChecked == true){
						if(((TagMemoryItem)((Label)this.MemGrid.Children[x]).Tag).Element == 0){
							((Label)this.MemGrid.Children[x]).Content = "0x00";
						}
						else{
							((Label)this.MemGrid.Children[x]).Content = "0x" + string.Format("{0:x2}", ((TagMemoryItem)((Label)this.MemGrid.Children[x]).Tag).Element).ToUpper();
						}
					}
					else{
						((Label)this.MemGrid.Children[x]).Content = ((TagMemoryItem)((Label)this.MemGrid.Children[x]).Tag).Element;
					}
				}
			}
		}

		/// <summary>
		/// A new list selection can change the source tag, so the whole grid is rebuilt rather than
		/// reformatted.
		/// </summary>
		private void DefaultDisplay_SelectionChanged(object sender, SelectionChangedEventArgs e) {
			this.CreateMemGrid();
		}

		/// <summary>
		/// A change of view type (ASCII, hex or decimal) only needs the existing labels
		/// reformatted.
		/// </summary>
		private void MemDisplayTypeChanged(object sender, RoutedEventArgs e) {
			this.UpdateMemGrid();
		}

		/// <summary>
		/// A change of grouping can switch between tag and reader sources, so the grid is rebuilt.
		/// </summary>
		private void MemDisplayGroupChanged(object sender, RoutedEventArgs e) {
			this.CreateMemGrid();
		}

		#endregion

		#region Extras

		#region Tag



		#region Tag management

		private void MenuUpdateTagInformation_Click(object sender, RoutedEventArgs e) {
			if(this.ReaderSelected){
				this.SelectedReader.Reader.ScanForTagSystemInformation();
			}
		}

		/// <summary>
		/// In hold-tag mode, only the display of held tags is turned off. Otherwise the current
		/// mode is saved with UpdateLastScanMode before every flag is cleared, so
		/// MenuStartScanMode_Click can restore it later.
		/// </summary>
		private void MenuStopScanMode_Click(object sender, RoutedEventArgs e) {
			if(this.ReaderSelected){
				if(!this.selectedReader.HoldTagMode){
					this.SelectedReader.UpdateLastScanMode();
					this.SelectedReader.Reader.ChangeScanMode(false, false, false, false, false, false, false);
				}
				else{
					this.SelectedReader.HoldTagModeShowTags = false;
				}
			}
		}

		private void MenuStartScanMode_Click(object sender, RoutedEventArgs e) {
			// Returns early because checkable menu items can raise this event while the window is
			// still being built, before it has loaded.
			if(!this.IsLoaded) return;
			if(this.ReaderSelected){
				if(!this.selectedReader.HoldTagMode){
					// Builds a new mode from the menu check boxes, with enable set to true, when
					// the saved mode has the Ant flag or lacks Enable. Any other saved mode is
					// restored exactly. For example, Enable|Rssi is restored as it was, while
					// Enable|Ant is rebuilt from the menu.
					if((this.SelectedReader.LastScanMode & ScanModeFlags.Ant) == ScanModeFlags.Ant
						|| (this.SelectedReader.LastScanMode & ScanModeFlags.Enable) != ScanModeFlags.Enable){
						this.SelectedReader.Reader.ChangeScanMode(true, this.MenuScanModeAc.IsChecked, this.MenuScanModeAnt.IsChecked, this.MenuScanModeRssi.IsChecked, this.MenuScanModeData.IsChecked, false, this.MenuScanModeType.IsChecked);
					}
					else{
						this.SelectedReader.Reader.ChangeScanModeByEnum(this.SelectedReader.LastScanMode);
					}
				}
				else{
					this.SelectedReader.HoldTagModeShowTags = true;
				}
			}
		}

		private void MenuReadTagMemory_Click(object sender, RoutedEventArgs e) {
			if(this.ReaderSelected){
				this.SelectedReader.Reader.ReadTagMemory();
			}
		}

		private void MenuWriteTagMemory_Click(object sender, RoutedEventArgs e) {
			if(this.ReaderSelected){
				if(this.SelectedReader.TagMemory != null){
					// Copies each cell's Element into a byte array of the same shape, indexed
					// [row, column]. An 8x4 TagMemory becomes byte[8,4]. Nothing is sent while
					// TagMemory is null.
					byte[,] mem = new byte[this.SelectedReader.TagMemory.GetLength(0),this.SelectedReader.TagMemory.GetLength(1)];
					for(int x = 0; x < this.SelectedReader.TagMemory.GetLength(0); x++){
						for(int y = 0; y < this.SelectedReader.TagMemory.GetLength(1); y++){
							mem[x,y] = this.SelectedReader.TagMemory[x,y].Element;
						}
					}
					this.SelectedReader.Reader.WriteTagMemory(mem, false);
				}
			}
		}

		#region change default tag image

		/// <summary>
		/// Opens an image picker that starts in the entry assembly's folder. The chosen path is
		/// stored by the FileOk handler, not by checking ShowDialog's return value, so cancelling
		/// leaves Config unchanged.
		/// </summary>
		private void ChangeDefaultTagImage_Click(object sender, RoutedEventArgs e) {
			// Configure open file dialog box
			Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
			dlg.Title = "Select image";
			Assembly curAssembly = Assembly.GetEntryAssembly();
			string folder = Path.GetDirectoryName(curAssembly.Location);
			dlg.InitialDirectory = folder;
			dlg.Filter = "All images|*.jpg;*.gif;*.bmp;*.png|JPEG images|*.jpg;*.jpeg|GIF images|*.gif|PNG images|*.png|Bitmaps|*.bmp";

			// A new dialog is created on each click, so its handler runs at most once per dialog.
			dlg.FileOk += new System.ComponentModel.CancelEventHandler(openDefaultTagImageDialogFileOK);
			dlg.ShowDialog();
		}

		/// <summary>
		/// The sender is the dialog that raised FileOk, so FileName is the file the user confirmed.
		/// </summary>
		private void openDefaultTagImageDialogFileOK(object sender, System.ComponentModel.CancelEventArgs e) {
			this.Config.DefaultImageUri = ((Microsoft.Win32.OpenFileDialog)sender).FileName;
		}

		private void RemoveDefaultTagImage_Click(object sender, RoutedEventArgs e) {
			this.Config.DefaultImageUri = "";
		}

		#endregion

		#endregion

		/// <summary>
		/// In ASCII view, focus moves to the next cell once a cell holds a character, so a string
		/// can be typed across consecutive cells.
		/// </summary>
		private void MemDisplay_TextChanged(object sender, EventArgs e) {
			if(sender == null) return;
			if(this.AsciiView.IsChecked == true && ((TextBox)sender).Text.Length >= 1){
				((UIElement)sender).MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
			}
		}

		/// <summary>
		/// Selecting all text on focus lets a new value replace the cell's content instead of
		/// adding to it.
		/// </summary>
		private void MemDisplay_GotFocus(object sender, RoutedEventArgs e) {
			if(sender == null) return;
			((TextBox)sender).SelectAll();
		}

		/// <summary>
		/// Return moves focus to the next cell, like Tab.
		/// </summary>
		private void MemDisplay_KeyDown(object sender, KeyEventArgs e) {
			if(sender == null) return;
			if(e.Key == Key.Return){
				((UIElement)sender).MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
			}
		}

		#endregion

		#region Windows



		#region tag management

		/// <summary>
		/// Keeps one tag management window. While tagManagementWin holds a window, later clicks
		/// only bring it to the front.
		/// </summary>
		private void MenuTagManagement_Click(object sender, RoutedEventArgs e) {
			if(!this.IsLoaded) return;
			if(this.tagManagementWin == null){
				this.tagManagementWin = new Windows.TagManagementWindow(this);
				this.tagManagementWin.ResizeMode = ResizeMode.NoResize;
				this.tagManagementWin.Show();
			}
			else{
				this.tagManagementWin.Focus();
			}
		}

		#endregion

		#region register

		/// <summary>
		/// Opens modally and does nothing while no reader is selected. MenuConfigRegister_Click
		/// below follows the same pattern.
		/// </summary>
		private void MenuRegister_Click(object sender, RoutedEventArgs e) {
			if(!this.IsLoaded) return;

			if(this.SelectedReader == null)
				return;

			Windows.RegisterWindow regWin = new Windows.RegisterWindow(this.SelectedReader);
			regWin.ResizeMode = ResizeMode.CanResize;
			regWin.ShowDialog();
		}

		private void MenuConfigRegister_Click(object sender, RoutedEventArgs e) {
			if(!this.IsLoaded) return;

			if(this.SelectedReader == null)
				return;

			Windows.ConfigRegisterWindow confRegWin = new Windows.ConfigRegisterWindow(this.SelectedReader);
			confRegWin.ResizeMode = ResizeMode.CanResize;
			confRegWin.ShowDialog();
		}

		#endregion

		#region hid

		private void MenuReaderConfig_Click(object sender, RoutedEventArgs e) {
			if(!this.IsLoaded) return;
			Windows.ReaderConfigWindow readConf = new Windows.ReaderConfigWindow(this.Config);
			readConf.ResizeMode = ResizeMode.NoResize;
			readConf.ShowDialog();
		}

		#region save/load actions

		/// <summary>
		/// Saving needs a selected reader with at least one antenna; otherwise the click does
		/// nothing.
		/// </summary>
		private void MenuSaveReaderConfig_Click(object sender, RoutedEventArgs e) {
			if(!this.IsLoaded) return;
			if(!this.ReaderSelected){
				return;
			}
			if(this.SelectedReader.Antennas.Count == 0) return;
			
			Windows.SaveReaderConfigWindow readConf = new Windows.SaveReaderConfigWindow(this.Config, this.SelectedReader);
			readConf.ResizeMode = ResizeMode.NoResize;
			readConf.ShowDialog();
		}

		/// <summary>
		/// Uses the same guards as saving. This window is also passed, unlike the save dialog.
		/// </summary>
		private void MenuLoadReaderConfig_Click(object sender, RoutedEventArgs e) {
			if(!this.IsLoaded) return;
			if(!this.ReaderSelected) return;
			if(this.SelectedReader.Antennas.Count == 0) return;
			Windows.LoadReaderConfigWindow readConf = new Windows.LoadReaderConfigWindow(this.Config, this, this.SelectedReader);
			readConf.ResizeMode = ResizeMode.NoResize;
			readConf.ShowDialog();
		}

		#endregion
		#endregion

		#region HID scanning

		/// <summary>
		/// Clearing works only on the selected reader's hold-tag list.
		/// </summary>
		private void MenuClearTags_Click(object sender, RoutedEventArgs e) {
			if(this.ReaderSelected){
				this.SelectedReader.Reader.HoldTagModeRemoveAllTags();
			}
		}

		/// <summary>
		/// The menu check state is copied to the selected reader's HoldTagMode, which the scan
		/// start and stop handlers read. With no reader selected, the check changes but no reader
		/// is updated.
		/// </summary>
		private void MenuHoldTags_Checked(object sender, RoutedEventArgs e) {
			if(this.ReaderSelected){
				this.SelectedReader.HoldTagMode = true;
			}
		}

		private void MenuHoldTags_Unchecked(object sender, RoutedEventArgs e) {
			if(this.ReaderSelected){
				this.SelectedReader.HoldTagMode = false;
			}
		}

		#endregion

		#endregion

		#region Layout

		#region reader types

		private void MenuReaderTypesConf_Click(object sender, RoutedEventArgs e) {
			Windows.ReaderTypesConfigWindow readerTypes = new Windows.ReaderTypesConfigWindow(this.manager);
			readerTypes.ShowDialog();
		}

		#endregion

		#region toggle fullscreen

		/// <summary>
		/// Saves the state so Unchecked can restore it. Going through Normal first makes the later
		/// Maximized assignment an actual change, even if the window was already maximized, so the
		/// borderless window is laid out again. Settings.Default.IsFullscreen records the choice.
		/// </summary>
		private void ToggleShowFullscreen_Checked(object sender, RoutedEventArgs e) {
			this.lastWindowState = this.WindowState;
			this.WindowState = WindowState.Normal;
			this.WindowStyle = WindowStyle.None;
			this.WindowState = WindowState.Maximized;
			Settings.Default.IsFullscreen = true;
		}

		/// <summary>
		/// Restores the border and the state saved in ToggleShowFullscreen_Checked.
		/// </summary>
		private void ToggleShowFullscreen_Unchecked(object sender, RoutedEventArgs e) {
			this.WindowStyle = WindowStyle.SingleBorderWindow;
			this.WindowState = this.lastWindowState;
			Settings.Default.IsFullscreen = false;
		}

		#endregion

		#endregion

		#endregion

		#region Reader

		#region general info

		private void MenuUpdateIsoMode_Click(object sender, RoutedEventArgs e) {
			if(this.ReaderSelected){
				this.SelectedReader.Reader.UpdateIsoModes();
			}
		}

		/// <summary>
		/// Passes the negated menu check state for ISO 15693 and keeps the reader's current ISO
		/// 14443A flag. MenuISO14443A_Click does the reverse.
		/// </summary>
		private void MenuISO15693_Click(object sender, RoutedEventArgs e) {
			if(this.ReaderSelected){
				this.SelectedReader.Reader.SelectIso(!this.MenuISO15693.IsChecked, this.SelectedReader.IsISO14443A, false);
			}
		}

		private void MenuISO14443A_Click(object sender, RoutedEventArgs e) {
			if(this.ReaderSelected){
				this.SelectedReader.Reader.SelectIso(this.SelectedReader.IsISO15693, !this.MenuISO14443A.IsChecked, false);
			}
		}

		private void MenuUpdateAntCount_Click(object sender, RoutedEventArgs e) {
			if(this.ReaderSelected){
				this.SelectedReader.Reader.UpdateAntennaeCount();
			}
		}

		#endregion

		#region reader info

		private void MenuUpdateReaderInfo_Click(object sender, RoutedEventArgs e) {
			if(this.ReaderSelected){
				this.SelectedReader.Reader.UpdateReaderInformations();
			}
		}

		private void MenuUpdateHFStatus_Click(object sender, RoutedEventArgs e) {
			if(this.ReaderSelected){
				this.SelectedReader.Reader.UpdateHfFieldStatus();
			}
		}

		#endregion

		#region rf power

		private void MenuHfFieldOff_Click(object sender, RoutedEventArgs e) {
			if(this.ReaderSelected){
				this.SelectedReader.Reader.ChangeHfFieldStatus(false);
			}
		}

		private void MenuHFFieldOn_Click(object sender, RoutedEventArgs e) {
			if(this.ReaderSelected){
				this.SelectedReader.Reader.ChangeHfFieldStatus(true);
			}
		}

		/// <summary>
		/// Power levels 1 and 2 are passed through to SetHfPower as given.
		/// </summary>
		private void MenuSetHfPower1_Click(object sender, RoutedEventArgs e) {
			if(this.ReaderSelected){
				this.SelectedReader.Reader.SetHfPower(1);
			}
		}

		private void MenuSetHfPower2_Click(object sender, RoutedEventArgs e) {
			if(this.ReaderSelected){
				this.SelectedReader.Reader.SetHfPower(2);
			}
		}

		#endregion

		#region other actions

		private void MenuReflect_Click(object sender, RoutedEventArgs e) {
			if(!this.IsLoaded) return;
			if(!this.ReaderSelected){
				return;
			}

			Windows.ReflectWindow reflectWin = new Windows.ReflectWindow(this.SelectedReader.Reader);
			reflectWin.ResizeMode = ResizeMode.NoResize;
			reflectWin.ShowDialog();
		}

		#region Sound

		/// <summary>
		/// The duration comes from the soundDuration field of this window, which is also handed to
		/// SoundConfigWindow below.
		/// </summary>
		private void MenuPlaySound_Click(object sender, RoutedEventArgs e) {
			if(this.ReaderSelected){
				this.SelectedReader.Reader.PlaySound(this.soundDuration);
			}
		}

		private void MenuSoundConfig_Click(object sender, RoutedEventArgs e) {
			Windows.SoundConfigWindow soundConfWin = new Windows.SoundConfigWindow(this);
			soundConfWin.ResizeMode = ResizeMode.NoResize;
			soundConfWin.ShowDialog();
		}



		#endregion

		#endregion

		#region scan

		private void MenuClose_Click(object sender, RoutedEventArgs e) {
			this.Close();
		}

		private void MenuInventoryScan_Click(object sender, RoutedEventArgs e) {
			if(this.ReaderSelected){
				this.SelectedReader.Reader.InventoryScan(true);
			}
		}

		#endregion

		#region display background stretch settings

		private void CMImageModeUniToFill_Click(object sender, RoutedEventArgs e) {
			this.Config.DisplayBackgroundStretch = Stretch.UniformToFill;
		}

		private void CMImageModeUni_Click(object sender, RoutedEventArgs e) {
			this.Config.DisplayBackgroundStretch = Stretch.Uniform;
		}

		private void CMImageModeNone_Click(object sender, RoutedEventArgs e) {
			this.Config.DisplayBackgroundStretch = Stretch.None;
		}

		private void CMImageModeFill_Click(object sender, RoutedEventArgs e) {
			this.Config.DisplayBackgroundStretch = Stretch.Fill;
		}

		#endregion

		#region hid config

		/// <summary>
		/// Prefers SelectedReader and falls back to SelectedHidReader. If both are null, no dialog
		/// opens.
		/// </summary>
		private void MenuHidConfig_Click(object sender, RoutedEventArgs e) {
			if(!this.IsLoaded) return;
			if(this.SelectedReader != null){
				Windows.HIDConfigWindow hidConfWin = new Windows.HIDConfigWindow(this.SelectedReader);
				hidConfWin.ResizeMode = ResizeMode.CanResize;
				hidConfWin.ShowDialog();
			}
			else if(this.SelectedHidReader != null){
				Windows.HIDConfigWindow hidConfWin = new Windows.HIDConfigWindow(this.SelectedHidReader);
				hidConfWin.ResizeMode = ResizeMode.CanResize;
				hidConfWin.ShowDialog();
			}
		}

		#endregion	
		#endregion

		#region ViewMode actions

		/// <summary>
		/// Shows the default view, binds it to tagItemList and selects the item whose Uid matches
		/// the one saved by the view just left. The loop does not stop at a match, so if several
		/// items match, the last one is selected.
		/// </summary>
		private void DefaultView_Checked(object sender, RoutedEventArgs e) {
			if(!this.IsLoaded) return;
			DefaultDisplayBorder.Visibility = Visibility.Visible;
			DefaultDisplay.DataContext = tagItemList;
			if(LastSelectedUid != null){
				for(int x = 0; x < DefaultDisplay.Items.Count; x++){
					if(DefaultDisplay.Items[x] is TagItem && ((TagItem)DefaultDisplay.Items[x]).Tag.Uid == LastSelectedUid){
						DefaultDisplay.SelectedIndex = x;
					}
				}
			}
		}

		/// <summary>
		/// Saves the selected Uid before unbinding, because clearing DataContext removes the items
		/// and the selection with them.
		/// </summary>
		private void DefaultView_Unchecked(object sender, RoutedEventArgs e) {
			if(!this.IsLoaded) return;
			if(DefaultDisplay.SelectedItem != null){
				LastSelectedUid = ((TagItem)DefaultDisplay.SelectedItem).Tag.Uid;
			}
			else{
				LastSelectedUid = null;
			}

			DefaultDisplayBorder.Visibility = Visibility.Hidden;
			DefaultDisplay.DataContext = null;
		}

		private void DetailView_Checked(object sender, RoutedEventArgs e) {
			if(!this.IsLoaded) return;
			DetailDisplayBorder.Visibility = Visibility.Visible;
			DetailDisplay.DataContext = tagItemList;
			if(LastSelectedUid != null){
				for(int x = 0; x < DetailDisplay.Items.Count; x++){
					if(DetailDisplay.Items[x] is TagItem && ((TagItem)DetailDisplay.Items[x]).Tag.Uid == LastSelectedUid){
						DetailDisplay.SelectedIndex = x;
					}
				}
			}
		}

		private void DetailView_Unchecked(object sender, RoutedEventArgs e) {
			if(!this.IsLoaded) return;
			if(DetailDisplay.SelectedItem != null){
				LastSelectedUid = ((TagItem)DetailDisplay.SelectedItem).Tag.Uid;
			}
			else{
				LastSelectedUid = null;
			}

			DetailDisplayBorder.Visibility = Visibility.Hidden;
			DetailDisplay.DataContext = null;
		}

		private void FreeView_Checked(object sender, RoutedEventArgs e) {
			if(!this.IsLoaded) return;
			FreeViewDisplayBorder.Visibility = Visibility.Visible;
			FreeViewDisplay.DataContext = freeViewCC;
			if(LastSelectedUid != null){
				for(int x = 0; x < FreeViewDisplay.Items.Count; x++){
					if(FreeViewDisplay.Items[x] is TagItem && ((TagItem)FreeViewDisplay.Items[x]).Tag.Uid == LastSelectedUid){
						FreeViewDisplay.SelectedIndex = x;
					}
				}
			}
		}

		/// <summary>
		/// Checks with "is" because the free view's collection can hold items that are not TagItem;
		/// such a selection clears LastSelectedUid.
		/// </summary>
		private void FreeView_Unchecked(object sender, RoutedEventArgs e) {
			if(!this.IsLoaded) return;
			if(FreeViewDisplay.SelectedItem is TagItem){
				LastSelectedUid = ((TagItem)FreeViewDisplay.SelectedItem).Tag.Uid;
			}
			else{
				LastSelectedUid = null;
			}

			FreeViewDisplayBorder.Visibility = Visibility.Hidden;
			FreeViewDisplay.DataContext = null;
		}

		/// <summary>
		/// The grid and tray views do not save or restore LastSelectedUid; they only show their
		/// panel and bind or unbind it.
		/// </summary>
		private void GridView_Checked(object sender, RoutedEventArgs e) {
			if(!this.IsLoaded) return;
			GridDisplayBorder.Visibility = Visibility.Visible;
			GridDisplay.DataContext = gridViewCC;
		}

		private void GridView_Unchecked(object sender, RoutedEventArgs e) {
			if(!this.IsLoaded) return;
			GridDisplayBorder.Visibility = Visibility.Hidden;
			GridDisplay.DataContext = null;
		}

		private void TrayView_Checked(object sender, RoutedEventArgs e) {
			if(!this.IsLoaded) return;
			TrayDisplayBorder.Visibility = Visibility.Visible;
			TrayDisplay.DataContext = TrayItemCollection;
		}

		private void TrayView_Unchecked(object sender, RoutedEventArgs e) {
			if(!this.IsLoaded) return;
			TrayDisplayBorder.Visibility = Visibility.Hidden;
			TrayDisplay.DataContext = null;
		}

		/// <summary>
		/// Turning global resizing on moves all three sliders to the shared size, and turning it
		/// off restores each view's own size.
		/// </summary>
		private void IsGlobalResizeBox_Checked(object sender, RoutedEventArgs e) {
			ThumbnailSizeSlider.Value = this.globalTagSize;
			FreeThumbnailSizeSlider.Value = this.globalTagSize;
			GridThumbnailSizeSlider.Value = this.globalTagSize;
		}

		private void IsGlobalResizeBox_Unchecked(object sender, RoutedEventArgs e) {
			ThumbnailSizeSlider.Value = this.defaultViewTagSize;
			FreeThumbnailSizeSlider.Value = this.freeViewTagSize;
			GridThumbnailSizeSlider.Value = this.gridViewTagSize;
		}

		/// <summary>
		/// Only the visible slider records a change. The sibling sliders it updates are hidden, so
		/// their handlers return at once, which prevents a loop and protects the per-view sizes.
		/// For example, with global resizing on, moving this slider to 120 sets globalTagSize and
		/// the other two sliders to 120. The next two handlers mirror this for the free and grid
		/// sliders.
		/// </summary>
		private void ThumbnailSizeSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e) {
			if(!this.IsLoaded || ThumbnailSizeSlider.Visibility != Visibility.Visible) return;
			if(this.IsGlobalResizeBox.IsChecked == true){
				this.globalTagSize = ThumbnailSizeSlider.Value;
				FreeThumbnailSizeSlider.Value = this.globalTagSize;
				GridThumbnailSizeSlider.Value = this.globalTagSize;
			}
			else{
				this.defaultViewTagSize = ThumbnailSizeSlider.Value;
			}
		}

		private void FreeThumbnailSizeSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e) {
			if(!this.IsLoaded || FreeThumbnailSizeSlider.Visibility != Visibility.Visible) return;
			if(this.IsGlobalResizeBox.IsChecked == true){
				this.globalTagSize = FreeThumbnailSizeSlider.Value;
				ThumbnailSizeSlider.Value = this.globalTagSize;
				GridThumbnailSizeSlider.Value = this.globalTagSize;
			}
			else{
				this.freeViewTagSize = FreeThumbnailSizeSlider.Value;
			}
		}

		private void GridThumbnailSizeSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e) {
			if(!this.IsLoaded || GridThumbnailSizeSlider.Visibility != Visibility.Visible) return;
			if(this.IsGlobalResizeBox.IsChecked == true){
				this.globalTagSize = GridThumbnailSizeSlider.Value;
				ThumbnailSizeSlider.Value = this.globalTagSize;
				FreeThumbnailSizeSlider.Value = this.globalTagSize;
			}
			else{
				this.gridViewTagSize = GridThumbnailSizeSlider.Value;
			}
		}

		#endregion

        #endregion
    }
}
