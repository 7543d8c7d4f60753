/*
 * A selectable list entry pairing a name, an image and a record period. Only IsSelectable raises
 * PropertyChanged, so bound views update when it changes but not when the other properties change.
 */
using System.Windows.Media;

namespace ECG
{
    public class ImageTextItem : System.ComponentModel.INotifyPropertyChanged
    {
        public string Name { get; set; }
        public ImageSource Picture { get; set; }
        public CommonLibs.RecordPeriodEnum Period { get; set; }

        private bool _isSelectable;
        public bool IsSelectable
        {
            get
            {
                return _isSelectable;
            }
            set
            {
                _isSelectable = value;
                OnPropertyChanged("IsSelectable");
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string v)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(v));
        }
    }
}
