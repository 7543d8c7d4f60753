using System;
using System.Collections.Generic;
using System.Text;

namespace GDT
{
    public enum GDT_RECORD_ID
    {
        GDT_RECORD_ID_6310 = 6310,
    }

    /// <summary>
    /// The same codes as CommonLibs.DateFormatEnum (the gdtDate setting).
    /// </summary>
    public enum DATE_FORMAT
    {
        YYYYMMDD,
        MMDDYYYY,
        DDMMYYYY,
    }

    /// <summary>
    /// Writes one GDT record: each line is a 3-digit length (of the whole line with CRLF), a
    /// 4-digit field id and the content. The record starts with its type (8000) and length in
    /// bytes (8100), then receiver (8315), sender (8316), GDT version (9218), the patient
    /// (3000 id, 3101 last name, 3102 first name, 3103 birthday, 3110 sex 1 male / 2 female),
    /// and for each annex file its archive number (6302, when FileNumber is set), format (6303)
    /// and name (6305).
    /// </summary>
    public class GdtRecordWriter
    {
        public static readonly Encoding Latin1 = Encoding.GetEncoding(28591);

        private readonly List<(string id, string content)> _fields = new List<(string, string)>();
        private readonly List<(string name, string ext)> _annex = new List<(string, string)>();
        private GDT_RECORD_ID _type = GDT_RECORD_ID.GDT_RECORD_ID_6310;

        public string Receiver { get; private set; }
        public string Sender { get; private set; }
        public int FileNumber { get; set; }
        public IReadOnlyList<(string name, string ext)> AnnexFiles => _annex;

        public void SetRecordType(GDT_RECORD_ID type)
        {
            _type = type;
        }

        public void SetRecordHeader(string receiver, string sender)
        {
            Receiver = receiver;
            Sender = sender;
        }

        public void SetPatient(string id, string firstName, string lastName, DateTime birthday, DATE_FORMAT format, int gender)
        {
            _fields.Add(("3000", id));
            _fields.Add(("3101", lastName));
            _fields.Add(("3102", firstName));
            if (birthday != default)
            {
                _fields.Add(("3103", birthday.ToString(DateFormatString(format))));
            }
            if (gender == 0 || gender == 1)
            {
                _fields.Add(("3110", (gender + 1).ToString()));
            }
        }

        public void AddAnnexFile(string fileName, string ext)
        {
            _annex.Add((fileName, ext));
        }

        public static string DateFormatString(DATE_FORMAT format)
        {
            return format switch
            {
                DATE_FORMAT.MMDDYYYY => "MMddyyyy",
                DATE_FORMAT.DDMMYYYY => "ddMMyyyy",
                _ => "yyyyMMdd",
            };
        }

        public override string ToString()
        {
            var body = new StringBuilder();
            void Line(string id, string content)
            {
                if (!string.IsNullOrEmpty(content))
                {
                    body.Append(FormatLine(id, content));
                }
            }
            Line("8315", Receiver);
            Line("8316", Sender);
            Line("9218", "02.10");
            foreach (var (id, content) in _fields)
            {
                Line(id, content);
            }
            foreach (var (name, ext) in _annex)
            {
                if (FileNumber > 0)
                {
                    Line("6302", FileNumber.ToString());
                }
                Line("6303", ext.TrimStart('.').ToUpperInvariant());
                Line("6305", name);
            }
            var head = FormatLine("8000", ((int)_type).ToString());
            var length = Latin1.GetByteCount(head) + FormatLine("8100", "00000").Length + Latin1.GetByteCount(body.ToString());
            return head + FormatLine("8100", length.ToString("D5")) + body;
        }

        private static string FormatLine(string id, string content)
        {
            return (Latin1.GetByteCount(content) + 9).ToString("D3") + id + content + "\r\n";
        }
    }
}
