// Stand-in for the UMKBCoreAPI client library of the UMKB knowledge base (not on NuGet):
// the database row models (names, links, varchar and value fields, modeling rows), written from their callers in src/.
using System.Collections.Generic;

namespace UMKBCoreAPI.Models.DataBase
{
    /// <summary>
    /// Имя концепта: поле ("name", "short", …) и текст
    /// </summary>
    public class FieldsNames
    {
        public string Field { get; set; }
        public string Text { get; set; }
    }

    /// <summary>
    /// Запись библиотеки
    /// </summary>
    public class FieldsBel
    {
        public ushort Lib { get; set; }
        public uint Id { get; set; }
        public long IdA { get; set; }
        public long IdB { get; set; }
        public uint? ParentId { get; set; }
    }

    /// <summary>
    /// Концепт, у которого найдено varchar-поле
    /// </summary>
    public class FieldsVarchar
    {
        public uint MasterId { get; set; }
    }

    /// <summary>
    /// Строка значения концепта (norm, scale, …) со ссылкой на концепт Lib1/Id1
    /// </summary>
    public class FieldsValue
    {
        public string Field { get; set; }
        public ushort? Lib1 { get; set; }
        public uint? Id1 { get; set; }
    }

    /// <summary>
    /// Строка изменения базы знаний: концепт (Model "concept") или связь (Model "bel")
    /// </summary>
    public class FieldsUMKB
    {
        public string Action { get; set; }
        public int Mode { get; set; }
        public string Model { get; set; }
        public string Text { get; set; }
        public ushort Lib { get; set; }
        public string CsvId { get; set; }
        public string Level { get; set; }
        public uint User { get; set; }
        public string IdA { get; set; }
        public string LibA { get; set; }
        public string CsvIdB { get; set; }
        public string LibB { get; set; }
    }

    /// <summary>
    /// Итог изменения базы знаний
    /// </summary>
    public class ResultModeling
    {
        /// <summary>
        /// CsvId → long id of the concept created for that row
        /// </summary>
        public Dictionary<string, ulong> CsvIds { get; set; }
    }
}
