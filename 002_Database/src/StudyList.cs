/*
 * Bindable row models and collections for study and user lists. StudyListItem raises
 * PropertyChanged when IsChecked, RecordTime or Duration is set, so a bound view refreshes those
 * cells. Its public fields raise nothing. StudyCollection and UserCollection are observable
 * collections whose write-only IsChecked pushes one check state to every item they hold.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using CommonLibs;


namespace Database
{
    public class StudyListItem : INotifyPropertyChanged
    {
        private bool _isChecked = false;
        private string _recordTime;
        private string _duration;

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Fires on every set, even when the new value equals the old one.
        /// </summary>
        private void OnPropertyChanged(string v)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(v));
        }

        public bool IsChecked
        {
            get => _isChecked;
            set
            {
                _isChecked = value;
                this.OnPropertyChanged("IsChecked");
            }
        }

        /// <summary>
        /// Id, Period, FileName and CreationTime are plain fields, so changing them after binding
        /// does not update a view.
        /// </summary>
        public int Id;
        public RecordPeriodEnum Period;

        public string RecordTime
        {
            get => _recordTime;
            set
            {
                _recordTime = value;
                this.OnPropertyChanged("RecordTime");
            }
        }

        public string Duration
        {
            get => _duration;
            set
            {
                _duration = value;
                this.OnPropertyChanged("Duration");
            }
        }

        public string FileName;
        public DateTime CreationTime;
    }

    public class StudyCollection : ObservableCollection<StudyListItem>
    {
        /// <summary>
        /// Has no getter, so the collection's overall check state cannot be read back. Setting it
        /// on an empty collection does nothing, and each item raises its own change event.
        /// </summary>
        public bool IsChecked
        {
            set
            {
                foreach (var info in this)
                {
                    info.IsChecked = value;
                }
            }
        }
    }

    /// <summary>
    /// Same pattern as StudyCollection, applied to UserListItem rows.
    /// </summary>
    public class UserCollection : ObservableCollection<UserListItem>
    {
        public bool IsChecked
        {
            set
            {
                foreach (var info in this)
                {
                    info.IsChecked = value;
                }
            }
        }
    }
}
