/*
 * xUnit facts run against SecureSQLite3Interface. They create, read, update and delete patients,
 * pets, studies, worklist orders, pet worklist orders and users, and they check the birthday
 * search clauses built by Util. Each test works on its own IDs and most delete the rows they made,
 * so tests sharing the database don't collide. One test opens its own in-memory SQLite database
 * through the native methods. Names with single quotes and a comma-decimal culture show that
 * values are written and read back unchanged.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using CommonLibs;
using Database;
using Xunit;

namespace Tests
{
    public class DatabaseTests
    {
        /// <summary>
        /// xUnit runs the facts of one class one after another, so they use DB in turn.
        /// </summary>
        private static readonly SecureSQLite3Interface DB = SecureSQLite3Interface.GetInstance();

        /// <summary>
        /// Every field gets a set value so reads can be compared; the last name can be swapped, as
        /// for the one with an apostrophe.
        /// </summary>
        private static PatientInfo NewPatient(string id, string last = "Doe") => new PatientInfo
        {
            PatientId = id, FirstName = "John", LastName = last, Birthday = new DateTime(1980, 5, 6),
            Age = 44, AgeUnit = AgeEnum.Years, Gender = GenderEnum.Woman, Race = RaceEnum.White,
            Weight = 70.5, Height = 180, Smoke = SmokeEnum.Yes, Pacemaker = true, AccessNum = "A1"
        };

        [Fact]
        public void PatientsAreCreatedReadUpdatedAndDeleted()
        {
            var p = NewPatient("P-CRUD", "O'Brien");
            Assert.True(DB.CreateRecord(p));
            // CreateRecord fills in Key with the new row's key.
            Assert.True(p.Key > 0);
            Assert.True(DB.IsExistSameID("P-CRUD"));
            Assert.False(DB.IsExistSameID("P-NONE"));

            var byId = DB.ReadPatientInfo("P-CRUD");
            Assert.Equal(p.Key, byId.Key);
            Assert.Equal("O'Brien", byId.LastName);
            Assert.Equal(new DateTime(1980, 5, 6), byId.Birthday);
            Assert.Equal(GenderEnum.Woman, byId.Gender);
            Assert.Equal(70.5, byId.Weight);
            Assert.True(byId.Pacemaker);

            p.Department = "Cardio";
            p.Weight = 71;
            Assert.True(DB.UpdateRecord(p));
            var byKey = DB.ReadPatientInfo(p.Key);
            Assert.Equal("Cardio", byKey.Department);
            Assert.Equal(71, byKey.Weight);

            // UpdateMandatoryRecord writes the changed first name but not Department, which still
            // reads "Cardio" afterwards.
            p.FirstName = "Jane";
            p.Department = "ignored";
            Assert.True(DB.UpdateMandatoryRecord(p));
            byKey = DB.ReadPatientInfo(p.Key);
            Assert.Equal("Jane", byKey.FirstName);
            Assert.Equal("Cardio", byKey.Department);

            // ReadRecordCountFrom takes a whole WHERE clause as its filter.
            Assert.Equal(1, DB.ReadRecordCountFrom("PatientTable", "WHERE PatientId='P-CRUD'"));
            Assert.True(DB.DeleteRecord(new List<PatientInfo> { p }));
            Assert.False(DB.IsExistSameID("P-CRUD"));

            // a step that fails (integer overflow) ends the read with no rows
            var read = Task.Run(() => DB.ReadRecordFrom("PatientTable", "WHERE abs(-9223372036854775807 - 1) > 0", "", 0, 1));
            // The read runs on a task with a five second wait, so a read that never stops after
            // the failing step fails the test instead of hanging it.
            Assert.True(read.Wait(5000));
            Assert.Empty(read.Result.Tables[0].Rows);

            // a culture whose decimal separator is a comma
            var culture = CultureInfo.CurrentCulture;
            // The fractional weight and height must read back unchanged while the comma separator
            // is current.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                var q = NewPatient("P-DE");
                Assert.True(DB.CreateRecord(q));
                Assert.Equal(70.5, DB.ReadPatientInfo(q.Key).Weight);
                q.Height = 172.5;
                Assert.True(DB.UpdateRecord(q));
                Assert.Equal(172.5, DB.ReadPatientInfo(q.Key).Height);
                DB.DeleteRecord(new List<PatientInfo> { q });
            }
            finally
            {
                // Restored in finally, so a failed assertion doesn't leave later tests running
                // under de-DE.
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void LastInsertRowIdKeepsAll64Bits()
        {
            // 4294967301 is 2^32 + 5, too big for 32 bits, so reading it back exactly shows the
            // returned row id keeps all 64 bits.
            IntPtr name = Marshal.StringToHGlobalAnsi(":memory:"), sql = Marshal.StringToHGlobalAnsi("CREATE TABLE t (Id INTEGER PRIMARY KEY); INSERT INTO t VALUES (4294967301)");
            // 0 is SQLITE_OK.
            Assert.Equal(0, SQLiteNativeMethods.sqlite3_open(name, out var handle));
            Assert.Equal(0, SQLiteNativeMethods.sqlite3_exec(handle, sql, IntPtr.Zero, IntPtr.Zero, out _));
            Assert.Equal(4294967301L, SQLiteNativeMethods.sqlite3_last_insert_rowid(handle));
            SQLiteNativeMethods.sqlite3_close(handle);
            // Strings from StringToHGlobalAnsi live in unmanaged memory and must be freed by hand.
            Marshal.FreeHGlobal(name);
            Marshal.FreeHGlobal(sql);
        }

        [Fact]
        public void PetsAreCreatedReadUpdatedAndDeleted()
        {
            // The units are set to lbs and inch so the read can show that the unit columns round
            // trip.
            var pet = new PetInfo
            {
                PetId = "PET-1", Name = "Rex", Client = "Ann", Birthday = new DateTime(2020, 1, 2), Age = 4,
                Gender = GenderEnum.Man, Neutered = NeuteredEnum.Yes, Species = SpeciesEnum.Canine,
                BodyType = PetBodyTypeEnum.Large, Weight = 30, WeightUnit = WeightEnum.lbs, Height = 60, HeightUnit = HeightEnum.inch
            };
            Assert.True(DB.CreateRecord(pet));
            var read = DB.ReadPetInfo("PET-1");
            Assert.Equal(pet.Key, read.Key);
            Assert.Equal(SpeciesEnum.Canine, read.Species);
            Assert.Equal(WeightEnum.lbs, read.WeightUnit);

            pet.Name = "Max";
            Assert.True(DB.UpdateRecord(pet));
            Assert.Equal("Max", DB.ReadPetInfo(pet.Key).Name);

            var pets = new PetCollection();
            // The collection filter is a full WHERE clause; dmy puts the day first in BirthDate,
            // and Species comes back as its name.
            DB.ReadPetCollection("WHERE PetId='PET-1'", 0, 10, DateFormatEnum.dmy, pets);
            Assert.Equal("02-01-2020", Assert.Single(pets).BirthDate);
            Assert.Equal("Canine", pets[0].Species);

            Assert.True(DB.DeleteRecord(new List<PetInfo> { pet }));
            Assert.Equal(0, DB.ReadRecordCountFrom("PetTable", "WHERE PetId='PET-1'"));
        }

        [Fact]
        public void PatientStudiesAreListedNewestFirst()
        {
            var p = NewPatient("P-STUDY");
            DB.CreateRecord(p);
            // The second study is recorded later, so newest first lists b.ekgx before a.ekgx.
            DB.CreateRecord(new Study { PatientKey = p.Key, Type = StudyEnum.ECG, RecordTime = new DateTime(2024, 1, 1, 9, 0, 0), Period = RecordPeriodEnum._10S, RecordFile = "a.ekgx" });
            DB.CreateRecord(new Study { PatientKey = p.Key, Type = StudyEnum.LongtermECG, RecordTime = new DateTime(2024, 2, 1, 9, 0, 0), Period = RecordPeriodEnum._5M, RecordFile = "b.ekgx", AccessNum = "ACC" });

            var studies = DB.ReadStudyCollection(p.Key, DateFormatEnum.mdy);
            Assert.Equal(new[] { "b.ekgx", "a.ekgx" }, studies.Select(s => s.FileName));
            // mdy gives month, day and year followed by the time.
            Assert.Equal("02-01-2024 09:00:00", studies[0].RecordTime);
            Assert.Equal(RecordPeriodEnum._5M, studies[0].Period);
            // Duration holds the period's label.
            Assert.Equal(Utils.LabelFrom(RecordPeriodEnum._5M), studies[0].Duration);

            // Here the filter is an extra AND clause on the alias p rather than a full WHERE
            // clause. Rows come back newest first, with their access number and the patient's key.
            var listing = DB.ReadPatientStudyRecord("AND p.PatientId='P-STUDY'", 0, 10).Tables[0];
            Assert.Equal(2, listing.Rows.Count);
            Assert.Equal("b.ekgx", listing.Rows[0].Field<string>("RecordFile"));
            Assert.Equal("ACC", listing.Rows[0].Field<string>("AccessNum"));
            Assert.Equal(p.Key, listing.Rows[0].Field<int>("Key"));
            // paging: the second page of one row holds the older study
            listing = DB.ReadPatientStudyRecord("AND p.PatientId='P-STUDY'", 1, 1).Tables[0];
            Assert.Equal("a.ekgx", Assert.Single(listing.Rows.Cast<DataRow>()).Field<string>("RecordFile"));

            // Only PatientKey and RecordFile pick the row to update; Sent lands in the Status
            // column as -1.
            var study = new Study { PatientKey = p.Key, RecordFile = "a.ekgx", Status = (int)StudyStatusEnum.Sent };
            Assert.True(DB.UpdateRecord(study));
            Assert.Equal(-1, DB.ReadRecordFrom("StudyTable", $"WHERE PatientKey={p.Key} AND RecordFile='a.ekgx'", "", 0, 1).Tables[0].Rows[0].Field<int>("Status"));
            // Deleting by the same pair removes a.ekgx only, leaving b.ekgx.
            Assert.True(DB.DeleteRecord(new List<Study> { study }));
            Assert.Single(DB.ReadStudyCollection(p.Key, DateFormatEnum.mdy));
        }

        [Fact]
        public void WorklistOrdersAreStoredUpdatedAndDeleted()
        {
            var order = new Worklist { Type = StudyEnum.ECG, ScheduleTime = new DateTime(2024, 3, 3, 10, 0, 0), PatientId = "W-1", FirstName = "Amy", LastName = "Lee", Birthday = new DateTime(1990, 1, 1) };
            Assert.True(DB.CreateRecord(order));
            order.ScheduleTime = new DateTime(2024, 3, 4, 10, 0, 0);
            Assert.True(DB.UpdateRecord(order));
            // Worklist filters are given without the WHERE keyword, and a null filter reads all
            // orders.
            var rows = DB.ReadWorklistRecord("PatientId='W-1'", 0, 10).Tables[0];
            Assert.Equal(new DateTime(2024, 3, 4, 10, 0, 0), rows.Rows[0].Field<DateTime>("ScheduleTime"));
            Assert.True(DB.ReadWorklistRecord(null, 0, 100).Tables[0].Rows.Count >= 1);

            // The item's Key is the order's Id, so the update changes that same row's last name
            // and physician.
            var item = new WorklistItem { Key = order.Id, ID = "W-1", FirstName = "Amy", LastName = "Kim", Physician = "Dr. X", Birthday = order.Birthday };
            Assert.True(DB.UpdateRecord(item));
            rows = DB.ReadWorklistRecord("PatientId='W-1'", 0, 10).Tables[0];
            Assert.Equal("Kim", rows.Rows[0].Field<string>("LastName"));
            Assert.Equal("Dr. X", rows.Rows[0].Field<string>("Physician"));

            var copy = new WorklistItem();
            // SetPatientInfo writes Birthday as text in the given format, and GetPatientInfo
            // parses it back with the same format.
            copy.SetPatientInfo(new PatientInfo { PatientId = "W-1", Birthday = new DateTime(1990, 1, 2) }, "yyyy-MM-dd");
            Assert.Equal("1990-01-02", copy.BirthDate);
            Assert.Equal(new DateTime(1990, 1, 2), copy.GetPatientInfo("yyyy-MM-dd").Birthday);

            Assert.True(DB.DeleteRecord(new List<Worklist> { order }));
            Assert.Empty(DB.ReadWorklistRecord("PatientId='W-1'", 0, 10).Tables[0].Rows);

            DB.CreateRecord(order);
            // The Worklist passed here sets only PatientId and Type, yet the stored order with
            // those values is removed.
            Assert.True(DB.DeleteRecords(new List<Worklist> { new Worklist { PatientId = "W-1", Type = StudyEnum.ECG } }));
            Assert.Empty(DB.ReadWorklistRecord("PatientId='W-1'", 0, 10).Tables[0].Rows);
        }

        [Fact]
        public void PetWorklistOrdersAreStoredAndUpdated()
        {
            var order = new PetWorklist { Type = StudyEnum.ECG, ScheduleTime = new DateTime(2024, 3, 3), PetId = "PW-1", Name = "Tom", Species = SpeciesEnum.Feline };
            Assert.True(DB.CreateRecord(order));
            // WeightUnit is an int here, and lbs is stored as 1.
            var item = new PetWorklistItem { Key = order.Id, ID = "PW-1", Name = "Tim", WeightUnit = (int)WeightEnum.lbs };
            Assert.True(DB.UpdateRecord(item));
            var rows = DB.ReadPetWorklistRecord("PetId='PW-1'", 0, 10).Tables[0];
            Assert.Equal("Tim", rows.Rows[0].Field<string>("Name"));
            Assert.Equal(1, rows.Rows[0].Field<int>("WeightUnit"));
            Assert.True(DB.DeleteRecords(new List<PetWorklist> { order }));
        }

        [Fact]
        public void UsersAreCreatedReadUpdatedAndDeleted()
        {
            // The apostrophe in the name checks quoting; the password is stored as the given SHA1
            // hash string and reads back equal.
            var u = new User { Name = "tech'1", Password = Utils.GetSHA1HashString("pw"), Role = UserRoleEnum.Technician, CreationDate = new DateTime(2024, 1, 1), ExpireDate = new DateTime(2025, 1, 1) };
            Assert.True(DB.CreateRecord(u));
            Assert.True(DB.IsExistSameUserName("tech'1"));
            var read = DB.ReadUserInfo("tech'1");
            Assert.Equal(UserRoleEnum.Technician, read.Role);
            Assert.Equal(u.Password, read.Password);

            u.Role = UserRoleEnum.Admin;
            u.LockCount = 2;
            Assert.True(DB.UpdateRecord(u));
            read = DB.ReadUserInfo("tech'1");
            Assert.Equal(UserRoleEnum.Admin, read.Role);
            Assert.Equal(2, read.LockCount);
            // With this user now Admin, IsExistAdminUser must hold.
            Assert.True(DB.IsExistAdminUser());

            Assert.True(DB.DeleteRecord(new List<User> { u }));
            Assert.False(DB.IsExistSameUserName("tech'1"));
            // A missing user reads back as an object whose Name is null, not as null itself.
            Assert.Null(DB.ReadUserInfo("tech'1").Name);
        }

        [Fact]
        public void BirthdaySearchConditions()
        {
            // The digit count picks the clause. Two digits match a month or a day, and four match
            // a year or a month plus a day (19 and 80). Six match a year and month, and eight
            // match a full date. Three digits and "00" give an empty string, and letters throw
            // FormatException.
            Assert.Equal("OR strftime('%m', Birthday) = '05' OR strftime('%d', Birthday) = '05'", Util.GetDateSearchConditionStatement("05"));
            Assert.Equal("OR strftime('%Y', Birthday) = '1980' OR (strftime('%m', Birthday) = '19' AND strftime('%d', Birthday) = '80')", Util.GetDateSearchConditionStatement("1980"));
            Assert.Equal("OR (strftime('%Y', Birthday) = '1980' AND strftime('%m', Birthday) = '05')", Util.GetDateSearchConditionStatement("198005"));
            Assert.Equal("OR (strftime('%Y', Birthday) = '1980' AND strftime('%m', Birthday) = '05' AND strftime('%d', Birthday) = '06')", Util.GetDateSearchConditionStatement("19800506"));
            Assert.Equal("", Util.GetDateSearchConditionStatement("123"));
            Assert.Equal("", Util.GetDateSearchConditionStatement("00"));
            Assert.Throws<FormatException>(() => Util.GetDateSearchConditionStatement("ab"));

            var p = NewPatient("P-BDAY");
            DB.CreateRecord(p);
            var found = new PatientCollection();
            // Each clause begins with OR, so it follows a 0 inside brackets, giving (0 OR ...).
            DB.ReadPatientCollection("WHERE PatientId='P-BDAY' AND (0 " + Util.GetDateSearchConditionStatement("19800506") + ")", 0, 10, DateFormatEnum.ymd, found);
            Assert.Equal("1980-05-06", Assert.Single(found).BirthDate);
            // Sex holds the gender's name.
            Assert.Equal("Woman", found[0].Sex);
            DB.DeleteRecord(new List<PatientInfo> { p });
        }
    }
}
