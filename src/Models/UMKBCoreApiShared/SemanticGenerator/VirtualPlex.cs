/*
 * A ConceptLevel extended with two end points, ordering, layer, text, a NumberWords set, a chance
 * and four optional numbers, plus satellite table data. Equality and hashing are inherited, so two
 * instances with the same lib and id are equal whatever their other properties. Only the JSON
 * constructor takes satellite data from outside, and it may leave that data null. The other
 * constructors always start with an empty SatelliteData.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;
using UMKBCoreAPI.Interfaces;
using UMKBCoreAPI.Models;
using LansaLin.Core.Models.UMKBCoreApiShared.SemanticGenerator.Satellite;

namespace LansaLin.Core.Models.UMKBCoreApiShared.SemanticGenerator
{
    public class VirtualPlex : ConceptLevel
    {
        private readonly SatelliteData satelliteData;
        public UmkbId OntologyTool { get; set; }
        public ConceptLevel PointA { get; set; }
        public uint? CSVPointA { get; set; }
        public ConceptLevel PointB { get; set; }
        public uint? CSVPointB { get; set; }
        public uint Sort { get; set; }
        public ushort Layer { get; set; }
        public string Value { get; set; }
        public string Name { get; set; }
        public HashSet<int> NumberWords { get; set; }
        public double Chance { get; set; }
        public double? ValueA { get; set; }
        public double? ValueB { get; set; }
        public double? ValueC { get; set; }
        public double? ValueD { get; set; }
        public SatelliteData SatelliteData => satelliteData;

        [JsonConstructor]
        public VirtualPlex(ushort lib, uint id, uint level, SatelliteData satelliteData) : base(lib, id, level)
        {
            this.satelliteData = satelliteData;
        }

        public VirtualPlex(ushort lib, uint id, uint level) : base(lib, id, level)
        {
            satelliteData = new SatelliteData();
        }

        public VirtualPlex(ILibId other, uint level) : base(other, level)
        {
            satelliteData = new SatelliteData();
        }
    }
}
