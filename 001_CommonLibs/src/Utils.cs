/*
 * Static helpers shared by the ECG application's WPF screens, printing and storage code. Most are
 * lookups that turn paper speed, gain, record period, lead, filter, charset and settings values
 * into numbers or display labels, and they either throw NotImplementedException or fall back to a
 * default for values they do not list. The drawing helpers form a chain: GetPitch and GetUnitGrid
 * fix the size of one grid cell, and GetDataCountBy and GetWaveWidth build on that with the
 * paper-speed tables. Images pass from GetBitmapFrom through MergeBitmaps to SaveAs. Apart from
 * the read-only regex field, the only state touched is outside the class: files under AppData and
 * the working directory, the current thread's culture, and a NameScope set on an animated element.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Printing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using static CommonLibs.Properties.Resources;
using static System.DateTime;


namespace CommonLibs
{
    public static class Utils
    {
        /// <summary>
        /// Source of the last-input tick for GetIdleTime; the struct passed in must have cbSize set
        /// before the call.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern bool GetLastInputInfo(ref LASTINPUTINFO plii);

        /// <summary>
        /// Public wrappers over the kernel32 loader: LoadLibrary returns a module handle,
        /// GetProcAddress looks up an export in it, and FreeLibrary releases the handle once the
        /// caller is done with it.
        /// </summary>
        [DllImport("kernel32")]
        public static extern IntPtr LoadLibrary(string dllToLoad);

        [DllImport("kernel32")]
        public static extern IntPtr GetProcAddress(IntPtr hModule, string procedureName);

        [DllImport("kernel32")]
        public static extern bool FreeLibrary(IntPtr hModule);


        /// <summary>
        /// Walks up the visual tree starting from the object itself, so an object that already is a
        /// T is returned unchanged. The result is null when no ancestor is a T or when the argument
        /// is not a DependencyObject.
        /// </summary>
        public static T GetVisualParent<T>(object childObject) where T : Visual
        {
            var child = childObject as DependencyObject;
            while ((child != null) && !(child is T))
            {
                child = VisualTreeHelper.GetParent(child);
            }
            return child as T;
        }

        /// <summary>
        /// Collects every descendant of type T depth-first, in child order. A matching child is
        /// added but its own subtree is not searched, so a T nested inside another T is not
        /// returned.
        /// </summary>
        public static List<T> GetVisualChildCollection<T>(object parent) where T : Visual
        {
            var visualCollection = new List<T>();
            GetVisualChildCollection(parent as DependencyObject, visualCollection);
            return visualCollection;
        }

        private static void GetVisualChildCollection<T>(DependencyObject parent, List<T> visualCollection) where T : Visual
        {
            var count = VisualTreeHelper.GetChildrenCount(parent);
            for (var i = 0; i < count; i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                if (child is T) visualCollection.Add(child as T);
                else if (child != null) GetVisualChildCollection(child, visualCollection);
            }
        }

        /// <summary>
        /// Returns the first T found depth-first. Each child is tested, and its whole subtree is
        /// searched before the next sibling is tried. The result is null when none exists.
        /// </summary>
        public static T GetVisualChild<T>(DependencyObject parent) where T : Visual
        {
            T childItem = null;
            var numVisuals = VisualTreeHelper.GetChildrenCount(parent);

            for (var i = 0; i < numVisuals; i++)
            {
                var child = (Visual) VisualTreeHelper.GetChild(parent, i);
                childItem = child as T;

                if (childItem == null)
                    childItem = GetVisualChild<T>(child);

                if (childItem != null) break;
            }
            return childItem;
        }

        /// <summary>
        /// Returns a new array holding first followed by second, leaving both inputs unchanged;
        /// both must be non-null. Example: {1,2} and {3} give {1,2,3}.
        /// </summary>
        public static byte[] Combine(byte[] first, byte[] second)
        {
            var array = new byte[first.Length + second.Length];

            Buffer.BlockCopy(first, 0, array, 0, first.Length);
            Buffer.BlockCopy(second, 0, array, first.Length, second.Length);

            return array;
        }

        /// <summary>
        /// Removes the fraction of a second by subtracting the ticks past the last whole second, so
        /// 12:00:05.750 becomes 12:00:05.000. MinValue and MaxValue are returned as they are, which
        /// keeps MaxValue equal to itself for code that compares against it.
        /// </summary>
        public static DateTime Truncate(DateTime dateTime)
        {
            var d = TimeSpan.FromSeconds(1);
            return dateTime == MinValue || dateTime == MaxValue ? dateTime : dateTime.AddTicks(-(dateTime.Ticks % d.Ticks));
        }

        /// <summary>
        /// Counts decimal digits by dividing by ten until the value reaches zero: 1234 gives 4, and
        /// -56 gives 2 because integer division truncates toward zero. An input of 0 gives 0, not
        /// 1.
        /// </summary>
        public static int DigitFrom(int number)
        {
            int digit = 0;
            while (number != 0)
            {
                number /= 10;
                ++digit;
            }
            return digit;
        }

        /// <summary>
        /// When the culture is Korean and both names hold an OtherLetter character, the names are
        /// joined with no space. Every other case puts a space between them. In both forms the last
        /// name comes first.
        /// </summary>
        public static string GetLocalizedFullName(string firstName, string lastName, string culture)
        {
            var korean = culture == "ko-KR";
            var containHangul = IsContainHangul(lastName) && IsContainHangul(firstName);

            return korean && containHangul ? $"{lastName}{firstName}" : $"{lastName} {firstName}";
        }

        /// <summary>
        /// Builds a DICOM person name with the family and given components separated by a caret;
        /// GetNameFrom splits such a value back on the same caret.
        /// </summary>
        public static string GetDICOMFullName(string firstName, string lastName)
        {
            return $"{lastName}^{firstName}";
        }

        /// <summary>
        /// Returns true as soon as any character is in the Unicode OtherLetter category, which
        /// holds Hangul syllables along with letters of other caseless scripts. Null or empty input
        /// gives false.
        /// </summary>
        public static bool IsContainHangul(string s)
        {
            if (!string.IsNullOrEmpty(s))
                foreach (var c in s.ToCharArray())
                    if (char.GetUnicodeCategory(c) == System.Globalization.UnicodeCategory.OtherLetter)
                        return true;
            return false;
        }

        /// <summary>
        /// Width and height both come from a fixed 144 pixels per inch, giving a square cell of 144
        /// / 25.4 * 5 ≈ 28.35 pixels.
        /// </summary>
        public static Rect GetUnitGrid(DpiScale dpi)
        {
            var pitch = GetPitch(144);
            var pitchVert = GetPitch(144);
            return new Rect(0, 0, pitch, pitchVert);
        }

        /// <summary>
        /// Converts a length in millimetres to pixels at the given density: 144 ppi with the
        /// default 5 mm gives 144 / 25.4 * 5 ≈ 28.35.
        /// </summary>
        public static double GetPitch(double pixelPerInch, double pitchInMM = 5.0)
        {
            return pixelPerInch / 25.4 * pitchInMM;
        }

        /// <summary>
        /// The cast to int applies only to the number of whole cells left after the margin. That
        /// count is multiplied by the samples per cell, and integer division then multiplication by
        /// 20 round the result down to a multiple of 20. Example: a width of 1000 gives 1000 /
        /// 28.35 ≈ 35.27 cells, a margin of 2 leaves 33, and at 100 mm/sec 33 * 25 = 825 becomes
        /// 820.
        /// </summary>
        public static int GetDataCountBy(DpiScale dpi, double width, double margin, PaperSpeedEnum speed)
        {
            return (int) (width / GetUnitGrid(dpi).Width - margin) * SamplesFrom(speed) / 20 * 20;
        }

        /// <summary>
        /// For every listed speed, SamplesFrom times ScaleFrom is 100 (500*0.2, 200*0.5, 100*1,
        /// 50*2, 25*4), so this is the sample count in grid cells times the cell width. Continuing
        /// the 100 mm/sec example, 820 * 0.04 * 28.35 ≈ 929.8 pixels, slightly less than 33 cells
        /// because of the round-down to 20.
        /// </summary>
        public static double GetWaveWidth(DpiScale dpi, double width, double margin, PaperSpeedEnum speed)
        {
            return GetDataCountBy(dpi, width, margin, speed) * (ScaleFrom(speed) / 100.0) * GetUnitGrid(dpi).Width;
        }

        /// <summary>
        /// Samples per grid cell at each paper speed; GetDataCountBy multiplies this by the cell
        /// count.
        /// </summary>
        public static int SamplesFrom(PaperSpeedEnum speed)
        {
            return speed switch
            {
                PaperSpeedEnum.In5mm   => 500,
                PaperSpeedEnum.In12_5mm   => 200,
                PaperSpeedEnum.In25mm  => 100,
                PaperSpeedEnum.In50mm  => 50,
                PaperSpeedEnum.In100mm => 25,
                _ => throw new NotImplementedException()
            };
        }

        /// <summary>
        /// Per-speed factor table. Like the other tables here, an enum value that is not listed
        /// throws NotImplementedException rather than returning a default.
        /// </summary>
        public static int DownRate(PaperSpeedEnum speed)
        {
            return speed switch
            {
                PaperSpeedEnum.In5mm   => 10,
                PaperSpeedEnum.In12_5mm   => 4,
                PaperSpeedEnum.In25mm  => 2,
                PaperSpeedEnum.In50mm  => 1,
                PaperSpeedEnum.In100mm => 1,
                _ => throw new NotImplementedException()
            };
        }

        /// <summary>
        /// Per-speed interval table; the two fastest speeds share the value 1.
        /// </summary>
        public static int FeatureInterval(PaperSpeedEnum speed)
        {
            return speed switch
            {
                PaperSpeedEnum.In5mm   => 20,
                PaperSpeedEnum.In12_5mm   => 10,
                PaperSpeedEnum.In25mm  => 4,
                PaperSpeedEnum.In50mm  => 1,
                PaperSpeedEnum.In100mm => 1,
                _ => throw new NotImplementedException()
            };
        }

        /// <summary>
        /// Horizontal scale relative to 25 mm/sec, which is 1.0. Each value is the speed divided by
        /// 25, so 12.5 mm/sec gives 0.5.
        /// </summary>
        public static double ScaleFrom(PaperSpeedEnum speed)
        {
            return speed switch
            {
                PaperSpeedEnum.In5mm   => 0.2,
                PaperSpeedEnum.In12_5mm   => 0.5,
                PaperSpeedEnum.In25mm  => 1.0,
                PaperSpeedEnum.In50mm  => 2.0,
                PaperSpeedEnum.In100mm => 4.0,
                _ => throw new NotImplementedException()
            };
        }

        /// <summary>
        /// Vertical scale relative to 10 mm/mV. InAuto divides 1 by the caller's value, so 2 gives
        /// 0.5. A value of 0 gives positive infinity with no exception, because the division is
        /// done in double.
        /// </summary>
        public static double ScaleFrom(SignalGainEnum gain, double denomiator)
        {
            return gain switch
            {
                SignalGainEnum.In2_5mm => 0.25,
                SignalGainEnum.In5mm   => 0.5,
                SignalGainEnum.In10mm  => 1.0,
                SignalGainEnum.In20mm  => 2.0,
                SignalGainEnum.InAuto  => 1.0 / denomiator,
                _ => throw new NotImplementedException()
            };
        }

        /// <summary>
        /// Grid cells passed per second, which is the speed in mm/sec divided by the 5 mm pitch, so
        /// 25 mm/sec gives 5.0.
        /// </summary>
        public static double GridCountPerSecFrom(PaperSpeedEnum speed)
        {
            return speed switch
            {
                PaperSpeedEnum.In5mm   => 1.0,
                PaperSpeedEnum.In12_5mm   => 2.5,
                PaperSpeedEnum.In25mm  => 5.0,
                PaperSpeedEnum.In50mm  => 10.0,
                PaperSpeedEnum.In100mm => 20.0,
                _ => throw new NotImplementedException()
            };
        }

        /// <summary>
        /// Inverse of RecordPeriodFrom; both switches must list the same periods, or a value
        /// accepted by one throws in the other.
        /// </summary>
        public static int SecondsFrom(RecordPeriodEnum period)
        {
            return period switch
            {
                RecordPeriodEnum._10S => 10,
                RecordPeriodEnum._1M  => 60,
                RecordPeriodEnum._3M  => 180,
                RecordPeriodEnum._5M  => 300,
                RecordPeriodEnum._10M => 600,
                RecordPeriodEnum._20M => 1_200,
                RecordPeriodEnum._30M => 1_800,
                _ => throw new NotImplementedException()
            };
        }

        public static string LabelFrom(RecordPeriodEnum period)
        {
            return period switch
            {
                RecordPeriodEnum._10S => "10 sec.",
                RecordPeriodEnum._1M  => "1 min.",
                RecordPeriodEnum._3M  => "3 min.",
                RecordPeriodEnum._5M  => "5 min.",
                RecordPeriodEnum._10M => "10 min.",
                RecordPeriodEnum._20M => "20 min.",
                RecordPeriodEnum._30M => "30 min.",
                _ => throw new NotImplementedException()
            };
        }

        public static string LabelFrom(PaperSpeedEnum speed)
        {
            return speed switch
            {
                PaperSpeedEnum.In5mm   => "5 mm/sec.",
                PaperSpeedEnum.In12_5mm   => "12.5 mm/sec.",
                PaperSpeedEnum.In25mm  => "25 mm/sec.",
                PaperSpeedEnum.In50mm  => "50 mm/sec.",
                PaperSpeedEnum.In100mm => "100 mm/sec.",
                _ => throw new NotImplementedException()
            };
        }


        public static string LabelFrom(SignalGainEnum gain)
        {
            return gain switch
            {
                SignalGainEnum.In2_5mm => "2.5 mm/mV",
                SignalGainEnum.In5mm   => "5 mm/mV",
                SignalGainEnum.In10mm  => "10 mm/mV",
                SignalGainEnum.In20mm  => "20 mm/mV",
                SignalGainEnum.InAuto  => "10.0/5.0 mm/mV",
                _                      => throw new NotImplementedException()
            };
        }

        public static string LabelFrom(UserRoleEnum role)
        {
            return role switch
            {
                UserRoleEnum.Admin       => "Admin",
                UserRoleEnum.Physician   => "Physician",
                UserRoleEnum.Technician  => "Technician",
                _                        => throw new NotImplementedException()
            };
        }

        /// <summary>
        /// Only the 10-second period maps to a plain ECG study; every longer period maps to a
        /// long-term study.
        /// </summary>
        public static StudyEnum StudyTypeFrom(RecordPeriodEnum period)
        {
            return period switch
            {
                RecordPeriodEnum._10S => StudyEnum.ECG,
                RecordPeriodEnum._1M  => StudyEnum.LongtermECG,
                RecordPeriodEnum._3M  => StudyEnum.LongtermECG,
                RecordPeriodEnum._5M  => StudyEnum.LongtermECG,
                RecordPeriodEnum._10M => StudyEnum.LongtermECG,
                RecordPeriodEnum._20M => StudyEnum.LongtermECG,
                RecordPeriodEnum._30M => StudyEnum.LongtermECG,
                _                     => throw new NotImplementedException()
            };
        }

        /// <summary>
        /// Accepts only the exact second counts that SecondsFrom produces; anything else, such as
        /// 120, throws NotImplementedException.
        /// </summary>
        public static RecordPeriodEnum RecordPeriodFrom(int sec)
        {
            return sec switch
            {
                10   => RecordPeriodEnum._10S,
                60   => RecordPeriodEnum._1M,
                180  => RecordPeriodEnum._3M,
                300  => RecordPeriodEnum._5M,
                600  => RecordPeriodEnum._10M,
                1200 => RecordPeriodEnum._20M,
                1800 => RecordPeriodEnum._30M,
                _    => throw new NotImplementedException()
            };
        }

        /// <summary>
        /// Day count per age unit; a year is a flat 365 days, with no leap-year adjustment.
        /// </summary>
        public static int DaysIn(AgeEnum type)
        {
            return type switch
            {
                AgeEnum.Years => 365,
                AgeEnum.Weeks => 7,
                AgeEnum.Days  => 1,
                _             => throw new NotImplementedException()
            };
        }

        public static string CalendarUnit(AgeEnum type)
        {
            return type switch
            {
                AgeEnum.Years => "year(s)",
                AgeEnum.Weeks => "week(s)",
                AgeEnum.Days  => "day(s)",
                _             => throw new NotImplementedException()
            };
        }

        /// <summary>
        /// Index order of the standard twelve leads: limb leads at 0–5 and chest leads V1–V6 at
        /// 6–11. LeadIndex is the inverse.
        /// </summary>
        public static string LeadLabel(int n)
        {
            switch (n)
            {
                case 0:  return "I";
                case 1:  return "II";
                case 2:  return "III";
                case 3:  return "aVR";
                case 4:  return "aVL";
                case 5:  return "aVF";
                case 6:  return "V1";
                case 7:  return "V2";
                case 8:  return "V3";
                case 9:  return "V4";
                case 10: return "V5";
                case 11: return "V6";
                default: throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Same order as LeadLabel up to index 5, with a single chest lead V at 6; index 7 and
        /// above throws.
        /// </summary>
        public static string VetLeadLabel(int n)
        {
            switch (n)
            {
                case 0:  return "I";
                case 1:  return "II";
                case 2:  return "III";
                case 3:  return "aVR";
                case 4:  return "aVL";
                case 5:  return "aVF";
                case 6:  return "V";
                default: throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Inverse of LeadLabel. Matching is exact and case-sensitive, so "avr" or "V" throws.
        /// </summary>
        public static int LeadIndex(string s)
        {
            switch (s)
            {
                case "I":   return 0;
                case "II":  return 1;
                case "III": return 2;

                case "aVR": return 3;
                case "aVL": return 4;
                case "aVF": return 5;

                case "V1": return 6;
                case "V2": return 7;
                case "V3": return 8;
                case "V4": return 9;
                case "V5": return 10;
                case "V6": return 11;

                default: throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Inverse of VetLeadLabel; "V1" through "V6" are not accepted here and throw.
        /// </summary>
        public static int VetLeadIndex(string s)
        {
            switch (s)
            {
                case "I":   return 0;
                case "II":  return 1;
                case "III": return 2;

                case "aVR": return 3;
                case "aVL": return 4;
                case "aVF": return 5;

                case "V": return 6;

                default: throw new NotImplementedException();
            }
        }

        /// <summary>
        /// IEC names the electrodes R, L, F, N and C1–C6. Any notation other than IEC gets the
        /// RA/LA/LL/RL/V1–V6 names.
        /// </summary>
        public static string LeadPosition( LeadNotationEnum n, LeadPositionEnum p )
        {
            if( n == LeadNotationEnum.IEC )
            {
                switch( p )
                {
                    case LeadPositionEnum.RA: return "R";
                    case LeadPositionEnum.LA: return "L";
                    case LeadPositionEnum.LL: return "F";
                    case LeadPositionEnum.V1: return "C1";
                    case LeadPositionEnum.V2: return "C2";
                    case LeadPositionEnum.V3: return "C3";
                    case LeadPositionEnum.V4: return "C4";
                    case LeadPositionEnum.V5: return "C5";
                    case LeadPositionEnum.V6: return "C6";
                    case LeadPositionEnum.RL: return "N";
                    default: throw new NotImplementedException();
                }
            }
            else
            {
                switch( p )
                {
                    case LeadPositionEnum.RA: return "RA";
                    case LeadPositionEnum.LA: return "LA";
                    case LeadPositionEnum.LL: return "LL";
                    case LeadPositionEnum.V1: return "V1";
                    case LeadPositionEnum.V2: return "V2";
                    case LeadPositionEnum.V3: return "V3";
                    case LeadPositionEnum.V4: return "V4";
                    case LeadPositionEnum.V5: return "V5";
                    case LeadPositionEnum.V6: return "V6";
                    case LeadPositionEnum.RL: return "RL";
                    default: throw new NotImplementedException();
                }
            }
        }

        /// <summary>
        /// Display text for each arrhythmia type; a value that is not listed throws.
        /// </summary>
        public static string DiagnosisLabelFrom(ArrythmiaEnum type)
        {
            return type switch
            {
                ArrythmiaEnum.Normal    => "Normal Rhythm",
                ArrythmiaEnum.Pause     => "Pause",
                ArrythmiaEnum.Irregular => "Irregular",
                ArrythmiaEnum.RonT      => "R on T",

                ArrythmiaEnum.Bigeminy  => "PVC Bigeminy",
                ArrythmiaEnum.Trigmeny  => "PVC Trigeminy",
                ArrythmiaEnum.Couplet   => "PVC Couplet",

                ArrythmiaEnum.ShortRun  => "Short run of PVC",
                ArrythmiaEnum.VTACH     => "Ventricular Tachycardia",

                ArrythmiaEnum.ACCVENT   => "Ventricular Rhythm",
                ArrythmiaEnum.PVC       => "PVC",

                
                ArrythmiaEnum.Asystole  => "Asystole",
                ArrythmiaEnum.VBrady    => "Ventricular Bradycardia",
                ArrythmiaEnum.Pacemaker => "Pacemaker Rhythm",
                ArrythmiaEnum.User      => "User Event",
                _                       => throw new NotImplementedException()
            };
        }


        /// <summary>
        /// Labels come from the statically imported project resources, so they follow the resource
        /// culture. Any id other than 0 or 1 gives the unknown label.
        /// </summary>
        public static string GenderLabelFrom(int id)
        {
            return id switch
            {
                0 => MAN, 1 => WOMAN, _ => UNKNOWN
            };
        }

        /// <summary>
        /// Accepts upper- or lower-case M and F; every other character gives None.
        /// </summary>
        public static GenderEnum GenderEnumFrom(char id)
        {
            return id switch
            {
                'M' => GenderEnum.Man, 'm' => GenderEnum.Man, 'F' => GenderEnum.Woman, 'f' => GenderEnum.Woman, _ => GenderEnum.None
            };
        }

        /// <summary>
        /// Exact, case-sensitive match on the two names; "man" or null gives None.
        /// </summary>
        public static GenderEnum GenderEnumFrom(string str)
        {
            return str switch
            {
                "Man"   => GenderEnum.Man,
                "Woman" => GenderEnum.Woman,
                _       => GenderEnum.None
            };
        }

        /// <summary>
        /// Values that are not listed give "Unknown" rather than throwing.
        /// </summary>
        public static string RaceLabelFrom(RaceEnum r)
        {
            return r switch
            {
                RaceEnum.Asian => "Asian",
                RaceEnum.White => "White",
                RaceEnum.Black => "Black",
                _              => "Unknown"
            };
        }

        /// <summary>
        /// Ids 1, 2 and 3 map to species labels from the resources; 0 and every other id give the
        /// unknown label.
        /// </summary>
        public static string SpeciesLabelFrom(int id)
        {
            switch (id)
            {
                case 3:  return P_OTHERS;
                case 1:  return P_CANINE;
                case 2:  return P_FELINE;
                default: return UNKNOWN;
            }
        }

        /// <summary>
        /// All listed study types share one extension. None gives an empty string, so no extension
        /// is appended.
        /// </summary>
        public static string ExtentionFrom(StudyEnum type)
        {
            return type switch
            {
                StudyEnum.None         => "",
                StudyEnum.ECG          => ".ekgx",
                StudyEnum.LongtermECG  => ".ekgx",
                StudyEnum.RhythmECG    => ".ekgx",
                StudyEnum.StressECG    => ".ekgx",
                _                      => throw new NotImplementedException()
            };
        }

        // 환자아이디 / 파일이름 
        public static string GetStudyFilePath(int patientKey, StudyEnum type)
        {
            // One directory per patient key under the roaming AppData folder. Creation is
            // attempted on every call and any failure is swallowed, so a missing directory only
            // shows up when the caller writes the file.
            var dir = $"{System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData)}\\FENMETRA\\TYR\\RECORD\\{patientKey}\\";
            try { new DirectoryInfo(dir).Create(); } catch { }
            // The file name is the current UTC tick count, so names sort by creation time and a
            // call in a later tick gets a different name.
            return dir + UtcNow.Ticks + ExtentionFrom(type);
        }

        /// <summary>
        /// The theme depends only on whether a file named "black" exists in the application's
        /// AppData folder; its contents are never read.
        /// </summary>
        public static bool IsDarkMode()
        {
            var saveto = Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + "\\FENMETRA\\TYR\\";
            return new FileInfo(saveto + "black").Exists;
        }

        /// <summary>
        /// Divides device-pixel values by the element's DPI scale to get device-independent units,
        /// so 3 pixels at 150% scaling become a thickness of 2.
        /// </summary>
        public static Thickness NewScaledThickness(Visual visual, double left, double top, double right, double bottom) => 
            new Thickness(left   / VisualTreeHelper.GetDpi(visual).DpiScaleX, 
                          top    / VisualTreeHelper.GetDpi(visual).DpiScaleY,
                          right  / VisualTreeHelper.GetDpi(visual).DpiScaleX, 
                          bottom / VisualTreeHelper.GetDpi(visual).DpiScaleY);
        

        /// <summary>
        /// The status is matched as a single value, so None and any combination of several flags
        /// both fall through to "Ready".
        /// </summary>
        public static string PrintQueueStatusString(PrintQueueStatus pqs)
        {
            switch (pqs)
            {
                case PrintQueueStatus.Busy:           return "Busy";
                case PrintQueueStatus.DoorOpen:       return "Door Open";
                case PrintQueueStatus.Error:          return "Error";
                case PrintQueueStatus.Initializing:   return "Initializing";
                case PrintQueueStatus.IOActive:       return "IO Active";
                case PrintQueueStatus.ManualFeed:     return "Manual Feed";
                case PrintQueueStatus.NotAvailable:   return "Not Available";
                case PrintQueueStatus.NoToner:        return "No Toner";
                case PrintQueueStatus.Offline:        return "Offline";
                case PrintQueueStatus.OutOfMemory:    return "Out Of Memory";
                case PrintQueueStatus.OutputBinFull:  return "Output Bin Full";
                case PrintQueueStatus.PagePunt:       return "Page Punt";
                case PrintQueueStatus.PaperJam:       return "Paper Jam";
                case PrintQueueStatus.PaperOut:       return "Paper Out";
                case PrintQueueStatus.PaperProblem:   return "Paper Problem";
                case PrintQueueStatus.Paused:         return "Paused";
                case PrintQueueStatus.PendingDeletion: return "Pending Deletion";
                case PrintQueueStatus.PowerSave:      return "Power Save";
                case PrintQueueStatus.Printing:       return "Printing";
                case PrintQueueStatus.Processing:     return "Processing";
                case PrintQueueStatus.ServerUnknown:  return "Server Unknown";
                case PrintQueueStatus.TonerLow:       return "Toner Low";
                case PrintQueueStatus.UserIntervention: return "User Intervention";
                case PrintQueueStatus.Waiting:        return "Waiting";
                case PrintQueueStatus.WarmingUp:      return "Warming Up";
                default:                              return "Ready";
            }
        }

        /// <summary>
        /// Returns null for an element that has not been laid out or is smaller than one pixel,
        /// because a bitmap needs at least 1×1.
        /// </summary>
        public static RenderTargetBitmap GetBitmapFrom(UIElement view)
        {
            var size = new Size(view.RenderSize.Width, view.RenderSize.Height);
            if (size.IsEmpty || size.Width < 1 || size.Height < 1)
                return null;

            // At 96 DPI one pixel equals one device-independent unit, so the bitmap matches the
            // render size with fractions truncated to whole pixels.
            var result = new RenderTargetBitmap((int) size.Width, (int) size.Height, 96, 96, PixelFormats.Pbgra32);

            var drawingvisual = new DrawingVisual();
            using (var context = drawingvisual.RenderOpen())
            {
                // Painting through a VisualBrush into a fresh DrawingVisual draws the element at
                // the origin, so its offset inside its parent does not shift the image.
                context.DrawRectangle(new VisualBrush(view), null, new Rect(new Point(), size));
                context.Close();
            }

            result.Render(drawingvisual);
            return result;
        }

        /// <summary>
        /// FileMode.Create replaces any existing file at the path. Only the BMP, JPEG and PNG cases
        /// encode, and JPEG uses the highest quality level.
        /// </summary>
        public static void SaveAs(ImageFormatEnum format, string filePath, RenderTargetBitmap src)
        {
            using var fs = new FileStream(filePath, FileMode.Create);

            switch (format)
            {
                case ImageFormatEnum.BMP:
                {
                    new BmpBitmapEncoder { Frames = { BitmapFrame.Create(src) } }.Save(fs);
                    break;
                }
                case ImageFormatEnum.JPEG:
                {
                    new JpegBitmapEncoder
                        { QualityLevel = 100, Frames = { BitmapFrame.Create(src) } }.Save(fs);
                    break;
                }
                case ImageFormatEnum.PNG:
                {
                    new PngBitmapEncoder { Frames = { BitmapFrame.Create(src) } }.Save(fs);
                    break;
                }
            }

            fs.Close();
        }

        /// <summary>
        /// Stacks the bitmaps top to bottom on a white background. The width is taken from the
        /// first bitmap, so wider ones are cut off on the right, and an empty list throws from
        /// First.
        /// </summary>
        public static RenderTargetBitmap MergeBitmaps(List<RenderTargetBitmap> bitmaps)
        {
            var width = bitmaps.First().PixelWidth;
            var height = bitmaps.Sum(element => element.PixelHeight);

            var newSize = new Size(width, height);
            // The white rectangle is arranged to the full size so that it has a layout size to
            // render as the base.
            var renderWhiteBase = new Rectangle { Width = width, Height = height, Fill = Brushes.White };
            renderWhiteBase.Arrange(new Rect(newSize));

            var renderBitmap = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Pbgra32);
            renderBitmap.Render(renderWhiteBase);

            // Running top edge for the next bitmap; each draw adds that bitmap's pixel height.
            var yPointCordinate = 0;

            bitmaps.ForEach(element =>
            {
                var visual = new DrawingVisual();
                using (var context = visual.RenderOpen())
                {
                    var src = new ImageBrush(element);
                    var actualSize = new Size(element.PixelWidth, element.PixelHeight);
                    context.DrawRectangle(src, null, new Rect(new Point(0, yPointCordinate), actualSize));
                }

                yPointCordinate += element.PixelHeight;
                // Each piece is rendered onto the same target in turn, adding to what is already
                // there instead of clearing it.
                renderBitmap.Render(visual);
            });

            return renderBitmap;
        }

        /// <summary>
        /// Full date-and-time pattern for each ordering. GetDateFormat gives the same pattern
        /// without the time, and DateFormatStringFrom gives it without separators.
        /// </summary>
        public static string GetDateTimeFormat(DateFormatEnum type)
        {
            return type switch
            {
                DateFormatEnum.ymd => "yyyy-MM-dd HH:mm:ss",
                DateFormatEnum.mdy => "MM-dd-yyyy HH:mm:ss",
                DateFormatEnum.dmy => "dd-MM-yyyy HH:mm:ss",
                _                  => throw new NotImplementedException()
            };
        }

        public static string GetDateFormat(DateFormatEnum type)
        {
            return type switch
            {
                DateFormatEnum.ymd => "yyyy-MM-dd",
                DateFormatEnum.mdy => "MM-dd-yyyy",
                DateFormatEnum.dmy => "dd-MM-yyyy",
                _                  => throw new NotImplementedException()
            };
        }

        public static string DateFormatStringFrom(DateFormatEnum d)
        {
            return d switch
            {
                DateFormatEnum.ymd => "yyyyMMdd",
                DateFormatEnum.mdy => "MMddyyyy",
                DateFormatEnum.dmy => "ddMMyyyy",
                _                  => throw new NotImplementedException()
            };
        }

        /// <summary>
        /// The culture is cloned first because a thread's culture object can be read-only, and
        /// setting a pattern on it would throw. Only the calling thread is affected.
        /// </summary>
        public static void ApplyDateFormatOnCurrentThread(DateFormatEnum d)
        {
            System.Threading.Thread.CurrentThread.CurrentCulture = (System.Globalization.CultureInfo)System.Threading.Thread.CurrentThread.CurrentCulture.Clone();
            System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern = GetDateFormat(d);
        }

        /// <summary>
        /// With limit5 the mask is always five characters, so the length of the hidden value is not
        /// shown; otherwise there is one mask character per source character. Null or empty input
        /// gives an empty string.
        /// </summary>
        public static string GetMaskedString(string src, char mask = '*', bool limit5 = true)
        {
            if (string.IsNullOrEmpty(src))
                return string.Empty;

            return new string(mask, limit5 ? 5 : src.Length);
        }

        /// <summary>
        /// Values for the baseline filter settings; BaseString labels the same three settings as
        /// 0.05, 0.1 and 0.2 Hz.
        /// </summary>
        public static double GetFilterValue(DspBaseFilterEnum value)
        {
            switch (value)
            {
                case DspBaseFilterEnum.Off:   return 0.0;
                case DspBaseFilterEnum._05Hz: return 0.05;
                case DspBaseFilterEnum._1Hz:  return 0.1;
                case DspBaseFilterEnum._2Hz:  return 0.2;
                default: throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Mains filter frequency in hertz, with 0 for off; GetFilterString gives the matching
        /// label.
        /// </summary>
        public static int GetFilterValue(DspACFilterEnum value)
        {
            switch (value)
            {
                case DspACFilterEnum.Off:   return 0;
                case DspACFilterEnum._50Hz: return 50;
                case DspACFilterEnum._60Hz: return 60;
                default: throw new NotImplementedException();
            }
        }

        public static string GetFilterString(DspACFilterEnum value)
        {
            switch (value)
            {
                case DspACFilterEnum.Off:   return "Off";
                case DspACFilterEnum._50Hz: return "50 Hz";
                case DspACFilterEnum._60Hz: return "60 Hz";
                default: throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Low-pass cutoff in hertz, with 0 for off; GetFilterString gives the matching label.
        /// </summary>
        public static int GetFilterValue(DspLowPassFilterEnum value)
        {
            switch (value)
            {
                case DspLowPassFilterEnum.Off:    return 0;
                case DspLowPassFilterEnum._40Hz:  return 40;
                case DspLowPassFilterEnum._100Hz: return 100;
                case DspLowPassFilterEnum._150Hz: return 150;
                default: throw new NotImplementedException();
            }
        }

        public static string GetFilterString(DspLowPassFilterEnum value)
        {
            switch (value)
            {
                case DspLowPassFilterEnum.Off:    return "Off";
                case DspLowPassFilterEnum._40Hz:  return "40 Hz";
                case DspLowPassFilterEnum._100Hz: return "100 Hz";
                case DspLowPassFilterEnum._150Hz: return "150 Hz";
                default: throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Title for each print layout; a form that is not listed throws.
        /// </summary>
        public static string ReportTitleFrom(RecordForm form)
        {
            return form switch
            {
                RecordForm.ThreeChannel_1    => "3 Channel + 1 Rhythm",
                RecordForm.ThreeChannel_3    => "3 Channel + 3 Rhythm",
                RecordForm.SixChannel_1      => "6 Channel + 1 Rhythm",
                RecordForm.SixChannel_STMap  => "6 Channel + ST Map",
                RecordForm.TwelveChannel     => "12 Channel Rhythm",
                
                _                           => throw new NotImplementedException()
            };
        }

        /// <summary>
        /// Converts a heart rate in beats per minute to the beat interval in milliseconds, rounded
        /// to the nearest value. A rate of 75 gives 800, and 70 gives 60000 / 70 = 857.14, plus
        /// 0.5, which truncates to 857. A zero or negative rate returns 0 instead of dividing.
        /// </summary>
        public static int CalcRR(int hr)
        {
            int rr = 0;
            if (hr > 0)
            {
                rr = (int)((60 * 1000) / (double)hr + 0.5);
            }
            return rr;
        }

        /// <summary>
        /// Appends a timestamped line to a daily file in a Log folder under the current working
        /// directory. Any I/O error is swallowed, so logging never throws to the caller.
        /// </summary>
        public static void LogWrite(string str)
        {
            var logPath = Environment.CurrentDirectory + "\\Log"; //경로 고정
            // The name uses only month and day, so the same date in a later year appends to the
            // same file.
            var logFilePath = logPath + "\\Debug" + DateTime.Today.ToString("MMdd") + ".log"; //파일명 고정

            DirectoryInfo di = new DirectoryInfo(logPath);
            FileInfo fi = new FileInfo(logFilePath);

            string msg;
            try
            {
                if (!di.Exists)
                {
                    Directory.CreateDirectory(logPath);
                }
                // A missing file is created with StreamWriter and an existing one is opened with
                // AppendText. Both branches write the same "[time] message" line, with the time
                // formatted in the current culture.
                if (!fi.Exists) //파일이 없을 때
                {
                    using StreamWriter sw = new StreamWriter(logFilePath);
                    msg = string.Format("[{0}] {1}",DateTime.Now, str);
                    sw.WriteLine(msg);
                    sw.Close();
                }
                else //파일이 있을 때
                {
                    using StreamWriter sw = System.IO.File.AppendText(logFilePath);
                    msg = string.Format("[{0}] {1}", DateTime.Now, str);
                    sw.WriteLine(msg);
                    sw.Close();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// When the window is maximized, Left keeps the restore position, so the on-screen position
        /// is read from a non-public field of Window by reflection. If that field is absent,
        /// GetField returns null and the GetValue call throws.
        /// </summary>
        public static double GetWindowLeft(Window window)
        {
            if (window.WindowState == WindowState.Maximized)
            {
                return (double)typeof(Window).GetField("_actualLeft", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(window);
            }
            return window.Left;
        }

        /// <summary>
        /// Same approach as GetWindowLeft, for the vertical position.
        /// </summary>
        public static double GetWindowTop(Window window)
        {
            if (window.WindowState == WindowState.Maximized)
            {
                return (double)typeof(Window).GetField("_actualTop", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(window);
            }
            return window.Top;
        }

        /// <summary>
        /// lead is a bit mask with one bit per electrode, from bit 8 for RA down to bit 0 for V6,
        /// and a set bit means a fault. saturation uses bit 0 for one group of electrodes and bit 1
        /// for the other. Example: lead 0x020 gives Fault for V1, and lead 0 with saturation 1
        /// gives Saturation for RL.
        /// </summary>
        public static LeadStatusEnum GetLeadStatus(LeadPositionEnum position, int lead, int saturation)
        {
            if (lead == 1024) // no device
            {
                return LeadStatusEnum.None;
            }

            // Faults are checked before saturation, so a faulted electrode never reports
            // Saturation. RL has no fault bit and goes straight to the saturation check.
            switch (position)
            {
                case LeadPositionEnum.RA: if ((lead & (1 << 8)) > 0) return LeadStatusEnum.Fault; break;
                case LeadPositionEnum.LL: if ((lead & (1 << 7)) > 0) return LeadStatusEnum.Fault; break;
                case LeadPositionEnum.LA: if ((lead & (1 << 6)) > 0) return LeadStatusEnum.Fault; break;
                case LeadPositionEnum.V1: if ((lead & (1 << 5)) > 0) return LeadStatusEnum.Fault; break;
                case LeadPositionEnum.V2: if ((lead & (1 << 4)) > 0) return LeadStatusEnum.Fault; break;
                case LeadPositionEnum.V3: if ((lead & (1 << 3)) > 0) return LeadStatusEnum.Fault; break;
                case LeadPositionEnum.V4: if ((lead & (1 << 2)) > 0) return LeadStatusEnum.Fault; break;
                case LeadPositionEnum.V5: if ((lead & (1 << 1)) > 0) return LeadStatusEnum.Fault; break;
                case LeadPositionEnum.V6: if ((lead & (1 << 0)) > 0) return LeadStatusEnum.Fault; break;
            }

            // The split depends on enum order. Every position whose value is at or below LL, plus
            // RL, uses bit 0, and all other positions use bit 1.
            if (position <= LeadPositionEnum.LL ||
                position == LeadPositionEnum.RL)
            {
                if ((saturation & 0x1) != 0) return LeadStatusEnum.Saturation;
            }
            else
            {
                if ((saturation & 0x2) != 0) return LeadStatusEnum.Saturation;
            }

            return LeadStatusEnum.Ok;
        }

        /// <summary>
        /// Indicator colour for each status; a status that is not listed throws.
        /// </summary>
        public static Brush GetLeadBrush(LeadStatusEnum s)
        {
            return s switch
            {
                LeadStatusEnum.None       => Brushes.DarkGray,
                LeadStatusEnum.Ok         => Brushes.LawnGreen,
                LeadStatusEnum.Saturation => Brushes.Orange,
                LeadStatusEnum.Fault      => Brushes.Red,
                _                         => throw new NotImplementedException()
            };
        }

        /// <summary>
        /// Packs one input record, little-endian: the id, a zero word, three analysis settings,
        /// eight waveforms, then the pace count and pace values. The waveform list must hold at
        /// least twelve entries, because index 11 is read.
        /// </summary>
        public static byte[] MakeShumaInputData(int id, AnalysisSettings settings, List<int[]> waveList, short[] paceData)
        {
            // This initial capacity matters because GetBuffer returns the whole internal array, so
            // the result is at least this long, with zeros after the written data.
            var stream = new MemoryStream(96615);
            using var ob = new BinaryWriter(stream);

            ob.Write(id);                   // 4
            ob.Write(0);                  // 4

            ob.Write(settings.LevelDA);     // 4
            ob.Write(settings.LevelST);     // 4
            ob.Write(settings.ParamAge);    // 4

            for (var i = 0; i < 2; i++)
                foreach (var d in Array.ConvertAll(waveList[i], d => (short)((d * 4096) / 10000)))
                    ob.Write(d);

            // i + 4 runs from 6 to 11, which are V1–V6 in LeadIndex numbering; indices 2 to 5
            // (III, aVR, aVL, aVF) are not written.
            for (var i = 2; i < 8; i++)
                foreach (var d in Array.ConvertAll(waveList[i + 4], d => (short)((d * 4096) / 10000)))
                    ob.Write(d);

            // The count is written as an unsigned 16-bit value, so the pace array can hold at most
            // 65,535 entries.
            ob.Write((ushort)paceData.Length);  // +2byte

            foreach (var p in paceData)
                ob.Write(p);    

            // GetBuffer hands back the stream's internal array without copying, including unused
            // capacity past the written length.
            return stream.GetBuffer();
        }

        /// <summary>
        /// Fixed-size buffer for the analysis output.
        /// </summary>
        public static byte[] AllocateShumaOutputBuffer()
        {
            return new byte[3822]; // 최대 나올수 있는 결과의 개수로 할당//buffer 크기 할당
        }

        /// <summary>
        /// Maps block flags to sample positions: a true flag at block i yields the last sample of
        /// that block, i * span + span - 1. With span 500, flags at blocks 0 and 2 give 499 and
        /// 1499.
        /// </summary>
        public static List<int> GetIndexesFrom(bool[] occations, int span)
        {
            var indexes = new List<int>();
            
            /* 몇개가 true 로 나오면 대표 한개만 나오던 것이 현재 slection 하는 것과 비슷하다, 현재는 분석 updata 주기로 500 sample이 들어감 이것을 기계에서는
            gui는 60개(약 1.x sec) 로 표시하고 
            syncstat bits sequence로 1sec에 1개가 예전에는 전송되었는데 service에서는 1.x sec 에 1개씩만 보내므로 비슷 */
            
            for (var i = 0; i < occations.Length; i++)
                if (occations[i])
                    indexes.Add((i * span) + (span - 1));
            
            // An array with no true flags gives an empty list.
            return indexes;
        }

        /// <summary>
        /// 에전에 int 값형을 byte 형으로 바꾸는 것에서 비롯됨,
        /// changed to byte because of storing into EKG file
        /// </summary>
        /// <param name="f"></param>
        /// <returns></returns>
        public static byte GetLegacyValueFrom(DspBaseFilterEnum f)
        {
            // Off and any setting that is not listed both become 0.
            return f switch
            {
                DspBaseFilterEnum._05Hz => 2,
                DspBaseFilterEnum._1Hz  => 3,
                DspBaseFilterEnum._2Hz  => 4,
                _   => 0  // i.e., Off
            };
        }

        /// <summary>
        /// White is 0, Asian 1 and Black 2, and every other value shares Asian's code 1.
        /// </summary>
        public static byte GetLegacyValueFrom(RaceEnum f)
        {
            return f switch
            {
                RaceEnum.Asian => 1,
                RaceEnum.White => 0,
                RaceEnum.Black => 2,
                _ => 1  // i.e., Other
            };
        }

        /// <summary>
        /// Landscape page size in device-independent units. An argument of 1 gives 1056 × 816. Any
        /// other value gives A4 at 38 units per centimetre: 29.7 * 38 = 1128.6 by 21 * 38 = 798.
        /// </summary>
        public static Size GetPaperSizeLandscape(int size) //A4 사이즈로 계산
        {
            return size == 1 ? new Size(1056, 816) : new Size(29.7 * 38, 21 * 38);
        }

        /// <summary>
        /// Display label for each DICOM character set. Values that are not listed fall back to
        /// UTF-8, as they do in CharSetStringFrom and CharEncodingNameFrom, which keeps the three
        /// functions in step.
        /// </summary>
        public static string CharSetLabelFrom(DicomCharsetEnum c)
        {
            return c switch
            {
                DicomCharsetEnum.Latin1  => "Latin 1 (ISO_IR 100)",
                DicomCharsetEnum.Latin2  => "Latin 2 (ISO_IR 101)",
                DicomCharsetEnum.Latin3  => "Latin 3 (ISO_IR 109)",
                DicomCharsetEnum.Latin4  => "Latin 4 (ISO_IR 110)",
                DicomCharsetEnum.Cyrillic => "Cyrillic (ISO_IR 144)",
                DicomCharsetEnum.Arabic  => "Arabic (ISO_IR 127)",
                DicomCharsetEnum.Greek   => "Greek (ISO_IR 126)",
                DicomCharsetEnum.Hebrew  => "Hebrew (ISO_IR 138)",
                DicomCharsetEnum.Latin5  => "Latin 5 (ISO_IR 148)",
                DicomCharsetEnum.Korean  => "Korean (ISO 2022 IR 149)",
                _                        => "UTF-8 (ISO_IR 192)"
            };
        }

        /// <summary>
        /// Specific Character Set term as written in DICOM files; CharEncodingNameFrom(string) maps
        /// these same strings back to encoding names.
        /// </summary>
        public static string CharSetStringFrom(DicomCharsetEnum c)
        {
            return c switch
            {
                DicomCharsetEnum.Latin1  => "ISO_IR 100",
                DicomCharsetEnum.Latin2  => "ISO_IR 101",
                DicomCharsetEnum.Latin3  => "ISO_IR 109",
                DicomCharsetEnum.Latin4  => "ISO_IR 110",
                DicomCharsetEnum.Cyrillic => "ISO_IR 144",
                DicomCharsetEnum.Arabic  => "ISO_IR 127",
                DicomCharsetEnum.Greek   => "ISO_IR 126",
                DicomCharsetEnum.Hebrew  => "ISO_IR 138",
                DicomCharsetEnum.Latin5  => "ISO_IR 148",
                DicomCharsetEnum.Korean  => "ISO 2022 IR 149",
                _                        => "ISO_IR 192"
            };
        }

        /// <summary>
        /// Encoding name for each DICOM character set, with UTF-8 as the fallback.
        /// </summary>
        public static string CharEncodingNameFrom(DicomCharsetEnum c)
        {
            return c switch
            {
                DicomCharsetEnum.Latin1   => "iso-8859-1",
                DicomCharsetEnum.Latin2   => "iso-8859-2",
                DicomCharsetEnum.Latin3   => "iso-8859-3",
                DicomCharsetEnum.Latin4   => "iso-8859-4",
                DicomCharsetEnum.Cyrillic  => "iso-8859-5",
                DicomCharsetEnum.Arabic   => "iso-8859-6",
                DicomCharsetEnum.Greek    => "iso-8859-7",
                DicomCharsetEnum.Hebrew   => "iso-8859-8",
                DicomCharsetEnum.Latin5   => "iso-8859-9",
                DicomCharsetEnum.Korean   => "euc-kr",
                _                         => "utf-8"
            };
        }

        /// <summary>
        /// Uses an exact string match on the DICOM term, so extra spaces or a multi-valued charset
        /// fall to UTF-8.
        /// </summary>
        public static string CharEncodingNameFrom(string dicomCharset)
        {
            return dicomCharset switch
            {
                "ISO_IR 100"        => "iso-8859-1",
                "ISO_IR 101"        => "iso-8859-2",
                "ISO_IR 109"        => "iso-8859-3",
                "ISO_IR 110"        => "iso-8859-4",
                "ISO_IR 144"        => "iso-8859-5",
                "ISO_IR 127"        => "iso-8859-6",
                "ISO_IR 126"        => "iso-8859-7",
                "ISO_IR 138"        => "iso-8859-8",
                "ISO_IR 148"        => "iso-8859-9",
                "ISO 2022 IR 149"   => "euc-kr",
                _                   => "utf-8"
            };
        }

        /// <summary>
        /// default shares the first case, so a format that is not listed reads as the first label.
        /// </summary>
        public static string FileFormatString( FileFormatEnum format )
        {
            switch( format )
            {
                default:
                case FileFormatEnum.Fenmetra: return "FENMETRA";
                case FileFormatEnum.Dicom:  return "DICOM";
                case FileFormatEnum.PDF:    return "PDF";
                case FileFormatEnum.MFER:   return "MFER";
                case FileFormatEnum.XML:    return "XML";
                case FileFormatEnum.BMP:    return "BMP";
                case FileFormatEnum.JPG:    return "JPG";
                case FileFormatEnum.PNG:    return "PNG";
            }
        }

        /// <summary>
        /// Index 0 and any index that is not listed both give the first file name.
        /// </summary>
        public static string GDTFormatString( int i )
        {
            switch( i )
            {
                default:
                case 0:
                    return "RCVSND.NUM";
                case 1:
                    return "RCVSND.GDT";
                case 2:
                    return "RCVSND_NUM.GDT";
            }
        }

        /// <summary>
        /// Label of the date pattern for each index; values that are not listed fall to the
        /// year-first label.
        /// </summary>
        public static string DateString(int i)
        {
            switch (i)
            {
                default:
                case 0: return "YYYYMMDD";
                case 1: return "MMDDYYYY";
                case 2: return "DDMMYYYY";
            }
        }
        



        /// <summary>
        /// Only 1 means client; every other value, including 0, means server.
        /// </summary>
        public static string GDTWorkTypeString( int i )
        {
            if( i == 1 )
                return "Client";
            else
                return "Server";
        }

        /// <summary>
        /// Index 4 and above, and negative indexes, all give the last label.
        /// </summary>
        public static string PACSDateRangeString( int i )
        {
            switch( i )
            {
                case 0:  return "Today(today-tody)";
                case 1:  return "Today(today-blank)";
                case 2:  return "Yesterday - Tomorrow";
                case 3:  return "One Week";
                default: return "A week ago";
            }
        }

        /// <summary>
        /// 0 and any index that is not listed give "Off".
        /// </summary>
        public static string BeatFormString( int i )
        {
            switch( i )
            {
                case 1:  return "Text";
                case 2:  return "Vector";
                case 3:  return "Guide";
                case 4:  return "ST Map(Dot)";
                default: return "Off";
            }
        }

        /// <summary>
        /// Indexes 5 and 6 repeat the labels of 0 and 1. Index 9 and above, and negative indexes,
        /// give "Off".
        /// </summary>
        public static string PrintFormString( int i )
        {
            switch( i )
            {
                case 0:  return "3CH + 1";
                case 1:  return "3CH + 3";
                case 2:  return "6CH + 1";
                case 3:  return "6CH + ST Map";
                case 4:  return "12CH";
                case 5:  return "3CH + 1";
                case 6:  return "3CH + 3";
                case 7:  return "7CH";
                case 8:  return "7CH + ST Map";
                default: return "Off";
            }
        }

        /// <summary>
        /// 2 and any index that is not listed give "3 months".
        /// </summary>
        public static string RetentionPeriodString( int i )
        {
            switch( i )
            {
                case 0:  return "1 month";
                case 1:  return "2 months";
                default: return "3 months";
            }
        }

        /// <summary>
        /// 0 and any index that is not listed give "Off".
        /// </summary>
        public static string TimeString( int i )
        {
            switch( i )
            {
                case 1:  return "10 min";
                case 2:  return "20 min";
                case 3:  return "30 min";
                default: return "Off";
            }
        }

        /// <summary>
        /// 0 and any index that is not listed give "Off".
        /// </summary>
        public static string AutoReturnPageString( int i )
        {
            switch( i )
            {
                case 1:  return "Worklist";
                case 2:  return "Review";
                default: return "Off";
            }
        }

        /// <summary>
        /// 0 and any index that is not listed give "Home".
        /// </summary>
        public static string StartPageString( int i )
        {
            switch( i )
            {
                case 1:  return "ECG";
                case 2:  return "File";
                case 3:  return "Patient";
                case 4:  return "Worklist";
                default: return "Home";
            }
        }

        /// <summary>
        /// Index order of the language list; index 12 and above, and negative indexes, give
        /// Russian.
        /// </summary>
        public static string LanguageString( int i )
        {
            switch( i )
            {
                case 0:  return "English";
                case 1:  return "한국어";
                case 2:  return "Français";
                case 3:  return "Polski";
                case 4:  return "Deutsch";
                case 5:  return "中文";
                case 6:  return "Português";
                case 7:  return "Magyar";
                case 8:  return "Română";
                case 9:  return "Italiano";
                case 10: return "Türkçe";
                case 11: return "Español";
                default: return "русский";
            }
        }

        /// <summary>
        /// 3 and any index that is not listed give "Raw".
        /// </summary>
        public static string DicomImageString( int i )
        {
            switch( i )
            {
                case 0:  return "PDF";
                case 1:  return "BMP";
                case 2:  return "JPG";
                default: return "Raw";
            }
        }

        /// <summary>
        /// 0 and any index that is not listed give "None".
        /// </summary>
        public static string SelectedServerString(int i)
        {
            switch (i)
            {
                case 1:  return "PACS";
                case 2:  return "GDT";
                case 3:  return "Web Server";
                case 4:  return "EMR/HIS";
                default: return "None";
            }
        }

        /// <summary>
        /// Index form of the low-pass settings, with the same labels as
        /// GetFilterString(DspLowPassFilterEnum).
        /// </summary>
        public static string LPFString( int i )
        {
            switch( i )
            {
                case 1:  return "40 Hz";
                case 2:  return "100 Hz";
                case 3:  return "150 Hz";
                default: return "Off";
            }
        }

        /// <summary>
        /// Index form of the mains filter settings, with the same labels as
        /// GetFilterString(DspACFilterEnum).
        /// </summary>
        public static string ACString( int i )
        {
            switch( i )
            {
                case 1:  return "50 Hz";
                case 2:  return "60 Hz";
                default: return "Off";
            }
        }

        /// <summary>
        /// Index form of the baseline filter settings; the labels match the numbers
        /// GetFilterValue(DspBaseFilterEnum) returns.
        /// </summary>
        public static string BaseString( int i )
        {
            switch( i )
            {
                case 1:  return "0.05 Hz";
                case 2:  return "0.1 Hz";
                case 3:  return "0.2 Hz";
                default: return "Off";
            }
        }

        /// <summary>
        /// Splits a caret-separated DICOM name and returns the component at the enum's position, or
        /// an empty string when the name has fewer components. A null name throws.
        /// </summary>
        public static string GetNameFrom(string dicomName, NameEnum index)
        {
            var name = dicomName.Split('^');
            return name.Length > (int) index ? name[(int) index] : string.Empty;
        }



        /// <summary>
        /// Tries a TCP connect and reports whether it completes within timeout milliseconds. Every
        /// failure gives false, including a refused connection, an unparsable address or no active
        /// network.
        /// </summary>
        public static bool CheckServerConnection( string ip, int port, int timeout )
        {
            if( !NetworkInterface.GetIsNetworkAvailable() )
                return false;

            var sock = new Socket( SocketType.Stream, ProtocolType.Tcp );

            try
            {
                // IPAddress.Parse accepts only a literal address, so a host name throws here and
                // is reported as false.
                var endpoint = new IPEndPoint( IPAddress.Parse( ip ), port );
                var result = sock.BeginConnect( endpoint, null, null );
                
                // EndConnect rethrows a connect error, which the catch turns into false. On
                // timeout, the socket is closed without waiting any longer.
                if( result.AsyncWaitHandle.WaitOne( new TimeSpan( 0, 0, 0, 0, timeout ), true ) )
                {
                    sock.EndConnect( result );
                    sock.Close( );
                }
                else
                {
                    sock.Close( );
                    return false;
                }
            }
            catch( Exception )
            {
                sock.Close( );
                return false;
            }

            return true;
        }

        /// <summary>
        /// Sends one ICMP echo with a 120 ms timeout. Empty input or any exception gives false,
        /// while null throws before the try because Length is read first.
        /// </summary>
        public static bool PingTest( string ip )
        {
            if( ip.Length > 0 )
            {
                try
                {
                    var ping = new Ping();                  //PING
                    var options = new PingOptions { DontFragment = true };                    // Create a buffer of 32 bytes of data to be transmitted.
                    const string data = 
                        "aaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaa";
                    var buffer = Encoding.ASCII.GetBytes( data );
                    const int timeout = 120;

                    var reply = ping.Send( ip, timeout, buffer, options );  // Send a ping to the specified host with a buffer and wait for the PingReply.
                    return reply?.Status == IPStatus.Success;
                }
                catch( Exception )
                {

                }
            }

            return false;
        }

        /// <summary>
        /// Pings the host part of an absolute URL from a worker thread and waits at most 100 ms for
        /// it. A reply arriving later, an invalid URL or any ping error all give false.
        /// </summary>
        public static bool SimplePing(string url)
        {
            const int timeout = 100;

            if (string.IsNullOrEmpty(url))
                return false;

            PingReply reply = null;

            var t = new Thread(new ThreadStart(() =>
            {
                try { reply = new Ping().Send(new Uri(url).Host, timeout); }
                catch (Exception) { }
            }));

            t.Start();
            // Join returns after the timeout even if the thread is still running; that thread then
            // finishes on its own and nothing reads its later reply.
            t.Join(timeout);

            return (reply?.Status == IPStatus.Success);
        }

        /// <summary>
        /// Pads the ASCII bytes with random bytes to the next multiple of 16, as ProtectedMemory
        /// requires, then encrypts them in place for the current logon session. size is the padding
        /// count: 5 characters give 11, and a length already divisible by 16 gets a whole extra
        /// block of 16.
        /// </summary>
        public static byte[] GetProtectedMemory_(string source, out int size)
        {
            size = 16 - (source.Length % 16);
            var rnd = new byte[size];

            new RNGCryptoServiceProvider().GetBytes(rnd);

            var data = Combine(Encoding.ASCII.GetBytes(source), rnd);
            ProtectedMemory.Protect(data, MemoryProtectionScope.SameLogon);

            return data;
        }

        /// <summary>
        /// Decrypts a copy so the stored array stays encrypted, then drops size padding bytes. It
        /// only works in the same logon session and with the size GetProtectedMemory_ returned.
        /// Null gives null.
        /// </summary>
        public static string GetUnprotectedMemory_( byte[] source, int size )
        {
            if( source == null )
                return null;

            var data = source.Clone() as byte[];
            ProtectedMemory.Unprotect(data, MemoryProtectionScope.SameLogon);

            Array.Resize(ref data, data.Length - size);
            return Encoding.ASCII.GetString(data);
        }

        /// <summary>
        /// Hashes the ASCII bytes with SHA-1 and returns Base64, which is always 28 characters for
        /// the 20-byte digest. Non-ASCII characters are encoded as '?' before hashing.
        /// </summary>
        public static string GetSHA1HashString( string password )
        {
            var bytes = Encoding.ASCII.GetBytes( password );
            var sha = new SHA1CryptoServiceProvider();
            var hash = sha.ComputeHash( bytes );
            return Convert.ToBase64String( hash );
        }

        /// <summary>
        /// Hash of today's local day and month, so 5 March uses "0503" and the value changes at
        /// local midnight.
        /// </summary>
        public static string GetSystemPassword()
        {
            return GetSHA1HashString( DateTime.Now.ToString( "ddMM" ) );
        }

        /// <summary>
        /// The conversions use fixed factors. inch2cm and pound2kg divide by the same factors, so a
        /// round trip returns the input up to floating-point error.
        /// </summary>
        public static double cm2inch(double cm)
        {
            return (0.393701 * cm);
        }

        public static double kg2pound(double kg)
        {
            return (2.204623 * kg);
        }

        public static double pound2kg(double pound)
        {
            return (pound / 2.204623);
        }

        public static double inch2cm(double inch)
        {
            return (inch / 0.393701);
        }

        /// <summary>
        /// Whole feet, truncated toward zero.
        /// </summary>
        public static int inch2ft(double inch)
        {
            return (int)(inch / 12);
        }

        /// <summary>
        /// 180 cm is 70.866 inches, which splits into 5 whole feet and 10.866 inches left over.
        /// </summary>
        public static (int ft, double inch) cm2ftinch(double cm)
        {
            double totalInch = cm2inch(cm);
            int ft = inch2ft(totalInch);
            double inch = totalInch - (ft * 12);

            return (ft, inch);
        }

        public static double ftinch2cm(int ft, double inch)
        {
            return inch2cm(ft * 12 + inch);
        }

        /// <summary>
        /// weight is always in kilograms and is only converted for display. Fractional values get
        /// two decimals with the culture's group separators, and whole values get none. Example: 70
        /// kg in lbs is 154.32361, shown as "154.32 lbs", or "Weight: 154.32 lbs" with prefix
        /// "Weight".
        /// </summary>
        public static string GetWeightString(string prefix, double weight, WeightEnum unit)
        {
            if (unit == WeightEnum.lbs) 
            {
                double d = kg2pound(weight);
                string value = Math.Truncate(d) < d ? d.ToString("N2") : d.ToString();

                return string.IsNullOrEmpty(prefix) ?
                    $"{value} lbs" :
                    $"{prefix}: {value} lbs";
            }
            else // kg
            {
                string value = Math.Truncate(weight) < weight ? weight.ToString("N2") : weight.ToString();

                return string.IsNullOrEmpty(prefix) ?
                    $"{value} kg" :
                    $"{prefix}: {value} kg";
            }
        }

        /// <summary>
        /// height is always in centimetres. For inches it is split into feet and remaining inches,
        /// so 180 gives "5 ft 10.87 in.", and whole values drop the decimals as in GetWeightString.
        /// </summary>
        public static string GetHeightString(string prefix, double height, HeightEnum unit)
        {
            if( unit == HeightEnum.inch )
            {
                var ftinch = cm2ftinch(height);
                var ft = ftinch.ft;
                var inch = ftinch.inch;
                var value = Math.Truncate(inch) < inch ? inch.ToString("N2") : inch.ToString();

                return string.IsNullOrEmpty(prefix) ?
                    string.Format("{0:N0} ft {1} in.", ft, value) : 
                    string.Format("{0}: {1:N0} ft {2} in.", prefix, ft, value);
            }
            else // cm
            {
                var value = Math.Truncate(height) < height ? height.ToString("N2") : height.ToString();

                return string.IsNullOrEmpty(prefix) ?
                    $"{value} cm" :
                    $"{prefix}: {value} cm";
            }
        }

        /// <summary>
        /// Returns midnight today minus age years, which is the latest birth date that reaches that
        /// age today.
        /// </summary>
        public static DateTime GetBirthDateFrom(int age)
        {
            var now = Now.Date;
            return now.AddYears(-age);
        }

        /// <summary>
        /// Only the 3- and 6-month values are listed; anything else counts as twelve months.
        /// </summary>
        public static int MonthsFrom(ValidityPeriodEnum v)
        {
            switch (v) {
                case ValidityPeriodEnum._3months: return 3;
                case ValidityPeriodEnum._6months: return 6;
                default: return 12;
            }
        }

        /// <summary>
        /// do Shake animation
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="completed"></param>
        public static void DoShakeAnimation(FrameworkElement obj, EventHandler completed = null)
        {
            // A new name scope on the element lets the storyboard resolve the transform by name.
            // It replaces any scope already set there, and any existing RenderTransform is
            // replaced below.
            NameScope.SetNameScope(obj, new NameScope());

            var move = new TranslateTransform();
            
            obj.RegisterName("animationani", move);
            obj.RenderTransform = move;

            // The keyframes swing X to -10, 0, 10 and back to 0 in 0.1 s steps. SpeedRatio 15
            // plays one swing in about 27 ms, and the TimeSpan repeat keeps it cycling for that
            // duration.
            var global = new DoubleAnimationUsingKeyFrames
            {
                RepeatBehavior = new RepeatBehavior(new TimeSpan(0, 0, 0, 0, 200)), SpeedRatio = 15
            };

            global.KeyFrames.Add(new SplineDoubleKeyFrame(-10, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0.1))));
            global.KeyFrames.Add(new SplineDoubleKeyFrame(0, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0.2))));
            global.KeyFrames.Add(new SplineDoubleKeyFrame(10, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0.3))));
            global.KeyFrames.Add(new SplineDoubleKeyFrame(0, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0.4))));

            Storyboard.SetTargetName(global, "animationani");
            Storyboard.SetTargetProperty(global, new PropertyPath(TranslateTransform.XProperty));

            var storyboard = new Storyboard();
            // The handler is attached before Begin, so it is in place when the storyboard ends.
            if (completed != null)
                storyboard.Completed += completed;
            storyboard.Children.Add(global);

            storyboard.Begin(obj);
        }

        /// <summary>
        /// Returns the number of seconds since the last keyboard or mouse input in this session.
        /// </summary>
        public static long GetIdleTime()
        {
            LASTINPUTINFO lastInPut = new LASTINPUTINFO();
            lastInPut.cbSize = (uint)Marshal.SizeOf(typeof(LASTINPUTINFO));
            GetLastInputInfo(ref lastInPut);

            // Both tick values are milliseconds since boot, and the unchecked uint subtraction
            // still gives the right interval after the tick counter wraps.
            return unchecked((uint)Environment.TickCount - lastInPut.dwTime) / 1000;
        }

        /// <summary>
        /// Matches any run of characters other than digits and '.'.
        /// </summary>
        public static readonly System.Text.RegularExpressions.Regex _regex = new System.Text.RegularExpressions.Regex("[^0-9.]+"); //regex that matches disallowed text

        /// <summary>
        /// Returns true when no disallowed character appears. Empty text passes, and dots are not
        /// counted, so "1.2.3" passes too.
        /// </summary>
        public static bool IsTextAllowed(string text)
        {
            return !_regex.IsMatch(text);
        }

        /// <summary>
        /// Returns the text the box would hold after the input: a selection is replaced, otherwise
        /// the text is inserted at the caret. Disallowed input gives null. Only the new text is
        /// checked, not the combined result.
        /// </summary>
        public static string PreviewText(TextBox tb, string text)
        {
            if (IsTextAllowed(text))
            {
                string temp = tb.Text;

                if (tb.SelectionLength > 0)
                {
                    return temp.Remove(tb.SelectionStart, tb.SelectionLength).Insert(tb.SelectionStart, text);
                }
                else return temp.Insert(tb.CaretIndex, text);
            }
            return null;
        }




        /// <summary>
        /// Fixed threshold to compare against GetStorageSize.
        /// </summary>
        public static long GetStorageMinimumSize()
        {
            return 2162250000L;
        }

        /// <summary>
        /// Returns the free bytes available to the current user on the drive that holds AppData,
        /// which can be less than the drive's total free space when quotas apply.
        /// </summary>
        public static long GetStorageSize()
        {
            var local = System.IO.Path.GetPathRoot(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData));
            return new System.IO.DriveInfo(local).AvailableFreeSpace;
        }


        /// <summary>
        /// The layout must match the native struct: cbSize is set to the struct size before the
        /// call, and dwTime is filled with the tick count of the last input.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct LASTINPUTINFO // This struct is for GetLastInputInfo user32.dll
        {
            [MarshalAs(UnmanagedType.U4)]
            public UInt32 cbSize;
            [MarshalAs(UnmanagedType.U4)]
            public UInt32 dwTime;
        }
    }
}
