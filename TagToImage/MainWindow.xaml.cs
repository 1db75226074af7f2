/*
 * Main-window code-behind that wires a ReaderManagement.Manager to the WPF views. Reader, sensor
 * and tag collections are bound to tree views and displays, and the window reacts to the manager's
 * events. The constructor creates the manager and subscribes to it, then creates Configuration and
 * the collections and binds them. MainWindow_Loaded loads the configuration and starts one scan,
 * and MainWindow_Closing closes child windows, saves and closes ports. Added readers get a cycling
 * highlight color and removed ones are taken out of the displays. LF sensor readers feed humidity
 * and temperature samples into a chart collection that stops growing once it is full.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Microsoft.Win32;
using ReaderManagement;
using TagToImage.Properties;
using TagToImage.UserControls;
using TagToImage.Windows;

namespace TagToImage
{
    public partial class MainWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Per-user roaming application-data folder plus "TagToImage"; InitializeManager passes it
        /// to the Manager constructor.
        /// </summary>
        public static readonly string APPDATAFOLDER = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "TagToImage");
        public const string SW_VERSION = "1.0";
        public const string SW_REVISION = "0";
        // Appended to RootDirectory, so it starts with the path separator.
        public static readonly string USERMANUALLOCATION = Path.DirectorySeparatorChar + "UserManual.html";
        /// <summary>
        /// Bound in the constructor to ClearTagListCommandExecute and to the Ctrl+E key gesture.
        /// </summary>
        public static readonly RoutedCommand ClearTagListCommand = new RoutedCommand();

        private Configuration config;
        private ReaderManagement.Manager manager;

        /// <summary>
        /// Instances are fixed after construction because tree views and displays take them as
        /// DataContext; replacing a field would leave those bindings on the old collection.
        /// </summary>
        internal ObservableCollection<SelretecReaderItem> selretecReaderItemList;
        internal ObservableCollection<ReaderItem> readerItemList;
        private ObservableCollection<ReaderItem> displayedReader;
        private ReaderItem selectedReader;
        private SelretecReaderItem selectedSelretecReader;
        private HidReaderItem selectedHidReader;


        private bool readerSelected;
        private bool selretecReaderSelected;
        private bool hidReaderSelected;

        private bool readerAvailable;
        private bool selretecReaderAvailable;

        /// <summary>
        /// LF sensor readers reported by manager.LF; entries are added one by one but removed all
        /// at once in LF_LFreaderListChanged.
        /// </summary>
        internal ObservableCollection<RfidReaderTI_LF_MDR2> sensorItemList;
        /// <summary>
        /// Counts valid samples added while the chart is filling; once it exceeds
        /// measurementResolution it is no longer incremented.
        /// </summary>
        private int cnt;
        private int measurementResolution;

        private SensorMeasurementCollection _sensorMeasurementCollection;
        /// <summary>
        /// Six highlight colors handed out in turn by GetNextColor, so the seventh reader added
        /// reuses the first color.
        /// </summary>
        private readonly Color[] readerColors = {
            Color.FromArgb(255,225,255,184), Color.FromArgb(255,255,255,153), Color.FromArgb(255,209,199,255), 
            Color.FromArgb(255, 255,212,173), Color.FromArgb(255,204,153,255), Color.FromArgb(255,153,204,0)
        };
        private Dictionary<string, short> SetLEDRetryCounter = new Dictionary<string, short>();
        /// <summary>
        /// Index of the next color to hand out; GetNextColor resets it to 0 when it reaches
        /// readerColors.Length.
        /// </summary>
        private short nextColorIndex;

        internal ObservableCollection<HidReaderItem> HidReaderItemList;

        private int defaultThumbnailSize = 500;

        private int gridAnimationTime = 100;

        public ushort soundDuration = 100;

        private double globalTagSize = 100.0;
        private double defaultViewTagSize = 100.0;
        private double freeViewTagSize = 100.0;
        private double gridViewTagSize = 100.0;
        private double trayTagSize = 50.0;


        private System.Windows.Point DragDropStartPoint;
        private object DragDropStartEvent;
        private System.Windows.Point CanvasDropPos;
        public ObservableCollection<AntennaItem> displayedAntennaList;

        private ObservableCollection<GridTagGroup> gridTagGroupCollection;
        public ObservableCollection<GridAntennaGroup> gridAntennaGroupCollection;
        private CompositeCollection gridViewCC;
        private CollectionContainer gridTagGroupCC;
        private CollectionContainer gridAntennaGroupCC;

        public GridConfigWindow gridConfWindow;

        public ObservableCollection<TagItem> tagItemList;
        private ObservableCollection<TagItem> tagItemListFreeView;
        private CompositeCollection freeViewCC;
        private CollectionContainer tagItemsCC;
        private CollectionContainer antennaCC;

        /// <summary>
        /// Both points start as NaN, and every comparison with NaN is false, so code reading them
        /// has to test double.IsNaN rather than compare values.
        /// </summary>
        private System.Windows.Point trayConfigStartPoint = new System.Windows.Point(double.NaN, double.NaN);
        private System.Windows.Point trayConfigEndPoint = new System.Windows.Point(double.NaN, double.NaN);

        #region boundProperties
        private bool antennaDisplayIsHidden = false;

        private double antennaDisplayWidth;

        private bool readerDisplayIsHidden = false;

        private double readerDisplayWidth;

        private bool memoryDisplayIsHidden = false;

        private double memoryDisplayWidth;

        private bool menuIsHidden = false;

        private bool logDisplayIsHidden = false;

        private double logDisplayHeight;

        public bool traySearchIsDisplayed = true;
        #endregion

        public TagManagementWindow tagManagementWin;
        private WindowState lastWindowState;

        #region TrayRegion
        private string LastSelectedUid;

        public ObservableCollection<TrayItem> TrayItemCollection;

        public TrayConfigWindow trayConfigWin;

        private bool setTrayFirstItemPosition = false;
        private bool setTrayLastItemPosition = false;
        #endregion TrayRegion

        public MainWindow()
        {
            InitializeComponent();
            // Directory of the entry executable; USERMANUALLOCATION already begins with a
            // separator, so plain concatenation yields a valid path.
            RootDirectory = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);

            StateChanged += MainWindow_StateChanged;

            // The manager and its event handlers are created before Configuration; the first
            // explicit scan starts only in MainWindow_Loaded, after the collections below exist.
            InitializeManager();

            Config = new Configuration(this);

            // Config must be assigned before this line, since the subscription goes through
            // Config.GridConfiguration.
            Config.GridConfiguration.PropertyChanged += GridConfiguration_PropertyChanged;

            readerItemList = new ObservableCollection<ReaderItem>();

            displayedReader = new ObservableCollection<ReaderItem>();

            selretecReaderItemList = new ObservableCollection<SelretecReaderItem>();

            HidReaderItemList = new ObservableCollection<HidReaderItem>();


            sensorItemList = new ObservableCollection<RfidReaderTI_LF_MDR2>();


            // Each tree view item is bound to the same collection instance that the manager
            // handlers add to and remove from, so reader changes show up without rebinding.
            LocalReaderTVI.DataContext = readerItemList;

            LocalSelretecReaderTVI.DataContext = selretecReaderItemList;

            LocalHidReaderTVI.DataContext = HidReaderItemList;

            LocalSensorTVI.DataContext = sensorItemList;


            ReaderTreeView.SelectedItemChanged += ReaderTreeView_SelectedItemChanged;


            // The as cast yields null if the resource is missing or of another type; AddSensorData
            // would then throw on every sample and its catch would hide it.
            _sensorMeasurementCollection = BottomGrid.Resources["SensorMeasurementCollection"]
                                               as SensorMeasurementCollection;

            // With the cnt > measurementResolution test in AddSensorData, the value 25 gives a
            // chart window of 26 points.
            MeasurementResolution = 25;

            // The antenna tree shares readerItemList with LocalReaderTVI, so both list the same
            // ReaderItem objects.
            AntennaTreeView.DataContext = readerItemList;

            tagItemList = new ObservableCollection<TagItem>();

            tagItemListFreeView = new ObservableCollection<TagItem>();

            displayedAntennaList = new ObservableCollection<AntennaItem>();

            gridTagGroupCollection = new ObservableCollection<GridTagGroup>();
            gridAntennaGroupCollection = new ObservableCollection<GridAntennaGroup>();

            TrayItemCollection = new ObservableCollection<TrayItem>();

            CreateGrid();

            InitTrayItemCollection();
            // Sets the initial flags through the setters and helpers so that bindings receive a
            // change notification for each starting value.
            ReaderAvailable = false;
            SelretecReaderAvailable = false;
            SetSelectedReaderToNull();
            SetSelectedSelretecReaderToNull();

            // Antennas are added to the composite before tags, so in the combined free-view item
            // sequence every antenna comes before every tag.
            freeViewCC = new CompositeCollection();
            tagItemsCC = new CollectionContainer();
            tagItemsCC.Collection = tagItemListFreeView;
            antennaCC = new CollectionContainer();
            antennaCC.Collection = displayedAntennaList;
            freeViewCC.Add(antennaCC);
            freeViewCC.Add(tagItemsCC);

            // Same layout for the grid view: antenna groups first, then tag groups.
            gridViewCC = new CompositeCollection();
            gridTagGroupCC = new CollectionContainer();
            gridTagGroupCC.Collection = gridTagGroupCollection;
            gridAntennaGroupCC = new CollectionContainer();
            gridAntennaGroupCC.Collection = gridAntennaGroupCollection;
            gridViewCC.Add(gridAntennaGroupCC);
            gridViewCC.Add(gridTagGroupCC);

            DefaultDisplay.DataContext = tagItemList;


            //clear tag
            CommandBinding cbinding = new CommandBinding(ClearTagListCommand, ClearTagListCommandExecute, ClearTagListCommandCanExecute);
            // The binding lives on the window, so Ctrl+E works while focus is anywhere inside it,
            // subject to ClearTagListCommandCanExecute.
            CommandBindings.Add(cbinding);
            KeyGesture kg = new KeyGesture(Key.E, ModifierKeys.Control);
            InputBinding ib = new InputBinding(ClearTagListCommand, kg);
            InputBindings.Add(ib);

            // Loading and scanning wait for Loaded, so named elements and bindings are already in
            // place when configuration and readers arrive.
            Loaded += MainWindow_Loaded;
            Closing += MainWindow_Closing;
        }

        private void MainWindow_StateChanged(object sender, EventArgs e)
        {
            // Runs on every state change; Normal and Minimized both store false, so only the
            // maximized state is kept.
            Settings.Default.IsMaximized = WindowState == WindowState.Maximized;
        }

        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Configuration is loaded before the scan starts, so it is already in place when scan
            // results come in.
            Config.LoadAll();
            manager.ScanOnce();
        }
        private void MainWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Order on close: child windows first, then the configuration save, then the ports are
            // closed.
            CloseAllWindows();
            Config.SaveConfig(false, true, true);
            manager.CloseAllPorts();
        }

        private void CloseAllWindows()
        {
            // Each window reference is null until it is assigned, so each is checked before Close.
            if (tagManagementWin != null)
                tagManagementWin.Close();
            if (trayConfigWin != null)
                trayConfigWin.Close();
            if (gridConfWindow != null)
                gridConfWindow.Close();
        }

        ///////////////===========================================/////////////////////
        /////////////////==========Bound Property====================///////////////////////////////
        #region boundProperties

        public string RootDirectory { get; private set; }

        public Configuration Config
        {
            get { return config; }
            // Private setter; raising the notification makes bindings to Config re-read the new
            // instance.
            private set
            {
                config = value;
                NotifyPropertyChanged("Config");
            }
        }

        /// <summary>
        /// CanExecute starts false and is only set true here, so the command is disabled unless a
        /// normal or Selretec reader is selected; an HID selection alone does not enable it.
        /// </summary>
        private void ClearTagListCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (SelretecReaderSelected || ReaderSelected)
            {
                e.CanExecute = true;
            }
        }

        private void ClearTagListCommandExecute(object sender, ExecutedRoutedEventArgs e)
        {
            // When both kinds are selected, only the Selretec reader's tag list is cleared.
            if (SelretecReaderSelected)
            {
                // Clears the held-tag list on the selected Selretec reader; no other reader is
                // affected.
                SelectedSelretecReader.Reader.HoldTagModeRemoveAllTags();
            }
            else if (ReaderSelected)
            {
                SelectedReader.Reader.HoldTagModeRemoveAllTags();
            }
        }


        public ReaderItem SelectedReader
        {
            get { return selectedReader; }
            // Setting null through this setter has the same effect as SetSelectedReaderToNull:
            // both notifications are raised and ReaderSelected becomes false.
            private set
            {
                selectedReader = value;
                // Keeps ReaderSelected in step with SelectedReader; the same pattern holds for the
                // Selretec and HID readers.
                ReaderSelected = selectedReader != null;
                NotifyPropertyChanged("SelectedReader");
            }
        }

        public SelretecReaderItem SelectedSelretecReader { 
            get{ return selectedSelretecReader; }
            private set
            {
                selectedSelretecReader = value;
                SelretecReaderSelected = selectedSelretecReader != null;
                NotifyPropertyChanged("SelectedSelretecReader");
            }
        }

        public HidReaderItem SelectedHidReader
        {
            get { return selectedHidReader; }
            private set
            {
                selectedHidReader = value;
                HidReaderSelected = selectedHidReader != null;
                NotifyPropertyChanged("SelectedHidReader");
            }
        }

        /// <summary>
        /// Private setter; it changes only through the Selected reader setters and the ToNull
        /// helpers, which keep it equal to whether the matching reader is non-null.
        /// </summary>
        public bool ReaderSelected
        {
            get { return readerSelected; }
            private set
            {
                readerSelected = value;
                NotifyPropertyChanged("ReaderSelected");
            }
        }

        public bool SelretecReaderSelected
        {
            get { return selretecReaderSelected; }
            private set
            {
                selretecReaderSelected = value;
                NotifyPropertyChanged("SelretecReaderSelected");
            }
        }

        public bool HidReaderSelected
        {
            get { return hidReaderSelected; }
            private set
            {
                hidReaderSelected = value;
                NotifyPropertyChanged("HidReaderSelected");
            }
        }

        /// <summary>
        /// Set true when the first reader is added and false when readerItemList becomes empty in
        /// manager_readerListChanged.
        /// </summary>
        public bool ReaderAvailable
        {
            get { return readerAvailable; }
            private set
            {
                readerAvailable = value;
                NotifyPropertyChanged("ReaderAvailable");
            }
        }

        public bool SelretecReaderAvailable
        {
            get { return selretecReaderAvailable; }
            private set
            {
                selretecReaderAvailable = value;
                NotifyPropertyChanged("SelretecReaderAvailable");
            }
        }






        #endregion BoundProperties
        //////////////////////////////////////////////////////////////////////////////////////////////

        //=============== functions ====/////////



        private void SetSelectedReaderToNull()
        {
            // Writes the field directly and raises the notification itself, then clears the flag
            // through its setter, so listeners see SelectedReader change before ReaderSelected.
            selectedReader = null;
            NotifyPropertyChanged("SelectedReader");
            ReaderSelected = false;


        }

        private void SetSelectedSelretecReaderToNull()
        {
            selectedSelretecReader = null;
            NotifyPropertyChanged("SelectedSelretecReader");
            SelretecReaderSelected = false;


        }

        private void SetSelectedHidReaderToNull()
        {
            selectedHidReader = null;
            NotifyPropertyChanged("SelectedHidReader");
            HidReaderSelected = false;
        }
        /////////////////=======Manager Events =======//////////////////
        private void InitializeManager()
        {
            // All reader kinds come from this single manager, and each list-change event has its
            // own handler here.
            manager = new ReaderManagement.Manager(APPDATAFOLDER, false);
            manager.scanCompleted += manager_scanCompleted;
            manager.readerListChanged += manager_readerListChanged;
            manager.selretecReaderListChanged += manager_selretecReaderListChanged;
            manager.newHIDReaderList += manager_newHIDReaderList;

            // LF readers are reported through the manager's LF member by a separate event and feed
            // the sensor chart.
            manager.LF.LFreaderListChanged += LF_LFreaderListChanged;
        }
        private int MeasurementResolution
        {
            get { return measurementResolution; }
            set { measurementResolution = value; }
        }

        /// <summary>
        /// Handles only the ReaderAdded and ReaderRemoved actions and ignores any other. Any
        /// removal unsubscribes and clears every sensor reader, not only the one that was removed.
        /// </summary>
        private void LF_LFreaderListChanged(object sender, LFReaderListChangedEventArgs e)
        {
            if (e.action == ReaderListAction.ReaderAdded)
            {
                sensorItemList.Add(e.reader);
                // The handler is attached once per added reader; the removal branch detaches it
                // from each reader before the list is cleared.
                e.reader.SensorDataReceived += reader_SensorDataReceived;
            }
            if (e.action == ReaderListAction.ReaderRemoved)
            {
                foreach (var sensorReader in sensorItemList)
                {
                    sensorReader.SensorDataReceived -= reader_SensorDataReceived;
                }
                sensorItemList.Clear();
            }
        }

        private void reader_SensorDataReceived(object sender, SensorDataReceivedEventArgs e)
        {
             // Passes 0 as the time offset, so each point's Time equals cnt at the moment it is
             // added.
             AddSensorData(this, e.Hum, e.Temp, 0);    
        }

        /// <summary>
        /// Collects one sample per call. Until cnt passes measurementResolution the chart only
        /// grows (cnt rises 0 to 26 with the value 25), then each new sample is added and the
        /// oldest removed, so the point count stays fixed from then on. Any exception is swallowed,
        /// so this handler never throws back into the reader.
        /// </summary>
        private void AddSensorData(object sender, double hum, double temp, double timeOffset)
        {
            try
            {
                
                // Reads the field directly, so MeasurementResolution must be set before the first
                // sample arrives.
                if (cnt > measurementResolution)
                {
                    // double.MinValue in the humidity marks an unknown reading; both labels show
                    // "unknown" and no point is added, so cnt stays unchanged.
                    if (hum == double.MinValue)
                    {
                        HumValue.Content = "unknown";
                        TempValue.Content = "unknown";
                    }
                    else
                    {
                        // Rounds to one decimal before display and storage: 45.26 becomes 45.3 and
                        // shows as "45.3 %". Because of the "##.0" format, 0.04 rounds to 0.0 and
                        // shows as ".0 %".
                        hum = Math.Round(hum, 1);
                        temp = Math.Round(temp, 1);
                        HumValue.Content = hum.ToString("##.0") + " %";
                        TempValue.Content = temp.ToString("##.0") + " °C";
                        // Time is timeOffset + cnt; cnt no longer changes once the window is full, so
                        // every later sample gets the same Time before TimeStep is called.
                        _sensorMeasurementCollection.Add(new SensorMeasurement
                        {
                            Humidity = hum,
                            Temperature = temp,
                            Time = timeOffset + cnt
                        });
                        // Removing the first point right after adding one keeps the count at 26,
                        // with the oldest sample dropped first.
                        _sensorMeasurementCollection.RemoveAt(0);
                        // TimeStep is called only in the full-window branch, after the add and
                        // remove.
                        _sensorMeasurementCollection.TimeStep();
                    }
                }
                else
                {
                    if (hum == double.MinValue)
                    {
                        HumValue.Content = "unknown";
                        TempValue.Content = "unknown";
                    }
                    else
                    {
                        hum = Math.Round(hum, 1);
                        temp = Math.Round(temp, 1);
                        HumValue.Content = hum.ToString("##.0") + " %";
                        TempValue.Content = temp.ToString("##.0") + " °C";
                        _sensorMeasurementCollection.Add(new SensorMeasurement
                        {
                            Humidity = hum,
                            Temperature = temp,
                            Time = timeOffset + cnt
                        });
                        // Counts only valid samples, so unknown readings do not move the chart
                        // toward its full size.
                        cnt++;
                    }
                }
            }
            catch (Exception)
            {

            }
        }

        private Color GetNextColor()
        {
            // Wraps before indexing: the seventh call finds the index equal to 6, resets it to 0
            // and returns the first color again.
            if (nextColorIndex == readerColors.Length)
                nextColorIndex = 0;
            return readerColors[nextColorIndex++];
        }
        private void manager_scanCompleted(object sender, ScanCompletedEventArgs e)
        {
            // Automatic scans return early, so only scans marked as not automatic are logged.
            if (e.AutomaticScan)
                return;

            if (e.ReaderCount == 0)
                AddMessageToLog("Scan complete: no new reader found");
            else
                AddMessageToLog("Scan complete: " + e.ReaderCount + " new reader found");
        }

        private void manager_readerListChanged(object sender, ReaderListChangedEventArgs e)
        {
            if (e.action == ReaderListAction.ReaderAdded)
            {
                // The event carries only a port name; if the manager no longer finds a reader on
                // that port, the event is ignored and nothing is added.
                var reader = manager.GetReader(e.portName);

                if (reader == null)
                    return;

                var item = new ReaderItem(reader, new SolidColorBrush(GetNextColor()));
                // The reader keeps a reference back to its ReaderItem through objRef.
                reader.objRef = item;
                readerItemList.Add(item);
                // Listeners are attached before InitializeReader is called, and the sound and
                // HF-power flags are copied from the reader after it.
                AddEventListener(item);
                item.Reader.InitializeReader();
                item.CanPlaySound = reader.AllowSoundPlay;
                item.CanHfFieldPowerSet = reader.AllowHfPowerSet;
                FirstReaderTagListUpdate(item);

                if (!ReaderAvailable)
                    ReaderAvailable = true;

                // Readers whose port name starts with "TEST" are switched to a fixed scan mode
                // right after they are added.
                if (item.Reader.PortName.StartsWith("TEST"))
                    item.Reader.ChangeScanMode(true, true, true, true, false, false, true);

                AddMessageToLog(reader.PortName, "Reader added");
            }
            else
            {
                // The loop breaks right after removing the match; continuing to enumerate
                // readerItemList after Remove would throw InvalidOperationException.
                foreach (var item in readerItemList)
                {
                    if (item.Reader.PortName == e.portName)
                    {
                        // A selected reader also clears the selection, resets the tray and
                        // rebuilds the memory grid; a reader that is only shown is just hidden and
                        // taken out of the tag display.
                        if (item.IsSelected)
                        {
                            item.IsSelected = false;
                            SetSelectedReaderToNull();
                            item.Show = false;
                            displayedReader.Remove(item);
                            ModifyTagDisplay(item);
                            ResetTrayCollection();
                            CreateMemGrid();
                        }
                        else if (item.Show)
                        {
                            item.Show = false;
                            displayedReader.Remove(item);
                            ModifyTagDisplay(item);
                        }
                        readerItemList.Remove(item);
                        RemoveEventListener(item);
                        AddMessageToLog(e.portName, "Reader removed");

                        // ReaderAvailable turns false only when the last reader is removed,
                        // mirroring the first-add check in the ReaderAdded branch.
                        if (readerItemList.Count == 0)
                            ReaderAvailable = false;

                        break;
                    }
                }
            }
        }
    }
}
