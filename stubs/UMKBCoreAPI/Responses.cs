// Stand-in for the UMKBCoreAPI client library of the UMKB knowledge base (not on NuGet):
// the response models of the knowledge-base operations and their shared parts (Plex, SearchConcept,
// ParsingScenario, MeaningObject), written from their callers in src/.
using System.Collections.Generic;
using UMKBCoreAPI.Models.Api.Responses;
using UMKBCoreAPI.Models.Api.Responses.Shared;
using UMKBCoreAPI.Models.DataBase;

namespace UMKBCoreAPI.Models.Api.Responses.Shared
{
    /// <summary>
    /// Найденный концепт и степень совпадения
    /// </summary>
    public class SearchConcept
    {
        public ushort Lib { get; set; }
        public uint Id { get; set; }
        public uint Idlevel { get; set; }
        public string Level { get; set; }
        public string Name { get; set; }
        public double Chance { get; set; }
    }

    /// <summary>
    /// Связь семантической сети: от A к B, класс Level
    /// </summary>
    public class Plex
    {
        public ulong Id { get; set; }
        public ulong IdA { get; set; }
        public ulong IdB { get; set; }
        public ushort LevelA { get; set; }
        public ushort LevelB { get; set; }
        /// <summary>
        /// Класс связи
        /// </summary>
        public ushort Level { get; set; }
        public short Route { get; set; }
        public int Type { get; set; }
    }

    /// <summary>
    /// Сценарий разбора: смысловые объекты одного фрагмента текста
    /// </summary>
    public class ParsingScenario
    {
        public List<MeaningObject> MeaningObject { get; set; }
    }

    /// <summary>
    /// Смысловой объект, найденный в тексте
    /// </summary>
    public class MeaningObject
    {
        public string Pattern { get; set; }
        public ulong IdConcept { get; set; }
        public string Name { get; set; }
        public string Val { get; set; }
        public int Level { get; set; }
        public int OriginTextIndex { get; set; }
        public int OriginTextLength { get; set; }
        public List<int> GroupPatternIndexs { get; set; }
    }
}

namespace UMKBCoreAPI.Models.Api.Responses.Anj
{
    /// <summary>
    /// One list of found concepts per asked text, in order
    /// </summary>
    public class ResponseSearchConceptList : ResponseBase
    {
        public List<List<SearchConcept>> Result { get; set; }
    }
}

namespace UMKBCoreAPI.Models.Api.Responses.Pars
{
    /// <summary>
    /// One dictionary of scenarios per asked text, in order
    /// </summary>
    public class ResponseMeaningObjects : ResponseBase
    {
        public List<Dictionary<ushort, ParsingScenario>> Result { get; set; }
    }
}

namespace UMKBCoreAPI.Models.Api.Responses.Umkb
{
    public class ResponseGetNameDetailsDB : ResponseBase
    {
        public Dictionary<ulong, List<FieldsNames>> Result { get; set; }
    }

    public class ResponseGetSemantic : ResponseBase
    {
        public List<Plex> Graph { get; set; }
        public Dictionary<ulong, string> Names { get; set; }
    }

    public class ResponseGetBelList : ResponseBase
    {
        public List<FieldsBel> Result { get; set; }
    }

    public class ResponseGetVarcharWhere : ResponseBase
    {
        public Dictionary<ushort, List<FieldsVarchar>> Result { get; set; }
    }

    public class ResponseModeling : ResponseBase
    {
        public ResultModeling Result { get; set; }
    }

    public class ResponseGetValue : ResponseBase
    {
        public List<List<FieldsValue>> Result { get; set; }
    }
}

namespace UMKBCoreAPI.Models.Api.Responses.User
{
    public class ResponseGetUserInfoByEmail : ResponseBase
    {
        public uint UserId { get; set; }
    }
}
