/*
 * Holds a phone number, a numeric id and a window object for data binding, and raises
 * PropertyChanged when any of those three is set; RowID and LineNum are plain fields that notify
 * no one.
 */
using System.Windows;

namespace Fly
{
    public class NWindow : System.ComponentModel.INotifyPropertyChanged
    {

        string _PhoneNum;
        public string PhoneNum
        {
            get { return _PhoneNum; }
            set
            {
                // Returns early on an unchanged value so bound views are not refreshed for
                // nothing.
                if (_PhoneNum == value)
                {
                    return;
                }
                _PhoneNum = value;
                this.OnPropertyChanged("PhoneNum");
            }
        }

        public int RowID;
        ulong id;
        public ulong Id
        {
            get { return id; }
            set
            {
                if (id == value)
                {
                    return;
                }
                id = value;
                this.OnPropertyChanged("Id");
            }
        }

        public int LineNum;

        object window;
        public object Window
        {
            get { return window; }
            set
            {
                // This setter has no equality check, so assigning the same object still raises the
                // event.
                window = value;
                this.OnPropertyChanged("Window");
            }
        }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            // The local copy means a handler removed by another thread between the check and the
            // call can't cause a null reference.
            System.ComponentModel.PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
    }
}
