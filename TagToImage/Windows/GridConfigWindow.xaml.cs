/*
 * Window for editing the grid layout. It binds directly to the configuration's GridConfig and,
 * when closed, clears the main window's reference to it. Cancel only closes the window and
 * restores no values.
 */
using System.Windows;


namespace TagToImage.Windows
{
    /// <summary>
    /// Interaction logic for GridConfigWindow.xaml
    /// </summary>
    public partial class GridConfigWindow : Window
    {
        private MainWindow mainWin;

        public GridConfigWindow(Configuration config, MainWindow mainWin)
        {
            InitializeComponent();
            this.mainWin = mainWin;
            // The grid binds to the shared GridConfig object itself, not to a separate working
            // copy.
            myGrid.DataContext = config.GridConfiguration;

            this.Closed += new System.EventHandler(GridConfigWindow_Closed);
        }

        void GridConfigWindow_Closed(object sender, System.EventArgs e)
        {
            mainWin.gridConfWindow = null;
        }

        private void OnCancelClick(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
