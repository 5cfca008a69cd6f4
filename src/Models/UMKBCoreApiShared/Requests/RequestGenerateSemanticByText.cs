/*
 * Input for generating semantics from text: a key, the text with its library list, and context
 * strings with their library list. It also carries a starting ConceptLevel and the concept search
 * mode.
 */
using LansaLin.Core.Models.UMKBCoreApiShared.SemanticGenerator;
using System.Collections.Generic;
using UMKBCoreAPI.Interfaces;
using LansaLin.Core.Models.UMKBCoreApiShared.Enums.Semantic;

namespace LansaLin.Core.Models.UMKBCoreApiShared.Requests
{
    public class RequestGenerateSemanticByText
    {
        public string Key { get; set; }
        public string Text { get; set; }
        public List<ushort> TextLibs { get; set; }
        public List<string> Contexts { get; set; }
        public List<ushort> ContextLib { get; set; }
        public ConceptLevel StartPoint { get; set; }
        public SearchConceptsType SearchConceptsType { get; set; }
    }
}
