/*
 * Small window whose slider edits the main window's soundDuration. It loads the current value when
 * the window loads and writes each later slider change back.
 */
using System;
using Microsoft.Win32;
using ReaderManagement;
using System.Windows;
using System.Windows.Controls;
                      
namespace TagToImage.Windows {
    /// <summary>
    /// Interaction logic for SoundConfigWindow.xaml
    /// </summary>
    public partial class SoundConfigWindow : Window {
        MainWindow mainWin;

        public SoundConfigWindow(MainWindow mainWin) {
            InitializeComponent();
            this.mainWin = mainWin;
        }

        private void SoundConfigSliderValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e) {
            // The IsLoaded check stops slider changes made before the window has loaded from
            // overwriting soundDuration. Convert.ToUInt16 rounds the value to a whole number.
            if (this.IsLoaded) {
                mainWin.soundDuration = Convert.ToUInt16(SoundConfigSlider.Value);
            }
        }

        private void OnLoad(object sender, RoutedEventArgs e) {
            SoundConfigSlider.Value = mainWin.soundDuration;
        }
    }
}
