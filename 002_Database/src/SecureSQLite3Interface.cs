/*
 * Keeps one encrypted SQLite connection for the application and turns patient, pet, study,
 * worklist and user objects into SQL rows and back again. The static instance opens the database
 * file under the user's application-data folder, sets its key, creates missing tables and copies
 * rows from an older store before GetInstance can hand it out. Writes are built as SQL text, with
 * ToSqlText quoting and invariant-culture numbers, and run through ExecuteSQL. Reads go through
 * MakeDataSet, which steps a prepared statement and fills typed DataTables shaped by
 * MakeDataTable. All calls share the single native handle held in _handle.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;
using static System.FormattableString;
using CommonLibs;

namespace Database
{
    /// <summary>
    /// The constructor is private, so callers reach the one shared object through GetInstance;
    /// opening, table creation and the legacy import happen once, when that object is built.
    /// </summary>
    public class SecureSQLite3Interface
    {
        /// <summary>
        /// The static initializer runs the private constructor the first time the class is touched.
        /// The database is therefore opened, its tables created and the legacy import finished
        /// before GetInstance can return.
        /// </summary>
        private static SecureSQLite3Interface _instance = new SecureSQLite3Interface();

        /// <summary>
        /// Connection handle filled by sqlite3_open in the constructor. It is then passed to every
        /// native call in this class, including the prepare, step, exec and last_insert_rowid
        /// calls.
        /// </summary>
        private IntPtr _handle = IntPtr.Zero;
        /// <summary>
        /// Numeric values match SQLite's primary result codes. The code here compares native return
        /// values only against OK and ROW, so any other code, DONE included, ends a step loop or
        /// counts as a failed statement.
        /// </summary>
        public enum SQLiteResultCode : int
        {
            OK = 0,
            ERROR = 1,
            INTERNAL = 2,
            PERM = 3,
            ABORT = 4,
            BUSY = 5,
            LOCKED = 6,
            NOMEM = 7,
            READONLY = 8,
            INTERRUPT = 9,
            IOERR = 10,
            CORRUPT = 11,
            NOTFOUND = 12,
            FULL = 13,
            CANTOPEN = 14,
            PROTOCOL = 15,
            EMPTY = 16,
            SCHEMA = 17,
            TOOBIG = 18,
            CONSTRAINT = 19,
            MISMATCH = 20,
            MISUSE = 21,
            NOLFS = 22,
            AUTH = 23,
            FORMAT = 24,
            RANGE = 25,
            NOTADB = 26,
            NOTICE = 27,
            WARNING = 28,
            ROW = 100,
            DONE = 101
        }

        /// <summary>
        /// Binds RtlZeroMemory from kernel32 under this name, which ties this class to Windows.
        /// Every unmanaged command or path buffer is cleared with it before the UTF-8 bytes are
        /// copied in, so the extra last byte is left as the zero terminator that the native API
        /// expects.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "RtlZeroMemory")]
        public static extern void ZeroMemory(IntPtr dest, int size);

        /// <summary>
        /// Order matters here: the key is applied right after the open and before any statement
        /// reads pages, the tables exist before ImportLegacyDB inserts into them, and the path
        /// buffer is released only after sqlite3_open has used it. If the open fails, none of these
        /// steps run, and later calls use whatever handle value the open produced.
        /// </summary>
        private SecureSQLite3Interface()
        {
            // The Data subfolder appended below is not created by this code, so the open relies on
            // that directory already existing under the application-data path.
            string folder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\BIONET\TYR";
            string db = @"TYRData.ss3";
            string dbName = folder + @"\Data\";
            // sqlite3_open takes its file name as UTF-8, so the path is encoded here rather than
            // passed as a managed string, and non-ASCII characters in the user's folder name
            // survive.
            byte[] pathToDbInUTF8 = Encoding.UTF8.GetBytes(dbName + db);
            // One byte more than the encoded path is allocated. For example, a 60-byte path gets a
            // 61-byte buffer; after zeroing and copying 60 bytes, byte 60 stays 0 and terminates
            // the string.
            IntPtr pathToDb = Marshal.AllocHGlobal(pathToDbInUTF8.Length + 1);
            ZeroMemory(pathToDb, pathToDbInUTF8.Length + 1);
            Marshal.Copy(pathToDbInUTF8, 0, pathToDb, pathToDbInUTF8.Length);

            // sqlite3_open returns a result code and hands back the connection through the out
            // parameter. Only OK leads on to keying and table setup.
            int resultCode = SQLiteNativeMethods.sqlite3_open(pathToDb, out _handle);
            if (resultCode == (int)SQLiteResultCode.OK)
            {
                // The key call comes before CreateTables because an encrypted database cannot be
                // read or written until the key is set. The call's return value is not examined.
                SQLiteNativeMethods.sqlite3_key(_handle, db, db.Length);
                CreateTables();
                // Runs after CreateTables because the import inserts through the CreateRecord
                // methods, which need the target tables to exist.
                ImportLegacyDB();
            }

            // Freed whether or not the open succeeded, because the path is needed only for the
            // sqlite3_open call itself.
            Marshal.FreeHGlobal(pathToDb);
        }

        /// <summary>
        /// Returns the instance created by the static field initializer. No lazy creation or
        /// locking happens here.
        /// </summary>
        public static SecureSQLite3Interface GetInstance()
        {
            return _instance;
        }

        /// <summary>
        /// Closes the native connection opened in the constructor. Nothing in this class reopens it
        /// or clears _handle afterwards.
        /// </summary>
        public void Close()
        {
            SQLiteNativeMethods.sqlite3_close(_handle);
        }

        /// <summary>
        /// Each statement uses CREATE TABLE IF NOT EXISTS, so later start-ups leave existing tables
        /// and their rows as they are. The boolean results of ExecuteSQL are dropped here, so a
        /// failed create shows up only in the log.
        /// </summary>
        private void CreateTables()
        {
            CreateTablePatient();
            CreateTableStudy();
            CreateTableWorklist();
            CreateTableUser();
            CreateTablePet();
            CreateTablePetWorklist();
        }
        
        /// <summary>
        /// Key is the autoincrement row id that StudyTable.PatientKey refers to and that
        /// CreateRecord writes back into PatientInfo.Key. SQLite does not enforce the NCHAR
        /// lengths, and the DATETIME columns receive the 'yyyy-MM-dd HH:mm:ss' text produced by the
        /// insert and update methods.
        /// </summary>
        private void CreateTablePatient()
        {
            string sql = 
                @"CREATE TABLE IF NOT EXISTS PatientTable (" +
                @"Key INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL," +

                @"PatientId NCHAR(128) NOT NULL," +
                @"FirstName NCHAR(256)," +
                @"LastName NCHAR(256)," +
                @"Birthday DATETIME," +
                @"Age INTEGER NOT NULL," +
                @"AgeUnit INTEGER NOT NULL," +
                @"Gender INTEGER," +
                @"Race INTEGER," +
                @"Weight REAL," +
                @"Height REAL," +
                @"Smoke INTEGER," +
                @"Pacemaker INTEGER NOT NULL," +
                @"RegisterDate DATETIME NOT NULL," +
                @"Department NCHAR(256)," +
                @"RoomNum NCHAR(256)," +
                @"Description NCHAR(1024)," +
                @"AccessNum NCHAR(256)," +
                @"Physician NCHAR(256)" +
                @")";
            ExecuteSQL(sql);
        }

        /// <summary>
        /// Study rows point to their owner through PatientKey. The read methods join this same
        /// column against PatientTable.Key for patients and against PetTable.Key for pets, and the
        /// foreign-key clause names only PatientTable.
        /// </summary>
        private void CreateTableStudy()
        {
            string sql =
                @"CREATE TABLE IF NOT EXISTS StudyTable (" +
                @"Id INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL," +

                @"PatientKey INTEGER NOT NULL," +
                @"Type INTEGER NOT NULL," +
                @"RecordTime DATETIME NOT NULL," +
                @"Period INTEGER NOT NULL," +
                @"RecordFile NCHAR(256)," +
                @"Status INTEGER NOT NULL," +
                @"AccessNum NCHAR(64)," +
                @"StudyUid NCHAR(64)," +
                @"StudyDescription NCHAR(256)," +
                @"Physician NCHAR(64)," +
                @"FOREIGN KEY(PatientKey) REFERENCES PatientTable(Key) ON DELETE CASCADE)";
            ExecuteSQL(sql);
        }

        /// <summary>
        /// Worklist rows carry their own copy of the patient's demographic columns instead of a key
        /// into PatientTable. UpdateRecord(Worklist) and DeleteRecords(List&lt;Worklist&gt;) find
        /// rows by the PatientId and Type pair.
        /// </summary>
        private void CreateTableWorklist()
        {
            string sql =
                @"CREATE TABLE IF NOT EXISTS WorklistTable (" +
                @"Id INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL," +

                @"Type INTEGER NOT NULL," +
                @"ScheduleTime DATETIME NOT NULL," +
                @"AccessNum NCHAR(64)," +
                @"StudyUid NCHAR(64)," +
                @"StudyDescription NCHAR(1024)," +
                @"Physician NCHAR(64)," +
                @"PatientId NCHAR(128)," +
                @"FirstName NCHAR(256)," +
                @"LastName NCHAR(256)," +
                @"Birthday DATETIME," +
                @"Age INTEGER NOT NULL," +
                @"AgeUnit INTEGER NOT NULL," +
                @"Gender INTEGER," +
                @"Race INTEGER," +
                @"Weight REAL," +
                @"Height REAL," +
                @"Smoke INTEGER," +
                @"Pacemaker INTEGER NOT NULL," +
                @"Department NCHAR(256)," +
                @"RoomNum NCHAR(256)" +				
                @")";
            ExecuteSQL(sql);
        }

        /// <summary>
        /// Name is the column that reads, updates and deletes use to find a user, but the schema
        /// does not make it unique. IsExistSameUserName is the check available before an insert.
        /// </summary>
        private void CreateTableUser()
        {
            string sql =
                @"CREATE TABLE IF NOT EXISTS UserTable (" +
                @"Id INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL," +

                @"Name NVARCHAR(50) NOT NULL," +
                @"Password TEXT NOT NULL," +
                @"Role INTEGER NOT NULL," +
                @"CreationDate DATETIME NOT NULL," +
                @"ExpireDate DATETIME NOT NULL," +
                @"LockCount INTEGER" +
                @")";
            ExecuteSQL(sql);
        }

        /// <summary>
        /// Pet counterpart of PatientTable. It keeps the same Key, date and text columns, replaces
        /// the person-specific fields with species, body and breed codes, and adds unit columns for
        /// weight and height.
        /// </summary>
        private void CreateTablePet()
        {
            string sql =
                @"CREATE TABLE IF NOT EXISTS PetTable (" +
                @"Key INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL," +

                @"PetId NCHAR(128) NOT NULL," +
                @"Name NCHAR(256)," +
                @"Client NCHAR(256)," +
                @"Birthday DATETIME," +
                @"Age INTEGER NOT NULL," +
                @"AgeUnit INTEGER NOT NULL," +
                @"Gender INTEGER," +
                @"Neutered INTEGER," +
                @"Species INTEGER," +
                @"BodyType INTEGER," +
                @"Breeds INTEGER," +
                @"Weight REAL," +
                @"WeightUnit INTEGER NOT NULL," +
                @"Height REAL," +
                @"HeightUnit INTEGER NOT NULL," +
                @"Pacemaker INTEGER NOT NULL," +
                @"RegisterDate DATETIME NOT NULL," +
                @"Department NCHAR(256)," +
                @"RoomNum NCHAR(256)," +
                @"Description NCHAR(1024)," +
                @"AccessNum NCHAR(256)," +
                @"Physician NCHAR(256)" +
                @")";
            ExecuteSQL(sql);
        }

        /// <summary>
        /// Pet counterpart of WorklistTable, keyed for updates and bulk deletes by PetId and Type
        /// instead of PatientId.
        /// </summary>
        private void CreateTablePetWorklist()
        {
            string sql =
                @"CREATE TABLE IF NOT EXISTS PetWorklistTable (" +
                @"Id INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL," +

                @"Type INTEGER NOT NULL," +
                @"ScheduleTime DATETIME NOT NULL," +
                @"AccessNum NCHAR(64)," +
                @"StudyUid NCHAR(64)," +
                @"StudyDescription NCHAR(1024)," +
                @"Physician NCHAR(64)," +
                @"PetId NCHAR(128)," +
                @"Name NCHAR(256)," +
                @"Client NCHAR(256)," +
                @"Birthday DATETIME," +
                @"Age INTEGER NOT NULL," +
                @"AgeUnit INTEGER NOT NULL," +
                @"Gender INTEGER," +
                @"Neutered INTEGER," +
                @"Species INTEGER," +
                @"BodyType INTEGER," +
                @"Breeds INTEGER," +
                @"Weight REAL," +
                @"WeightUnit INTEGER NOT NULL," +
                @"Height REAL," +
                @"HeightUnit INTEGER NOT NULL," +
                @"Pacemaker INTEGER NOT NULL," +
                @"Department NCHAR(256)," +
                @"RoomNum NCHAR(256)" +
                @")";
            ExecuteSQL(sql);
        }

        /// <summary>
        /// The import happens only when the older store opens. Its patient, study, worklist and
        /// user tables are copied row by row through the CreateRecord methods, and then its file is
        /// removed, so a later start-up has nothing left to import. The insert results are not
        /// examined before the removal, and no pet tables are read from the older store.
        /// </summary>
        private void ImportLegacyDB()
        {
            Interface fi = Interface.GetInstance();
            if (fi.Open())    // import legacy FileInterface DB
            {
                ImportPatientTable();
                ImportStudyTable();
                ImportWorklistTable();
                ImportUserTable();
                fi.RemoveDatabaseFile();
            }
        }

        /// <summary>
        /// Passes false so the imported patient keeps its original RegisterDate instead of being
        /// stamped with the import time. A DataSet with no tables is skipped.
        /// </summary>
        private void ImportPatientTable()
        {
            DataSet set = Interface.GetInstance().ReadRecordFrom("PatientTable");
            if(set.Tables.Count > 0)
            {
                foreach(DataRow row in set.Tables[0].Rows)
                {
                    PatientInfo p = ComposePatientInfo(row);
                    CreateRecord(p, false);
                }
            }
        }
        /// <summary>
        /// Field&lt;int&gt;, Field&lt;double&gt; and Field&lt;DateTime&gt; throw on a null cell, so
        /// every numeric and date column of the source row must hold a value. PatientId is trimmed
        /// without a null check, which relies on that column being filled. Pacemaker becomes true
        /// only for values above zero.
        /// </summary>
        private PatientInfo ComposePatientInfo(DataRow row)
        {
            PatientInfo patient = new PatientInfo()
            {
                PatientId = row.Field<string>("PatientId").Trim(),
                FirstName = row.Field<string>("FirstName")?.Trim(),
                LastName = row.Field<string>("LastName")?.Trim(),
                Birthday = row.Field<DateTime>("Birthday"),
                Age = row.Field<int>("Age"),
                AgeUnit = (AgeEnum)row.Field<int>("AgeUnit"),
                Gender = (GenderEnum)row.Field<int>("Gender"),
                Race = (RaceEnum)row.Field<int>("Race"),
                Weight = row.Field<double>("Weight"),
                Height = row.Field<double>("Height"),
                Smoke = (SmokeEnum)row.Field<int>("Smoke"),
                Pacemaker = row.Field<int>("Pacemaker") > 0,
                RegisterDate = row.Field<DateTime>("RegisterDate"),
                Department = row.Field<string>("Department")?.Trim(),
                RoomNum = row.Field<string>("RoomNum")?.Trim(),
                Description = row.Field<string>("Description")?.Trim(),
                AccessNum = row.Field<string>("AccessNum")?.Trim(),
                Physician = row.Field<string>("Physician")?.Trim()
            };

            return patient;
        }

        /// <summary>
        /// Study rows are inserted with new autoincrement Ids. The source Id column is not read,
        /// and PatientKey is copied unchanged.
        /// </summary>
        private void ImportStudyTable()
        {
            DataSet set = Interface.GetInstance().ReadRecordFrom("StudyTable");
            if (set.Tables.Count > 0)
            {
                foreach (DataRow row in set.Tables[0].Rows)
                {
                    Study s = ComposeStudy(row);
                    CreateRecord(s);
                }
            }
        }

        /// <summary>
        /// The same null rules apply as in ComposePatientInfo(DataRow): the int and DateTime fields
        /// need values, while text fields may be null and are trimmed only when present.
        /// </summary>
        private Study ComposeStudy(DataRow row)
        {
            Study study = new Study()
            {
                PatientKey = row.Field<int>("PatientKey"),
                Type = (StudyEnum)row.Field<int>("Type"),
                RecordTime = row.Field<DateTime>("RecordTime"),
                Period = (RecordPeriodEnum)row.Field<int>("Period"),
                RecordFile = row.Field<string>("RecordFile")?.Trim(),
                Status = row.Field<int>("Status"),
                AccessNum = row.Field<string>("AccessNum")?.Trim(),
                StudyUId = row.Field<string>("StudyUId")?.Trim(),
                StudyDescription = row.Field<string>("StudyDescription")?.Trim(),
                Physician = row.Field<string>("Physician")?.Trim()
            };

            return study;
        }

        /// <summary>
        /// Worklist rows are copied in source order and receive new Ids from WorklistTable.
        /// </summary>
        private void ImportWorklistTable()
        {
            DataSet set = Interface.GetInstance().ReadRecordFrom("WorklistTable");
            if (set.Tables.Count > 0)
            {
                foreach (DataRow row in set.Tables[0].Rows)
                {
                    Worklist w = ComposeWorklist(row);
                    CreateRecord(w);
                }
            }
        }

        /// <summary>
        /// PatientId is trimmed without a null check, so a worklist row without a PatientId stops
        /// the import with an exception that this method does not catch.
        /// </summary>
        private Worklist ComposeWorklist(DataRow row)
        {
            Worklist task = new Worklist()
            {
                Type = (StudyEnum)row.Field<int>("Type"),
                ScheduleTime = row.Field<DateTime>("ScheduleTime"),
                AccessNum = row.Field<string>("AccessNum")?.Trim(),
                StudyUId = row.Field<string>("StudyUId")?.Trim(),
                StudyDescription = row.Field<string>("StudyDescription")?.Trim(),
                Physician = row.Field<string>("Physician")?.Trim(),
                PatientId = row.Field<string>("PatientId").Trim(),
                FirstName = row.Field<string>("FirstName")?.Trim(),
                LastName = row.Field<string>("LastName")?.Trim(),
                Birthday = row.Field<DateTime>("Birthday"),
                Age = row.Field<int>("Age"),
                AgeUnit = (AgeEnum)row.Field<int>("AgeUnit"),
                Gender = (GenderEnum)row.Field<int>("Gender"),
                Race = (RaceEnum)row.Field<int>("Race"),
                Weight = row.Field<double>("Weight"),
                Height = row.Field<double>("Height"),
                Smoke = (SmokeEnum)row.Field<int>("Smoke"),
                Pacemaker = row.Field<int>("Pacemaker") > 0,
                Department = row.Field<string>("Department")?.Trim(),
                RoomNum = row.Field<string>("RoomNum")?.Trim()
            };

            return task;
        }

        /// <summary>
        /// Users are copied with their stored Password text, dates and LockCount unchanged, and
        /// receive new Ids.
        /// </summary>
        private void ImportUserTable()
        {
            DataSet set = Interface.GetInstance().ReadRecordFrom("UserTable");
            if (set.Tables.Count > 0)
            {
                foreach (DataRow row in set.Tables[0].Rows)
                {
                    User u = ComposeUser(row);
                    CreateRecord(u);
                }
            }
        }

        /// <summary>
        /// LockCount is read as a non-nullable int, so a source row whose LockCount is null makes
        /// Field&lt;int&gt; throw, even though the new UserTable allows NULL there.
        /// </summary>
        private User ComposeUser(DataRow row)
        {
            User user = new User()
            {
                Name = row.Field<string>("Name")?.Trim(),
                Password = row.Field<string>("Password")?.Trim(),
                Role = (UserRoleEnum)row.Field<int>("Role"),
                CreationDate = row.Field<DateTime>("CreationDate"),
                ExpireDate = row.Field<DateTime>("ExpireDate"),
                LockCount = row.Field<int>("LockCount")
            };

            return user;
        }
        
        /// <summary>
        /// Strings pass through ToSqlText, so null or empty values become SQL NULL and quotes are
        /// doubled. Dates are written as 'yyyy-MM-dd HH:mm:ss' text, so sorting on them as text
        /// follows time order. Weight and Height go through Invariant: under a comma-decimal
        /// culture, a weight of 72.5 would otherwise print as 72,5 and be read as two separate
        /// values.
        /// </summary>
        public bool CreateRecord(PatientInfo p, bool setRegisterDate = true)
        {
            if (setRegisterDate)
            {
                p.RegisterDate = DateTime.Now;
            }

            string sql = 
                @"INSERT INTO PatientTable (PatientId, FirstName, LastName, Birthday, Age, AgeUnit, Gender, Race, Weight, Height," +
                @"Smoke, Pacemaker, RegisterDate, Department, RoomNum, Description, AccessNum, Physician)" +
                $@"VALUES ({ToSqlText(p.PatientId)}, {ToSqlText(p.FirstName)}, {ToSqlText(p.LastName)}, '{p.Birthday:yyyy-MM-dd HH:mm:ss}', {p.Age}, {(int)p.AgeUnit}, {(int)p.Gender}, {(int)p.Race},"+
                Invariant($@"{p.Weight}, {p.Height}, {(int)p.Smoke}, {(p.Pacemaker ? 1 : 0)}, '{p.RegisterDate:yyyy-MM-dd HH:mm:ss}',") +
                ToSqlText(p.Department) + ", " + ToSqlText(p.RoomNum) + ", " + ToSqlText(p.Description) + ", " + ToSqlText(p.AccessNum) + ", " + ToSqlText(p.Physician) +
                @")";

            // The new row id is written back into p.Key only on success. On failure, p keeps its
            // previous Key and the method returns false.
            int id = InsertSQLiteRecord(sql);
            if (id > 0)
            {
                p.Key = id;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Same construction as the patient insert, with the enum codes written as their integer
        /// values and the two doubles kept inside Invariant so their decimal separator is a period.
        /// </summary>
        public bool CreateRecord(PetInfo p, bool setRegisterDate = true)
        {
            if (setRegisterDate)
            {
                p.RegisterDate = DateTime.Now;
            }

            string sql =
                @"INSERT INTO PetTable (PetId, Name, Client, Birthday, Age, AgeUnit, Gender, Neutered, Species, BodyType, Breeds, Weight, WeightUnit, Height, HeightUnit, Pacemaker, RegisterDate, Department, RoomNum, Description, AccessNum, Physician)" +
                $@"VALUES ({ToSqlText(p.PetId)}, {ToSqlText(p.Name)}, {ToSqlText(p.Client)}, '{p.Birthday:yyyy-MM-dd HH:mm:ss}', {p.Age}, {(int)p.AgeUnit}, {(int)p.Gender}, " +
                $@"{(int)p.Neutered}, {(int)p.Species}, {(int)p.BodyType}, {(int)p.Breeds}, " +
                Invariant($@"{p.Weight}, {(int)p.WeightUnit}, {p.Height}, {(int)p.HeightUnit}, {(p.Pacemaker ? 1 : 0)}, '{p.RegisterDate:yyyy-MM-dd HH:mm:ss}', ") +
                ToSqlText(p.Department) + ", " + ToSqlText(p.RoomNum) + ", " + ToSqlText(p.Description) + ", " + ToSqlText(p.AccessNum) + ", " + ToSqlText(p.Physician) +
                @")";

            int id = InsertSQLiteRecord(sql);
            if (id > 0)
            {
                p.Key = id;
                return true;
            }

            return false;
        }

        /// <summary>
        /// RecordTime is written as sortable text. This matters because ReadStudyCollection and
        /// ReadOldestStudy order studies by that column.
        /// </summary>
        public bool CreateRecord(Study s)
        {
            string sql = 
                @"INSERT INTO StudyTable (PatientKey, Type, RecordTime, Period, RecordFile, Status, AccessNum, StudyUid, StudyDescription, Physician)" +
                $@"VALUES ({s.PatientKey}, {(int)s.Type}, '{s.RecordTime:yyyy-MM-dd HH:mm:ss}', {(int)s.Period}, {ToSqlText(s.RecordFile)}, {s.Status},"+
                ToSqlText(s.AccessNum) + ", " + ToSqlText(s.StudyUId) + ", " + ToSqlText(s.StudyDescription) + ", " + ToSqlText(s.Physician) +
                @")";

            int id = InsertSQLiteRecord(sql);
            if (id > 0)
            {
                s.Id = id;
                return true;
            }

            return false;
        }

        /// <summary>
        /// The first interpolated pieces hold only integers, a formatted date and quoted text. The
        /// Race through Pacemaker values, which include the doubles, are formatted through
        /// Invariant.
        /// </summary>
        public bool CreateRecord(Worklist w)
        {
            string sql =
                @"INSERT INTO WorklistTable(Type, ScheduleTime, AccessNum, StudyUid, StudyDescription, Physician, PatientId, FirstName, LastName," +
                @"Birthday, Age, AgeUnit, Gender, Race, Weight, Height, Smoke, Pacemaker, Department," +
                @"RoomNum)" +
                $@"VALUES ({(int)w.Type}, '{w.ScheduleTime:yyyy-MM-dd HH:mm:ss}'," +
                ToSqlText(w.AccessNum) + ", " + ToSqlText(w.StudyUId) + ", " + ToSqlText(w.StudyDescription) + ", " + ToSqlText(w.Physician) + "," +
                $@"{ToSqlText(w.PatientId)}, {ToSqlText(w.FirstName)}, {ToSqlText(w.LastName)}, '{w.Birthday:yyyy-MM-dd HH:mm:ss}', {w.Age}, {(int)w.AgeUnit}, {(int)w.Gender}," +
                Invariant($@"{(int)w.Race}, {w.Weight}, {w.Height}, {(int)w.Smoke}, {(w.Pacemaker ? 1 : 0)}, {ToSqlText(w.Department)}, {ToSqlText(w.RoomNum)}") +
                @")";

            int id = InsertSQLiteRecord(sql);
            if (id > 0)
            {
                w.Id = id;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Columns and values are listed in the same order. Client comes before Name in both lists
        /// here, which is the reverse of the schema's order, so the two lists must be kept in step
        /// when editing.
        /// </summary>
        public bool CreateRecord(PetWorklist w)
        {
            string sql =
                @"INSERT INTO PetWorklistTable(Type, ScheduleTime, AccessNum, StudyUid, StudyDescription, Physician, PetId, Client, Name," +
                @"Birthday, Age, AgeUnit, Gender, Neutered, Species, BodyType, Breeds, Weight, WeightUnit, Height, HeightUnit, Pacemaker, Department," +
                @"RoomNum)" +
                $@"VALUES ({(int)w.Type}, '{w.ScheduleTime:yyyy-MM-dd HH:mm:ss}'," +
                ToSqlText(w.AccessNum) + ", " + ToSqlText(w.StudyUId) + ", " + ToSqlText(w.StudyDescription) + ", " + ToSqlText(w.Physician) + "," +
                $@"{ToSqlText(w.PetId)}, {ToSqlText(w.Name)}, {ToSqlText(w.Client)}, '{w.Birthday:yyyy-MM-dd HH:mm:ss}', {w.Age}, {(int)w.AgeUnit}, {(int)w.Gender}," +
                Invariant($@"{(int)w.Neutered}, {(int)w.Species}, {(int)w.BodyType}, {(int)w.Breeds}, {w.Weight}, {(int)w.WeightUnit}, {w.Height}, {(int)w.HeightUnit}, {(w.Pacemaker ? 1 : 0)}, {ToSqlText(w.Department)}, {ToSqlText(w.RoomNum)}") +
                @")";

            int id = InsertSQLiteRecord(sql);
            if (id > 0)
            {
                w.Id = id;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Name and Password are quoted through ToSqlText, so an empty name is stored as NULL. The
        /// Name column is NOT NULL, so that insert fails and the method returns false.
        /// </summary>
        public bool CreateRecord(User u)
        {
            string sql =
                @"INSERT INTO UserTable(Name, Password, Role, CreationDate, ExpireDate, LockCount)" +
                $@"VALUES ({ToSqlText(u.Name)}, {ToSqlText(u.Password)}, {(int)u.Role}, '{u.CreationDate:yyyy-MM-dd HH:mm:ss}', '{u.ExpireDate:yyyy-MM-dd HH:mm:ss}', {u.LockCount})";

            int id = InsertSQLiteRecord(sql);
            if (id > 0)
            {
                u.Id = id;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns 0 for a failed statement; callers read 0 as failure because AUTOINCREMENT ids
        /// start at 1. sqlite3_last_insert_rowid returns a 64-bit id, and the checked cast throws
        /// OverflowException if it exceeds int.MaxValue.
        /// </summary>
        private int InsertSQLiteRecord(string sql)
        {
            if (ExecuteSQL(sql))
            {
                return checked((int)SQLiteNativeMethods.sqlite3_last_insert_rowid(_handle));
            }

            return 0;
        }

        /// <summary>
        /// whereCondition and orderCondition are pasted in as they are, so they must carry their
        /// own keywords, for example "WHERE Key=5" and "ORDER BY [Key] DESC", or be empty.
        /// pageStart is a row offset, not a page number: pageStart 20 with pageSize 10 returns rows
        /// 21 to 30. The tableName also selects the DataTable shape.
        /// </summary>
        public DataSet ReadRecordFrom(string tableName, string whereCondition, string orderCondition, int pageStart, int pageSize)
        {
            string sql = $@"SELECT * FROM {tableName} {whereCondition} {orderCondition} LIMIT {pageSize} OFFSET {pageStart}";

            return MakeDataSet(tableName, sql);
        }

        /// <summary>
        /// Returns a DataSet with no tables when the statement fails to compile, and callers test
        /// Tables.Count for that case. A compiled statement yields one table, which may have no
        /// rows.
        /// </summary>
        private DataSet MakeDataSet(string tableName, string sql)
        {
            byte[] sqlInUTF8 = Encoding.UTF8.GetBytes(sql);
            IntPtr commandText = Marshal.AllocHGlobal(sqlInUTF8.Length + 1);
            ZeroMemory(commandText, sqlInUTF8.Length + 1);
            Marshal.Copy(sqlInUTF8, 0, commandText, sqlInUTF8.Length);
            
            DataSet ds = new DataSet();
            int resultCode;
            IntPtr compiledStatementPtr, tail;

            // The length passed is the byte count without the terminator. Only the first statement
            // in the text is compiled, and the tail pointer is not used.
            resultCode = SQLiteNativeMethods.sqlite3_prepare_v2(_handle, commandText, sqlInUTF8.Length, out compiledStatementPtr, out tail);
            if (resultCode == (int)SQLiteResultCode.OK)
            {
                DataTable table = MakeDataTable(tableName);
                // Cell values are assigned below as strings, and the typed columns convert them
                // using this locale. With the invariant culture, text such as "72.5" or
                // "2020-01-31 08:00:00" parses the same way on every machine.
                table.Locale = CultureInfo.InvariantCulture;
                ds.Tables.Add(table);
                int colCount = SQLiteNativeMethods.sqlite3_column_count(compiledStatementPtr);


                // Steps until the result is anything other than ROW. Normal completion gives DONE,
                // and an error part-way through leaves the rows already read in the table.
                while (true)
                {
                    resultCode = SQLiteNativeMethods.sqlite3_step(compiledStatementPtr);
                    if(resultCode == (int)SQLiteResultCode.ROW)
                    {
                        DataRow row = table.NewRow();

                        for (int i = 0; i < colCount; ++i)
                        {
                            // Result columns whose names the DataTable lacks are skipped. For the
                            // join queries, "SELECT *" returns AccessNum from both the patient and
                            // the study table under the same name, so the later, study-side value
                            // overwrites the earlier one in the row.
                            string colName = Marshal.PtrToStringAnsi(SQLiteNativeMethods.sqlite3_column_name(compiledStatementPtr, i));
                            if(!string.IsNullOrEmpty(colName) && table.Columns.Contains(colName))
                            {
                                // The text pointer is fetched before the byte count, which is the
                                // order SQLite requires for the count to describe that text.
                                // Numbers come back as their text form, which the typed column
                                // then converts.
                                IntPtr valuePtr = SQLiteNativeMethods.sqlite3_column_text(compiledStatementPtr, i);
                                int bytesCount = SQLiteNativeMethods.sqlite3_column_bytes(compiledStatementPtr, i);
                                // A NULL cell gives a zero pointer, and an empty string gives zero
                                // bytes. In both cases the column stays DBNull, so empty strings
                                // read back as null.
                                if (valuePtr != IntPtr.Zero && bytesCount > 0)
                                {
                                    byte[] value = new byte[bytesCount];
                                    Marshal.Copy(valuePtr, value, 0, bytesCount);
                                    row[colName] = Encoding.UTF8.GetString(value);
                                }
                            }
                        }

                        table.Rows.Add(row);
                    }
                    else
                    {
                        break;
                    }
                }

                // Finalizing releases the compiled statement. It is reached only when the prepare
                // succeeded, since otherwise there is no statement to free.
                SQLiteNativeMethods.sqlite3_finalize(compiledStatementPtr);
            }

            Marshal.FreeHGlobal(commandText);
            // resultCode holds the last step result here, normally DONE (101). If the prepare
            // failed, it holds the prepare's code instead.
            Log.Write($"Executed SQL Command({resultCode}) - {sql}");
            return ds;
        }
        /// <summary>
        /// Besides the six stored tables, "FileListItem" and "PetFileListItem" give column sets for
        /// the study join queries. Any other name yields a table with no columns, so MakeDataSet
        /// would add rows that hold no values.
        /// </summary>
        private DataTable MakeDataTable(string table)
        {
            DataTable dt;

            switch (table)
            {
                case "PatientTable":
                    dt = MakePatientDataTable();
                    break;
                case "StudyTable":
                    dt = MakeStudyDataTable();
                    break;
                case "WorklistTable":
                    dt = MakeWorklistDataTable();
                    break;
                case "UserTable":
                    dt = MakeUserDataTable();
                    break;
                case "FileListItem":
                    dt = MakeFileListItemDataTable();
                    break;
                case "PetTable":
                    dt = MakePetDataTable();
                    break;
                case "PetFileListItem":
                    dt = MakePetFileListItemDataTable();
                    break;
                case "PetWorklistTable":
                    dt = MakePetWorklistDataTable();
                    break;

                default:
                    dt = new DataTable();
                    break;
            }

            return dt;
        }
        /// <summary>
        /// Column names must match the SQL column names exactly as SQLite reports them, because
        /// MakeDataSet copies only the names found here. The typed columns decide how each text
        /// value is converted.
        /// </summary>
        private DataTable MakePatientDataTable()
        {
            return new DataTable("PatientTable")
            {
                Columns =
                {
                    {"Key", typeof(int)},
                    {"PatientId", typeof(string)},
                    {"FirstName", typeof(string)},
                    {"LastName", typeof(string)},
                    {"Birthday", typeof(DateTime)},
                    {"Age", typeof(int)},
                    {"AgeUnit", typeof(int)},
                    {"Gender", typeof(int)},
                    {"Race", typeof(int)},
                    {"Weight", typeof(double)},
                    {"Height", typeof(double)},
                    {"Smoke", typeof(int)},
                    {"Pacemaker", typeof(int)},
                    {"RegisterDate", typeof(DateTime)},
                    {"Department", typeof(string)},
                    {"RoomNum", typeof(string)},
                    {"Description", typeof(string)},
                    {"AccessNum", typeof(string)},
                    {"Physician", typeof(string)}
                }
            };
        }
        /// <summary>
        /// Same layout rules as MakePatientDataTable. The unit and code columns are typed int so
        /// that the enum casts in ComposePetInfo(DataSet) can read them with Field&lt;int&gt;.
        /// </summary>
        private DataTable MakePetDataTable()
        {
            return new DataTable("PetTable")
            {
                Columns =
                {
                    {"Key", typeof(int)},
                    {"PetId", typeof(string)},
                    {"Name", typeof(string)},
                    {"Client", typeof(string)},
                    {"Birthday", typeof(DateTime)},
                    {"Age", typeof(int)},
                    {"AgeUnit", typeof(int)},
                    {"Gender", typeof(int)},
                    {"Neutered", typeof(int)},
                    {"Species", typeof(int)},
                    {"BodyType", typeof(int)},
                    {"Breeds", typeof(int)},
                    {"Weight", typeof(double)},
                    {"WeightUnit", typeof(int)},
                    {"Height", typeof(double)},
                    {"HeightUnit", typeof(int)},
                    {"Pacemaker", typeof(int)},
                    {"RegisterDate", typeof(DateTime)},
                    {"Department", typeof(string)},
                    {"RoomNum", typeof(string)},
                    {"Description", typeof(string)},
                    {"AccessNum", typeof(string)},
                    {"Physician", typeof(string)}
                }
            };
        }

        /// <summary>
        /// Shape for StudyTable reads, used by ReadStudyCollection and ReadOldestStudy through
        /// MakeDataSet.
        /// </summary>
        private DataTable MakeStudyDataTable()
        {
            return new DataTable("StudyTable")
            {
                Columns =
                {
                    {"Id", typeof(int)},
                    {"PatientKey", typeof(int)},
                    {"Type", typeof(int)},
                    {"RecordTime", typeof(DateTime)},
                    {"Period", typeof(int)},
                    {"RecordFile", typeof(string)},
                    {"Status", typeof(int)},
                    {"AccessNum", typeof(string)},
                    {"StudyUid", typeof(string)},
                    {"StudyDescription", typeof(string)},
                    {"Physician", typeof(string)}
                }
            };
        }

        /// <summary>
        /// Shape for WorklistTable reads. Its Id is the key that UpdateRecord(WorklistItem) and
        /// DeleteRecord(List&lt;Worklist&gt;) match on.
        /// </summary>
        private DataTable MakeWorklistDataTable()
        {
            return new DataTable("WorklistTable")
            {
                Columns =
                {
                    {"Id", typeof(int)},
                    {"Type", typeof(int)},
                    {"ScheduleTime", typeof(DateTime)},
                    {"AccessNum", typeof(string)},
                    {"StudyUid", typeof(string)},
                    {"StudyDescription", typeof(string)},
                    {"Physician", typeof(string)},
                    {"PatientId", typeof(string)},
                    {"FirstName", typeof(string)},
                    {"LastName", typeof(string)},
                    {"Birthday", typeof(DateTime)},
                    {"Age", typeof(int)},
                    {"AgeUnit", typeof(int)},
                    {"Gender", typeof(int)},
                    {"Race", typeof(int)},
                    {"Weight", typeof(double)},
                    {"Height", typeof(double)},
                    {"Smoke", typeof(int)},
                    {"Pacemaker", typeof(int)},
                    {"Department", typeof(string)},
                    {"RoomNum", typeof(string)}
                }
            };
        }

        /// <summary>
        /// Shape for PetWorklistTable reads, mirroring MakeWorklistDataTable with the pet columns
        /// in place of the person ones.
        /// </summary>
        private DataTable MakePetWorklistDataTable()
        {
            return new DataTable("PetWorklistTable")
            {
                Columns =
                {
                    {"Id", typeof(int)},
                    {"Type", typeof(int)},
                    {"ScheduleTime", typeof(DateTime)},
                    {"AccessNum", typeof(string)},
                    {"StudyUid", typeof(string)},
                    {"StudyDescription", typeof(string)},
                    {"Physician", typeof(string)},
                    {"PetId", typeof(string)},
                    {"Name", typeof(string)},
                    {"Client", typeof(string)},
                    {"Birthday", typeof(DateTime)},
                    {"Age", typeof(int)},
                    {"AgeUnit", typeof(int)},
                    {"Gender", typeof(int)},
                    {"Neutered", typeof(int)},
                    {"Species", typeof(int)},
                    {"BodyType", typeof(int)},
                    {"Breeds", typeof(int)},
                    {"Weight", typeof(double)},
                    {"WeightUnit", typeof(int)},
                    {"Height", typeof(double)},
                    {"HeightUnit", typeof(int)},
                    {"Pacemaker", typeof(int)},
                    {"Department", typeof(string)},
                    {"RoomNum", typeof(string)}
                }
            };
        }

        /// <summary>
        /// Shape for UserTable reads. ReadUserInfo relies on these typed columns for its
        /// Field&lt;int&gt; and Field&lt;DateTime&gt; calls.
        /// </summary>
        private DataTable MakeUserDataTable()
        {
            return new DataTable("UserTable")
            {
                Columns =
                {
                    {"Id", typeof(int)},
                    {"Name", typeof(string)},
                    {"Password", typeof(string)},
                    {"Role", typeof(int)},
                    {"CreationDate", typeof(DateTime)},
                    {"ExpireDate", typeof(DateTime)},
                    {"LockCount", typeof(int)}
                }
            };
        }

        /// <summary>
        /// Column set for the patient and study join in ReadPatientStudyRecord. Key and the
        /// demographic fields come from PatientTable, and RecordTime through AccessNum come from
        /// StudyTable. Where a name occurs in both tables, the study value is the one kept.
        /// </summary>
        private DataTable MakeFileListItemDataTable()
        {
            return new DataTable("FileListItemTable")
            {
                Columns =
                {
                    {"Key", typeof(int)},
                    {"PatientId", typeof(string)},
                    {"FirstName", typeof(string)},
                    {"LastName", typeof(string)},
                    {"Birthday", typeof(DateTime)},
                    {"Age", typeof(int)},
                    {"Gender", typeof(int)},
                    {"RecordTime", typeof(DateTime)},
                    {"Period", typeof(int)},
                    {"RecordFile", typeof(string)},
                    {"Status", typeof(int)},
                    {"AccessNum", typeof(string)}
                }
            };
        }

        /// <summary>
        /// Pet version of the join shape. It shows Species where the patient shape shows Gender and
        /// keeps the study's file and status columns.
        /// </summary>
        private DataTable MakePetFileListItemDataTable()
        {
            return new DataTable("PetFileListItemTable")
            {
                Columns =
                {
                    {"Key", typeof(int)},
                    {"PetId", typeof(string)},
                    {"Name", typeof(string)},
                    {"Client", typeof(string)},
                    {"Birthday", typeof(DateTime)},
                    {"Age", typeof(int)},
                    {"Species", typeof(int)},
                    {"RecordTime", typeof(DateTime)},
                    {"Period", typeof(int)},
                    {"RecordFile", typeof(string)},
                    {"Status", typeof(int)},
                    {"AccessNum", typeof(string)}
                }
            };
        }

        /// <summary>
        /// Returns 0 both when the count is zero and when the statement fails to compile or step,
        /// so callers cannot tell the two apart. A null whereCondition concatenates as an empty
        /// string and counts the whole table.
        /// </summary>
        public int ReadRecordCountFrom(string tableName, string whereCondition = null)
        {
            int count = 0;
            string sql = @"SELECT COUNT(*) FROM " + tableName + @" " + whereCondition;
            byte[] sqlInUTF8 = Encoding.UTF8.GetBytes(sql);
            IntPtr commandText = Marshal.AllocHGlobal(sqlInUTF8.Length + 1);
            ZeroMemory(commandText, sqlInUTF8.Length + 1);
            Marshal.Copy(sqlInUTF8, 0, commandText, sqlInUTF8.Length);

            IntPtr compiledStatementPtr, tail;
            if(SQLiteNativeMethods.sqlite3_prepare_v2(_handle, commandText, sqlInUTF8.Length, out compiledStatementPtr, out tail) == (int)SQLiteResultCode.OK)
            {
                if(SQLiteNativeMethods.sqlite3_step(compiledStatementPtr) == (int)SQLiteResultCode.ROW)
                {
                    count = SQLiteNativeMethods.sqlite3_column_int(compiledStatementPtr, 0);
                }

                SQLiteNativeMethods.sqlite3_finalize(compiledStatementPtr);
            }

            Marshal.FreeHGlobal(commandText);
            Log.Write("Executed SQL Command - " + sql);

            return count;
        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a quoted SQL literal. For example,
        /// O'Neil becomes O''Neil, and null passes through as null.
        /// </summary>
        private static string EscapeQuotes(string value)
        {
            return value?.Replace("'", "''");
        }

        /// <summary>
        /// For example, "O'Neil" becomes 'O''Neil', while null and "" both become the bare word
        /// NULL. This is why empty text fields are stored and read back as null.
        /// </summary>
        private static string ToSqlText(string value)
        {
            return string.IsNullOrEmpty(value) ? "NULL" : "'" + EscapeQuotes(value) + "'";
        }

        /// <summary>
        /// Compares the stored PatientId text exactly. The id is escaped here by hand because the
        /// WHERE clause is built outside ToSqlText.
        /// </summary>
        public bool IsExistSameID(string id)
        {
            string sql = @"WHERE PatientId='" + EscapeQuotes(id) + "'";
            return ReadRecordCountFrom("PatientTable", sql) > 0;
        }

        public bool IsExistSameUserName(string name)
        {
            string sql = @"WHERE Name='" + EscapeQuotes(name) + "'";
            return ReadRecordCountFrom("UserTable", sql) > 0;
        }

        /// <summary>
        /// Counts UserTable rows whose Role column holds 0.
        /// </summary>
        public bool IsExistAdminUser()
        {
            string sql = @"WHERE Role=0";
            return ReadRecordCountFrom("UserTable", sql) > 0;
        }

        /// <summary>
        /// If several rows share the PatientId, the newest Key wins because of the descending order
        /// and the limit of 1. When nothing matches, an unfilled PatientInfo is returned instead of
        /// null.
        /// </summary>
        public PatientInfo ReadPatientInfo(string id)
        {
            string sql = @"WHERE PatientId='" + EscapeQuotes(id) + "'";
            DataSet set = ReadRecordFrom("PatientTable", sql, @"ORDER BY [Key] DESC", 0, 1);

            return ComposePatientInfo(set);
        }

        /// <summary>
        /// Pet version of the id lookup, with the same newest-Key rule and the same unfilled object
        /// when no row matches.
        /// </summary>
        public PetInfo ReadPetInfo(string id)
        {
            string sql = @"WHERE PetId='" + EscapeQuotes(id) + "'";
            DataSet set = ReadRecordFrom("PetTable", sql, @"ORDER BY [Key] DESC", 0, 1);

            return ComposePetInfo(set);
        }

        /// <summary>
        /// Key is the primary key, so at most one row matches and the ORDER BY has no effect on the
        /// result.
        /// </summary>
        public PatientInfo ReadPatientInfo(int key)
        {
            string sql = string.Format("WHERE Key={0}", key);
            DataSet set = ReadRecordFrom("PatientTable", sql, @"ORDER BY [Key] DESC", 0, 1);

            return ComposePatientInfo(set);
        }

        public PetInfo ReadPetInfo(int key)
        {
            string sql = string.Format("WHERE Key={0}", key);
            DataSet set = ReadRecordFrom("PetTable", sql, @"ORDER BY [Key] DESC", 0, 1);

            return ComposePetInfo(set);
        }
        /// <summary>
        /// The ?? defaults apply only if the row reference itself is null, which the Count check
        /// already rules out. A null cell in an int, double or DateTime column makes Field&lt;T&gt;
        /// throw, so these reads rely on CreateRecord having written each such column.
        /// </summary>
        private PatientInfo ComposePatientInfo(DataSet set)
        {
            PatientInfo patient = new PatientInfo();

            if (set.Tables.Count > 0)
            {
                DataTable table = set.Tables[0];
                if (table.Rows.Count > 0)
                {
                    patient.Key = table.Rows[0]?.Field<int>("Key") ?? 0;
                    patient.PatientId = table.Rows[0]?.Field<string>("PatientId").Trim();
                    patient.FirstName = table.Rows[0]?.Field<string>("FirstName")?.Trim();
                    patient.LastName = table.Rows[0]?.Field<string>("LastName")?.Trim();
                    patient.Birthday = table.Rows[0]?.Field<DateTime>("Birthday") ?? new DateTime();
                    patient.Age = table.Rows[0]?.Field<int>("Age") ?? 0;
                    patient.AgeUnit = (AgeEnum)(table.Rows[0]?.Field<int>("AgeUnit") ?? 0);
                    patient.Gender = (GenderEnum)(table.Rows[0]?.Field<int>("Gender") ?? 0);
                    patient.Race = (RaceEnum)(table.Rows[0]?.Field<int>("Race") ?? 0);
                    patient.Weight = table.Rows[0]?.Field<double>("Weight") ?? 0.0;
                    patient.Height = table.Rows[0]?.Field<double>("Height") ?? 0.0;
                    patient.Smoke = (SmokeEnum)(table.Rows[0]?.Field<int>("Smoke") ?? 0);
                    // The lifted comparison gives false if the row were null. Otherwise, any
                    // stored value above zero means true.
                    patient.Pacemaker = table.Rows[0]?.Field<int>("Pacemaker") > 0;
                    patient.RegisterDate = table.Rows[0]?.Field<DateTime>("RegisterDate") ?? new DateTime();
                    patient.Department = table.Rows[0]?.Field<string>("Department")?.Trim();
                    patient.RoomNum = table.Rows[0]?.Field<string>("RoomNum")?.Trim();
                    patient.Description = table.Rows[0]?.Field<string>("Description")?.Trim();
                    patient.AccessNum = table.Rows[0]?.Field<string>("AccessNum")?.Trim();
                    patient.Physician = table.Rows[0]?.Field<string>("Physician")?.Trim();
                }
            }
            return patient;
        }

        /// <summary>
        /// Same rules as the patient version: the enum-coded and numeric columns must be non-null,
        /// text fields are trimmed when present, and an empty result leaves the new PetInfo
        /// unfilled.
        /// </summary>
        private PetInfo ComposePetInfo(DataSet set)
        {
            PetInfo pet = new PetInfo();

            if (set.Tables.Count > 0)
            {
                DataTable table = set.Tables[0];
                if (table.Rows.Count > 0)
                {
                    pet.Key = table.Rows[0]?.Field<int>("Key") ?? 0;
                    pet.PetId = table.Rows[0]?.Field<string>("PetId").Trim();
                    pet.Name = table.Rows[0]?.Field<string>("Name")?.Trim();
                    pet.Client = table.Rows[0]?.Field<string>("Client")?.Trim();
                    pet.Birthday = table.Rows[0]?.Field<DateTime>("Birthday") ?? new DateTime();
                    pet.Age = table.Rows[0]?.Field<int>("Age") ?? 0;
                    pet.AgeUnit = (AgeEnum)(table.Rows[0]?.Field<int>("AgeUnit") ?? 0);
                    pet.Gender = (GenderEnum)(table.Rows[0]?.Field<int>("Gender") ?? 0);
                    pet.Neutered = (NeuteredEnum)(table.Rows[0]?.Field<int>("Neutered") ?? 0);
                    pet.Species = (SpeciesEnum)(table.Rows[0]?.Field<int>("Species") ?? 0);
                    pet.BodyType = (PetBodyTypeEnum)(table.Rows[0]?.Field<int>("BodyType") ?? 0);
                    pet.Breeds = (BreedsEnum)(table.Rows[0]?.Field<int>("Breeds") ?? 0);
                    pet.Weight = table.Rows[0]?.Field<double>("Weight") ?? 0.0;
                    pet.WeightUnit = (WeightEnum)(table.Rows[0]?.Field<int>("WeightUnit") ?? 0);
                    pet.Height = table.Rows[0]?.Field<double>("Height") ?? 0.0;
                    pet.HeightUnit = (HeightEnum)(table.Rows[0]?.Field<int>("HeightUnit") ?? 0);
                    pet.Pacemaker = table.Rows[0]?.Field<int>("Pacemaker") > 0;
                    pet.RegisterDate = table.Rows[0]?.Field<DateTime>("RegisterDate") ?? new DateTime();
                    pet.Department = table.Rows[0]?.Field<string>("Department")?.Trim();
                    pet.RoomNum = table.Rows[0]?.Field<string>("RoomNum")?.Trim();
                    pet.Description = table.Rows[0]?.Field<string>("Description")?.Trim();
                    pet.AccessNum = table.Rows[0]?.Field<string>("AccessNum")?.Trim();
                    pet.Physician = table.Rows[0]?.Field<string>("Physician")?.Trim();
                }
            }
            return pet;
        }

        /// <summary>
        /// condition is passed as the WHERE clause of ReadRecordFrom, so it must include the WHERE
        /// keyword or be empty. Rows are appended to the caller's collection without clearing it,
        /// newest Key first. A null Birthday or RegisterDate makes Field&lt;DateTime&gt; throw.
        /// </summary>
        public void ReadPatientCollection(string condition, int pageStart, int pagesize, DateFormatEnum dateFormat, PatientCollection collection)
        {
            string dateFormatStr = Utils.GetDateFormat(dateFormat);
            string dateTimeFormatStr = Utils.GetDateTimeFormat(dateFormat);
            DataSet set = ReadRecordFrom("PatientTable", condition, @"ORDER BY [Key] DESC", pageStart, pagesize);
            if (set.Tables.Count > 0)
            {
                foreach (DataRow r in set?.Tables[0].Rows)
                {
                    string patientID = r.Field<string>("PatientId").Trim();
                    string firstName = r.Field<string>("FirstName")?.Trim();
                    string lastName = r.Field<string>("LastName")?.Trim();
                    string birthDate = r.Field<DateTime>("Birthday").ToString(dateFormatStr);
                    string gender = Utils.GenderLabelFrom(r.Field<int>("Gender"));
                    string registeredDate = r.Field<DateTime>("RegisterDate").ToString(dateTimeFormatStr);
                    int pk = r.Field<int>("Key");

                    collection.Add(new PatientListItem() {
                        IsChecked = false,
                        ID = patientID,
                        LastName = lastName,
                        FirstName = firstName,
                        BirthDate = birthDate,
                        Sex = gender,
                        RegisteredDate = registeredDate,
                        Key = pk
                    });
                }
            }
        }

        /// <summary>
        /// Same paging, ordering and null rules as ReadPatientCollection. The species code is shown
        /// in place of gender.
        /// </summary>
        public void ReadPetCollection(string condition, int pageStart, int pagesize, DateFormatEnum dateFormat, PetCollection collection)
        {
            string dateFormatStr = Utils.GetDateFormat(dateFormat);
            string dateTimeFormatStr = Utils.GetDateTimeFormat(dateFormat);
            DataSet set = ReadRecordFrom("PetTable", condition, @"ORDER BY [Key] DESC", pageStart, pagesize);
            if (set.Tables.Count > 0)
            {
                foreach (DataRow r in set?.Tables[0].Rows)
                {
                    string ID = r.Field<string>("PetId").Trim();
                    string name = r.Field<string>("Name")?.Trim();
                    string client = r.Field<string>("Client")?.Trim();
                    string birthDate = r.Field<DateTime>("Birthday").ToString(dateFormatStr);
                    string species = Utils.SpeciesLabelFrom(r.Field<int>("Species"));
                    string registeredDate = r.Field<DateTime>("RegisterDate").ToString(dateTimeFormatStr);
                    int pk = r.Field<int>("Key");

                    collection.Add(new PetListItem()
                    {
                        IsChecked = false,
                        ID = ID,
                        Name = name,
                        Client = client,
                        BirthDate = birthDate,
                        Species = species,
                        RegisteredDate = registeredDate,
                        Key = pk
                    });
                }
            }
        }
        
        /// <summary>
        /// condition is appended after the join predicate, so it must start with AND, for example
        /// "AND p.PatientId='X'". Rows come back newest study first and are shaped by the
        /// FileListItem columns.
        /// </summary>
        public DataSet ReadPatientStudyRecord(string condition, int pageStart, int pageSize)
        {
            string sql = "SELECT * FROM PatientTable AS p, StudyTable AS s WHERE p.Key = s.PatientKey " + condition
                + " ORDER BY s.RecordTime DESC "
                + $@"LIMIT {pageSize} OFFSET {pageStart}";

            return MakeDataSet("FileListItem", sql);
        }

        /// <summary>
        /// Joins PetTable.Key against StudyTable.PatientKey, so pet studies are linked through the
        /// same column that the patient join uses.
        /// </summary>
        public DataSet ReadPetStudyRecord(string condition, int pageStart, int pageSize)
        {
            string sql = "SELECT * FROM PetTable AS p, StudyTable AS s WHERE p.Key = s.PatientKey " + condition
                + " ORDER BY s.RecordTime DESC "
                + $@"LIMIT {pageSize} OFFSET {pageStart}";

            return MakeDataSet("PetFileListItem", sql);
        }

        /// <summary>
        /// Unlike ReadRecordFrom, condition is given without the WHERE keyword, which is added here
        /// only when the condition is non-empty. Rows come back latest ScheduleTime first.
        /// </summary>
        public DataSet ReadWorklistRecord(string condition, int pageStart, int pageSize)
        {
            string sql = $@"SELECT * FROM WorklistTable " + (string.IsNullOrEmpty(condition) ? "" : "WHERE " + condition + " ")
                + $@"ORDER BY ScheduleTime DESC LIMIT {pageSize} OFFSET {pageStart}";

            return MakeDataSet("WorklistTable", sql);
        }

        /// <summary>
        /// Same condition convention as ReadWorklistRecord, reading PetWorklistTable into the pet
        /// worklist shape.
        /// </summary>
        public DataSet ReadPetWorklistRecord(string condition, int pageStart, int pageSize)
        {
            string sql = $@"SELECT * FROM PetWorklistTable " + (string.IsNullOrEmpty(condition) ? "" : "WHERE " + condition + " ")
                + $@"ORDER BY ScheduleTime DESC LIMIT {pageSize} OFFSET {pageStart}";

            return MakeDataSet("PetWorklistTable", sql);
        }

        /// <summary>
        /// Counts the studies first and then uses that count as the page size, so all studies for
        /// the key come back in one read. A count of 0 skips the read, and the method returns an
        /// empty collection. RecordFile is trimmed without a null check.
        /// </summary>
        public StudyCollection ReadStudyCollection(int patientKey, DateFormatEnum dateFormat)
        {
            StudyCollection collection = new StudyCollection();
            string dateFormatStr = Utils.GetDateTimeFormat(dateFormat);
            string whereCondition = $@"WHERE PatientKey={patientKey}";
            int count = ReadRecordCountFrom("StudyTable", whereCondition);
            if (count > 0)
            {
                DataSet set = ReadRecordFrom("StudyTable", whereCondition, @"ORDER BY RecordTime DESC", 0, count);
                if (set.Tables.Count > 0)
                {
                    foreach (DataRow r in set?.Tables[0].Rows)
                    {
                        DateTime recordTime = r.Field<DateTime>("RecordTime");
                        string time = recordTime.ToString(dateFormatStr);
                        int period = r.Field<int>("Period");
                        string duration = Utils.LabelFrom((RecordPeriodEnum)period);
                        string fileName = r.Field<string>("RecordFile").Trim();
                        int id = r.Field<int>("Id");

                        collection.Add(new StudyListItem() {
                            IsChecked = false,
                            RecordTime = time,
                            Duration = duration,
                            FileName = fileName,
                            Id = id,
                            Period = (RecordPeriodEnum)period,
                            CreationTime = recordTime
                        });
                    }
                }
            }

            return collection;
        }

        /// <summary>
        /// Takes the 160 rows with the earliest RecordTime text. Any exception is swallowed and the
        /// rows collected so far are returned. For example, a failed prepare leaves no table,
        /// Tables[0] throws, and the list comes back empty.
        /// </summary>
        public List<Study> ReadOldestStudy()
        {
            List<Study> studies = new List<Study>();

            try
            {               
                string sql = $@"SELECT * FROM StudyTable ORDER BY RecordTime ASC LIMIT 160 OFFSET 0";
                DataSet set = MakeDataSet("StudyTable", sql);
                foreach (DataRow row in set.Tables[0].Rows)
                {
                    int id = row.Field<int>("Id");
                    int patientKey = row.Field<int>("PatientKey");
                    DateTime recordTime = row.Field<DateTime>("RecordTime");
                    string recordFile = row.Field<string>("RecordFile").Trim();
                    Study s = new Study()
                    {
                        Id = id,
                        PatientKey = patientKey,
                        RecordTime = recordTime,
                        RecordFile = recordFile,
                    };
                    studies.Add(s);
                }              
            }
            catch (Exception)
            {
                // ignored
            }

            return studies;
        }

        /// <summary>
        /// Takes the newest Id among rows with that name. When none match, the returned User keeps
        /// its default field values, which callers may need to tell apart from a real row.
        /// </summary>
        public User ReadUserInfo(string userName)
        {
            User user = new User();
            string sql = @"WHERE Name ='" + EscapeQuotes(userName) + @"'";
            DataSet set = ReadRecordFrom("UserTable", sql, @"ORDER BY Id DESC", 0, 1);

            if (set.Tables.Count > 0)
            {
                DataTable table = set?.Tables[0];
                if (table.Rows.Count > 0)
                {
                    user.Id = table.Rows[0]?.Field<int>("Id") ?? 0;
                    user.Name = table.Rows[0]?.Field<string>("Name")?.Trim();
                    user.Password = table.Rows[0]?.Field<string>("Password")?.Trim();
                    user.Role = (UserRoleEnum)(table.Rows[0]?.Field<int>("Role") ?? 0);
                    user.CreationDate = table.Rows[0]?.Field<DateTime>("CreationDate") ?? new DateTime();
                    user.ExpireDate = table.Rows[0]?.Field<DateTime>("ExpireDate") ?? new DateTime();
                    user.LockCount = table.Rows[0]?.Field<int>("LockCount") ?? 0;
                }
            }
            
            return user;
        }
        
        /// <summary>
        /// Rewrites every column of the row matching p.Key, RegisterDate included. sqlite3_exec
        /// reports OK even when no row matches, so true does not prove that a row was changed.
        /// </summary>
        public bool UpdateRecord(PatientInfo p)
        {
            string sql =
                @"UPDATE PatientTable SET PatientId=" + ToSqlText(p.PatientId) + ", FirstName=" + ToSqlText(p.FirstName) + ", LastName=" + ToSqlText(p.LastName) + "," +
                $@"Birthday='{p.Birthday:yyyy-MM-dd HH:mm:ss}', Age={p.Age}, AgeUnit={(int)p.AgeUnit}, Gender={(int)p.Gender}, Race={(int)p.Race}," +
                Invariant($@"Weight={p.Weight}, Height={p.Height}, Smoke={(int)p.Smoke}, Pacemaker={(p.Pacemaker ? 1 : 0)},") +
                $@"RegisterDate='{p.RegisterDate:yyyy-MM-dd HH:mm:ss}', Department={ToSqlText(p.Department)}, RoomNum={ToSqlText(p.RoomNum)}," +
                $@"Description={ToSqlText(p.Description)}, AccessNum={ToSqlText(p.AccessNum)}, Physician={ToSqlText(p.Physician)} WHERE Key={p.Key}";

            return ExecuteSQL(sql);
        }

        public bool UpdateRecord(PetInfo p)
        {
            string sql =
                @"UPDATE PetTable SET PetId=" + ToSqlText(p.PetId) + ", Name=" + ToSqlText(p.Name) + ", Client=" + ToSqlText(p.Client) + "," +
                $@"Birthday='{p.Birthday:yyyy-MM-dd HH:mm:ss}', Age={p.Age}, AgeUnit={(int)p.AgeUnit}, Gender={(int)p.Gender}, Neutered={(int)p.Neutered}," +
                $@"Species={(int)p.Species}, BodyType={(int)p.BodyType}, Breeds={(int)p.Breeds}," +
                Invariant($@"Weight={p.Weight}, WeightUnit={(int)p.WeightUnit}, Height={p.Height}, HeightUnit={(int)p.HeightUnit}, Pacemaker={(p.Pacemaker ? 1 : 0)},") +
                $@"RegisterDate='{p.RegisterDate:yyyy-MM-dd HH:mm:ss}', Department={ToSqlText(p.Department)}, RoomNum={ToSqlText(p.RoomNum)}," +
                $@"Description={ToSqlText(p.Description)}, AccessNum={ToSqlText(p.AccessNum)}, Physician={ToSqlText(p.Physician)} WHERE Key={p.Key}";

            return ExecuteSQL(sql);
        }

        /// <summary>
        /// Changes only PatientId, the two names and Birthday, and leaves the other columns of that
        /// Key as stored.
        /// </summary>
        public bool UpdateMandatoryRecord(PatientInfo p)
        {
            string sql =
                @"UPDATE PatientTable SET PatientId=" + ToSqlText(p.PatientId) + ", FirstName=" + ToSqlText(p.FirstName) + ", LastName=" + ToSqlText(p.LastName) + "," +
                $@"Birthday='{p.Birthday:yyyy-MM-dd HH:mm:ss}' WHERE Key={p.Key}";

            return ExecuteSQL(sql);
        }

        /// <summary>
        /// Sets Status on every study row sharing this PatientKey and RecordFile, not on a single
        /// Id.
        /// </summary>
        public bool UpdateRecord(Study s)
        {
            string sql = $@"UPDATE StudyTable SET Status={s.Status} WHERE PatientKey={s.PatientKey} AND RecordFile={ToSqlText(s.RecordFile)}";
            return ExecuteSQL(sql);
        }

        /// <summary>
        /// Moves ScheduleTime for every worklist row with this PatientId and Type.
        /// </summary>
        public bool UpdateRecord(Worklist w)
        {
            string sql = $@"UPDATE WorklistTable SET ScheduleTime='{w.ScheduleTime:yyyy-MM-dd HH:mm:ss}' WHERE PatientId={ToSqlText(w.PatientId)} AND Type={(int)w.Type}";

            return ExecuteSQL(sql);
        }

        public bool UpdateRecord(PetWorklist w)
        {
            string sql = $@"UPDATE PetWorklistTable SET ScheduleTime='{w.ScheduleTime:yyyy-MM-dd HH:mm:ss}' WHERE PetId={ToSqlText(w.PetId)} AND Type={(int)w.Type}";

            return ExecuteSQL(sql);
        }

        /// <summary>
        /// Matches by Id through the item's Key and rewrites the descriptive and demographic
        /// columns. Type and ScheduleTime are left as stored.
        /// </summary>
        public bool UpdateRecord(WorklistItem i)
        {
            string sql =
                @"UPDATE WorklistTable SET AccessNum=" + ToSqlText(i.AccessNumber) + ", StudyDescription=" + ToSqlText(i.StudyDescription) + ", Physician=" + ToSqlText(i.Physician) + ", PatientId=" + ToSqlText(i.ID) + ", FirstName=" + ToSqlText(i.FirstName) + ", LastName=" + ToSqlText(i.LastName) + ", " +
                $@"Birthday='{i.Birthday:yyyy-MM-dd HH:mm:ss}', Age={i.Age}, AgeUnit={(int)i.AgeUnit}, Gender={(int)i.Gender}, Race={(int)i.Race}," +
                Invariant($@"Weight={i.Weight}, Height={i.Height}, Smoke={(int)i.Smoke}, Pacemaker={(i.Pacemaker ? 1 : 0)}, Department={ToSqlText(i.Department)}, RoomNum={ToSqlText(i.RoomNum)} ") +
                $@"WHERE Id={i.Key}";

            return ExecuteSQL(sql);
        }

        /// <summary>
        /// Pet counterpart of UpdateRecord(WorklistItem), also keyed by Id from the item's Key.
        /// </summary>
        public bool UpdateRecord(PetWorklistItem i)
        {
            string sql =
                @"UPDATE PetWorklistTable SET AccessNum=" + ToSqlText(i.AccessNumber) + ", StudyDescription=" + ToSqlText(i.StudyDescription) + ", Physician=" + ToSqlText(i.Physician) + ", PetId=" + ToSqlText(i.ID) + ", Name=" + ToSqlText(i.Name) + ", Client=" + ToSqlText(i.Client) + ", " +
                $@"Birthday='{i.Birthday:yyyy-MM-dd HH:mm:ss}', Age={i.Age}, AgeUnit={(int)i.AgeUnit}, Gender={(int)i.Gender}, " +
                $@"Neutered ={(int)i.Neutered}, Species={(int)i.Species}, BodyType={(int)i.BodyType}, Breeds={(int)i.Breeds}," +
                Invariant($@"Weight={i.Weight}, WeightUnit={i.WeightUnit}, Height={i.Height}, HeightUnit={i.HeightUnit}, Pacemaker={(i.Pacemaker ? 1 : 0)}, Department={ToSqlText(i.Department)}, RoomNum={ToSqlText(i.RoomNum)} ") +
                $@"WHERE Id={i.Key}";

            return ExecuteSQL(sql);
        }

        /// <summary>
        /// Finds the row by Name and changes Password, Role, ExpireDate and LockCount. Name and
        /// CreationDate stay as stored, and all rows sharing the name are updated.
        /// </summary>
        public bool UpdateRecord(User u)
        {
            string sql = $@"UPDATE UserTable SET Password={ToSqlText(u.Password)}, Role={(int)u.Role}, ExpireDate='{u.ExpireDate:yyyy-MM-dd HH:mm:ss}', LockCount={u.LockCount} WHERE Name={ToSqlText(u.Name)}";
            return ExecuteSQL(sql);
        }

        /// <summary>
        /// Stops at the first failed delete and returns false. Statements run in SQLite's
        /// autocommit mode, so the deletes already done stay in place. An empty list returns true.
        /// </summary>
        public bool DeleteRecord(List<PatientInfo> patients)
        {
            foreach (var p in patients)
            {
                string sql = $@"DELETE FROM PatientTable WHERE Key={p.Key}";
                if (!ExecuteSQL(sql))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Same stop-at-first-failure rule as the patient delete, by PetTable Key.
        /// </summary>
        public bool DeleteRecord(List<PetInfo> pets)
        {
            foreach (var p in pets)
            {
                string sql = $@"DELETE FROM PetTable WHERE Key={p.Key}";
                if (!ExecuteSQL(sql))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Removes every study row matching the owner key and file name, so two rows with the same
        /// pair are both deleted.
        /// </summary>
        public bool DeleteRecord(List<Study> studies)
        {
            foreach (var s in studies)
            {
                string sql = $@"DELETE FROM StudyTable WHERE PatientKey={s.PatientKey} AND RecordFile={ToSqlText(s.RecordFile)}";
                if (!ExecuteSQL(sql))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Removes all worklist rows for the PatientId and Type pair.
        /// DeleteRecord(List&lt;Worklist&gt;) below targets single rows instead.
        /// </summary>
        public bool DeleteRecords(List<Worklist> orders)
        {
            foreach (var order in orders)
            {
                string sql = $@"DELETE FROM WorklistTable WHERE PatientId={ToSqlText(order.PatientId)} AND Type={(int)order.Type}";
                if (!ExecuteSQL(sql))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Pet counterpart of DeleteRecords(List&lt;Worklist&gt;), matching on PetId and Type.
        /// </summary>
        public bool DeleteRecords(List<PetWorklist> orders)
        {
            foreach (var order in orders)
            {
                string sql = $@"DELETE FROM PetWorklistTable WHERE PetId={ToSqlText(order.PetId)} AND Type={(int)order.Type}";
                if (!ExecuteSQL(sql))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Targets a row by Id, Type and the ScheduleTime text, so the object's ScheduleTime must
        /// equal the stored value to the second for the row to be removed.
        /// </summary>
        public bool DeleteRecord(List<Worklist> orders)
        {
            foreach (var order in orders)
            {
                string sql = $@"DELETE FROM WorklistTable WHERE Id={order.Id} AND Type={(int)order.Type} AND ScheduleTime='{order.ScheduleTime:yyyy-MM-dd HH:mm:ss}'";
                if (!ExecuteSQL(sql))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Same exact-match rule on Id, Type and ScheduleTime text as the patient worklist version.
        /// </summary>
        public bool DeleteRecord(List<PetWorklist> orders)
        {
            foreach (var order in orders)
            {
                string sql = $@"DELETE FROM PetWorklistTable WHERE Id={order.Id} AND Type={(int)order.Type} AND ScheduleTime='{order.ScheduleTime:yyyy-MM-dd HH:mm:ss}'";
                if (!ExecuteSQL(sql))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Removes users that match on both Name and Role, so a name held under another Role stays.
        /// </summary>
        public bool DeleteRecord(List<User> users)
        {
            foreach (var user in users)
            {
                string sql = $@"DELETE FROM UserTable WHERE Name={ToSqlText(user.Name)} AND Role={(int)user.Role}";
                if (!ExecuteSQL(sql))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// VACUUM runs only if the delete succeeded, because &amp;&amp; stops at the first false.
        /// It rebuilds the file so the pages freed by the delete are given back.
        /// </summary>
        public bool DeleteTable(string name)
        {
            string sql = @"DELETE FROM " + name;
            return ExecuteSQL(sql) && ExecuteSQL("VACUUM");
        }

        /// <summary>
        /// Empties PatientTable through DeleteTable, so the file is also vacuumed when the delete
        /// succeeds.
        /// </summary>
        public bool DeletePatientTable()
        {
            return DeleteTable("PatientTable");
        }

        /// <summary>
        /// Empties PetTable through DeleteTable, with the same vacuum step after a successful
        /// delete.
        /// </summary>
        public bool DeletePetTable()
        {
            return DeleteTable("PetTable");
        }

        /// <summary>
        /// sqlite3_exec runs every statement in the text in order, with no callback, so any result
        /// rows are discarded. Commands that mention UserTable are logged without their text, which
        /// keeps password values out of the log. The error message is freed after the call. Only OK
        /// counts as success.
        /// </summary>
        private bool ExecuteSQL(string sql)
        {
            byte[] sqlInUTF8 = Encoding.UTF8.GetBytes(sql);
            IntPtr commandText = Marshal.AllocHGlobal(sqlInUTF8.Length + 1);
            ZeroMemory(commandText, sqlInUTF8.Length + 1);
            Marshal.Copy(sqlInUTF8, 0, commandText, sqlInUTF8.Length);

            int resultCode;
            IntPtr errorMessage;
            resultCode = SQLiteNativeMethods.sqlite3_exec(_handle, commandText, IntPtr.Zero/*sqlite3_callback callback*/, IntPtr.Zero/*void *callbackArg*/, out errorMessage);
            Log.Write(sql.Contains("UserTable")
                ? $"Executed SQL Command({resultCode})"
                : $"Executed SQL Command({resultCode}) - {sql}");
            Marshal.FreeHGlobal(commandText);
            SQLiteNativeMethods.sqlite3_free(errorMessage);

            return resultCode == (int)SQLiteResultCode.OK;
        }
    }
}
