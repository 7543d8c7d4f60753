/*
 * Declares the shared enumerations used across the libraries: display and recording settings,
 * export and server targets, patient and pet demographics, filter choices, arrhythmia kinds and
 * network resource descriptors. Each is a plain value type with no behaviour of its own. Members
 * without an explicit value count up from 0 in declaration order, so inserting one in the middle
 * renumbers every member after it, which matters wherever a value is kept or compared as an
 * integer.
 */
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;

namespace CommonLibs
{
    /// <summary>
    /// Values are set explicitly to 0, 1 and 2, so casting an integer to this type maps 0 to ymd, 1
    /// to mdy and 2 to dmy, whatever the member order.
    /// </summary>
    public enum DateFormatEnum
    {
        ymd = 0,
        mdy = 1,
        dmy = 2,
    }
    public enum LeadNotationEnum
    {
        IEC,
        AHA,
    }
    public enum SaturationPositionEnum
    {
        CHEST,
        LIMB,
    }
    public enum RealTimeAnalysisEnum
    {
        Off,
        On,
    }
    public enum SignalGainEnum
    {
        In2_5mm,
        In5mm,
        In10mm,
        In20mm,
        InAuto,
    }
    public enum PaperSpeedEnum
    {
        In5mm,
        In12_5mm,
        In25mm,
        In50mm,
        In100mm
    }
    public enum RecordForm
    {
        ThreeChannel_1,
        ThreeChannel_3,
        SixChannel_1,
        SixChannel_STMap,
        TwelveChannel,
        Vet_3ch_1,
        Vet_3ch_3,
        Vet_7ch,
        Vet_7ch_STMap,
    }
    public enum RecordPeriodEnum
    {
        _10S,
        _1M,
        _3M,
        _5M,
        _10M,
        _20M,
        _30M,
    }
    public enum ServerEnum
    {
        None,
        PACS,
        GDT,
        WebServer,
        EMRHIS,
    }
    public enum FileFormatEnum
    {
        Fenmetra,
        Dicom,
        PDF,
        MFER,
        XML,
        BMP,
        JPG,
        PNG,
    }
    public enum ImageFormatEnum
    {
        BMP,
        JPEG,
        PNG,
    }
    public enum ExportTargetEnum
    {
        Server,
        USB,
    }
    public enum BackgroundThemeEnum
    {
        Grid,
        Black,
    }
    public enum STAnalysisEnum
    {
        Auto,
        _60ms,
        _80ms,
    }
    public enum ValidityPeriodEnum
    {
        _3months,
        _6months,
        _12months,
    }
    /// <summary>
    /// Sent is -1 and SendNone follows as 0, then SendReady 1, SendAborted 2, SendFail 3 and
    /// ExportFail 4; a field of this type left at its default therefore reads SendNone, not Sent.
    /// </summary>
    public enum StudyStatusEnum
    {
        Sent = -1,
        SendNone,
        SendReady,
        SendAborted,
        SendFail,
        ExportFail,
    }
    /// <summary>
    /// None is implicitly 0 while AutoKey is 10 and ExportButton 20, so the numbers in between have
    /// no named member and casting any of them yields an unnamed value.
    /// </summary>
    public enum StudySendTriggerEnum
    {
        None,
        AutoKey = 10,
        ExportButton = 20,
    }
    public enum DicomRGBFormatEnum
    {
        RGB,
        BGR,
    }
    public enum DicomImageFormatEnum
    {
        PDF,
        BMP,
        JPG,
        RAW,
    }
    public enum DicomCharsetEnum
    {
        Latin1,
        Latin2,
        Latin3,
        Latin4,
        Cyrillic,
        Arabic,
        Greek,
        Hebrew,
        Latin5,
        Korean,
        UTF8,
    }
    public enum LevelAnalysisEnum
    {
        Basic,
        Professional,
    }
    public enum UserRoleEnum
    {
        Admin,
        Physician,
        Technician,
        Anonymous,
    }
    public enum NameEnum
    {
        Given = 0,
        Family = 1,
        Middle = 2,
        Prefix = 3,
        Suffix = 4
    }
    public enum AgeEnum
    {
        Years = 0,
        Weeks,
        Days,
    }
    /// <summary>
    /// None is -1, so Man is 0 and Woman 1; an unset field of this type defaults to Man rather than
    /// None, so None has to be assigned explicitly when the value is not known.
    /// </summary>
    public enum GenderEnum
    {
        None = -1,
        Man,
        Woman,
    }
    /// <summary>
    /// Same layout as GenderEnum: None is -1, so an unset field defaults to Asian, which is 0.
    /// </summary>
    public enum RaceEnum
    {
        None = -1,
        Asian,
        White,
        Black,
    }
    public enum SmokeEnum
    {
        No,
        Yes,
    }
    public enum StudyEnum
    {
        None,
        ECG,
        LongtermECG,
        RhythmECG,
        StressECG,
    }
    public enum WeightEnum
    {
        kg,
        lbs,
    }
    public enum HeightEnum
    {
        cm,
        inch,
    }
    public enum LeadPositionEnum
    {
        RA,
        LL,
        LA,
        V1,
        V2,
        V3,
        V4,
        V5,
        V6,
        RL,
    }
    public enum SpeciesEnum
    {
        Unknown,
        Canine,
        Feline,
        Others,
    }
    public enum BreedsEnum
    {
        Unknown,
    }
    public enum NeuteredEnum
    {
        Unknown,
        Yes,
        No
    }
    public enum PetBodyTypeEnum
    {
        Unknown,
        Small,
        Middle,
        Large,
    }
    /// <summary>
    /// Counted from None at 0 and Normal at 1 up to User, declared last, at 15.
    /// </summary>
    public enum ArrythmiaEnum
    {
        None,
        Normal,
        Pause,
        Irregular,
        RonT,
        Bigeminy,
        Trigmeny,
        Couplet,
        ShortRun,
        VTACH,
        ACCVENT,
        PVC,
        Asystole,
        VBrady,
        Pacemaker,
        User,
    }
    public enum RemoveOldFileEnum
    {
        Manual,
        Auto,
    }

    /// <summary>
    /// Counted from Off at 0, so each member's value equals the number of seconds in its name, for
    /// example _3sec is 3 and _10sec is 10.
    /// </summary>
    public enum PreAcquisitionEnum
    {
        Off,
        _1sec,
        _2sec,
        _3sec,
        _4sec,
        _5sec,
        _6sec,
        _7sec,
        _8sec,
        _9sec,
        _10sec,
    }

    public enum STMapForm
    {
        Bar,
        Dot
    }
    public enum BeatForm
    {
        Off,
        Text,
        Vector,
        Guide, 
        STMap, 
    }

    public enum DspLowPassFilterEnum
    {
        Off,
        _40Hz,
        _100Hz,
        _150Hz,
    }
    public enum DspACFilterEnum
    {
        Off,
        _50Hz,
        _60Hz,
    }
    public enum DspBaseFilterEnum
    {
        Off,
        _05Hz,
        _1Hz,
        _2Hz,
    }
    public enum LeadStatusEnum
    {
        None,
        Ok,
        Saturation,
        Fault,
    }
    public enum AgeLevelInShuma
    {
        Adult,
        LessOneDay,
        TwoDay,
        SixDay,
        ThreeWeek,
        TwoMonth,
        FiveMonth,
        LessOneYear,
        TwoYear,
        FourYear,
        SevenYear,
        ElevenYear,
        FifteenYear,
    }

    /// <summary>
    /// Starts at 1 with no member for 0, so default(ResourceScope) is not a named member.
    /// </summary>
    public enum ResourceScope
    {
        Connected = 0x00000001,
        GlobalNetwork = 0x00000002,
        Remembered = 0x00000003,
        Recent = 0x00000004,
        Context = 0x00000005
    };
    /// <summary>
    /// Any is 0, Disk 1, Print 2 and Reserved 8; the values from 3 to 7 have no named member.
    /// </summary>
    public enum ResourceType
    {
        Any = 0,
        Disk = 0x00000001,
        Print = 0x00000002,
        Reserved = 0x00000008,
    };
    /// <summary>
    /// Numbered consecutively from Generic at 0 to Ndscontainer at 0x0b, which is 11.
    /// </summary>
    public enum ResourceDisplaytype
    {
        Generic = 0x00000000,
        Domain = 0x00000001,
        Server = 0x00000002,
        Share = 0x00000003,
        File = 0x00000004,
        Group = 0x00000005,
        Network = 0x00000006,
        Root = 0x00000007,
        Shareadmin = 0x00000008,
        Directory = 0x00000009,
        Tree = 0x0000000a,
        Ndscontainer = 0x0000000b
    };
    /// <summary>
    /// The gdtWorkType setting: Server (0) polls the GDT folder; MWK (1, shown as "Client")
    /// fetches the worklist records on request.
    /// </summary>
    public enum GdtWorkTypeEnum
    {
        Server,
        MWK,
    }
}
