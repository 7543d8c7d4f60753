/*
 * Wraps one SQL Server LocalDB database file, kept under the user's roaming application-data
 * folder, with create, read, update and delete operations for patients, studies, worklist orders
 * and users. A single shared instance holds one connection, which Open creates and every query
 * then reuses, so Open has to succeed before any other call does useful work. Writes build
 * parameterized SQL and pass it, with a per-entity builder delegate that binds the parameters, to
 * ExecuteQuery or ExecuteQueries. Reads build SQL text, fill DataSets and map rows into entities
 * or list items. Errors are caught and reported as false, -1, an empty DataSet or a default
 * object, never as exceptions.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;

using CommonLibs;

namespace Database
{
    /// <summary>
    /// Singleton reached through GetInstance; all methods share the one connection field, so calls
    /// are expected to come after Open and before Close or RemoveDatabaseFile.
    /// </summary>
    public class Interface
    {
        /// <summary>
        /// Created when the type is first used; the constructor only builds path strings and does
        /// not touch the database.
        /// </summary>
        private static Interface _instance = new Interface();
        /// <summary>
        /// Roaming application-data folder; the connection string and RemoveDatabaseFile both
        /// derive the database file paths from it.
        /// </summary>
        private string  _dataFolder;
        private string  _conStr;
        /// <summary>
        /// The one connection used by every command and adapter; null means it was never opened,
        /// failed to open, or was closed.
        /// </summary>
        private SqlConnection _connection;

        private Interface()
        {
            _dataFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            // Attaches the .mdf file to the default LocalDB instance with Windows authentication;
            // RemoveDatabaseFile rebuilds the same relative path, so the two must change together.
            _conStr = "Data Source=(LocalDB)\\MSSQLLocalDB;AttachDbFilename=" + _dataFolder + "\\FENMETRA\\TYR\\Data\\TYRData.mdf;Integrated Security=True";
        }

        public static Interface GetInstance()
        {
            return _instance;
        }

        public bool Open()
        {
            // Returns true only when this call created and opened a new connection; a second call
            // while already connected returns false although the existing connection remains
            // usable.
            try
            {
                if (_connection == null)
                {
                    _connection = new SqlConnection(_conStr);
                    _connection.Open();

                    return true;
                }
            }
            catch
            {
                // Clearing the field after a failed open lets a later Open call retry instead of
                // keeping a broken connection.
                _connection = null;
            }

            return false;
        }

        public void Close()
        {
            // The null-conditional calls make Close a no-op when nothing is open, and clearing the
            // field lets Open create a new connection afterwards.
            _connection?.Close();
            _connection?.Dispose();
            _connection = null;
        }

        // Create
        public bool CreateRecord( PatientInfo patient )
        {
            // The register date is stamped here, overwriting any value the caller set, and it
            // stays on the object even when the insert fails.
            patient.RegisterDate = DateTime.Now;

            // VALUES without a column list, so the parameter order must match the table's column
            // order exactly; the trailing SELECT SCOPE_IDENTITY() returns the identity generated
            // by this insert, which ExecuteQuery receives through ExecuteScalar.
            string SQL = "INSERT INTO PatientTable VALUES (" +
                "@id, @firstName, @lastName, " +
                "@birthday, @age, @ageUnit, " +
                "@gender, @race," +
                "@weight, @height, " +
                "@smoke, @pacemaker, " +
                "@registerDate, " +
                "@department, @roomNum, " +
                "@description, @accessNum," +
                "@physician" +
                ") SELECT SCOPE_IDENTITY()";

            object returnee;
            var ok = ExecuteQuery( patient, SQL, PatientCommandBuilder, out returnee );
            if ( ok )
            {
                // SCOPE_IDENTITY() comes back as a decimal, so it is converted to the int Key that
                // later updates and deletes match on.
                patient.Key = Convert.ToInt32( returnee );
                return true;
            }

            return false;
        }

        public bool CreateRecord( Study study )
        {
            // Same column-order rule as the patient insert; the returned identity becomes the
            // study's Id.
            string SQL = "INSERT INTO StudyTable VALUES (@patientKey, @type, @recordTime, @period, @recordFile, @status" +
                                                        ", @accessNum, @studyUId, @studyDescription, @physician) " +
                         "SELECT SCOPE_IDENTITY()";

            object returnee;
            var ok = ExecuteQuery( study, SQL, StudyCommandBuilder, out returnee );
            if ( ok )
            {
                study.Id = Convert.ToInt32( returnee );
                return true;
            }

            return false;
        }

        public bool CreateRecord( Worklist order )
        {
            // Worklist insert with the same column-order rule; the patient fields are copied into
            // the order row itself rather than linked by key.
            string SQL = "INSERT INTO WorklistTable VALUES (" +
                 "@type, @scheduleTime, " +
                 "@accessNum, @studyUid, @studyDescription, @physician, " +
                 "@patientId, @firstName, @lastName, " +
                 "@birthday, @age, @ageUnit, " +
                 "@gender, @race, " +
                 "@weight, @height, " +
                 "@smoke, @pacemaker, " +
                 "@department, @roomNum" +
                 ") SELECT SCOPE_IDENTITY()";

            object returnee;
            var ok = ExecuteQuery( order, SQL, WorkCommandBuilder, out returnee );
            if ( ok )
            {
                order.Id = Convert.ToInt32( returnee );
                return true;
            }

            return false;
        }

        public bool CreateRecord( User user )
        {
            // User insert; the new identity is written back to user.Id.
            string SQL = "INSERT INTO UserTable VALUES (@name, @password, @role, @creationDate, @expireDate, @lockCount) " +
                         "SELECT SCOPE_IDENTITY()";

            object returnee;
            var ok = ExecuteQuery( user, SQL, UserCommandBuilder, out returnee );
            if ( ok )
            {
                user.Id = Convert.ToInt32( returnee );
                return true;
            }

            return false;
        }

        // Read
        public DataSet ReadRecordFrom( string tableName )
        {
            // Loads the whole table; on any error the DataSet comes back with no tables, which
            // callers detect through Tables.Count. The table name goes into the SQL text as is.
            DataSet dataset = new DataSet();
            try
            {
                string query = "SELECT * FROM " + tableName;
                SqlDataAdapter adapter = new SqlDataAdapter( query, _connection );
                adapter.Fill( dataset );

                // Logged only after Fill succeeds, so failed reads leave no log entry.
                Log.Write( "Executed SQL Command - " + query );
            }
            catch ( Exception ) { }

            return dataset;
        }

        public DataSet ReadRecordFrom( string tableName, string whereCondition, string orderCondition, int pageStart, int pageSize )
        {
            // whereCondition and orderCondition are raw SQL fragments that include their own WHERE
            // and ORDER BY keywords. SQL Server accepts OFFSET/FETCH only after ORDER BY, so
            // orderCondition cannot be empty. pageStart is a row offset rather than a page number:
            // pageStart 20 and pageSize 10 return rows 21 to 30.
            DataSet dataset = new DataSet();
            try
            {
                string query = "SELECT * FROM " + tableName + " " +
                                  whereCondition + " " +
                                  orderCondition + " " +
                                  String.Format( "OFFSET {0} ROWS FETCH NEXT {1} ROWS ONLY", pageStart, pageSize );
                SqlDataAdapter adapter = new SqlDataAdapter( query, _connection );
                adapter.Fill( dataset );

                Log.Write( "Executed SQL Command - " + query );
            }
            catch ( Exception ) { }

            return dataset;
        }

        public int ReadRecordCountFrom( string tableName, string whereCondition = null )
        {
            // -1 marks a failed query, which is distinct from a real count of zero; callers that
            // test for greater than zero treat a failure as no match.
            int count = -1;

            // A null whereCondition concatenates as nothing, so the whole table is counted.
            string commandText = "SELECT COUNT(*) FROM " + tableName + " " + whereCondition;
            try
            {
                using (SqlCommand command = new SqlCommand(commandText, _connection))
                {
                    count = Convert.ToInt32( command.ExecuteScalar() );
                }
            }
            catch ( Exception ) { }

            return count;
        }

        public bool IsExistSameID( string id )
        {
            // Single quotes are doubled so the id fits inside a SQL string literal; for example
            // O'Neil becomes 'O''Neil'.
            string whereCondition = "WHERE Id='" + id?.Replace( "'", "''" ) + "'";
            return ReadRecordCountFrom( "PatientTable", whereCondition ) > 0;
        }

        public bool IsExistSameUserName( string name )
        {
            string whereCondition = "WHERE Name='" + name?.Replace( "'", "''" ) + "'";
            return ReadRecordCountFrom( "UserTable", whereCondition ) > 0;
        }

        /// <summary>
        /// Counts users whose Role column holds the value 0.
        /// </summary>
        public bool IsExistAdminUser()
        {
            string whereCondition = "WHERE Role=0";
            return ReadRecordCountFrom( "UserTable", whereCondition ) > 0;
        }

        public PatientInfo ReadPatientInfo( string id )
        {
            // When several rows share the same patient Id, descending Key order with a page size
            // of 1 picks the most recently inserted row.
            return ComposePatientInfo( ReadRecordFrom( "PatientTable",
                                                      "WHERE Id='" + id?.Replace( "'", "''" ) + "'",
                                                      "ORDER BY [Key] DESC",
                                                      0, 1 ) );
        }

        public PatientInfo ReadPatientInfo( int key )
        {
            // Key lookup; the ORDER BY is still required because ReadRecordFrom always appends
            // OFFSET/FETCH.
            return ComposePatientInfo( ReadRecordFrom( "PatientTable",
                                                      String.Format( "WHERE [Key] = {0}", key ),
                                                      "ORDER BY [Key] DESC",
                                                      0, 1 ) );
        }

        private PatientInfo ComposePatientInfo( DataSet set )
        {
            // If the read failed or matched nothing, the default-constructed PatientInfo is
            // returned unchanged, so callers must tell "not found" apart from a real record by its
            // contents.
            PatientInfo info = new PatientInfo();

            if ( set.Tables.Count > 0 )
            {
                DataTable table = set.Tables[0];
                if ( table.Rows.Count > 0 )
                {
                    // Field<T> for value types throws on a database NULL, so these columns are
                    // expected to be non-null; the casts only unwrap the nullable produced by the
                    // ?. operator.
                    info.Key = (Int32)table.Rows[0]?.Field<Int32>( "Key" );
                    // Id is trimmed without a null check, unlike the optional name and text
                    // columns below, so a row is expected to always carry an Id.
                    info.PatientId = table.Rows[0]?.Field<string>( "Id" ).Trim();
                    info.FirstName = table.Rows[0]?.Field<string>( "FirstName" )?.Trim();
                    info.LastName = table.Rows[0]?.Field<string>( "LastName" )?.Trim();
                    info.Birthday = (DateTime)table.Rows[0]?.Field<DateTime>( "Birthday" );
                    info.Age = (Int32)table.Rows[0]?.Field<Int32>( "Age" );
                    info.AgeUnit = (AgeEnum)table.Rows[0]?.Field<Int32>( "AgeUnit" );
                    info.Gender = (GenderEnum)table.Rows[0]?.Field<Int32>( "Gender" );
                    info.Race = (RaceEnum)table.Rows[0]?.Field<Int32>( "Race" );
                    info.Weight = (Double)table.Rows[0]?.Field<Double>( "Weight" );
                    info.Height = (Double)table.Rows[0]?.Field<Double>( "Height" );
                    info.Smoke = (SmokeEnum)table.Rows[0]?.Field<Int32>( "Smoke" );
                    // Pacemaker is stored as an integer; any value above zero reads back as true.
                    info.Pacemaker = table.Rows[0]?.Field<Int32>( "Pacemaker" ) > 0;
                    info.RegisterDate = (DateTime)table.Rows[0]?.Field<DateTime>( "RegisterDate" );
                    info.Department = table.Rows[0]?.Field<string>( "Department" )?.Trim();
                    info.RoomNum = table.Rows[0]?.Field<string>( "RoomNum" )?.Trim();
                    info.Description = table.Rows[0]?.Field<string>( "Description" )?.Trim();
                    info.AccessNum = table.Rows[0]?.Field<string>( "AccessNum" )?.Trim();
                    info.Physician = table.Rows[0]?.Field<string>( "Physician" )?.Trim();
                }
            }

            return info;
        }

        public void ReadPatientCollection( string condition, int pageStart, int pagesize, DateFormatEnum dateFormat, PatientCollection collection )
        {
            // Dates become display strings here using formats chosen by the caller's date-format
            // setting, so the collection holds text, not DateTime values.
            string dateFormatter = Utils.GetDateFormat(dateFormat);
            string datetimeFormatter = Utils.GetDateTimeFormat(dateFormat);
            // condition is a complete WHERE clause or empty; rows come newest first by Key.
            DataSet set = ReadRecordFrom("PatientTable", condition, "ORDER BY [Key] DESC",
                                         pageStart, pagesize);
            // Items are appended to the caller's collection without clearing it, and nothing is
            // added when the read failed.
            if (set.Tables.Count > 0)
            {
                foreach (DataRow el in set?.Tables[0].Rows)
                {
                    string id = el.Field<string>("Id").Trim();
                    string firstName = el.Field<string>("FirstName")?.Trim();
                    string lastName = el.Field<string>("LastName")?.Trim();
                    string birthDate = el.Field<DateTime>("Birthday").ToString(dateFormatter);
                    string sex = Utils.GenderLabelFrom(el.Field<Int32>("Gender"));
                    string registeredDate = el.Field<DateTime>("RegisterDate").ToString(datetimeFormatter);
                    // The numeric Key is carried on the list item so later lookups and deletes can
                    // target the exact row.
                    int key = el.Field<int>("Key");

                    collection.Add(new PatientListItem() { IsChecked = false,
                                                           ID = id,
                                                           LastName = lastName,
                                                           FirstName = firstName,
                                                           BirthDate = birthDate,
                                                           Sex = sex,
                                                           RegisteredDate = registeredDate,
                                                           Key = key });
                }
            }
        }

        public DataSet ReadPatientStudyRecord( string condition, int pageStart, int pageSize )
        {
            DataSet set = new DataSet();
            try
            {
                // Inner join written as a comma join; condition is appended after the join
                // predicate, so it must be empty or begin with AND, as in " AND p.Id='X'". Both
                // tables have columns named Id, AccessNum and Physician, so the filled DataTable
                // renames the later duplicates with a numeric suffix.
                SqlDataAdapter adapter = new SqlDataAdapter("SELECT * FROM PatientTable AS p, StudyTable AS s" +
                                                                " WHERE p.[Key] = s.PatientKey " + condition +
                                                                " ORDER BY s.RecordTime DESC " +
                                                                String.Format("OFFSET {0} ROWS FETCH NEXT {1} ROWS ONLY", pageStart, pageSize),
                                                            _connection);
                adapter.Fill(set);
            }
            catch ( Exception )
            {
            }

            return set;
        }

        public DataSet ReadWorklistRecord( string condition, int pageStart, int pageSize )
        {
            DataSet set = new DataSet();
            try
            {
                // Unlike the other readers, condition here comes without the WHERE keyword, which
                // is added only when the condition is non-empty; otherwise every order is paged,
                // newest schedule time first.
                string text = "SELECT * FROM WorklistTable " +
                              (String.IsNullOrEmpty(condition) ? "" : "WHERE " + condition + " ") +
                              "ORDER BY ScheduleTime DESC " + 
                              String.Format("OFFSET {0} ROWS FETCH NEXT {1} ROWS ONLY", pageStart, pageSize);
                SqlDataAdapter adapter = new SqlDataAdapter(text, _connection);
                adapter.Fill(set);
            }
            catch ( Exception )
            {
            }

            return set;
        }

        public StudyCollection ReadStudyCollection( int patientKey, DateFormatEnum dateFormat )
        {
            StudyCollection collection = new StudyCollection();

            string dateFormatter = Utils.GetDateTimeFormat( dateFormat );
            string whereClause = String.Format( "WHERE PatientKey={0}", patientKey );
            // The count is taken first so it can serve as the page size, fetching every study of
            // the patient in one page; a count of 0 or -1 (failure) returns an empty collection.
            int count = ReadRecordCountFrom( "StudyTable", whereClause );
            if ( count > 0 )
            {
                // With 7 studies this reads OFFSET 0 ROWS FETCH NEXT 7 ROWS ONLY, ordered newest
                // first.
                DataSet set = ReadRecordFrom( "StudyTable", whereClause, "ORDER BY RecordTime DESC", 0, count );
                if ( set.Tables.Count > 0 )
                {
                    foreach ( DataRow el in set?.Tables[0].Rows )
                    {
                        DateTime time = el.Field<DateTime>( "RecordTime" );
                        string recordTime = time.ToString( dateFormatter );
                        int period = el.Field<int>( "Period" );
                        // The stored integer period is converted to RecordPeriodEnum both for the
                        // display label and for the item's Period.
                        string duration = Utils.LabelFrom( (RecordPeriodEnum)period );
                        // RecordFile is trimmed without a null check, so every study row is
                        // expected to name a file.
                        string recordFile = el.Field<string>( "RecordFile" ).Trim();
                        int id = el.Field<int>( "Id" );

                        collection.Add( new StudyListItem() { IsChecked = false,
                                                              RecordTime = recordTime,
                                                              Duration = duration,
                                                              FileName = recordFile,
                                                              Id = id,
                                                              Period = (RecordPeriodEnum) period,
                                                              CreationTime = time } );
                    }
                }
            }

            return collection;
        }

        public List<Study> ReadOldestStudy()
        {
            List<Study> studies = new List<Study>();

            DataSet set = new DataSet();
            try
            {
                // Returns at most the 160 oldest studies by record time, carrying only the fields
                // needed to find the row and its file.
                string text = "SELECT * FROM StudyTable ORDER BY RecordTime ASC OFFSET 0 ROWS FETCH NEXT 160 ROWS ONLY";
                SqlDataAdapter adapter = new SqlDataAdapter( text, _connection );
                adapter.Fill( set );

                // An exception partway through is caught below, so the caller receives whatever
                // studies were added before it.
                foreach ( DataRow el in set.Tables[0].Rows )
                {
                    int id = el.Field<int>( "Id" );
                    int patientKey = el.Field<int>( "PatientKey" );
                    DateTime time = el.Field<DateTime>( "RecordTime" );
                    string recordFile = el.Field<string>( "RecordFile" ).Trim();

                    studies.Add( new Study() { Id = id, PatientKey = patientKey, RecordTime = time, RecordFile = recordFile } );
                }
            }
            catch ( Exception )
            {

            }

            return studies;
        }

        public User ReadUserInfo( string userName )
        {
            User user = new User();
            // The collation makes the name comparison case- and accent-sensitive, so "Admin" and
            // "admin" are different users; the highest Id wins if a name appears more than once.
            DataSet set = ReadRecordFrom("UserTable", "WHERE Name COLLATE Korean_Wansung_CS_AS ='" + userName?.Replace("'", "''") + "'", "ORDER BY Id DESC", 0, 1);
            if (set.Tables.Count > 0)
            {
                // An unmatched name returns the default-constructed User unchanged.
                DataTable table = set?.Tables[0];
                if (table.Rows.Count > 0)
                {
                    user.Id = (Int32)table.Rows[0]?.Field<Int32>("Id");
                    user.Name = table.Rows[0]?.Field<string>("Name")?.Trim();
                    user.Password = table.Rows[0]?.Field<string>("Password")?.Trim();
                    user.Role = (UserRoleEnum)table.Rows[0]?.Field<Int32>("Role");
                    user.CreationDate = (DateTime)table.Rows[0]?.Field<DateTime>("CreationDate");
                    user.ExpireDate = (DateTime)table.Rows[0]?.Field<DateTime>("ExpireDate");
                    user.LockCount = (Int32)table.Rows[0]?.Field<Int32>("LockCount");
                }
            }

            return user;
        }

        // Update
        public bool UpdateRecord( PatientInfo patient )
        {
            // Overwrites every column of the row with this Key; unlike CreateRecord, RegisterDate
            // is not restamped, so the caller's value is written back.
            string SQL = "UPDATE PatientTable SET " +
                "Id=@id, FirstName=@firstName, LastName=@lastName," +
                "Birthday=@birthday, Age=@age, AgeUnit=@ageUnit, " +
                "Gender=@gender, Race=@race," +
                "Weight=@weight, Height=@height, " +
                "Smoke=@smoke, Pacemaker=@pacemaker," +
                "RegisterDate=@registerDate, " +
                "Department=@department, RoomNum=@roomNum," +
                "Description=@description, AccessNum=@accessNum, Physician=@physician " +
                String.Format("WHERE [Key]={0}", patient.Key);

            object returnee;
            return ExecuteQuery( patient, SQL, PatientCommandBuilder, out returnee );
        }

        public bool UpdateMandatoryRecord( PatientInfo patient )
        {
            // Only four columns change, but PatientCommandBuilder still binds every patient
            // parameter; SQL Server accepts the parameters the statement does not reference.
            string SQL = "UPDATE PatientTable SET " +
                "Id=@id, FirstName=@firstName, LastName=@lastName, Birthday=@birthday " +
                String.Format( "WHERE [Key]={0}", patient.Key );

            object returnee;
            return ExecuteQuery( patient, SQL, PatientCommandBuilder, out returnee );
        }

        public bool UpdateRecord( Study study )
        {
            // Matches on patient key and file name, so every matching row gets the new status; the
            // row count is not checked, so matching nothing still returns true.
            string SQL = "UPDATE StudyTable " +
                            "SET Status=@status " +
                            "WHERE PatientKey=@patientKey AND RecordFile=@recordFile";

            object returnee;
            return ExecuteQuery( study, SQL, StudyCommandBuilder, out returnee );
        }

        public bool UpdateRecord( Worklist order )
        {
            // Reschedules every order of this patient with the given type.
            string SQL = "UPDATE WorklistTable " +
                            "SET ScheduleTime=@scheduleTime " +
                            "WHERE PatientId=@patientId AND Type=@type";

            object returnee;
            return ExecuteQuery( order, SQL, WorkCommandBuilder, out returnee );
        }

        public bool UpdateRecord( WorklistItem item )
        {
            // Matches the row by Id using item.Key and leaves Type and ScheduleTime as they are.
            string SQL = "UPDATE WorklistTable SET " + 
                "AccessNum=@accessNum, StudyDescription=@studyDescription, Physician=@physician, " +
                "PatientId=@patientId, FirstName=@firstName, LastName=@lastName, " +
                "Birthday=@birthday, Age=@age, AgeUnit=@ageUnit, Gender=@gender, Race=@race, " +
                "Weight=@weight, Height=@height, Smoke=@smoke, Pacemaker=@pacemaker, " +
                "Department=@department, RoomNum=@roomNum " +
                    String.Format( "WHERE Id={0}", item.Key );

            object returnee;
            return ExecuteQuery( item, SQL, WorklistCommandBuilder, out returnee );
        }

        public bool UpdateRecord( User user )
        {
            // Users are matched by name; the name and creation date themselves are never changed
            // by this update.
            string SQL = "UPDATE UserTable SET Password=@password, Role=@role, ExpireDate=@expireDate, LockCount=@lockCount " +
                             "WHERE Name=@name";
            object returnee;
            return ExecuteQuery( user, SQL, UserCommandBuilder, out returnee );
        }

        // Delete
        public bool DeleteRecord( List<PatientInfo> patients )
        {
            // Each patient is deleted by its Key in its own command; there is no transaction, so a
            // failure stops the loop and keeps the deletes already done.
            string SQL = "DELETE FROM PatientTable WHERE [Key]=@key";

            return ExecuteQueries( patients, SQL, PatientDeleteCommandBuilder );
        }

        public bool DeleteRecord( List<Study> studies )
        {
            // StudyCommandBuilder binds all study parameters, though only patient key and file
            // name are used here.
            string SQL = "DELETE FROM StudyTable WHERE PatientKey=@patientKey AND RecordFile=@recordFile";
            return ExecuteQueries( studies, SQL, StudyCommandBuilder );
        }

        public bool DeleteRecords( List<Worklist> orders )
        {
            // Removes every order of the patient with the given type, whatever its schedule time.
            string SQL = "DELETE FROM WorklistTable WHERE PatientId=@patientId AND Type=@type";

            return ExecuteQueries( orders, SQL, WorkDeleteCommandBuilder );
        }

        public bool DeleteRecord( List<Worklist> orders )
        {
            // Narrower match than DeleteRecords: Id, type and schedule time must all agree.
            string SQL = "DELETE FROM WorklistTable WHERE Id=@id AND Type=@type AND ScheduleTime=@scheduleTime";
            return ExecuteQueries( orders, SQL, WorkDeleteCommandBuilder );
        }

        public bool DeleteRecord( List<User> users )
        {
            // Both name and role must match for a user row to be removed.
            string SQL = "DELETE FROM UserTable WHERE Name=@name AND Role=@role";
            return ExecuteQueries( users, SQL, UserCommandBuilder );
        }

        public bool DeleteTable( string name )
        {
            // TRUNCATE removes every row and resets the identity seed, so new keys start again;
            // the table name goes into the SQL text as is.
            string commandText = "TRUNCATE TABLE " + name;
            try
            {
                using ( SqlCommand command = new SqlCommand(commandText, _connection) )
                {
                    command.ExecuteScalar();

                    Log.Write( "Executed SQL Command - " + command.CommandText );
                }
            }
            catch ( Exception )
            {
                return false;
            }

            return true;
        }

        public bool DeletePatientTable()
        {
            // A DELETE of all rows, which, unlike TRUNCATE, keeps the identity counter, so new
            // patient keys continue from the old sequence.
            string commandText = "DELETE FROM PatientTable";
            try
            {
                using (SqlCommand command = new SqlCommand(commandText, _connection))
                {
                    command.ExecuteScalar();

                    Log.Write( "Executed SQL Command - " + command.CommandText );
                }
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        public void RemoveDatabaseFile()
        {
            // Same path as in the connection string, plus the matching log file.
            string dataFile = _dataFolder + "\\FENMETRA\\TYR\\Data\\TYRData.mdf";
            string logFile = _dataFolder + "\\FENMETRA\\TYR\\Data\\TYRData_log.ldf";

            try
            {
                FileInfo df = new FileInfo( dataFile );
                // Nothing happens when the data file is already gone.
                if ( df.Exists )
                {
                    // Database sevice should be stopped before removing database.
                    Close();
                    // The order matters: the connection is closed and the LocalDB instance stopped
                    // so that the files are no longer held open, both files are deleted, and the
                    // instance is restarted. An exception at any step skips the rest, including
                    // the restart, and is swallowed.
                    SQLLocalDBCommand( "stop" );

                    File.Delete( dataFile );
                    File.Delete( logFile );

                    SQLLocalDBCommand( "start" );
                }
            }
            catch
            {
            }
        }

        private void SQLLocalDBCommand( string job )
        {
            // Runs the sqllocaldb tool through cmd /c on the default instance name, with no
            // window, and blocks until it exits; its output is redirected but not read.
            string args = "sqllocaldb " + job + " MSSQLLocalDB";
            ProcessStartInfo procInfo = new ProcessStartInfo() { FileName = "cmd.exe",
                                                                 Arguments = "/c " + args,
                                                                 RedirectStandardOutput = true,
                                                                 RedirectStandardError = true,
                                                                 UseShellExecute = false,
                                                                 CreateNoWindow = true };
            using ( Process proc = new Process() )
            {
                proc.StartInfo = procInfo;
                proc.Start();
                proc.WaitForExit();
            }
        }

        private void PatientCommandBuilder( SqlCommand command, PatientInfo patient )
        {
            // Patient Id and value fields are bound directly, while optional strings go through
            // ParameterAddWithValue so that empty text is stored as NULL. The same builder serves
            // inserts and updates.
            command.Parameters.AddWithValue( "@id", patient.PatientId );
            ParameterAddWithValue( command, "@firstName", patient.FirstName );
            ParameterAddWithValue( command, "@lastName", patient.LastName );
            command.Parameters.AddWithValue( "@birthday", patient.Birthday );
            command.Parameters.AddWithValue( "@age", patient.Age );
            command.Parameters.AddWithValue( "@ageUnit", patient.AgeUnit );
            command.Parameters.AddWithValue( "@gender", patient.Gender );
            command.Parameters.AddWithValue( "@race", patient.Race );
            command.Parameters.AddWithValue( "@weight", patient.Weight );
            command.Parameters.AddWithValue( "@height", patient.Height );
            command.Parameters.AddWithValue( "@smoke", patient.Smoke );
            command.Parameters.AddWithValue( "@pacemaker", patient.Pacemaker );
            command.Parameters.AddWithValue( "@registerDate", patient.RegisterDate );
            ParameterAddWithValue( command, "@department", patient.Department );
            ParameterAddWithValue( command, "@roomNum", patient.RoomNum );
            ParameterAddWithValue( command, "@description", patient.Description );
            ParameterAddWithValue( command, "@accessNum", patient.AccessNum );
            ParameterAddWithValue( command, "@physician", patient.Physician );
        }

        private void PatientDeleteCommandBuilder( SqlCommand command, PatientInfo patient )
        {
            // Deletes need only the identity key.
            command.Parameters.AddWithValue( "@key", patient.Key );
        }

        private void StudyCommandBuilder(SqlCommand command, Study study)
        {
            // Used for insert, status update and delete; each statement references only the
            // parameters it needs.
            command.Parameters.AddWithValue("@patientKey", study.PatientKey);
            command.Parameters.AddWithValue("@type", study.Type);
            command.Parameters.AddWithValue("@recordTime", study.RecordTime);
            command.Parameters.AddWithValue("@period", study.Period);
            ParameterAddWithValue(command, "@recordFile", study.RecordFile);
            command.Parameters.AddWithValue("@status", study.Status);
            ParameterAddWithValue( command, "@accessNum", study.AccessNum );
            ParameterAddWithValue( command, "@studyUId", study.StudyUId );
            ParameterAddWithValue( command, "@studyDescription", study.StudyDescription );
            ParameterAddWithValue( command, "@physician", study.Physician );
        }

        private void WorkCommandBuilder( SqlCommand command, Worklist order )
        {
            // Worklist strings from outside sources are cut to 64 or 256 characters before
            // binding, while names and patient fields keep their full length.
            command.Parameters.AddWithValue( "@type", order.Type );
            command.Parameters.AddWithValue( "@scheduleTime", order.ScheduleTime );
            ParameterAddWithValue( command, "@accessNum", order.AccessNum, 64 );
            ParameterAddWithValue( command, "@studyUid", order.StudyUId, 64 );
            ParameterAddWithValue( command, "@studyDescription", order.StudyDescription, 256 );
            ParameterAddWithValue( command, "@physician", order.Physician, 64 );
            command.Parameters.AddWithValue( "@patientId", order.PatientId );
            ParameterAddWithValue( command, "@firstName", order.FirstName );
            ParameterAddWithValue( command, "@lastName", order.LastName );
            command.Parameters.AddWithValue( "@birthday", order.Birthday );
            command.Parameters.AddWithValue( "@age", order.Age );
            command.Parameters.AddWithValue( "@ageUnit", order.AgeUnit );
            command.Parameters.AddWithValue( "@gender", order.Gender );
            command.Parameters.AddWithValue( "@race", order.Race );
            command.Parameters.AddWithValue( "@weight", order.Weight );
            command.Parameters.AddWithValue( "@height", order.Height );
            command.Parameters.AddWithValue( "@smoke", order.Smoke );
            command.Parameters.AddWithValue( "@pacemaker", order.Pacemaker );
            ParameterAddWithValue( command, "@department", order.Department );
            ParameterAddWithValue( command, "@roomNum", order.RoomNum );
        }

        private void WorklistCommandBuilder( SqlCommand command, WorklistItem order )
        {
            // WorklistItem uses different property names: AccessNumber maps to @accessNum and ID
            // to @patientId; the row Key is placed in the WHERE text by the caller.
            ParameterAddWithValue( command, "@accessNum", order.AccessNumber, 64 );
            ParameterAddWithValue( command, "@studyDescription", order.StudyDescription, 256 );
            ParameterAddWithValue( command, "@physician", order.Physician, 64 );
            command.Parameters.AddWithValue( "@patientId", order.ID );
            ParameterAddWithValue( command, "@firstName", order.FirstName );
            ParameterAddWithValue( command, "@lastName", order.LastName );
            command.Parameters.AddWithValue( "@birthday", order.Birthday );
            command.Parameters.AddWithValue( "@age", order.Age );
            command.Parameters.AddWithValue( "@ageUnit", order.AgeUnit );
            command.Parameters.AddWithValue( "@gender", order.Gender );
            command.Parameters.AddWithValue( "@race", order.Race );
            command.Parameters.AddWithValue( "@weight", order.Weight );
            command.Parameters.AddWithValue( "@height", order.Height );
            command.Parameters.AddWithValue( "@smoke", order.Smoke );
            command.Parameters.AddWithValue( "@pacemaker", order.Pacemaker );
            ParameterAddWithValue( command, "@department", order.Department );
            ParameterAddWithValue( command, "@roomNum", order.RoomNum );
        }

        private void WorkDeleteCommandBuilder( SqlCommand command, Worklist order )
        {
            // Binds the union of the parameters used by both worklist delete statements, so either
            // statement can use this builder.
            command.Parameters.AddWithValue( "@id", order.Id );
            command.Parameters.AddWithValue( "@type", order.Type );
            command.Parameters.AddWithValue( "@scheduleTime", order.ScheduleTime );
            command.Parameters.AddWithValue( "@patientId", order.PatientId );
        }

        private void UserCommandBuilder(SqlCommand command, User user)
        {
            // Shared by user insert, update and delete; each statement uses the subset it needs.
            command.Parameters.AddWithValue("@name", user.Name);
            command.Parameters.AddWithValue("@password", user.Password);
            command.Parameters.AddWithValue("@role", user.Role);
            command.Parameters.AddWithValue("@creationDate", user.CreationDate);
            command.Parameters.AddWithValue("@expireDate", user.ExpireDate);
            command.Parameters.AddWithValue("@lockCount", user.LockCount);
        }

        private void ParameterAddWithValue( SqlCommand command, string parameter, string value, int max = 0 )
        {
            // Null and empty strings both become DBNull, so an empty value reads back as null
            // rather than "".
            if ( String.IsNullOrEmpty( value ) )
            {
                command.Parameters.AddWithValue( parameter, System.DBNull.Value );
                return;
            }

            // With max greater than 0, text longer than max is cut: "ABCDEF" with max 4 becomes
            // "ABCD"; max 0 keeps the full value.
            string trimmed = max > 0 ? value.Substring( 0, Math.Min( max, value.Length ) ) : value;
            command.Parameters.AddWithValue( parameter, trimmed );
        }

        private bool ExecuteQuery<T>( T entity, string sql, CommandBuilder<T> builder, out Object returnee )
        {
            try
            {
                // The builder binds the entity's parameters, and ExecuteScalar returns the first
                // column of the first row: the new identity for the INSERT ... SELECT
                // SCOPE_IDENTITY() statements, and null for updates that return no rows.
                using (SqlCommand command = new SqlCommand(sql, _connection))
                {
                    builder( command, entity );
                    returnee = command.ExecuteScalar();

                    Log.Write( "Executed SQL Command - " + command.CommandText );
                    // Parameters are logged as JSON, except User entities, which appear as
                    // "(omitted)", so user fields such as the password do not reach the log.
                    Log.Write( "Executed SQL Parameter - " + ( entity is User ? "(omitted)" : System.Text.Json.JsonSerializer.Serialize( entity ) ) );
                }
            }
            catch ( Exception )
            {
                // Any failure clears the output and returns false; nothing is logged in that case.
                returnee = null;
                return false;
            }

            return true;
        }

        private bool ExecuteQueries<T>( List<T> entities, string sql, CommandBuilder<T> builder )
        {
            try
            {
                // One command per entity; an empty list executes nothing and returns true.
                // Affected-row counts are ignored, so statements that match no row still count as
                // success.
                foreach ( var item in entities )
                {
                    using (SqlCommand command = new SqlCommand(sql, _connection))
                    {
                        builder( command, item );
                        command.ExecuteNonQuery();

                        Log.Write( "Executed SQL Command - " + command.CommandText );
                        Log.Write( "Executed SQL Parameter - " + ( item is User ? "(omitted)" : System.Text.Json.JsonSerializer.Serialize( item ) ) );
                    }
                }
            }
            catch ( Exception )
            {
                // The first failure abandons the remaining entities, and the changes already made
                // are kept.
                return false;
            }

            return true;
        }

        /// <summary>
        /// Signature shared by all builders; the type parameter ties each builder to the entity
        /// type its statement expects.
        /// </summary>
        private delegate void CommandBuilder<T>( SqlCommand command, T entity );
    }
}
