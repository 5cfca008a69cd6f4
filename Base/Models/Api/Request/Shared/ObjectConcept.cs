namespace LansaLin.Base.Models.Api.Request.Shared
{
    /// <summary>
    /// Объект базы знаний (пациент, автор, клиника, отделение): id в своей библиотеке и имя
    /// </summary>
    public class ObjectConcept
    {
        public uint Id { get; set; }
        public string Name { get; set; }
    }
}
