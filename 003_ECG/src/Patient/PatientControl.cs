using System.Windows;
using System.Windows.Controls;
using CommonLibs;
using Database;

namespace ECG.Patient
{
    /// <summary>
    /// The top bar's identity line.
    /// </summary>
    public abstract class IdentityControl : UserControl
    {
        protected readonly TextBlock _text = new TextBlock { FontSize = 18, VerticalAlignment = VerticalAlignment.Center };

        protected IdentityControl()
        {
            Content = _text;
        }
    }

    /// <summary>
    /// The top bar's identity of the patient: ID, name, age and gender.
    /// </summary>
    public class PatientControl : IdentityControl
    {
        private PatientInfo _patient;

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
    public class PetControl : IdentityControl
    {
        private PetInfo _pet;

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
