using System.Runtime.InteropServices;
using ECG.FileFormat;

namespace Tests
{
    /// <summary>
    /// FileExporter's declarations of the export natives, to the letter: FileExporter itself
    /// holds WPF types and does not load under Mono.
    /// </summary>
    public static class NativeExport
    {
        [DllImport("FileConversion.dll", CallingConvention = CallingConvention.Cdecl)]
        public extern static void NewIMGList();
        [DllImport("FileConversion.dll", CallingConvention = CallingConvention.Cdecl)]
        public extern static void AddIMGList(string source);
        [DllImport("FileConversion.dll", CallingConvention = CallingConvention.Cdecl)]
        public extern static void DeleteIMGList();
        [DllImport("FileConversion.dll", CallingConvention = CallingConvention.Cdecl)]
        public extern static void SaveJPG2DCM(string target, ref tDICOMHeaderInfo info);
        [DllImport("FileConversion.dll", CallingConvention = CallingConvention.Cdecl)]
        public extern static void SaveBMP2DCM(string target, [MarshalAs(UnmanagedType.LPStr)] string source, int height, int count, ref tDICOMHeaderInfo info);
        [DllImport("PACS.dll", CallingConvention = CallingConvention.Cdecl)]
        public extern static int RunDcmStore(string rcsid, ref tPACSServerInfo serverinfo, string source);
        [DllImport("FileConversion.dll", CallingConvention = CallingConvention.Cdecl)]
        public extern static void ConvertPDFToDICOM(string target, string source, ref tDICOMHeaderInfo info);
        [DllImport("FileConversion.dll", CallingConvention = CallingConvention.Cdecl)]
        public extern static void ConvertRAWToDICOM(string target, ref tECGRawData source, short[] waveformData, ref tDICOMHeaderInfo info);
        [DllImport("FileConversion.dll", CallingConvention = CallingConvention.Cdecl)]
        public extern static void ConvertOBFToMFER(string target, string source, string model, string company);
        [DllImport("FileConversion.dll", CallingConvention = CallingConvention.Cdecl)]
        public extern static void ConvertOBFToXML(string target, string source, string model, string company);
    }
}
