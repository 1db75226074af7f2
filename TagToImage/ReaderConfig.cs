/*
 * Describes a reader by its id, an optional header and a list of antenna configurations. Two
 * constructors build a new list that numbers antennas from 1 up to a given count. The third
 * constructor and CreateReaderConfig take a list that has already been built, and
 * CreateReaderConfig copies each AntennaItem's number, selection and position data into a new
 * AntennaConfig. Each setter raises PropertyChanged, and Antennas can only be replaced from inside
 * the class.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using ReaderManagement;

namespace TagToImage
{
    /// <summary>
    /// Contains information about a reader and its configuration (mapped antennas).
    /// </summary>
    public class ReaderConfig : INotifyPropertyChanged
    {
        #region PropertyChanged event

        private PropertyChangedEventHandler _internalPropertyChanged;

        #endregion

        #region Private fields

        private string id;

        private bool useHeader;

        private string header;

        private ObservableCollection<AntennaConfig> antennas;

        #endregion

        #region Constructors

        public ReaderConfig(string id, int antCount, string header)
        {
            this.Id = id;

            // A null or empty header turns the header off. For example, a header of "" leaves
            // UseHeader false and Header null.
            if ((header != null) && (header != ""))
            {
                UseHeader = true;
                this.Header = header;
            }
            else
            {
                UseHeader = false;
                this.Header = null;
            }

            Antennas = new ObservableCollection<AntennaConfig>();

            // This must come after Antennas is created, because ChangeAntCount clears and then
            // fills that collection.
            ChangeAntCount(antCount);
        }

        public ReaderConfig(string id, int antCount)
        {
            this.Id = id;
            UseHeader = false;
            Header = null;

            Antennas = new ObservableCollection<AntennaConfig>();

            ChangeAntCount(antCount);
        }

        /// <summary>
        /// A null header forces UseHeader to false whatever the useHeader argument says. An empty
        /// string is kept and used as given, unlike in the first constructor.
        /// </summary>
        public ReaderConfig(string id, ObservableCollection<AntennaConfig> antennas, bool useHeader, string header)
        {
            this.Id = id;

            if (header == null)
            {
                UseHeader = false;
                this.Header = null;
            }
            else
            {
                UseHeader = useHeader;
                this.Header = header;
            }

            // The caller's collection object is stored as it is, so any later changes the caller
            // makes to it also show up here.
            Antennas = antennas;
        }

        #endregion

        #region Public events

        // State-update events

        public event PropertyChangedEventHandler PropertyChanged
        {
            add { _internalPropertyChanged += value; }
            remove { _internalPropertyChanged -= value; }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// When there are no subscribers the handler is null and the event is skipped.
        /// </summary>
        private void NotifyPropertyChanged(string info)
        {
            if (this._internalPropertyChanged != null)
            {
                this._internalPropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        #endregion

        #region Public properties

        public string Id
        {
            get { return id; }
            set 
            { 
                id = value;
                NotifyPropertyChanged("Id");
            }
        }

        public bool UseHeader
        {
            get { return useHeader; }
            set
            {
                useHeader = value;
                NotifyPropertyChanged("UseHeader");
            }
        }

        public string Header
        {
            get { return header; }
            set
            {
                header = value;
                NotifyPropertyChanged("Header");
            }
        }

        public ObservableCollection<AntennaConfig> Antennas
        {
            get { return antennas; }
            // The setter is private, so outside code can change the antenna list's contents but
            // cannot swap the whole collection.
            private set
            {
                antennas = value;
                NotifyPropertyChanged("Antennas");
            }
        }

        #endregion

        /// <summary>
        /// Rebuilds the list with antennas numbered 1 to antCount. For example, 3 gives antennas 1,
        /// 2 and 3. A count of 0 or less leaves the list empty.
        /// </summary>
        private void ChangeAntCount(int antCount)
        {
            Antennas.Clear();
            for (int i = 0; i < antCount; i++)
            {
                Antennas.Add(new AntennaConfig(i + 1));
            }
            // Clear and Add already raise CollectionChanged on the collection; this call also
            // notifies listeners that are bound to the Antennas property itself.
            NotifyPropertyChanged("Antennas");
        }

        public static ReaderConfig CreateReaderConfig(string id, bool useHeader, string header, ReaderItem readerItem)
        {
            // Returns null when the id is null, when readerItem is null, or when the reader has no
            // antennas, so callers must check the result for null.
            if ((id == null) || (readerItem == null) || (readerItem.Antennas.Count == 0))
            {
                return null;
            }

            ObservableCollection<AntennaConfig> antennas = new ObservableCollection<AntennaConfig>();

            foreach (AntennaItem ant in readerItem.Antennas)
            {
                antennas.Add(new AntennaConfig(ant.Number, ant.IsSelected, ant.HasPosition, ant.HasPositionOnGrid, ant.PositionLeft, ant.PositionTop, ant.GridPositionLeft, ant.GridPositionTop));
            }

            // The header rules of the third constructor apply here, so a null header turns
            // UseHeader off.
            return new ReaderConfig(id, antennas, useHeader, header);
        }
    }
}
