/*
 * Reads protocol texts and turns them into events and clarifications stored in the caller's maps.
 * TrySetDataByText first fills in library ids and levels for protocols that have a name but no id,
 * using a concept search and keeping only its first match. Then, for each protocol that has an id,
 * a name and text, it asks the request manager to generate semantic structures from the text.
 * Layer-0 nodes become events and layer-1 nodes become clarifications of the event they point to.
 * Names, combined ids and satellite data are written into the three passed-in objects, which are
 * changed in place.
 */
using LansaLin.Base.Models.Api.Request.Shared.Satellite;
using LansaLin.Core.Common.Models.CustomParentKeys;
using LansaLin.Core.Extensions;
using LansaLin.Core.Interfaces;
using LansaLin.Core.Interfaces.Common;
using LansaLin.Core.Models.ExtractedData;
using LansaLin.Core.Models.UMKBCoreApiShared.SemanticGenerator;
using Microsoft.Extensions.Logging;
using System.Collections.Generic;
using System.Linq;
using UMKBCoreAPI.Common;
using UMKBCoreAPI.Models.Api.Responses.Shared;
using static LansaLin.Base.Consts;

namespace LansaLin.Core.Methods.IdentificationLogics
{
    public class GenerateSemantic : IIdentificatio
    {
        private readonly ILogger<GenerateSemantic> _logger;
        private readonly RequestManager _requestManager;

        public GenerateSemantic(ILogger<GenerateSemantic> logger, RequestManager requestManager)
        {
            _logger = logger;
            _requestManager = requestManager;
        }
        /// <summary>
        /// Returns false when no protocol ends up with a library id or when semantic generation
        /// fails for a protocol; otherwise returns true, even if no events were found.
        /// </summary>
        public bool TrySetDataByText(uint patientId, ProtocolExtractedData protocolDataMaps, EventExtractedData eventDataMaps, ClarificationExtractedData clarificationDataMap)
        {
            if (protocolDataMaps.ProtocolNameMap.Count > 0)
            {
                // Only protocols that have a name but no library id yet are searched, so ids
                // already present are never replaced.
                var missingProtocolSNOMEDNameMap = new Dictionary<int, string>(protocolDataMaps.ProtocolNameMap.Where(kvp => !protocolDataMaps.ProtocolLibIdMap.ContainsKey(kvp.Key)));
                if (missingProtocolSNOMEDNameMap.Count > 0)
                {
                    _requestManager.TrySearchConcepts(new HashSet<ushort> { 9, 10, 38, 81 }, missingProtocolSNOMEDNameMap, out var results);
                    foreach (var entry in results)
                    {
                        // Entries with an empty match list are skipped, so those protocols stay
                        // without an id and are left out of the loop below.
                        if (entry.Value.Count > 0)
                        {
                            protocolDataMaps.ProtocolLibIdMap.Add(entry.Key, Converters.GetLongID(entry.Value[0].Lib, entry.Value[0].Id));
                            protocolDataMaps.ProtocolLevelMap.Add(entry.Key, (uint)entry.Value[0].Idlevel);
                        }
                    }
                }
            }

            if (protocolDataMaps.ProtocolLibIdMap.Count == 0) return false;

            foreach (var pLibIdEntry in protocolDataMaps.ProtocolLibIdMap)
            {
                if (protocolDataMaps.ProtocolNameMap.TryGetValue(pLibIdEntry.Key, out var pSNOMEDName) && protocolDataMaps.ProtocolTextMap.TryGetValue(pLibIdEntry.Key, out var pCTDocument))
                {
                    if (!protocolDataMaps.ProtocolLevelMap.TryGetValue(pLibIdEntry.Key, out var pLevel)) pLevel = 1;
                    var eNameMap = new Dictionary<int, string>();
                    var eLibIdMap = new Dictionary<int, ulong>();
                    var eDataMap = new Dictionary<int, ContainerAdapter>();
                    var cNameMap = new Dictionary<ParentKey1, string>();
                    var cLibIdMap = new Dictionary<ParentKey1, ulong>();
                    var cDataMap = new Dictionary<ParentKey1, ContainerAdapter>();

                    // The protocol's name is the only semantic domain passed, which scopes
                    // generation to that one protocol.
                    var semanticDomainsSNOMED = new List<string> { pSNOMEDName };
                    var conceptLevel = new ConceptLevel(119, patientId, 3000);
                    // A failure here ends the whole method, and entries already written for
                    // earlier protocols stay in the output maps.
                    if (!_requestManager.TryGenerateSemantic(pCTDocument, semanticDomainsSNOMED, CONTEXT_LIBS, conceptLevel, out var plexes)) return false;

                    var phsIdEventParentMap = new Dictionary<uint, int>();
                    var eventParentPhasNum = new Dictionary<int, int>();
                    // Event indices start at -1 and count up across all plexes of this protocol,
                    // so the first event is 0 and indices stay unique within the protocol.
                    var events = -1;
                    foreach (var plex in plexes)
                    {
                        foreach (var n in plex)
                        {
                            if (n.Layer == 0)
                            {
                                events++;
                                eNameMap.Add(events, n.Name);
                                eLibIdMap.Add(events, Converters.GetLongID(n.PointB.Lib, n.PointB.Id));
                                // Maps the node's own id to its event index so that later layer-1
                                // nodes in the same plex can find their parent through CSVPointA.
                                phsIdEventParentMap.Add(n.Id, events);
                                if (n.SatelliteData != null)
                                {
                                    var satellite = n.SatelliteData.ToAdapterSatelliteData();
                                    if (satellite != null) 
                                        eDataMap.Add(events, satellite);
                                }
                            }
                            else if (n.Layer == 1)
                            {
                                // A clarification is dropped if it has no parent id or if its
                                // parent event was not seen earlier in the same plex.
                                if (n.CSVPointA.HasValue)
                                {
                                    if (phsIdEventParentMap.TryGetValue(n.CSVPointA.Value, out var eventParent))
                                    {
                                        // Clarifications are numbered per event in the order they
                                        // are met: the first for event 2 gets (2, 0) and the next
                                        // gets (2, 1).
                                        if (!eventParentPhasNum.TryGetValue(eventParent, out var phas))
                                            eventParentPhasNum.Add(eventParent, phas = 0);
                                        else eventParentPhasNum[eventParent] = ++phas;

                                        cLibIdMap.Add(new ParentKey1(eventParent, phas), Converters.GetLongID(n.PointB.Lib, n.PointB.Id));
                                        cNameMap.Add(new ParentKey1(eventParent, phas), n.Name);
                                        if (n.SatelliteData != null) 
                                        {
                                            var satellite = n.SatelliteData.ToAdapterSatelliteData();
                                            if (satellite != null) 
                                                cDataMap.Add(new ParentKey1(eventParent, phas), satellite);
                                        }
                                    }
                                }
                            }
                        }
                        // Clearing after each plex means a layer-1 node can only attach to an
                        // event from its own plex.
                        phsIdEventParentMap.Clear();
                        eventParentPhasNum.Clear();
                    }

                    // Local maps are copied out keyed by the protocol key plus the event index, so
                    // protocol key 5 and event 0 give ParentKey1(5, 0). Dictionary.Add throws if
                    // such a key is already present.
                    foreach (var e in eNameMap)
                    {
                        eventDataMaps.EventNameMap.Add(new ParentKey1(pLibIdEntry.Key, e.Key), e.Value);
                    }
                    foreach (var e in eLibIdMap)
                    {
                        eventDataMaps.EventLibIdMap.Add(new ParentKey1(pLibIdEntry.Key, e.Key), e.Value);
                    }
                    foreach (var e in eDataMap)
                    {
                        eventDataMaps.EventDataMap.Add(new ParentKey1(pLibIdEntry.Key, e.Key), e.Value);
                    }

                    foreach (var c in cNameMap)
                    {
                        // The protocol and event index form the parent part and the per-event
                        // number the rest, so protocol 5, event 2, second clarification gives ((5,
                        // 2), 1).
                        clarificationDataMap.ClarificationNameMap.Add(new ParentKeyIKeyFixed(new ParentKey1(pLibIdEntry.Key, c.Key.Parent), c.Key.Current), c.Value);
                    }
                    foreach (var c in cLibIdMap)
                    {
                        clarificationDataMap.ClarificationLibIdMap.Add(new ParentKeyIKeyFixed(new ParentKey1(pLibIdEntry.Key, c.Key.Parent), c.Key.Current), c.Value);
                    }
                    foreach (var c in cDataMap)
                    {
                        clarificationDataMap.ClarificationDataMap.Add(new ParentKeyIKeyFixed(new ParentKey1(pLibIdEntry.Key, c.Key.Parent), c.Key.Current), c.Value);
                    }
                }
            }

            return true;
        }
    }
}
