using System.Runtime.InteropServices;

namespace ECG.FileFormat
{
    /// <summary>
    /// The DICOM header FileExporter hands to FileConversion.dll; a null string leaves the
    /// attribute out.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct tDICOMHeaderInfo
    {
        public string recordDateTime, recordDate, recordTime, modality;
        public string patientID, patientName, patientDOB;
        public char patientSex;
        public string patientHeight, patientWeight, patientRace, patientRoomNum, patientAccessNum, patientDescription;
        public string hospital, physician, manufacturer, deviceName, appVersion, subfixUID, charSet, windowWidth, windowCenter;
    }

    /// <summary>
    /// The PACS peer and this device as AE titles and ports, for PACS.dll.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct tPACSServerInfo
    {
        public string peerIP;
        public int peerPort;
        public string peerAE;
        public int ownPort;
        public string ownAE;
    }

    /// <summary>
    /// The waveform of a resting ECG for its DICOM: channels, samples per channel and the length
    /// of the interleaved sample buffer.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct tECGRawData
    {
        public string originality;
        public int channelNo;
        public int samplesNo;
        public string sampleFrequency;
        public int bitsAllocated;
        public string sampleInterpretation;
        public int waveformDataLen;
    }
}
