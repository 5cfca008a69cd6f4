/*
 * Carries a set of ontology tool ids, so each id appears once.
 */
using System.Collections.Generic;

namespace LansaLin.Core.Models.UMKBCoreApiShared.Semantic
{
    public class Genesis
    {
        public HashSet<uint> OntologyTools { get; set; }
    }
}
