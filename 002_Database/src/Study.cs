using System;
using CommonLibs;

namespace Database
{
    /// <summary>
    /// One row of StudyTable. PatientKey is the Key of a patient or of a pet. Status holds a
    /// StudyStatusEnum value, plus the StudySendTriggerEnum of a send when it is positive.
    /// </summary>
    public class Study
    {
        public int Id { get; set; }
        public int PatientKey { get; set; }
        public StudyEnum Type { get; set; }
        public DateTime RecordTime { get; set; }
        public RecordPeriodEnum Period { get; set; }
        public string RecordFile { get; set; }
        public int Status { get; set; }
        public string AccessNum { get; set; }
        public string StudyUId { get; set; }
        public string StudyDescription { get; set; }
        public string Physician { get; set; }
    }

    /// <summary>
    /// One row of WorklistTable: a scheduled study of a patient.
    /// </summary>
    public class Worklist
    {
        public int Id { get; set; }
        public StudyEnum Type { get; set; }
        public DateTime ScheduleTime { get; set; }
        public string AccessNum { get; set; }
        public string StudyUId { get; set; }
        public string StudyDescription { get; set; }
        public string Physician { get; set; }
        public string PatientId { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public DateTime Birthday { get; set; }
        public int Age { get; set; }
        public AgeEnum AgeUnit { get; set; }
        public GenderEnum Gender { get; set; }
        public RaceEnum Race { get; set; }
        public double Weight { get; set; }
        public double Height { get; set; }
        public SmokeEnum Smoke { get; set; }
        public bool Pacemaker { get; set; }
        public string Department { get; set; }
        public string RoomNum { get; set; }
    }

    /// <summary>
    /// One row of PetWorklistTable: a scheduled study of a pet.
    /// </summary>
    public class PetWorklist
    {
        public int Id { get; set; }
        public StudyEnum Type { get; set; }
        public DateTime ScheduleTime { get; set; }
        public string AccessNum { get; set; }
        public string StudyUId { get; set; }
        public string StudyDescription { get; set; }
        public string Physician { get; set; }
        public string PetId { get; set; }
        public string Name { get; set; }
        public string Client { get; set; }
        public DateTime Birthday { get; set; }
        public int Age { get; set; }
        public AgeEnum AgeUnit { get; set; }
        public GenderEnum Gender { get; set; }
        public NeuteredEnum Neutered { get; set; }
        public SpeciesEnum Species { get; set; }
        public PetBodyTypeEnum BodyType { get; set; }
        public BreedsEnum Breeds { get; set; }
        public double Weight { get; set; }
        public WeightEnum WeightUnit { get; set; }
        public double Height { get; set; }
        public HeightEnum HeightUnit { get; set; }
        public bool Pacemaker { get; set; }
        public string Department { get; set; }
        public string RoomNum { get; set; }
    }

    /// <summary>
    /// One row of UserTable. Password is the SHA1 hash (Utils.GetSHA1HashString).
    /// </summary>
    public class User
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Password { get; set; }
        public UserRoleEnum Role { get; set; }
        public DateTime CreationDate { get; set; }
        public DateTime ExpireDate { get; set; }
        public int LockCount { get; set; }
    }
}
