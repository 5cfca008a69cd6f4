// Stand-in for the UMKBCoreAPI client library of the UMKB knowledge base (not on NuGet):
// the request models of the knowledge-base operations (Umkb, Anj, Pars, User), written from their callers in src/.
using System.Collections.Generic;
using UMKBCoreAPI.Interfaces;
using UMKBCoreAPI.Models.DataBase;
using UMKBCoreAPI.Models.Enums;

namespace UMKBCoreAPI.Models.Enums
{
    /// <summary>
    /// Формат ответа сервера
    /// </summary>
    public enum ResponseTypeID
    {
        response_json = 0
    }
}

namespace UMKBCoreAPI.Models.Api.Requests.Shared
{
    /// <summary>
    /// Запрос по списку long id (имена, значения)
    /// </summary>
    public class RequestKeyLibIds
    {
        public List<ulong> LongIds { get; set; }
        public ResponseTypeID ResponseTypeID { get; set; }
        public string Locale { get; set; }
        /// <summary>
        /// Only these fields are answered (null: all)
        /// </summary>
        public HashSet<string> SelectField { get; set; }
    }

    /// <summary>
    /// Фильтр поиска по уровню концепта
    /// </summary>
    public class FilterSearch
    {
        public HashSet<ushort> SelectLevelConcept { get; set; }
    }

    /// <summary>
    /// Фильтр поиска: концепты, связанные с UmkbId связью класса Level
    /// </summary>
    public class FilterClassification
    {
        public ILibId UmkbId { get; set; }
        public ushort Level { get; set; }
        public short Route { get; set; }
    }
}

namespace UMKBCoreAPI.Models.Api.Requests.Anj
{
    using UMKBCoreAPI.Models.Api.Requests.Shared;

    /// <summary>
    /// Поиск концептов по текстам
    /// </summary>
    public class RequestSearchConceptList
    {
        public int Greedy { get; set; }
        public int Secondary { get; set; }
        public int Deep { get; set; }
        public int LetterSearch { get; set; }
        public int Chain { get; set; }
        public HashSet<ushort> Libs { get; set; }
        public List<string> Texts { get; set; }
        public FilterSearch FilterSearch { get; set; }
        public float Chance { get; set; }
        public string Locale { get; set; }
        public bool IsTryCorrectCulture { get; set; }
        public int LimitCount { get; set; }
        public FilterClassification FilterClassification { get; set; }
    }
}

namespace UMKBCoreAPI.Models.Api.Requests.Pars
{
    /// <summary>
    /// Разбор текстов парсером Method на смысловые объекты
    /// </summary>
    public class RequestMeaningObjects
    {
        public uint Method { get; set; }
        public List<string> Texts { get; set; }
        public int? Fragmentation { get; set; }
    }
}

namespace UMKBCoreAPI.Models.Api.Requests.Umkb
{
    /// <summary>
    /// Обход семантической сети от концептов LibId по связям классов Level
    /// </summary>
    public class RequestGetSemantic
    {
        public List<ushort> Lib { get; set; }
        public List<ushort> Level { get; set; }
        public List<string> LibId { get; set; }
        /// <summary>
        /// 0: A→B; 2: B→A
        /// </summary>
        public short Route { get; set; }
        public short Deep { get; set; }
        public HashSet<ushort> SelectLevelB { get; set; }
        public HashSet<ushort> InvisibleLevelB { get; set; }
        public HashSet<ulong> IgnoreLongIDB { get; set; }
    }

    public class RequestGetBelList
    {
        public ushort Lib { get; set; }
    }

    /// <summary>
    /// Lib → { "field": [...], "value": [...] }
    /// </summary>
    public class RequestGetVarcharWhere
    {
        public Dictionary<ushort, Dictionary<string, HashSet<string>>> Request { get; set; }
    }

    /// <summary>
    /// Изменение базы знаний: добавление концептов и связей
    /// </summary>
    public class RequestModeling
    {
        public string Action { get; set; }
        public int Mode { get; set; }
        public string Model { get; set; }
        public bool Cache { get; set; }
        public uint User { get; set; }
        public ushort Lib { get; set; }
        public List<FieldsUMKB> Modeling { get; set; }
    }
}

namespace UMKBCoreAPI.Models.Api.Requests.User
{
    public class RequestGetUserInfoByEmail
    {
        public string Email { get; set; }
    }
}
