/*
 * Holds the program's configuration and moves it between memory, the user settings and two XML
 * files in the app data folder. Tag image assignments and reader/antenna setups are read from and
 * written to their own XML files with XmlTextReader and XmlWriter. Display and tray values go
 * through Properties.Settings: their property setters write into the settings object, and
 * WriteAppConfig later saves it. The main window is used for loading, because tags are linked to
 * it and saved toggle and window states are pushed into its controls. Every property raises
 * PropertyChanged so bound views refresh.
 */
using System;
using System.Linq;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows.Media;
using System.Drawing;
using System.ComponentModel;
using System.Windows;

namespace TagToImage
{
    public class Configuration : INotifyPropertyChanged
    {
        /// <summary>
        /// Both file paths are built once per instance from MainWindow.APPDATAFOLDER; tags and
        /// readers use separate XML files, while the remaining values go through
        /// Properties.Settings.
        /// </summary>
        private readonly string TAGCONFIGSFILEPATH = System.IO.Path.Combine(MainWindow.APPDATAFOLDER, "Tags.xml");
        private readonly string READERCONFIGSFILEPATH = System.IO.Path.Combine(MainWindow.APPDATAFOLDER, "Reader.xml");

        /// <summary>
        /// Owning window; ReadTagConfigs links each loaded tag to it and ReadAppConfig pushes
        /// toggle states, window state and tray tag size into it, so it must be set before either
        /// runs.
        /// </summary>
        private MainWindow mainWin;

        //--------Properties that are copied from the program settings--------

#region ConfigPropertyDefinitions
        private ObservableCollection<ReaderConfig> readerConfigs;
        /// <summary>
        /// ReadReaderConfigs only appends to this collection and never clears it, so a reload keeps
        /// the existing entries and skips file entries whose ID is already present.
        /// </summary>
        public ObservableCollection<ReaderConfig> ReaderConfigs
        {
            get { return this.readerConfigs; }
            set
            {
                this.readerConfigs = value;
                this.NotifyPropertyChanged("ReaderConfigs");
            }
        }

        /// <summary>
        /// Stays sorted by TagConfig.CompareTo as long as entries are added through
        /// AddTagConfigSorted.
        /// </summary>
        private ObservableCollection<TagConfig> tagConfigs;
        /// <summary>
        /// Holds the list of all known Tags and their configuration.
        /// </summary>
        public ObservableCollection<TagConfig> TagConfigs
        {
            get { return this.tagConfigs; }
            set
            {
                this.tagConfigs = value;
                this.NotifyPropertyChanged("TagConfigs");
            }
        }

        private GridConfig gridConfiguration;
        public GridConfig GridConfiguration
        {
            get { return this.gridConfiguration; }
            set
            {
                this.gridConfiguration = value;
                this.NotifyPropertyChanged("GridConfiguration");
            }
        }

        private TrayConfig trayConfiguration;
        public TrayConfig TrayConfiguration
        {
            get { return this.trayConfiguration; }
            set
            {
                this.trayConfiguration = value;
                this.NotifyPropertyChanged("TrayConfiguration");
            }
        }

        /// <summary>
        /// Set to 50 by the constructor; nothing in this class reads it from or writes it to the
        /// user settings.
        /// </summary>
        private int maxLogLineCount;
        public int MaxLogLineCount
        {
            get { return this.maxLogLineCount; }
            set
            {
                this.maxLogLineCount = value;
                this.NotifyPropertyChanged("MaxLogLineCount");
            }
        }

        private string displayBackgroundImage;
        /// <summary>
        /// Path to the image to be used as the background of the Display tab.
        /// </summary>
        public string DisplayBackgroundImage
        {
            get { return this.displayBackgroundImage; }
            set
            {
                this.displayBackgroundImage = value;
                // Writing into the settings object only changes it in memory; the value reaches
                // disk when WriteAppConfig calls Save.
                Properties.Settings.Default.BackgroundImg = value;
                this.NotifyPropertyChanged("DisplayBackgroundImage");
            }
        }

        private System.Windows.Media.Stretch displayBackgroundStretch;
        /// <summary>
        /// Describes how the Display background image should to be stretched.
        /// </summary>
        public Stretch DisplayBackgroundStretch
        {
            get { return this.displayBackgroundStretch; }
            set
            {
                this.displayBackgroundStretch = value;
                // Stored as the enum's int value, which ReadAppConfig casts back to Stretch.
                Properties.Settings.Default.BackgroundStretch = (int)value;
                this.NotifyPropertyChanged("DisplayBackgroundStretch");
            }
        }

        private string defaultImageUri;
        /// <summary>
        /// The default Image to show for a Tag, if it lacks a specific image.
        /// Must NOT be null when saving!
        /// </summary>
        public string DefaultImageUri
        {
            get { return this.defaultImageUri; }
            set
            {
                this.defaultImageUri = value;
                Properties.Settings.Default.DefaultImageUri = value;
                this.NotifyPropertyChanged("DefaultImageUri");
            }
        }

        private string trayImageUri;
        public string TrayImageUri
        {
            get { return this.trayImageUri; }
            set
            {
                this.trayImageUri = value;
                Properties.Settings.Default.TrayImage = value;
                // The image is measured before TrayImageUri is announced, so listeners already
                // find TrayImageSize and KnowTrayImageSize updated.
                this.GetTrayImageSize();
                this.NotifyPropertyChanged("TrayImageUri");
            }
        }

        private System.Drawing.Point trayImageSize;
        public System.Drawing.Point TrayImageSize
        {
            get { return this.trayImageSize; }
            set
            {
                this.trayImageSize = value;
                // Point.IsEmpty is true only for (0,0), which GetTrayImageSize uses as its unknown
                // marker; a 64x32 image gives (64,32) and turns this flag on.
                this.KnowTrayImageSize = !value.IsEmpty;
                this.NotifyPropertyChanged("TrayImageSize");
            }
        }

        private bool knowTrayImageSize;
        public bool KnowTrayImageSize
        {
            get { return this.knowTrayImageSize; }
            set
            {
                this.knowTrayImageSize = value;
                this.NotifyPropertyChanged("KnowTrayImageSize");
            }
        }
#endregion //properties that are copied from program.settings

        /// <summary>
        /// Measures the image at TrayImageUri by loading it as a Bitmap, which the using
        /// declaration disposes when the try block ends. Any failure, such as a null or missing
        /// path or a file that is not an image, sets TrayImageSize to Point.Empty, and that turns
        /// KnowTrayImageSize off.
        /// </summary>
        private void GetTrayImageSize()
        {
            try
            {
                using Bitmap trayBitmap = new Bitmap(TrayImageUri);
                this.TrayImageSize = new System.Drawing.Point(trayBitmap.Width, trayBitmap.Height);
            }
            catch (System.Exception)
            {
                this.TrayImageSize = System.Drawing.Point.Empty;
            }
        }

        /// <summary>
        /// Sets the size of the tray image to be correct/to the actual size of a set Tray Image.
        /// </summary>
        public void SetRealTrayImageSize()
        {
            // When the size is unknown, the tray configuration keeps its current image size.
            if (KnowTrayImageSize)
            {
                TrayConfiguration.SetImageSizeTo(TrayImageSize.X, TrayImageSize.Y);
            }
        }

        /// <summary>
        /// Inserts conf before the first entry that compares greater, so entries equal to conf stay
        /// ahead of it and a sorted list stays sorted. Example: [A, C] plus B: A compares less, C
        /// compares greater at index 1, giving [A, B, C]. If no entry compares greater, conf is
        /// appended.
        /// </summary>
        public void AddTagConfigSorted(TagConfig conf)
        {
            for (int i = 0; i < TagConfigs.Count; i++)
            {
                if (this.tagConfigs[i].CompareTo(conf) > 0)
                {
                    TagConfigs.Insert(i, conf);
                    return;
                }
            }
            TagConfigs.Add(conf);
        }

        /// <summary>
        /// The background image, stretch and default tag image are set through their fields, so the
        /// user settings are left untouched until ReadAppConfig reads them.
        /// </summary>
        public Configuration(MainWindow mainWin)
        {
            this.TagConfigs = new ObservableCollection<TagConfig>();
            this.ReaderConfigs = new ObservableCollection<ReaderConfig>();
            this.GridConfiguration = new GridConfig();
            this.TrayConfiguration = new TrayConfig();
            this.MaxLogLineCount = 50;
            this.mainWin = mainWin;
            this.displayBackgroundImage = "";
            this.displayBackgroundStretch = Stretch.UniformToFill;
            this.defaultImageUri = "";
        }

        #region PropertyChanged Event Stuff
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged with the given property name; it does nothing when there are no
        /// subscribers.
        /// </summary>
        private void NotifyPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
        #endregion //propertychanged stuff

        #region read/write config

        /// <summary>
        /// Runs all three reads, tags, then app settings, then readers, even after an earlier one
        /// fails, and returns false if any failed. Each step keeps whatever it read before its own
        /// failure.
        /// </summary>
        public bool LoadAll()
        {
            Boolean success = true;

            if (!ReadTagConfigs())
            {
                success = false;
            }

            if (!ReadAppConfig())
            {
                success = false;
            }

            if (!ReadReaderConfigs())
            {
                success = false;
            }

            return success;
        }

        /// <summary>
        /// Saves tag config and app config to xml file
        /// </summary>
        /// <returns>bool so the calling method also knows</returns>
        public bool SaveAll()
        {
            // Writes the tag configs and app settings; reader configs are written through
            // SaveConfig or WriteReaderConfigs.
            Boolean success = true;
            if (!WriteTagConfigs())
            {
                success = false;
            }
            if (!WriteAppConfig())
            {
                success = false;
            }
            return success;
        }

        /// <summary>
        /// Writes only the selected parts and still tries each one after an earlier failure; with
        /// all three flags false nothing is written and the result is true.
        /// </summary>
        public bool SaveConfig(bool tagConfig, bool appConfig, bool readerConfig)
        {
            Boolean success = true;
            if (tagConfig)
            {
                if (!WriteTagConfigs())
                {
                    success = false;
                }
            }

            if (appConfig)
            {
                if (!WriteAppConfig())
                {
                    success = false;
                }
            }

            if (readerConfig)
            {
                if (!WriteReaderConfigs())
                {
                    success = false;
                }
            }

            return success;
        }

        /// <summary>
        /// Directory.CreateDirectory also creates any missing parent folders. Any exception becomes
        /// false, so the write methods stop before opening a file.
        /// </summary>
        private Boolean CreateAppDataDir()
        {
            try
            {
                if (!Directory.Exists(MainWindow.APPDATAFOLDER))
                {
                    Directory.CreateDirectory(MainWindow.APPDATAFOLDER);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Creates a file with a readerconfig tree.
        /// </summary>
        public bool WriteReaderConfigs()
        {
            // The write methods create the folder first, but the read methods do not. When the
            // folder is missing, their File.Create throws and they return false.
            if (!CreateAppDataDir())
            {
                return false;
            }

            try
            {
                // XmlWriter.Create replaces any existing file. The layout is a ReaderConfig root
                // holding one Reader element per config, with Antennas, UseHeader, an optional
                // Header and ID attributes, and one Antenna element per antenna inside it.
                System.Xml.XmlWriter xmlWriter = System.Xml.XmlWriter.Create(READERCONFIGSFILEPATH);

                xmlWriter.WriteStartElement("ReaderConfig");
                foreach (ReaderConfig rCon in this.ReaderConfigs)
                {
                    xmlWriter.WriteStartElement("Reader");
                    //An Attribute with a reader's antennacount is written.
                    xmlWriter.WriteAttributeString("Antennas", rCon.Antennas.Count.ToString());
                    xmlWriter.WriteAttributeString("UseHeader", rCon.UseHeader.ToString());
                    // Header is left out when null, and ReadReaderConfigs then keeps the header
                    // null for that reader.
                    if (rCon.Header != null)
                    {
                        xmlWriter.WriteAttributeString("Header", rCon.Header);
                    }
                    xmlWriter.WriteAttributeString("ID", rCon.Id);
                    foreach (AntennaConfig aC in rCon.Antennas)
                    {
                        //An element for each antenna is written.
                        xmlWriter.WriteStartElement("Antenna");
                        xmlWriter.WriteAttributeString("IsSelected", aC.IsSelected.ToString());
                        xmlWriter.WriteAttributeString("HasPositionOnGrid", aC.HasPositionOnGrid.ToString());
                        // Coordinate pairs are written only when their flag is set;
                        // ReadReaderConfigs uses NaN for any coordinate that is absent.
                        if (aC.HasPositionOnGrid)
                        {
                            xmlWriter.WriteAttributeString("GridPosLeft", aC.GridPositionLeft.ToString());
                            xmlWriter.WriteAttributeString("GridPosTop", aC.GridPositionTop.ToString());
                        }
                        xmlWriter.WriteAttributeString("HasPosition", aC.HasPosition.ToString());
                        if (aC.HasPosition)
                        {
                            xmlWriter.WriteAttributeString("PosLeft", aC.PositionLeft.ToString());
                            xmlWriter.WriteAttributeString("PosTop", aC.PositionTop.ToString());
                        }
                        xmlWriter.WriteEndElement();
                    }
                    xmlWriter.WriteEndElement();
                }
                xmlWriter.WriteEndElement();
                xmlWriter.Close();
                return true;
            }
            catch (System.Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Creates AntennaConfigs for all antennas with the configured values.
        /// </summary>
        public bool ReadReaderConfigs()
        {
            try
            {
                // A missing file is created empty and counts as success, with no readers added.
                if (!File.Exists(READERCONFIGSFILEPATH))
                {
                    File.Create(READERCONFIGSFILEPATH).Dispose();
                    return true;
                }

                // These locals collect the current Reader element and its antennas. A reader is
                // committed only when the next Reader element starts or the document ends.
                String header = null;
                String id = null;
                bool useHeader = false;
                ObservableCollection<AntennaConfig> aCs = new ObservableCollection<AntennaConfig>();
                using System.Xml.XmlTextReader xmlReader = new System.Xml.XmlTextReader(READERCONFIGSFILEPATH);
                // With no resolver, DTDs or entities referenced by the file are not fetched.
                xmlReader.XmlResolver = null;
                while (xmlReader.Read())
                {
                    if (xmlReader.NodeType == System.Xml.XmlNodeType.Element)
                        if (xmlReader.Name == "Reader")
                        {
                            // Commits the previous reader only if it had an ID, at least one
                            // antenna and no existing config with the same ID. Example: Reader
                            // ID=A with two Antenna elements, then Reader ID=B with none, adds A
                            // with antennas 1 and 2 and drops B. Antenna elements before the first
                            // Reader are dropped, because id is still null.
                            if (id != null)
                            {
                                if (aCs.Count > 0)
                                {
                                    bool found = false;
                                    foreach (ReaderConfig r in this.ReaderConfigs)
                                    {
                                        if (r.Id == id)
                                        {
                                            found = true;
                                        }
                                    }

                                    if (!found)
                                    {
                                        this.ReaderConfigs.Add(new ReaderConfig(id, aCs, useHeader, header));
                                    }
                                }
                            }
                            //Save id temporarily so a readerconfig is not added empty into the list.
                            header = null;
                            id = null;
                            useHeader = false;
                            aCs = new ObservableCollection<AntennaConfig>();
                            // The Antennas attribute is ignored; the count comes from the Antenna
                            // elements that follow. Convert.ToBoolean accepts the True/False text
                            // that bool.ToString writes and throws on other text, which ends the
                            // whole read with false.
                            while (xmlReader.MoveToNextAttribute())
                            {
                                switch (xmlReader.Name)
                                {
                                    case "UseHeader":
                                        useHeader = Convert.ToBoolean(xmlReader.Value);
                                        break;
                                    case "Header":
                                        header = xmlReader.Value;
                                        break;
                                    case "ID":
                                        id = xmlReader.Value;
                                        break;
                                    default:
                                        break;
                                }
                            }
                        }
                        else if (xmlReader.Name == "Antenna")
                        {
                            bool isSelected = false;
                            bool hasPosition = false;
                            // NaN marks a coordinate that the element does not carry.
                            double xPos = double.NaN;
                            double yPos = double.NaN;
                            bool hasGridPosition = false;
                            double xGridPos = double.NaN;
                            double yGridPos = double.NaN;
                            while (xmlReader.MoveToNextAttribute())
                            {
                                switch (xmlReader.Name)
                                {
                                    case "IsSelected":
                                        isSelected = Convert.ToBoolean(xmlReader.Value);
                                        break;
                                    case "HasPositionOnGrid":
                                        hasGridPosition = Convert.ToBoolean(xmlReader.Value);
                                        break;
                                    case "GridPosLeft":
                                        xGridPos = Convert.ToDouble(xmlReader.Value);
                                        break;
                                    case "GridPosTop":
                                        yGridPos = Convert.ToDouble(xmlReader.Value);
                                        break;
                                    case "HasPosition":
                                        hasPosition = Convert.ToBoolean(xmlReader.Value);
                                        break;
                                    case "PosLeft":
                                        xPos = Convert.ToDouble(xmlReader.Value);
                                        break;
                                    case "PosTop":
                                        yPos = Convert.ToDouble(xmlReader.Value);
                                        break;
                                    default:
                                        break;
                                }
                            }
                            // Antennas are numbered from 1 in document order within their reader,
                            // because aCs starts over at each Reader element.
                            aCs.Add(new AntennaConfig(aCs.Count + 1, isSelected, hasPosition, hasGridPosition, xPos, yPos, xGridPos, yGridPos));
                        }
                }
                // Commits the last reader with the same rules as inside the loop, since no later
                // Reader element triggers it.
                if (id != null)
                {
                    if (aCs.Count > 0)
                    {
                        bool found = false;
                        foreach (ReaderConfig r in this.ReaderConfigs)
                        {
                            if (r.Id == id)
                            {
                                found = true;
                            }
                        }

                        if (!found)
                        {
                            this.ReaderConfigs.Add(new ReaderConfig(id, aCs, useHeader, header));
                        }
                    }
                }
                xmlReader.Close();
                return true;
            }
            catch (Exception)
            {
                // Any parse or I/O exception returns false; readers committed before the failure
                // stay in ReaderConfigs.
                return false;
            }
        }

        /// <summary>
        /// Creates a file with configurations for all tags.
        /// </summary>
        /// <returns>Success Boolean</returns>
        public bool WriteTagConfigs()
        {
            if (!CreateAppDataDir())
            {
                return false;
            }

            try
            {
                // Overwrites the file with a TagConfig root that holds one Tag element per entry,
                // in list order, carrying its image URI and UID.
                System.Xml.XmlWriter xmlWriter = System.Xml.XmlWriter.Create(TAGCONFIGSFILEPATH);

                xmlWriter.WriteStartElement("TagConfig");
                foreach (TagConfig tC in this.TagConfigs)
                {
                    xmlWriter.WriteStartElement("Tag");
                    xmlWriter.WriteAttributeString("URI", tC.ImageUri);
                    xmlWriter.WriteAttributeString("UID", tC.Uid);
                    xmlWriter.WriteEndElement();
                }
                xmlWriter.WriteEndElement();
                xmlWriter.Close();
                return true;
            }
            catch (System.Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Reads tag configurations from file.
        /// Also links the not-null TagConfig Images to the MainWindow TagItem.
        /// </summary>
        /// <returns>Success Boolean</returns>
        public bool ReadTagConfigs()
        {
            try
            {
                // Reset is called on every existing entry before the list is emptied, so a reload
                // starts from an empty list.
                foreach (TagConfig tConf in this.TagConfigs)
                {
                    tConf.Reset();
                }
                TagConfigs.Clear();

                // A missing file is created empty, and the list stays empty.
                if (!File.Exists(TAGCONFIGSFILEPATH))
                {
                    File.Create(TAGCONFIGSFILEPATH).Dispose();
                    return true;
                }
                using System.Xml.XmlTextReader xmlReader = new System.Xml.XmlTextReader(TAGCONFIGSFILEPATH);
                xmlReader.XmlResolver = null;
                while (xmlReader.Read())
                {
                    if (xmlReader.NodeType == System.Xml.XmlNodeType.Element)
                        if (xmlReader.Name == "Tag")
                        {
                            //Stays null if the uid could not be read.
                            string uid = null;
                            //If a URI attribute for an image is found, it is saved temporarily.
                            string imgUri = null;
                            while (xmlReader.MoveToNextAttribute())
                            {
                                switch (xmlReader.Name)
                                {
                                    case "UID":
                                        uid = xmlReader.Value;
                                        break;
                                    case "URI":
                                        imgUri = xmlReader.Value;
                                        break;
                                    default:
                                        break;
                                }
                            }
                            // Tags missing either attribute are skipped. Duplicate UIDs are not
                            // checked, so each occurrence becomes its own entry.
                            if (uid != null && imgUri != null)
                            {
                                TagConfig tagC = new TagConfig(uid, imgUri, true);
                                //Link the tagconfig image source to the MainWindows TagItem (must happen before adding into ObservableCollection).
                                this.mainWin.LinkTagItem(tagC);
                                //Add tagconfig to TagConfigs-list.
                                this.AddTagConfigSorted(tagC);
                            }
                        }
                }
                xmlReader.Close();
                return true;
            }
            catch (System.Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Copies the saved user settings into the main window's toggles, its window state and tray
        /// tag size, and into this object's properties. The settings-backed setters write the same
        /// values back, so the only change to the settings is that a null BackgroundImg becomes an
        /// empty string.
        /// </summary>
        private bool ReadAppConfig()
        {
            try
            {
                mainWin.ToggleShowAnt.IsChecked = Properties.Settings.Default.ShowAntennaList;
                mainWin.ToggleShowLog.IsChecked = Properties.Settings.Default.ShowLog;
                mainWin.ToggleShowMem.IsChecked = Properties.Settings.Default.ShowMemory;
                mainWin.ToggleShowReader.IsChecked = Properties.Settings.Default.ShowReaderList;
                mainWin.ToggleShowMenu.IsChecked = Properties.Settings.Default.ShowMenu;

                DisplayBackgroundImage = Properties.Settings.Default.BackgroundImg ?? "";
                DisplayBackgroundStretch = (Stretch)Properties.Settings.Default.BackgroundStretch;
                DefaultImageUri = Properties.Settings.Default.DefaultImageUri;

                this.mainWin.WindowState = Properties.Settings.Default.IsMaximized ? WindowState.Maximized : WindowState.Normal;
                this.mainWin.ToggleShowFullscreen.IsChecked = Properties.Settings.Default.IsFullscreen;

                // The tray layout values go straight into TrayConfiguration and are not written
                // back to the settings by this class.
                this.TrayConfiguration.HorizontalMargin = Properties.Settings.Default.TrayHorizontalMargin;
                this.TrayConfiguration.VerticalMargin = Properties.Settings.Default.TrayVerticalMargin;
                this.TrayConfiguration.HorizontalSpacing = Properties.Settings.Default.TrayHorizontalSpacing;
                this.TrayConfiguration.VerticalSpacing = Properties.Settings.Default.TrayVerticalSpacing;
                this.mainWin.TrayTagSize = Properties.Settings.Default.TrayTagSize;
                // Assigning TrayImageUri also loads the image, which updates TrayImageSize and
                // KnowTrayImageSize.
                this.TrayImageUri = Properties.Settings.Default.TrayImage;
                this.TrayConfiguration.ImageHorizontalMargin = Properties.Settings.Default.TrayImageHorizontalMargin;
                this.TrayConfiguration.ImageVerticalMargin = Properties.Settings.Default.TrayImageVerticalMargin;
                this.TrayConfiguration.ImageHeight = Properties.Settings.Default.TrayImageHeight;
                this.TrayConfiguration.ImageWidth = Properties.Settings.Default.TrayImageWidth;
                this.TrayConfiguration.LEDBorderThickness = Properties.Settings.Default.TrayLEDBorderThickness;
                int len = System.Configuration.ConfigurationSettings.AppSettings.Count;
                return true;
            }
            catch (Exception)
            {
                // A failure part-way keeps the assignments made before it.
                return false;
            }
        }

        /// <summary>
        /// Saves the user settings, including every value the settings-backed setters have written
        /// since the last save.
        /// </summary>
        private bool WriteAppConfig()
        {
            try
            {
                Properties.Settings.Default.Save();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        #endregion //read/write config
    }
}
