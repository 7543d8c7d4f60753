/*
 * A bindable row for the user list: the shown columns raise PropertyChanged, while the id,
 * password and raw role and dates stay in plain fields that bindings cannot see.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using CommonLibs;

namespace Database
{
    /// <summary>
    /// One row of the user list that SystemSetupPage binds.
    /// </summary>
    public class UserListItem : INotifyPropertyChanged
    {
        /// <summary>
        /// Role, CreationDate and ExpireDate are the shown labels; RoleVal, Creation and Expire
        /// the values they are made from.
        /// </summary>
        public int Id;
        public string Password;
        /// <summary>
        /// RoleVal, Creation and Expire raise no change notice, so changing one leaves the shown
        /// Role, CreationDate or ExpireDate as it was until that label is set too.
        /// </summary>
        public UserRoleEnum RoleVal;
        public DateTime Creation;
        public DateTime Expire;

        private bool _isChecked;
        private string _name;
        private string _role;
        private string _creationDate;
        private string _expireDate;

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string v)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(v));
        }

        /// <summary>
        /// IsChecked notifies on every set, unchanged value or not, like the other shown columns.
        /// </summary>
        public bool IsChecked
        {
            get => _isChecked;
            set
            {
                _isChecked = value;
                OnPropertyChanged("IsChecked");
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

        public string Role
        {
            get => _role;
            set
            {
                _role = value;
                OnPropertyChanged("Role");
            }
        }

        public string CreationDate
        {
            get => _creationDate;
            set
            {
                _creationDate = value;
                OnPropertyChanged("CreationDate");
            }
        }

        public string ExpireDate
        {
            get => _expireDate;
            set
            {
                _expireDate = value;
                OnPropertyChanged("ExpireDate");
            }
        }
    }
}
