/*
 * Turns free protocol texts into protocol, event and clarification entries on the extracted-data
 * maps it is given. Protocol names are first resolved to concept lib ids and levels through a
 * concept search, and protocols that already carry a lib id are kept as they are. The text of each
 * resolved protocol is then sent to every parser that the cache lists for that lib id. The
 * per-parser results are corrected and merged for each protocol. Parsed objects that the cache
 * lists as children of the protocol become new events, and their localizations become new
 * clarifications, indexed after any entries already present.
 */
using LansaLin.Base.Enums;
using LansaLin.Base.Models.Api.Request.Shared.Satellite;
using LansaLin.Core.Cache;
using LansaLin.Core.Common.Models;
using LansaLin.Core.Common.Models.CustomParentKeys;
using LansaLin.Core.Extensions.IdentificationLogics;
using LansaLin.Core.Extensions.Methods;
using LansaLin.Core.Interfaces;
using LansaLin.Core.Interfaces.Common;
using LansaLin.Core.Methods.IdentificationLogics;
using LansaLin.Core.Models.ExtractedData;
using LansaLin.Core.Models.IdentificationLogic;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using UMKBCoreAPI.Common;
using UMKBCoreAPI.Models.Api.Requests.Shared;
using UMKBCoreAPI.Models.Api.Responses.Shared;


namespace LansaLin.Core.Methods.IdentificationLogics
{
    public class Parsing : IIdentificatio
    {
        private readonly ILogger<Parsing> _logger;
        /// <summary>
        /// Used for the concept search on protocol names and for the parser requests; the
        /// CacheManager supplies the parser lists and the parent–child element sets used to filter
        /// results.
        /// </summary>
        private readonly RequestManager _requestManager;
        private readonly CacheManager _cacheManager;
        public Parsing(ILogger<Parsing> logger, CacheManager cacheManager, RequestManager requestManager)
        {
            _logger = logger;
            _cacheManager = cacheManager;
            _requestManager = requestManager;
        }

        /// <summary>
        /// Returns false only when a step fails outright (a duplicated protocol name, a failed or
        /// mismatched concept search, or missing parser results). Writes made to the maps before a
        /// later step fails are not rolled back.
        /// </summary>
        public bool TrySetDataByText(uint patientId,
            ProtocolExtractedData protocolDataMaps, EventExtractedData eventDataMaps, ClarificationExtractedData clarificationDataMap)
        {
            if(!TryFillProtocols(protocolDataMaps, out HashSet<int> findedProtocols))
            {
                return false;
            }
            // A null set comes from the early exit in TryFillProtocols when there are neither
            // names nor lib ids; an empty set means no name resolved. In both cases there is
            // nothing to parse, so the call succeeds without any parser requests.
            if(findedProtocols == null || findedProtocols.Count == 0)
            {
                return true;
            }

            if(!TryFillData(protocolDataMaps, eventDataMaps, clarificationDataMap, findedProtocols))
            {
                return false;
            }

            return true;
        }


        #region [TryFillProtocols]
        /// <summary>
        /// Collects the indexes of all protocols that have a lib id after name resolution: those
        /// just resolved plus those already present in ProtocolLibIdMap, with the HashSet removing
        /// overlaps.
        /// </summary>
        private bool TryFillProtocols(ProtocolExtractedData protocolDataMaps, out HashSet<int> findedProtocols)
        {
            findedProtocols = null;
            if(protocolDataMaps.ProtocolNameMap.Count == 0
                && protocolDataMaps.ProtocolLibIdMap.Count == 0)
            {
                return true;
            }

            List<string> protocols = new List<string>();
            Dictionary<int, int> protocolsMap = new Dictionary<int, int>();

            foreach (var pnitem in protocolDataMaps.ProtocolNameMap)
            {
                // Two protocol indexes with the same name, compared exactly and case-sensitively,
                // fail the whole call. For example, names {0:"A", 1:"A"} return false before any
                // search is made.
                if(protocols.Contains(pnitem.Value))
                {
                    return false;
                }

                protocols.Add(pnitem.Value);
                // Records which protocol index each search position belongs to. For example, names
                // {4:"X", 7:"Y"} give protocols ["X","Y"] and protocolsMap {0:4, 1:7}.
                protocolsMap.Add(protocols.Count - 1, pnitem.Key);
            }

            if(protocols.Count > 0)
            {
                if(!TrySetProtocols(protocols, protocolsMap, protocolDataMaps, out findedProtocols))
                {
                    return false;
                }
            }


            // This count already includes any lib ids that TrySetProtocols has just added, so it
            // is zero only when nothing was given or resolved.
            if(protocolDataMaps.ProtocolLibIdMap.Count == 0)
            {
                return true;
            }

            if(findedProtocols == null)
            {
                findedProtocols = new HashSet<int>();
            }
            foreach (var plitem in protocolDataMaps.ProtocolLibIdMap)
            {
                findedProtocols.Add(plitem.Key);
            }


            return true;
        }


        /// <summary>
        /// Resolves each name to the first concept its search returns, then writes that concept's
        /// combined lib id and its level for the protocol index, replacing any earlier values.
        /// Names with no hits are left untouched and are not marked as found.
        /// </summary>
        private bool TrySetProtocols(List<string> protocols, Dictionary<int, int> protocolsMap, ProtocolExtractedData protocolDataMaps, out HashSet<int> findedProtocols)
        {
            findedProtocols = new HashSet<int>();
            List<List<SearchConcept>> protocolConcepts = GetProtocols(protocols);
            if(protocolConcepts == null)
            {
                return false;
            }

            // The search must return exactly one result list per submitted name, in the same
            // order, because results are read by position through protocolsMap.
            if(protocols.Count != protocolConcepts.Count)
            {
                return false;
            }
            foreach (var pitem in protocolsMap)
            {
                var protocolConcept = protocolConcepts[pitem.Key];
                if(protocolConcept != null && protocolConcept.Count > 0)
                {
                    var first = protocolConcept.First();

                    if(!protocolDataMaps.ProtocolLibIdMap.ContainsKey(pitem.Value))
                    {
                        protocolDataMaps.ProtocolLibIdMap.Add(pitem.Value, Converters.GetLongID(first.Lib, first.Id));
                    }
                    else
                    {
                        protocolDataMaps.ProtocolLibIdMap[pitem.Value] = Converters.GetLongID(first.Lib, first.Id);
                    }

                    findedProtocols.Add(pitem.Value);

                    if(!protocolDataMaps.ProtocolLevelMap.ContainsKey(pitem.Value))
                    {
                        protocolDataMaps.ProtocolLevelMap.Add(pitem.Value, (uint)first.Idlevel);
                    }
                    else
                    {
                        protocolDataMaps.ProtocolLevelMap[pitem.Value] = (uint)first.Idlevel;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Returns null when the search request fails, and TrySetProtocols turns that into a
        /// failure of the whole call.
        /// </summary>
        private List<List<SearchConcept>> GetProtocols(List<string> protocols)
        {
            // Names are searched in SNOMED, LOINC and NMU, with a 0.1 score threshold.
            int greedy = 3;
            int secondary = 0;
            int deep = 1;
            int letterSearch = 0;
            float threshold = 0.1f;

            if(!_requestManager.TrySearchConcepts(new HashSet<ushort>() {
                (ushort)Provider.SNOMED,
                (ushort)Provider.LOINC,
                (ushort)Provider.NMU,
            }, protocols, out List<List<SearchConcept>> concepts, 10000, 0, deep, greedy, secondary, letterSearch, threshold, null, false, 0, null, null))
            {
                return null;
            }

            return concepts;
        }

        /// <summary>
        /// Groups the protocol texts by parser so that each parser gets a single request. For
        /// protocols 0 and 2, both with parsers [5,7], parseData becomes {5:[t0,t2], 7:[t0,t2]} and
        /// parseMap becomes {0:[(5,0),(7,0)], 2:[(5,1),(7,1)]}, each pair giving a parser and that
        /// text's position in the parser's list.
        /// </summary>
        private bool TryFillData(ProtocolExtractedData protocolDataMaps, EventExtractedData eventDataMaps, ClarificationExtractedData clarificationDataMap, HashSet<int> findedProtocols)
        {
            Dictionary<uint, List<string>> parseData = new Dictionary<uint, List<string>>();
            Dictionary<int, List<Key2T<uint, int>>> parseMap = new Dictionary<int, List<Key2T<uint, int>>>();
            foreach (var indexFinded in findedProtocols)
            {
                // A found protocol is skipped, and therefore gets no parse result, unless it has
                // text, a lib id and a cached parser list keyed by the lib id's decimal string.
                if(protocolDataMaps.ProtocolTextMap.TryGetValue(indexFinded, out string protocolText)
                    && protocolDataMaps.ProtocolLibIdMap.TryGetValue(indexFinded, out ulong protocolsLibId)
                    && _cacheManager.Container.ProtocolParsers.TryGetValue(protocolsLibId.ToString(), out List<uint> protocolParsers) )
                {
                    if(!parseMap.TryGetValue(indexFinded, out var parseKeys))
                    {
                        parseMap.Add(indexFinded, parseKeys = new List<Key2T<uint, int>>());
                    }

                    foreach (var parser in protocolParsers)
                    {
                        if(!parseData.TryGetValue(parser, out var datas))
                        {
                            parseData.Add(parser, datas = new List<string>());
                        }

                        datas.Add(protocolText);
                        parseKeys.Add(new Key2T<uint, int>(parser, datas.Count - 1));
                    }
                }
            }

            if (!TryGetParsedData(parseData, parseMap, out Dictionary<int, List<DataObject>> parseResults))
            {
                return false;
            }

            if (!TrySetData(protocolDataMaps, eventDataMaps, clarificationDataMap, parseResults))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Runs one Parse call per parser, corrects each text's result, and then merges the
        /// per-parser results of each protocol into one list of DataObject keyed by protocol index.
        /// </summary>
        private bool TryGetParsedData(Dictionary<uint, List<string>> parseData, Dictionary<int,List<Key2T<uint, int>>> parseMap, out Dictionary<int, List<DataObject>> parseResults)
        {
            parseResults = null;
            List<Func<List<Dictionary<ushort, ParsingScenario>>>> parseTaskDatas = new List<Func<List<Dictionary<ushort, ParsingScenario>>>>();
            Dictionary<uint, int> parseTaskMap = new Dictionary<uint, int>();
            foreach (var pdata in parseData)
            {
                var parser = pdata.Key;
                var data = pdata.Value;

                // parser and data are declared inside the loop, so each lambda captures its own
                // pair instead of the last one.
                parseTaskDatas.Add(()=> Parse(parser, data));
                parseTaskMap.Add(parser, parseTaskDatas.Count - 1);
            }

            // Blocks on TaskTimer. Results are read back by position through parseTaskMap, so they
            // are expected in the order the functions were added.
            var parseTaskResults = TaskTimer.StartTimer<List<Dictionary<ushort, ParsingScenario>>>(parseTaskDatas, null, 25000).GetAwaiter().GetResult();
            // If fewer results come back than there were parsers, the whole parse step fails and
            // no event is written.
            if(parseTaskResults.Count != parseData.Count)
            {
                return false;
            }



            Dictionary<uint, List<Dictionary<int, DataObject>>> parseValues = new Dictionary<uint, List<Dictionary<int, DataObject>>>();
            foreach (var pdata in parseData)
            {
                var parseTaskResult = parseTaskResults[parseTaskMap[pdata.Key]];
                // A parser whose result is null or empty gets no entry in parseValues, so later
                // lookups for it find nothing and that parser contributes nothing.
                if (parseTaskResult.Item1 != null && parseTaskResult.Item1.Count > 0)
                {
                    List<Dictionary<int, DataObject>> textValues = new List<Dictionary<int, DataObject>>();
                    // Item1 is indexed by text position, so the parser must return one entry per
                    // submitted text. Null entries are still added for empty results, so that
                    // positions stay aligned with the parseMap pairs.
                    for(int i=0; i< pdata.Value.Count; i++)
                    {
                        if(parseTaskResult.Item1[i] == null || parseTaskResult.Item1[i].Count == 0)
                        {
                            textValues.Add(null);
                            continue;
                        }

                        Dictionary<int, DataObject> correctedValues = ParseDataCorrecter.GetResults(pdata.Value[i], parseTaskResult.Item1[i]);
                        textValues.Add(correctedValues);
                    }
                    parseValues.Add(pdata.Key, textValues);
                }
            }

            parseResults = new Dictionary<int, List<DataObject>>();
            foreach (var parseMapItem in parseMap)
            {
                var keys = parseMapItem.Value;
                List<Dictionary<int, DataObject>> datas = new List<Dictionary<int, DataObject>>();
                foreach (var key in keys)
                {
                    // Takes the corrected result that a parser produced for this protocol's text.
                    // Missing parsers, out-of-range positions and null slots are skipped, so datas
                    // may end up empty.
                    if(parseValues.TryGetValue(key.Key1, out var data)
                        && data != null && data.Count > 0
                        && data.Count > key.Key2 && data[key.Key2] != null)
                    {
                        datas.Add(data[key.Key2]);
                    }
                }

                // Every protocol in parseMap gets an entry, even if no parser produced anything
                // for it.
                List<DataObject> resultObject = ParseDataCorrecter.FixResults(datas);
                parseResults.Add(parseMapItem.Key, resultObject);
            }

            return true;
        }

        /// <summary>
        /// First records the highest existing event and clarification indexes, then appends new
        /// events and clarifications after them so that existing keys are not reused.
        /// </summary>
        private bool TrySetData(ProtocolExtractedData protocolDataMaps, EventExtractedData eventDataMaps, ClarificationExtractedData clarificationDataMap, Dictionary<int, List<DataObject>> parseResults)
        {
            if(!TryGetEventMaps(parseResults.Keys, eventDataMaps, clarificationDataMap,
                out var mapEventLibIds, out var mapEventNames, out var mapEventMaxs,
                out var mapClarificationLibIds, out var mapClarificationNames, out var mapClarificationMaxs))
            {
                return false;
            }

            foreach (var parseItem in parseResults)
            {
                // The lib id is present here because TryFillData only put protocols with a lib id
                // into parseMap.
                ulong protocolLibId = protocolDataMaps.ProtocolLibIdMap[parseItem.Key];
                HashSet<string> chieldEventLibIds = null;
                // The protocol's cached child set decides which parsed objects may become events.
                // Without a cache entry for the protocol every object is skipped.
                if (_cacheManager.Container.ProtocolElements.TryGetValue(protocolLibId.ToString(), out var protocolElement))
                {
                    chieldEventLibIds = protocolElement.ChieldCacheElements;
                }

                if (parseResults.TryGetValue(parseItem.Key, out var dataObjects)
                    && dataObjects != null && dataObjects.Count != 0)
                {
                    int maxEventIndex = -1;
                    // Protocols with no earlier events have no stored maximum, so numbering starts
                    // at -1 and the first new event gets index 0.
                    if(mapEventMaxs.TryGetValue(parseItem.Key, out int storedMaxEventIndex))
                    {
                        maxEventIndex = storedMaxEventIndex;
                    }

                    // mapEvents folds repeated main objects within one protocol into a single
                    // event. localizationLibIds stops the same localization from being added twice
                    // to one event during this call.
                    Dictionary<ulong, ParentKey1> mapEvents = new Dictionary<ulong, ParentKey1>();
                    Dictionary<ParentKey1, HashSet<ulong>> localizationLibIds = new Dictionary<ParentKey1, HashSet<ulong>>();
                    foreach (var dataObject in dataObjects)
                    {
                        if(dataObject == null || dataObject.ParamData == null)
                        {
                            continue;
                        }
                        if (dataObject.ParamData.MainObject.HasValue)
                        {
                            ulong eventLibId = dataObject.ParamData.MainObject.Value;
                            string eventLibIdKey = eventLibId.ToString();
                            if (chieldEventLibIds == null || chieldEventLibIds.Count == 0 || !chieldEventLibIds.Contains(eventLibIdKey))
                            {
                                //для обеспечения уникальности
                                continue;
                            }

                            //привязка
                            if(!mapEvents.TryGetValue(eventLibId, out ParentKey1 parentEventKey))
                            {
                                // With existing events 0 and 1 under protocol 2, the stored
                                // maximum is 1, so the first new event key is ParentKey1(2, 2).
                                maxEventIndex++;
                                parentEventKey = new ParentKey1(parseItem.Key, maxEventIndex);

                                eventDataMaps.EventLibIdMap.Add(parentEventKey, eventLibId);
                                eventDataMaps.EventNameMap.Add(parentEventKey, dataObject.ParamData.MainObjectName);

                                // The adapter and the numeric value are stored only when present,
                                // so an event can have a lib id and name but no data or value
                                // entry.
                                var containerAdapter = ParamData.TryGetContainerAdapter(dataObject.ParamData, out double? val);
                                if (containerAdapter != null)
                                {
                                    eventDataMaps.EventDataMap.Add(parentEventKey, containerAdapter);
                                }
                                if (val.HasValue)
                                {
                                    eventDataMaps.EventValueMap.Add(parentEventKey, val.Value);
                                }

                                mapEvents.Add(eventLibId, parentEventKey);
                            }



                            // Reached for repeated main objects as well, so a later object with
                            // the same main object can still add localizations to the event
                            // created earlier.
                            HashSet<string> chieldLocalizationIds = null;
                            if(_cacheManager.Container.CacheElements.TryGetValue(eventLibIdKey, out var cacheElement))
                            {
                                chieldLocalizationIds = cacheElement.ChieldCacheElements;
                            }
                            //локализации события
                            if (dataObject.ParamData.LocalizationObject.HasValue)
                            {
                                ulong locId = dataObject.ParamData.LocalizationObject.Value;
                                string locIdKey = locId.ToString();
                                // A localization is accepted only if the cache lists it as a child
                                // of the event's own element.
                                if (chieldLocalizationIds != null && chieldLocalizationIds.Count > 0 && chieldLocalizationIds.Contains(locIdKey))
                                {
                                    localizationLibIds.TryGetValue(parentEventKey, out var eventLocs);
                                    if(eventLocs == null || !eventLocs.Contains(locId))
                                    {
                                        int clarificationIndex = -1;
                                        // A new event has no stored maximum, so -1 is stored and
                                        // the first clarification gets index 0. The updated
                                        // maximum is written back below so that the next
                                        // localization of the same event gets the next index.
                                        if(mapClarificationMaxs.TryGetValue(parentEventKey, out int storedClarificationIndex))
                                        {
                                            clarificationIndex = storedClarificationIndex;
                                        }
                                        else
                                        {
                                            mapClarificationMaxs.Add(parentEventKey, clarificationIndex);
                                        }
                                        clarificationIndex++;

                                        var parentClarificationKey = new ParentKeyIKeyFixed(parentEventKey, clarificationIndex);
                                        clarificationDataMap.ClarificationLibIdMap.Add(parentClarificationKey, locId);
                                        // The lib id is always stored, but the name is stored only
                                        // when it is not blank.
                                        if (!string.IsNullOrWhiteSpace(dataObject.ParamData.LocalizationName))
                                        {
                                            clarificationDataMap.ClarificationNameMap.Add(parentClarificationKey, dataObject.ParamData.LocalizationName);
                                        }
                                        mapClarificationMaxs[parentEventKey] = clarificationIndex;


                                        if(eventLocs == null)
                                        {
                                            localizationLibIds.Add(parentEventKey, eventLocs = new HashSet<ulong>());
                                        }
                                        eventLocs.Add(locId);
                                    }
                                }
                            }

                        }


                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Computes, for each protocol index, the highest event index already used, and records
        /// existing clarification maxima for those events. It also groups existing event and
        /// clarification keys by lib id and by lowercased name. It always returns true.
        /// </summary>
        private bool TryGetEventMaps(IEnumerable<int> indexs, EventExtractedData eventDataMaps, ClarificationExtractedData clarificationDataMap,
            out Dictionary<ulong, List<IParentKeyIV>> mapEventLibIds, out Dictionary<string, List<IParentKeyIV>> mapEventNames, out Dictionary<int, int> mapEventMaxs,
            out Dictionary<ulong, List<ParentKeyIKeyFixed>> mapClarificationLibIds, out Dictionary<string, List<ParentKeyIKeyFixed>> mapClarificationNames, out Dictionary<IParentKeyIV, int> mapClarificationMaxs)
        {
            mapEventLibIds = new Dictionary<ulong, List<IParentKeyIV>>();
            mapEventNames = new Dictionary<string, List<IParentKeyIV>>();
            mapEventMaxs = new Dictionary<int, int>();

            mapClarificationLibIds = new Dictionary<ulong, List<ParentKeyIKeyFixed>>();
            mapClarificationNames = new Dictionary<string, List<ParentKeyIKeyFixed>>();
            mapClarificationMaxs = new Dictionary<IParentKeyIV, int>();
            foreach (var index in indexs)
            {
                // Only keys whose parent is the protocol index are taken. The maximum stored
                // below is computed from their Current values, the event indexes.
                var keysLibIds = eventDataMaps.EventLibIdMap.Keys.Where(x => x.EqualParent(index));
                // Where is deferred, so these queries rescan the whole key set each time they are
                // used below (Any, Count, Max and the loops).
                var keysNames = eventDataMaps.EventNameMap.Keys.Where(x => x.EqualParent(index));
                if (keysLibIds.Any() || keysNames.Any())
                {
                    var libIdEventIndexes = keysLibIds.Select(x => x.Current);
                    var nameEventIndexes = keysNames.Select(x => x.Current);

                    int maxEventIndex = -1;
                    if (libIdEventIndexes.Count() == 0)
                    {
                        maxEventIndex = nameEventIndexes.Max();
                    }
                    else if (nameEventIndexes.Count() == 0)
                    {
                        maxEventIndex = libIdEventIndexes.Max();
                    }
                    else
                    {
                        maxEventIndex = Math.Max(libIdEventIndexes.Max(), nameEventIndexes.Max());
                    }

                    // Only protocols that already have events get an entry. For lib keys with
                    // Current {0,2} and name keys with Current {1}, the stored value is 2.
                    mapEventMaxs.Add(index, maxEventIndex);


                    foreach (var eventLibIdItemKey in keysLibIds)
                    {
                        var eventLibId = eventDataMaps.EventLibIdMap[eventLibIdItemKey];
                        if (!mapEventLibIds.TryGetValue(eventLibId, out var libKeys))
                        {
                            mapEventLibIds.Add(eventLibId, libKeys = new List<IParentKeyIV>());
                        }
                        libKeys.Add(eventLibIdItemKey);

                        //Найдем локализации
                        RecursiveFillClarificationMap(eventLibIdItemKey,
                            clarificationDataMap.ClarificationLibIdMap,
                            mapClarificationLibIds, mapClarificationMaxs);
                    }

                    foreach (var eventNameItemKey in keysNames)
                    {
                        // Names are grouped after lowercasing, so names differing only in case
                        // share one key list.
                        var eventName = eventDataMaps.EventNameMap[eventNameItemKey].ToLower();
                        if (!mapEventNames.TryGetValue(eventName, out var nameKeys))
                        {
                            mapEventNames.Add(eventName, nameKeys = new List<IParentKeyIV>());
                        }
                        nameKeys.Add(eventNameItemKey);

                        //Найдем локализации
                        RecursiveFillClarificationMap(eventNameItemKey,
                            clarificationDataMap.ClarificationNameMap,
                            mapClarificationNames, mapClarificationMaxs);
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Walks the clarification tree below one parent key. It records the highest child index
        /// for that parent (keeping a larger stored value), groups child keys by their data value,
        /// and then recurses into each child, because clarification keys can themselves be parents.
        /// </summary>
        private void RecursiveFillClarificationMap<T>(IParentKeyIV key,
            Dictionary<ParentKeyIKeyFixed, T> dataMap, Dictionary<T, List<ParentKeyIKeyFixed>> mapClarification, 
            Dictionary<IParentKeyIV, int> mapClarificationMaxs)
        {
            var keys = dataMap.Keys.Where(x => x.EqualParent(key));

            if (!keys.Any())
            {
                return;
            }

            // For clarification keys (E,0) and (E,3) under event E, 3 is stored unless a larger
            // value is already there.
            int maxClarificationIndex = keys.Select(x => x.Current).Max();
            if (mapClarificationMaxs.TryGetValue(key, out int storedMaxClarificationIndex))
            {
                if (storedMaxClarificationIndex < maxClarificationIndex)
                {
                    mapClarificationMaxs[key] = maxClarificationIndex;
                }
            }
            else
            {
                mapClarificationMaxs.Add(key, maxClarificationIndex);
            }

            foreach (var childKey in keys)
            {
                var childData = dataMap[childKey];
                if(!mapClarification.TryGetValue(childData, out var mapClarificationKeys))
                {
                    mapClarification.Add(childData, mapClarificationKeys = new List<ParentKeyIKeyFixed>());
                }
                mapClarificationKeys.Add(childKey);
                // Each level rescans all keys of dataMap, and recursion depth follows the nesting
                // depth of clarifications.
                RecursiveFillClarificationMap(childKey, dataMap, mapClarification, mapClarificationMaxs);
            }
        }
        #endregion

        #region [TryMeaning]
        /// <summary>
        /// Sends all texts assigned to one parser in a single request. The returned list is read by
        /// text position in TryGetParsedData.
        /// </summary>
        private List<Dictionary<ushort, ParsingScenario>> Parse(uint parser, List<string> parseData)
        {
            // A parser that fails yields null. TryGetParsedData treats null like an empty result,
            // so that parser's texts are skipped.
            if(!_requestManager.TryMeaningObjects(parseData, parser, out List<Dictionary<ushort, ParsingScenario>> parsings, 10000, null))
            {
                return null;
            }

            return parsings;
        }

        
        #endregion
    }
}
