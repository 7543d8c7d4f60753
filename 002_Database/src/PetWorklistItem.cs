using CommonLibs;

namespace Database
{
    using System;

    /// <summary>
    /// One scheduled pet in the worklist, as SecureSQLite3Interface.UpdateRecord writes it back.
    /// WeightUnit and HeightUnit are the stored numbers of WeightEnum and HeightEnum.
    /// </summary>
    public class PetWorklistItem
    {
        public int Key;
        public string AccessNumber;
        public string StudyDescription;
        public string Physician;
        public string ID;
        public string Name;
        public string Client;
        public DateTime Birthday;
        public int Age;
        public AgeEnum AgeUnit;
        public GenderEnum Gender;
        public NeuteredEnum Neutered;
        public SpeciesEnum Species;
        public PetBodyTypeEnum BodyType;
        public BreedsEnum Breeds;
        public double Weight;
        public double Height;
        public int WeightUnit;
        public int HeightUnit;
        public bool Pacemaker;
        public string Department;
        public string RoomNum;
    }
}
