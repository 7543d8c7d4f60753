using System.Windows;
using System.Windows.Controls;
using CommonLibs;
using Database;

namespace ECG.Patient
{
    /// <summary>
    /// The top bar's identity of the patient: ID, name, age and gender.
    /// </summary>
    public class PatientControl : UserControl
    {
        private readonly TextBlock _text = new TextBlock { FontSize = 18, VerticalAlignment = VerticalAlignment.Center };
        private PatientInfo _patient;

        public PatientControl()
        {
            Content = _text;
        }

        public PatientInfo Patient
        {
            get => _patient;
            set
            {
                _patient = value;
                _text.Text = value == null ? "" :
                    $"{value.PatientId}   {Utils.GetLocalizedFullName(value.FirstName ?? "", value.LastName ?? "", ECGSettings.Language)}   " +
                    $"{value.Age} {Utils.CalendarUnit(value.AgeUnit)}   {Utils.GenderLabelFrom((int)value.Gender)}";
            }
        }
    }

    /// <summary>
    /// The top bar's identity of the pet: ID, name, client, age and species.
    /// </summary>
    public class PetControl : UserControl
    {
        private readonly TextBlock _text = new TextBlock { FontSize = 18, VerticalAlignment = VerticalAlignment.Center };
        private PetInfo _pet;

        public PetControl()
        {
            Content = _text;
        }

        public PetInfo Pet
        {
            get => _pet;
            set
            {
                _pet = value;
                _text.Text = value == null ? "" :
                    $"{value.PetId}   {value.Name} ({value.Client})   {value.Age} {Utils.CalendarUnit(value.AgeUnit)}   {Utils.SpeciesLabelFrom((int)value.Species)}";
            }
        }
    }
}
