/*
 * Bindable worklist row holding one patient and study, plus a collection that checks or unchecks
 * every row. Seven properties raise PropertyChanged: IsChecked, ID, LastName, FirstName,
 * BirthDate, Sex and ScheduleTime. The remaining data sits in public fields. GetPatientInfo and
 * SetPatientInfo copy between the row and a PatientInfo, converting the birth date between its
 * display string and a DateTime with a caller-supplied format. Both calls need the same format for
 * a round trip to succeed.
 */
using CommonLibs;

namespace Database
{
    using System;
    using System.Collections.ObjectModel;
    using System.ComponentModel;

    public class WorklistItem : INotifyPropertyChanged
    {
        /// <summary>
        /// Plain fields; changing them after binding does not notify a view.
        /// </summary>
        public int Key;
        public string AccessNumber;
        public string StudyUid;
        public string StudyDescription;
        public string Physician;

        private bool _isChecked;
        private string _id;
        private string _lastName;
        private string _firstName;
        /// <summary>
        /// The display string. The Birthday field holds the parsed DateTime, and the two can differ
        /// until GetPatientInfo parses this string again.
        /// </summary>
        private string _birthDate;
        /// <summary>
        /// Sex is a display string kept apart from the Gender enum. Neither copy method reads or
        /// writes Sex or ScheduleTime.
        /// </summary>
        private string _sex;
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

        public string LastName
        {
            get => _lastName;
            set
            {
                _lastName = value;
                OnPropertyChanged("LastName");
            }
        }

        public string FirstName
        {
            get => _firstName;
            set
            {
                _firstName = value;
                OnPropertyChanged("FirstName");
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

        public string Sex
        {
            get => _sex;
            set
            {
                _sex = value;
                OnPropertyChanged("Sex");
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

        /// <summary>
        /// Constant; every row reports the same study type.
        /// </summary>
        public string Study => "ECG";

        public int Age;
        public AgeEnum AgeUnit;

        public double Weight;
        public double Height;

        public RaceEnum Race;

        public GenderEnum Gender;

        public DateTime Birthday;

        public SmokeEnum Smoke;

        public bool Pacemaker;
        public string Department;
        public string RoomNum;

        /// <summary>
        /// Overwrites the Birthday field as a side effect. ParseExact with a null provider uses the
        /// current culture and throws if _birthDate is null or does not match dateFormat. For
        /// example, "15/03/1987" parses with "dd/MM/yyyy" but fails with "yyyy-MM-dd".
        /// </summary>
        public PatientInfo GetPatientInfo(string dateFormat)
        {
            Birthday = DateTime.ParseExact(_birthDate, dateFormat, null);
            return new PatientInfo
            {
                PatientId = _id,
                FirstName = _firstName,
                LastName = _lastName,
                Birthday = Birthday,

                Age = Age,
                AgeUnit = AgeUnit,

                Gender = Gender,
                Race = Race,

                Weight = Weight,
                Height = Height,
                Smoke = Smoke,

                Pacemaker = Pacemaker,
                Department = Department,
                RoomNum = RoomNum,

                Description = StudyDescription,
                AccessNum = AccessNumber,
                Physician = Physician
            };
        }
        /// <summary>
        /// Writes backing fields directly, so no PropertyChanged is raised for ID, FirstName,
        /// LastName or BirthDate, and a bound view keeps its old values. For example, a birthday of
        /// 15 March 1987 with "yyyy-MM-dd" stores "1987-03-15".
        /// </summary>
        public void SetPatientInfo(PatientInfo info, string dateFormat)
        {
            _id = info.PatientId;
            _firstName = info.FirstName;
            _lastName = info.LastName;
            _birthDate = info.Birthday.ToString(dateFormat);
            Birthday = info.Birthday;

            Age = info.Age;
            AgeUnit = info.AgeUnit;

            Gender = info.Gender;
            Race = info.Race;

            Weight = info.Weight;
            Height = info.Height;
            Smoke = info.Smoke;

            Pacemaker = info.Pacemaker;
            Department = info.Department;
            RoomNum = info.RoomNum;

            StudyDescription=info.Description; 
            AccessNumber=info.AccessNum;
            Physician=info.Physician;
        }
    }

    public class WorklistCollection : ObservableCollection<WorklistItem>
    {
        /// <summary>
        /// Write-only, applied to every row currently in the collection.
        /// </summary>
        public bool IsChecked
        {
            set
            {
                // Each assignment raises that row's own IsChecked notification.
                foreach (WorklistItem row in this)
                {
                    row.IsChecked = value;
                }
            }
        }
    }
}
