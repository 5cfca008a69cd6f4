namespace LansaLin.Base.Models.Front
{
    /// <summary>
    /// Пациент врача: LongID и имя
    /// </summary>
    public class Patient
    {
        public string Id { get; }
        public string Name { get; }

        public Patient(string id, string name)
        {
            Id = id;
            Name = name;
        }
    }
}
