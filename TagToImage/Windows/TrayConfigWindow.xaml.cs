/*
 * A WPF dialog that edits the tray layout settings held in the main window's configuration. The
 * constructor points the grid's bindings at mainGui.Config.TrayConfiguration. Paired Add and
 * Remove click handlers each change one numeric setting by a step chosen from three toggles. The
 * image buttons set Config.TrayImageUri from a file dialog or clear it, and the tag-size buttons
 * change a property on the main window itself. Each change is written to the shared configuration
 * at once, so Cancel only closes the window. The Closed handler clears the main window's reference
 * to this window.
 */
using System;
using System.IO;
using System.Reflection;
using Microsoft.Win32;
using System.ComponentModel;
using System.Windows;
using System.Media;

namespace TagToImage.Windows
{
    /// <summary>
    /// Interaction logic for TrayConfigWindow.xaml
    /// </summary>
    public partial class TrayConfigWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Set once by the constructor; every click handler reaches the configuration or
        /// TrayTagSize through this reference.
        /// </summary>
        private MainWindow mainGui = null;
        public MainWindow MainGui
        {
            get
            {
                return mainGui;
            }
            set
            {
                mainGui = value;
                // Raises PropertyChanged so any binding that reads MainGui picks up the new
                // window.
                NotifyPropertyChanged("MainGui");
            }
        }

        public TrayConfigWindow(MainWindow mainGui)
        {
            InitializeComponent();
            MainGui = mainGui;

            // Bindings inside MainGrid resolve against this TrayConfig instance, which is the same
            // object the Add and Remove handlers below change.
            MainGrid.DataContext = mainGui.Config.TrayConfiguration;
            
            // Hooking Closed rather than the Cancel button catches every way the window can close,
            // including the title-bar close button.
            Closed += new EventHandler(TrayConfigWindow_Closed);
        }

        /// <summary>
        /// Event handler for the trayConfigWindow's close event. Resets the trayConfigWin variable in the MainGui.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void TrayConfigWindow_Closed(object sender, EventArgs e)
        {
            // Drops the main window's reference to this instance, because a closed WPF window
            // cannot be shown again.
            mainGui.trayConfigWin = null;
        }

        /// <summary>
        /// CLicking on the Change Image button opens a file dialog window to select a new image.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ChangeImage_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog fileDialog = new Microsoft.Win32.OpenFileDialog();
            fileDialog.Title = "Select image";
            // Starts the dialog in the folder that holds the entry executable.
            Assembly assem = Assembly.GetEntryAssembly();
            string path = Path.GetDirectoryName(assem.Location);
            fileDialog.InitialDirectory = path;
            // The filter string alternates display labels and semicolon-separated patterns, all
            // joined by '|'. The first pair is the filter selected by default.
            fileDialog.Filter = 
                "All images|*.jpg;*.gif;*.bmp;*.png|" +
                "JPEG images|*.jpg;*.jpeg|" +
                "GIF images|*.gif|" +
                "PNG images|*.png|" +
                "Bitmaps|*.bmp";
            // The path is stored from the FileOk event rather than from the ShowDialog result.
            // FileOk fires only when the user confirms a file.
            fileDialog.FileOk += new System.ComponentModel.CancelEventHandler(openImageDialogFileOK);
            fileDialog.ShowDialog();
        }
        /// <summary>
        /// Click on the Cancel button closes the config windows without making any further changes.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        #region property changed event handling

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// PropertyChanged is null while nothing is subscribed, so the check avoids invoking an
        /// empty delegate.
        /// </summary>
        private void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        #endregion

        private void openImageDialogFileOK(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The sender is the dialog that raised FileOk. FileName is the full path of the chosen
            // file.
            mainGui.Config.TrayImageUri = (sender as OpenFileDialog).FileName;
        }

        private void RemoveImage_Click(object sender, RoutedEventArgs e)
        {
            mainGui.Config.TrayImageUri = "";
        }

        private void SetRealImageSize_Click(object sender, RoutedEventArgs e)
        {
            // The configuration object works out the image's real size. This handler only triggers
            // it.
            mainGui.Config.SetRealTrayImageSize();
        }

        private void verticalSpacingRemove_Click(object sender, RoutedEventArgs e)
        {
            TrayConfig conf = mainGui.Config.TrayConfiguration;
            // The step is 1 if StepSize1 is checked, otherwise 0.1 if StepSize01 is checked,
            // otherwise 0.01. Comparing IsChecked to true treats a null state as unchecked. For
            // example, a spacing of 2.5 with StepSize01 checked becomes 2.4. This handler applies
            // no lower bound.
            conf.VerticalSpacing = conf.VerticalSpacing - (StepSize1.IsChecked == true ? 1 : (StepSize01.IsChecked == true ? 0.1 : 0.01));
        }

        private void verticalSpacingAdd_Click(object sender, RoutedEventArgs e)
        {
            TrayConfig conf = mainGui.Config.TrayConfiguration;
            // Same step choice as the remove handler, added instead of subtracted. For example,
            // 2.5 with only the 0.01 step active becomes 2.51.
            conf.VerticalSpacing = conf.VerticalSpacing + (StepSize1.IsChecked == true ? 1 : (StepSize01.IsChecked == true ? 0.1 : 0.01));
        }

        private void verticalMarginRemove_Click(object sender, RoutedEventArgs e)
        {
            TrayConfig conf = mainGui.Config.TrayConfiguration;
            // Every Remove/Add pair from here down repeats the same three-way step choice against
            // a different TrayConfig property.
            conf.VerticalMargin = conf.VerticalMargin - (StepSize1.IsChecked == true ? 1 : (StepSize01.IsChecked == true ? 0.1 : 0.01));
        }

        private void verticalMarginAdd_Click(object sender, RoutedEventArgs e)
        {
            TrayConfig conf = mainGui.Config.TrayConfiguration;
            conf.VerticalMargin = conf.VerticalMargin + (StepSize1.IsChecked == true ? 1 : (StepSize01.IsChecked == true ? 0.1 : 0.01));
        }

        private void HorizontalSpacingRemove_Click(object sender, RoutedEventArgs e)
        {
            TrayConfig conf = mainGui.Config.TrayConfiguration;
            conf.HorizontalSpacing = conf.HorizontalSpacing - (StepSize1.IsChecked == true ? 1 : (StepSize01.IsChecked == true ? 0.1 : 0.01));
        }

        private void HorizontalSpacingAdd_Click(object sender, RoutedEventArgs e)
        {
            TrayConfig conf = mainGui.Config.TrayConfiguration;
            conf.HorizontalSpacing = conf.HorizontalSpacing + (StepSize1.IsChecked == true ? 1 : (StepSize01.IsChecked == true ? 0.1 : 0.01));
        }

        private void HorizontalMarginRemove_Click(object sender, RoutedEventArgs e)
        {
            TrayConfig conf = mainGui.Config.TrayConfiguration;
            conf.HorizontalMargin = conf.HorizontalMargin - (StepSize1.IsChecked == true ? 1 : (StepSize01.IsChecked == true ? 0.1 : 0.01));
        }

        private void HorizontalMarginAdd_Click(object sender, RoutedEventArgs e)
        {
            TrayConfig conf = mainGui.Config.TrayConfiguration;
            conf.HorizontalMargin = conf.HorizontalMargin + (StepSize1.IsChecked == true ? 1 : (StepSize01.IsChecked == true ? 0.1 : 0.01));
        }

        private void ImageHorizontalMarginRemove_Click(object sender, RoutedEventArgs e)
        {
            TrayConfig conf = mainGui.Config.TrayConfiguration;
            // The ImageHorizontalMargin and ImageVerticalMargin pairs change the image's offsets,
            // separate from the horizontal and vertical margins above.
            conf.ImageHorizontalMargin = conf.ImageHorizontalMargin - (StepSize1.IsChecked == true ? 1 : (StepSize01.IsChecked == true ? 0.1 : 0.01));
        }

        private void ImageHorizontalMarginAdd_Click(object sender, RoutedEventArgs e)
        {
            TrayConfig conf = mainGui.Config.TrayConfiguration;
            conf.ImageHorizontalMargin = conf.ImageHorizontalMargin + (StepSize1.IsChecked == true ? 1 : (StepSize01.IsChecked == true ? 0.1 : 0.01));
        }

        private void ImageVerticalMarginRemove_Click(object sender, RoutedEventArgs e)
        {
            TrayConfig conf = mainGui.Config.TrayConfiguration;
            conf.ImageVerticalMargin = conf.ImageVerticalMargin - (StepSize1.IsChecked == true ? 1 : (StepSize01.IsChecked == true ? 0.1 : 0.01));
        }

        private void ImageVerticalMarginAdd_Click(object sender, RoutedEventArgs e)
        {
            TrayConfig conf = mainGui.Config.TrayConfiguration;
            conf.ImageVerticalMargin = conf.ImageVerticalMargin + (StepSize1.IsChecked == true ? 1 : (StepSize01.IsChecked == true ? 0.1 : 0.01));
        }

        private void ImageHeightRemove_Click(object sender, RoutedEventArgs e)
        {
            TrayConfig conf = mainGui.Config.TrayConfiguration;
            // ImageHeight and ImageWidth are stepped independently, so adjusting one does not keep
            // the image's proportions.
            conf.ImageHeight = conf.ImageHeight - (StepSize1.IsChecked == true ? 1 : (StepSize01.IsChecked == true ? 0.1 : 0.01));
        }

        private void ImageHeightAdd_Click(object sender, RoutedEventArgs e)
        {
            TrayConfig conf = mainGui.Config.TrayConfiguration;
            conf.ImageHeight = conf.ImageHeight + (StepSize1.IsChecked == true ? 1 : (StepSize01.IsChecked == true ? 0.1 : 0.01));
        }

        private void ImageWidthRemove_Click(object sender, RoutedEventArgs e)
        {
            TrayConfig conf = mainGui.Config.TrayConfiguration;
            conf.ImageWidth = conf.ImageWidth - (StepSize1.IsChecked == true ? 1 : (StepSize01.IsChecked == true ? 0.1 : 0.01));
        }

        private void ImageWidthAdd_Click(object sender, RoutedEventArgs e)
        {
            TrayConfig conf = mainGui.Config.TrayConfiguration;
            conf.ImageWidth = conf.ImageWidth + (StepSize1.IsChecked == true ? 1 : (StepSize01.IsChecked == true ? 0.1 : 0.01));
        }

        private void LEDBorderThicknessRemove_Click(object sender, RoutedEventArgs e)
        {
            TrayConfig conf = mainGui.Config.TrayConfiguration;
            // A step of 1 on a border thickness of 0.5 gives -0.5. Nothing here clamps it.
            conf.LEDBorderThickness = conf.LEDBorderThickness - (StepSize1.IsChecked == true ? 1 : (StepSize01.IsChecked == true ? 0.1 : 0.01));
        }

        private void LEDBorderThicknessAdd_Click(object sender, RoutedEventArgs e)
        {
            TrayConfig conf = mainGui.Config.TrayConfiguration;
            conf.LEDBorderThickness = conf.LEDBorderThickness + (StepSize1.IsChecked == true ? 1 : (StepSize01.IsChecked == true ? 0.1 : 0.01));
        }

        private void TrayTagSizeRemove_Click(object sender, RoutedEventArgs e)
        {
            // TrayTagSize lives on MainWindow, not on TrayConfiguration, so the grid's bindings do
            // not reach it. This handler writes it directly through mainGui.
            mainGui.TrayTagSize = mainGui.TrayTagSize - (StepSize1.IsChecked == true ? 1 : (StepSize01.IsChecked == true ? 0.1 : 0.01));
        }

        private void TrayTagSizeAdd_Click(object sender, RoutedEventArgs e)
        {
            // Uses the same step choice as the other handlers. For example, a size of 10 with
            // StepSize1 checked becomes 11.
            mainGui.TrayTagSize = mainGui.TrayTagSize + (StepSize1.IsChecked == true ? 1 : (StepSize01.IsChecked == true ? 0.1 : 0.01));
        }
    }
}
