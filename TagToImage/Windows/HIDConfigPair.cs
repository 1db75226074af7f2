/*
 * Holds one entry of a command list: a command number and a one-byte argument. Each change raises
 * PropertyChanged so bound controls refresh. IsSet starts false and becomes true whenever Command
 * is assigned, even to 0.
 */
using System.ComponentModel;

namespace TagToImage.Windows
{
    internal class HIDConfigPair : INotifyPropertyChanged
    {
        private int command;
        private byte argument;
        private bool isSet;

        public HIDConfigPair()
        {
            command = 0;
            argument = 0;
            isSet = false;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string info)
        {
            if (PropertyChanged != null) {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        public int Command
        {
            get { return command; }
            set
            {
                command = value;
                // Only Command marks the pair as set. Assigning Argument alone leaves IsSet false,
                // and the config window relies on that to end a list read back from registers.
                IsSet = true;
                NotifyPropertyChanged("Command");
            }
        }

        public byte Argument
        {
            get { return argument; }
            set
            {
                argument = value;
                NotifyPropertyChanged("Argument");
            }
        }

        public bool IsSet
        {
            get { return isSet; }
            set
            {
                isSet = value;
                NotifyPropertyChanged("IsSet");
            }
        }
    }
}
