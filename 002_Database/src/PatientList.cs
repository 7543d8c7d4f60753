/*
 * Row models for the patient and pet lists, and observable collections to hold them. Each row
 * keeps its table key in a plain field and exposes its shown columns as string properties that
 * raise PropertyChanged on every set, so a bound grid refreshes one cell when a value changes,
 * while the collection itself reports rows being added or removed.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using CommonLibs;

namespace Database
{
    /// <summary>
    /// One row of the patient list. Key is the PatientTable key.
    /// </summary>
    public class PatientListItem : INotifyPropertyChanged
    {
        /// <summary>
        /// A plain field rather than a property: it raises no change notice and WPF bindings cannot
        /// reach it, so it serves only to find the PatientTable row again.
        /// </summary>
        public int Key;

        private bool _isChecked;
        private string _iD;
        private string _lastName;
        private string _firstName;
        /// <summary>
        /// BirthDate, Sex and RegisteredDate are held as display text, formatted before they are
        /// set; nothing here parses them back.
        /// </summary>
        private string _birthDate;
        private string _sex;
        private string _registeredDate;

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The names passed in are string literals that must match the property names exactly, or a
        /// bound view will not refresh that column.
        /// </summary>
        private void OnPropertyChanged(string v)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(v));
        }

        public bool IsChecked
        {
            get => _isChecked;
            // Setters notify even when the new value equals the old one, since there is no
            // equality check.
            set
            {
                _isChecked = value;
                OnPropertyChanged("IsChecked");
            }
        }

        public string ID
        {
            get => _iD;
            set
            {
                _iD = value;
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

        public string RegisteredDate
        {
            get => _registeredDate;
            set
            {
                _registeredDate = value;
                OnPropertyChanged("RegisteredDate");
            }
        }
    }

    public class PatientCollection : ObservableCollection<PatientListItem>
    {
    }

    /// <summary>
    /// One row of the pet list. Key is the PetTable key.
    /// </summary>
    public class PetListItem : INotifyPropertyChanged
    {
        /// <summary>
        /// As in PatientListItem, the key is a field, invisible to bindings, that leads back to the
        /// PetTable row.
        /// </summary>
        public int Key;

        private bool _isChecked;
        private string _iD;
        private string _name;
        private string _client;
        private string _birthDate;
        /// <summary>
        /// Species is a label string, not the SpeciesEnum that PetInfo stores.
        /// </summary>
        private string _species;
        private string _registeredDate;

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
            get => _iD;
            set
            {
                _iD = value;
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

        public string Species
        {
            get => _species;
            set
            {
                _species = value;
                OnPropertyChanged("Species");
            }
        }

        public string RegisteredDate
        {
            get => _registeredDate;
            set
            {
                _registeredDate = value;
                OnPropertyChanged("RegisteredDate");
            }
        }
    }

    /// <summary>
    /// Like PatientCollection, this adds nothing to ObservableCollection; edits inside a row reach
    /// the view through the row's own PropertyChanged.
    /// </summary>
    public class PetCollection : ObservableCollection<PetListItem>
    {
    }
}
