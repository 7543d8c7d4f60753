/*
 * Plain data rows for one person and one pet, each with a key, identity, birth date, age with its
 * unit, body measures and registration details; nothing here reads, writes or checks them.
 * PatientInfo adds race and smoking, PetInfo the owner, neutering, species, body type and breed.
 */
using System;
using CommonLibs;

namespace Database
{
    /// <summary>
    /// One row of PatientTable. Comment has no column: it is the doctor's comment read from a
    /// study file.
    /// </summary>
    public class PatientInfo
    {
        public int Key { get; set; }
        public string PatientId { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public DateTime Birthday { get; set; }
        /// <summary>
        /// Age and AgeUnit are set alongside Birthday; nothing here derives one from the other, so
        /// they can disagree.
        /// </summary>
        public int Age { get; set; }
        public AgeEnum AgeUnit { get; set; }
        public GenderEnum Gender { get; set; }
        public RaceEnum Race { get; set; }
        /// <summary>
        /// No unit field goes with Weight and Height here, unlike PetInfo.
        /// </summary>
        public double Weight { get; set; }
        public double Height { get; set; }
        public SmokeEnum Smoke { get; set; }
        public bool Pacemaker { get; set; }
        public DateTime RegisterDate { get; set; }
        public string Department { get; set; }
        public string RoomNum { get; set; }
        public string Description { get; set; }
        public string AccessNum { get; set; }
        public string Physician { get; set; }
        public string Comment { get; set; }
    }

    /// <summary>
    /// One row of PetTable.
    /// </summary>
    public class PetInfo
    {
        public int Key { get; set; }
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
        /// <summary>
        /// The units are enums here, whereas PetWorklistItem holds them as their stored numbers.
        /// </summary>
        public WeightEnum WeightUnit { get; set; }
        public double Height { get; set; }
        public HeightEnum HeightUnit { get; set; }
        public bool Pacemaker { get; set; }
        public DateTime RegisterDate { get; set; }
        public string Department { get; set; }
        public string RoomNum { get; set; }
        public string Description { get; set; }
        public string AccessNum { get; set; }
        public string Physician { get; set; }
    }
}
