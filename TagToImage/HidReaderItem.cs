/*
 * Wraps an HIDReader for data binding, with selection, visibility and a display header that raise
 * PropertyChanged on every assignment, even when the value is unchanged. Reader itself raises no
 * notification.
 */
using ReaderManagement;
using System.ComponentModel;

namespace TagToImage
{
    public class HidReaderItem:INotifyPropertyChanged
    {
        public HidReaderItem(HIDReader reader)
        {
            Reader = reader;
            IsSelected = false;
            // Taken from the reader's ToString once, so later changes to that text show only if
            // Header is reassigned.
            Header = Reader.ToString();
            Show = false;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public HIDReader Reader { get; set; }

        private bool isSelected;
        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                isSelected = value;
                this.NotifyPropertyChanged("IsSelected");
            }
        }

        private bool show;
        public bool Show
        {
            get { return show; }
            set
            {
                show = value;
                this.NotifyPropertyChanged("Show");
            }
        }

        private void NotifyPropertyChanged(string info)
        {
            // The event is null while nothing is subscribed, so this check avoids invoking it
            // then.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
        private string header;
        public string Header
        {
            get { return header; }
            set
            {
                header = value;
                this.NotifyPropertyChanged("Header");
            }
        }

    }
}
