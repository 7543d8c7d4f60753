using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using CommonLibs;

namespace ECG.FileFormat
{
    /// <summary>
    /// Writes a resting study as OBF, the intermediate text that FileConversion turns into MFER
    /// and XML: "KEY=value" lines for the patient, hospital and record (PATIENT_ID, PATIENT_NAME
    /// as Last^First, BIRTHDAY yyyyMMdd, SEX M/F/U, AGE, HEIGHT, WEIGHT, HOSPITAL, DOCTOR,
    /// RECORD_TIME yyyyMMddHHmmss, SAMPLING, CHANNELS, SAMPLES); with IsRhythmParameter a RHYTHM
    /// line (HR, PR, QRS, QT, QTc, P, QRS and T axes); with IsInterpretation one STATEMENT line per
    /// interpretation statement (upper case with IsCapsLock); then one LEAD=name:samples line per
    /// lead (µV, comma-separated).
    /// </summary>
    public class OBFWriter
    {
        public bool IsRhythmParameter { get; set; }
        public bool IsInterpretation { get; set; }
        public bool IsCapsLock { get; set; }
        public string TargetPath { get; set; }

        public void WriteFrom(RestingFile file)
        {
            var patient = file.GetPatientInfo();
            var hospital = file.GetHospitalInfo();
            var wave = file.GetWaveData();
            var samples = wave.Duration * wave.Sampling;
            var text = new StringBuilder();
            void Line(string key, object value) => text.Append(key).Append('=').Append(System.Convert.ToString(value, CultureInfo.InvariantCulture)).Append('\n');
            Line("PATIENT_ID", patient.PatientId);
            Line("PATIENT_NAME", Utils.GetDICOMFullName(patient.FirstName, patient.LastName));
            Line("BIRTHDAY", patient.Birthday.ToString("yyyyMMdd", CultureInfo.InvariantCulture));
            Line("SEX", patient.Gender == GenderEnum.Man ? "M" : patient.Gender == GenderEnum.Woman ? "F" : "U");
            Line("AGE", patient.Age);
            Line("HEIGHT", patient.Height > 0 ? patient.Height.ToString(CultureInfo.InvariantCulture) : "");
            Line("WEIGHT", patient.Weight > 0 ? patient.Weight.ToString(CultureInfo.InvariantCulture) : "");
            Line("HOSPITAL", hospital.Hospital);
            Line("DOCTOR", hospital.Doctor);
            Line("RECORD_TIME", file.GetStudyInfo().RecordTime.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture));
            Line("SAMPLING", wave.Sampling);
            Line("CHANNELS", wave.Channels);
            Line("SAMPLES", samples);
            if (IsRhythmParameter)
            {
                var r = file.GetRhythmParameter();
                Line("RHYTHM", string.Join(",", r.HeartRate, r.R_PRint, r.R_QRSdur, r.R_QTint, r.R_QTCint, r.R_Paxis, r.R_QRSaxis, r.R_Taxis));
            }
            if (IsInterpretation)
            {
                foreach (var code in file.GetDiagnosisName().NameCode ?? new int[0])
                {
                    var statement = Properties.Resources.ResourceManager.GetString("G" + code);
                    if (!string.IsNullOrEmpty(statement))
                    {
                        Line("STATEMENT", IsCapsLock ? statement.ToUpper() : statement);
                    }
                }
            }
            var labels = wave.Channels == 7 ? file.GetMorphologyParameter().VetCh : file.GetMorphologyParameter().Ch;
            for (var ch = 0; ch < wave.Channels; ch++)
            {
                Line("LEAD", labels[ch] + ":" + string.Join(",", file.Wave.Skip(ch * samples).Take(samples)));
            }
            File.WriteAllText(TargetPath, text.ToString(), new UTF8Encoding(false));
        }
    }
}
