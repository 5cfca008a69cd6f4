/*
 * Declares lookups for building protocols: grouping a set of protocol ids, listing the protocols
 * that can be created, and fetching one protocol's creation pattern or a filtered part of it. All
 * but the grouping call also return an Alert.
 */
using System.Collections.Generic;
using LansaLin.Base.Enums;
using LansaLin.Base.Models.Front;
using LansaLin.Base.Models.Front.CreationPattern;
using UMKBCoreAPI.Models.Api.Responses;

namespace LansaLin.Base.Interfaces
{
    /// <summary>
    /// Технические методы фронта: группы протоколов и шаблоны создания
    /// </summary>
    public interface ITechnical
    {
        bool TryGetGroupProtocols(HashSet<ulong> protocols, out Dictionary<ulong, ulong> groupProtocols);

        bool TryGetAllCreationProtocols(out List<FindedProtocol> findedProtocols, out Alert alert);

        bool TryGetCreationPattern(ulong protocolId, out Dictionary<string, CreationElement> creationElements, out ProtocolType? protocolType, out Alert alert);

        /// <summary>
        /// Takes the last element, search text and an optional element type, and reports a count
        /// alongside the elements and protocol type it returns.
        /// </summary>
        bool TryGetElements(ulong protocolId, string lastElement, string searchText, CreationElementType? elementType, out Dictionary<string, CreationElement> creationElements, out int count, out ProtocolType? protocolType, out Alert alert);
    }
}
