/*
 * Result of semantic generation, exposed through IResponseBase. It holds an alert, a list of
 * VirtualPlex lists and a GenesisByText record.
 */
using LansaLin.Core.Models.UMKBCoreApiShared.SemanticGenerator;
using System.Collections.Generic;
using UMKBCoreAPI.Interfaces;
using UMKBCoreAPI.Models.Api.Responses;
using LansaLin.Core.Models.UMKBCoreApiShared.Semantic;

namespace LansaLin.Core.Models.UMKBCoreApiShared.Responses
{
    public class ResponseGenerateSemanticList : IResponseBase
    {
        public Alert Alert { get; set; }
        public List<List<VirtualPlex>> PlexLists { get; set; }
        public GenesisByText Genesis { get; set; }
    }
}
