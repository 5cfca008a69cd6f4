// Stand-in for the UMKB knowledge-base server (not available): the in-memory knowledge base,
// loaded from the seed knowledge-base.json (concepts and links), changed in memory by Modeling.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using UMKBCoreAPI.Common;
using UMKBCoreAPI.Models.DataBase;

namespace UMKBCoreAPI.Server
{
    /// <summary>
    /// Концепт базы знаний
    /// </summary>
    public class Concept
    {
        public ushort Lib { get; set; }
        public uint Id { get; set; }
        public ushort Level { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Other names by field ("short", "synonym", …)
        /// </summary>
        public Dictionary<string, string> Names { get; set; } = new Dictionary<string, string>();
        /// <summary>
        /// Parsing pattern (SymptomBasis, ParametricIndex, Unit, Percent, LocalizationAnatomicalRegions) or null
        /// </summary>
        public string Pattern { get; set; }
        public Dictionary<string, string> Varchar { get; set; } = new Dictionary<string, string>();
        public List<FieldsValue> Values { get; set; } = new List<FieldsValue>();

        public ulong LongId => Converters.GetLongID(Lib, Id);

        /// <summary>
        /// The name first, then the other names
        /// </summary>
        public IEnumerable<string> AllNames => new[] { Name }.Concat(Names.Values).Where(x => !string.IsNullOrWhiteSpace(x));
    }

    /// <summary>
    /// Связь A → B класса Class
    /// </summary>
    public class Link
    {
        public ulong Id { get; set; }
        public ulong A { get; set; }
        public ulong B { get; set; }
        public ushort Class { get; set; }
        public int Type { get; set; }
        /// <summary>
        /// Library of the link (links made by Modeling carry one)
        /// </summary>
        public ushort Lib { get; set; }
    }

    /// <summary>
    /// База знаний в памяти. Callers lock on it while reading or changing it.
    /// </summary>
    public class KnowledgeBase
    {
        public List<Concept> Concepts { get; set; } = new List<Concept>();
        public List<Link> Links { get; set; } = new List<Link>();

        private Dictionary<ulong, Concept> _byLongId;

        public static KnowledgeBase Load(string path)
        {
            var knowledgeBase = JsonSerializer.Deserialize<KnowledgeBase>(File.ReadAllText(path), new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
            knowledgeBase._byLongId = knowledgeBase.Concepts.ToDictionary(x => x.LongId);
            return knowledgeBase;
        }

        public Concept Find(ulong longId) => _byLongId.TryGetValue(longId, out var concept) ? concept : null;

        public ushort LevelOf(ulong longId) => Find(longId)?.Level ?? 0;

        public uint NextId(ushort lib) => Concepts.Where(x => x.Lib == lib).Select(x => x.Id).DefaultIfEmpty(0u).Max() + 1;

        public ulong NextLinkId() => Links.Select(x => x.Id).DefaultIfEmpty(0ul).Max() + 1;

        public void Add(Concept concept)
        {
            Concepts.Add(concept);
            _byLongId.Add(concept.LongId, concept);
        }
    }
}
