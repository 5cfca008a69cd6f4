namespace LansaLin.Base.Models.Front
{
    /// <summary>
    /// Протокол из списка доступных для создания
    /// </summary>
    public class FindedProtocol
    {
        public string Name { get; }
        public string Id { get; }

        public FindedProtocol(string name, string id)
        {
            Name = name;
            Id = id;
        }
    }
}
