/*
 * Groups four lookups keyed by ParentKeyIKeyFixed that hold a clarification's name, library id,
 * numeric value and satellite container separately. A key can therefore be present in some maps
 * and absent from others.
 */
using LansaLin.Base.Models.Api.Request.Shared.Satellite;
using LansaLin.Core.Common.Models.CustomParentKeys;
using System.Collections.Generic;

namespace LansaLin.Core.Models.ExtractedData
{
    public class ClarificationExtractedData
    {
        public Dictionary<ParentKeyIKeyFixed, string> ClarificationNameMap { get; private set; }
        public Dictionary<ParentKeyIKeyFixed, ulong> ClarificationLibIdMap { get; private set; }
        public Dictionary<ParentKeyIKeyFixed, double> ClarificationValueMap { get; private set; }

        public Dictionary<ParentKeyIKeyFixed, ContainerAdapter> ClarificationDataMap { get; private set; }

        /// <summary>
        /// All four maps start empty. The setters are private, so callers fill the existing
        /// dictionaries rather than replace them.
        /// </summary>
        public ClarificationExtractedData()
        {
            ClarificationNameMap = new Dictionary<ParentKeyIKeyFixed, string>();
            ClarificationLibIdMap = new Dictionary<ParentKeyIKeyFixed, ulong>();
            ClarificationValueMap = new Dictionary<ParentKeyIKeyFixed, double>();
            ClarificationDataMap = new Dictionary<ParentKeyIKeyFixed, ContainerAdapter>();
        }
    }
}
