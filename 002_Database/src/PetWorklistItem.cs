using CommonLibs;

namespace Database
{
    using System;
    using System.ComponentModel;

    /// <summary>
    /// One scheduled pet in the worklist, the twin of WorklistItem. WeightUnit and HeightUnit are
    /// the stored numbers of WeightEnum and HeightEnum.
    /// </summary>
    public class PetWorklistItem : INotifyPropertyChanged
    {
        public int Key;
        public string AccessNumber;
        public string StudyUid;
        public string StudyDescription;
        public string Physician;

        private bool _isChecked;
        private string _id;
        private string _name;
        private string _client;
        private string _birthDate;
        private string _scheduleTime;

        public event PropertyChangedEventHandler PropertyChanged;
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
                OnPropertyChanged("IsChecked");
            }
        }

        public string ID
        {
            get => _id;
            set
            {
                _id = value;
                OnPropertyChanged("ID");
            }
        }

        public string Name
        {
            get => _name;
            set
            {
                _name = value;
                OnPropertyChanged("Name");
            }
        }

        public string Client
        {
            get => _client;
            set
            {
                _client = value;
                OnPropertyChanged("Client");
            }
        }

        public string BirthDate
        {
            get => _birthDate;
            set
            {
                _birthDate = value;
                OnPropertyChanged("BirthDate");
            }
        }

        public string ScheduleTime
        {
            get => _scheduleTime;
            set
            {
                _scheduleTime = value;
                OnPropertyChanged("ScheduleTime");
            }
        }

        public DateTime Birthday;
        public int Age;
        public AgeEnum AgeUnit;
        public GenderEnum Gender;
        public NeuteredEnum Neutered;
        public SpeciesEnum Species;
        public PetBodyTypeEnum BodyType;
        public BreedsEnum Breeds;
        public double Weight;
        public double Height;
        public int WeightUnit;
        public int HeightUnit;
        public bool Pacemaker;
        public string Department;
        public string RoomNum;
    }
}
