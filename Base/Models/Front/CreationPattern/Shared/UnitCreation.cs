namespace LansaLin.Base.Models.Front.CreationPattern.Shared
{
    /// <summary>
    /// Единица измерения: имя и LongID строкой
    /// </summary>
    public class UnitCreation
    {
        public string Name { get; }
        public string Id { get; }

        public UnitCreation(string name, string id)
        {
            Name = name;
            Id = id;
        }
    }
}
