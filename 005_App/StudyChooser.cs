/*
 * A modal picker over the database. The Pets checkbox switches the left list between patients and
 * pets, and picking an entry loads that owner's studies into the multi-select right list. Review
 * or Export closes the dialog with DialogResult true, but only once a study is chosen. Key,
 * Collection and Selected hold the choice, and Export tells which button closed it. Relisting the
 * owners clears Key, Collection and the study list, so no studies of an earlier owner remain.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using CommonLibs;
using Database;
using ECG;

namespace ECGApp
{
    /// <summary>
    /// Lets the user choose a patient (or a pet) and some of its studies from the database, for
    /// review or export.
    /// </summary>
    public class StudyChooser : Window
    {
        private readonly CheckBox _pets = new CheckBox { Content = "Pets", Margin = new Thickness(4) };
        private readonly ListBox _owners = new ListBox { Height = 360, Width = 320, Margin = new Thickness(4) };
        private readonly ListBox _studies = new ListBox { Height = 360, Width = 320, Margin = new Thickness(4), SelectionMode = SelectionMode.Extended };
        private readonly SecureSQLite3Interface _db = SecureSQLite3Interface.GetInstance();

        public bool IsVet => _pets.IsChecked == true;
        public int Key { get; private set; }
        public StudyCollection Collection { get; private set; }
        /// <summary>
        /// Sorts the chosen studies into Collection order rather than click order; Collection is
        /// set whenever studies are listed, so IndexOf always has a list to search.
        /// </summary>
        public List<StudyListItem> Selected => _studies.SelectedItems.Cast<StudyListItem>().OrderBy(s => Collection.IndexOf(s)).ToList();
        public bool Export { get; private set; }

        public StudyChooser()
        {
            Title = "Studies";
            SizeToContent = SizeToContent.WidthAndHeight;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            Owner = Application.Current.MainWindow;
            _owners.DisplayMemberPath = "Value";
            _studies.DisplayMemberPath = "RecordTime";
            _pets.Click += (s, e) => ListOwners();
            _owners.SelectionChanged += (s, e) => ListStudies();
            // IsDefault makes the Enter key act as Review.
            var review = new Button { Content = "Review", Width = 90, Margin = new Thickness(4), IsDefault = true };
            var export = new Button { Content = "Export", Width = 90, Margin = new Thickness(4) };
            review.Click += (s, e) => Close(false);
            export.Click += (s, e) => Close(true);
            Content = new StackPanel
            {
                Margin = new Thickness(8),
                Children =
                {
                    _pets,
                    new StackPanel { Orientation = Orientation.Horizontal, Children = { _owners, _studies } },
                    new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right, Children = { review, export } },
                },
            };
            ListOwners();
        }

        private void ListOwners()
        {
            var format = ECGSettings.DateFormat;
            // Cleared first, so switching between patients and pets never keeps the previous
            // owner's studies.
            Key = 0;
            Collection = null;
            _studies.ItemsSource = null;
            if (IsVet)
            {
                var pets = new PetCollection();
                _db.ReadPetCollection(null, 0, _db.ReadRecordCountFrom("PetTable"), format, pets);
                // Each entry carries the record key as Key and the shown text as Value, which
                // DisplayMemberPath "Value" displays.
                _owners.ItemsSource = pets.Select(p => new KeyValuePair<int, string>(p.Key, $"{p.ID}  {p.Name} ({p.Client})")).ToList();
            }
            else
            {
                var patients = new PatientCollection();
                _db.ReadPatientCollection(null, 0, _db.ReadRecordCountFrom("PatientTable"), format, patients);
                _owners.ItemsSource = patients.Select(p => new KeyValuePair<int, string>(p.Key, $"{p.ID}  {p.LastName} {p.FirstName}")).ToList();
            }
        }

        private void ListStudies()
        {
            // With no owner selected, the earlier state is left as it is.
            if (_owners.SelectedItem is KeyValuePair<int, string> owner)
            {
                Key = owner.Key;
                Collection = _db.ReadStudyCollection(owner.Key, ECGSettings.DateFormat);
                _studies.ItemsSource = Collection;
            }
        }

        private void Close(bool export)
        {
            // With no study selected, the click is ignored and the window stays open.
            if (_studies.SelectedItems.Count == 0)
            {
                return;
            }
            Export = export;
            // Setting DialogResult on a window shown with ShowDialog also closes it.
            DialogResult = true;
        }
    }
}
