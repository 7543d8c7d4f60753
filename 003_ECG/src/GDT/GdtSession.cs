using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CommonLibs;
using Database;

namespace GDT
{
    /// <summary>
    /// The GDT exchange with the practice system through a shared folder. Records sent are named
    /// receiver + sender short names (RemoteId + DeviceId) with the ending that the
    /// gdtFileNameType setting picks (Utils.GDTFormatString: .NNN, .GDT or _NNN.GDT); requests
    /// left for the device carry the names the other way round. A request's patient becomes a
    /// worklist order. In AutoMode the folder is polled every CycleTime milliseconds.
    /// </summary>
    public class GdtSession
    {
        private static readonly GdtSession _instance = new GdtSession();
        private Timer _poll;

        public bool AutoMode { get; set; }
        public string RemoteId { get; set; } = "";
        public string DeviceId { get; set; } = "";
        public string SharedFolder { get; set; } = "";
        public DateFormatEnum DateFormat { get; set; }
        public int CycleTime { get; set; } = 3000;
        public bool IsWorking { get; private set; }

        public static GdtSession GetInstance()
        {
            return _instance;
        }

        private GdtSession()
        {
        }

        /// <summary>
        /// Reaches the shared folder. Here it is a local folder, so the credentials that a network
        /// share would take are not used.
        /// </summary>
        public Task Open(string uid, string passwd)
        {
            Close();
            IsWorking = !string.IsNullOrEmpty(SharedFolder) && Directory.Exists(SharedFolder);
            if (IsWorking && AutoMode)
            {
                _poll = new Timer(_ => GetRecord().Wait(), null, CycleTime, CycleTime);
            }
            return Task.CompletedTask;
        }

        public void Close()
        {
            _poll?.Dispose();
            _poll = null;
            IsWorking = false;
        }

        /// <summary>
        /// Takes every request record the practice system left for the device into the worklist,
        /// and removes its file. True when at least one was taken.
        /// </summary>
        public Task<bool> GetRecord()
        {
            var taken = false;
            if (!IsWorking)
            {
                return Task.FromResult(false);
            }
            foreach (var file in RequestFiles())
            {
                try
                {
                    var fields = Read(File.ReadAllBytes(file));
                    if (fields.TryGetValue("3000", out var id))
                    {
                        SecureSQLite3Interface.GetInstance().CreateRecord(ToWorklist(id, fields));
                        taken = true;
                    }
                    File.Delete(file);
                }
                catch (IOException)
                {
                    // still being written by the practice system: taken on the next call
                }
            }
            return Task.FromResult(taken);
        }

        /// <summary>
        /// Copies the record's annex files (made in the temporary folder) into the shared folder,
        /// then writes the record.
        /// </summary>
        public StudyStatusEnum SendRecord(GdtRecordWriter record, CancellationToken token)
        {
            if (!IsWorking)
            {
                return StudyStatusEnum.SendFail;
            }
            try
            {
                foreach (var (name, _) in record.AnnexFiles)
                {
                    if (token.IsCancellationRequested)
                    {
                        return StudyStatusEnum.SendAborted;
                    }
                    File.Copy(Path.Combine(Path.GetTempPath(), name), Path.Combine(SharedFolder, name), true);
                }
                if (token.IsCancellationRequested)
                {
                    return StudyStatusEnum.SendAborted;
                }
                File.WriteAllBytes(NextFileName(record.Receiver + record.Sender), GdtRecordWriter.Latin1.GetBytes(record.ToString()));
                return StudyStatusEnum.Sent;
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                Log.Write("GDT send failed: " + e.Message);
                return StudyStatusEnum.SendFail;
            }
        }

        private IEnumerable<string> RequestFiles()
        {
            var prefix = DeviceId + RemoteId;
            var pattern = ECG.Properties.Settings.Default.gdtFileNameType switch
            {
                1 => prefix + ".GDT",
                2 => prefix + "_*.GDT",
                _ => prefix + ".*",
            };
            return Directory.GetFiles(SharedFolder, pattern)
                .Where(f => ECG.Properties.Settings.Default.gdtFileNameType != 0 || Path.GetExtension(f).Skip(1).All(char.IsDigit))
                .OrderBy(f => f);
        }

        private string NextFileName(string prefix)
        {
            var type = ECG.Properties.Settings.Default.gdtFileNameType;
            if (type == 1)
            {
                return Path.Combine(SharedFolder, prefix + ".GDT");
            }
            for (var n = 1; ; n++)
            {
                var name = Path.Combine(SharedFolder, type == 2 ? $"{prefix}_{n:D3}.GDT" : $"{prefix}.{n:D3}");
                if (!File.Exists(name))
                {
                    return name;
                }
            }
        }

        /// <summary>
        /// The fields of a GDT record by id; a line whose length does not match its bytes ends the
        /// record.
        /// </summary>
        public static Dictionary<string, string> Read(byte[] record)
        {
            var fields = new Dictionary<string, string>();
            foreach (var line in GdtRecordWriter.Latin1.GetString(record).Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (line.Length < 7 || !int.TryParse(line.Substring(0, 3), out var length) || length != GdtRecordWriter.Latin1.GetByteCount(line) + 2)
                {
                    break;
                }
                fields[line.Substring(3, 4)] = line.Substring(7);
            }
            return fields;
        }

        private Worklist ToWorklist(string id, Dictionary<string, string> fields)
        {
            var order = new Worklist
            {
                Type = StudyEnum.ECG,
                ScheduleTime = DateTime.Now,
                PatientId = id,
                LastName = fields.TryGetValue("3101", out var last) ? last : null,
                FirstName = fields.TryGetValue("3102", out var first) ? first : null,
                Gender = fields.TryGetValue("3110", out var sex) && (sex == "1" || sex == "2") ? (GenderEnum)(int.Parse(sex) - 1) : GenderEnum.None,
                Race = RaceEnum.None,
            };
            if (fields.TryGetValue("3103", out var birthday) &&
                DateTime.TryParseExact(birthday, GdtRecordWriter.DateFormatString((DATE_FORMAT)DateFormat), CultureInfo.InvariantCulture, DateTimeStyles.None, out var date))
            {
                order.Birthday = date;
                order.Age = DateTime.Today.Year - date.Year - (DateTime.Today.Month * 100 + DateTime.Today.Day < date.Month * 100 + date.Day ? 1 : 0);
            }
            return order;
        }
    }
}
