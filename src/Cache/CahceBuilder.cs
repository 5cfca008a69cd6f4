/*
 * Builds an in-memory cache of protocols, their parsers, their events and the clarifications of
 * those events from a chain of semantic requests made through RequestManager, and packs the
 * results into a CacheContainer. TryGetCacheContainer runs the steps in a fixed order: protocol
 * elements come first because every later request is keyed by their ids, then parsers and protocol
 * groups, then the event tree. The event tree is built in stages that share two mutable
 * dictionaries: cacheElements, keyed by the element id string, and bindingDatas, keyed by a parent
 * and child id pair. Each stage extends both dictionaries in place. Elements are created only for
 * ids that a response gave a name to. A failed request stops the build with an error message and
 * no container.
 */
using LansaLin.Base;
using LansaLin.Base.Enums;
using LansaLin.Base.Models.Cache;
using LansaLin.Base.Models.Front.CreationPattern.Satellite;
using LansaLin.Base.Models.Front.CreationPattern.Satellite.Table;
using LansaLin.Base.Models.Front.CreationPattern.Shared;
using LansaLin.Core.Cache.Models;
using LansaLin.Core.Common.Models;
using LansaLin.Core.Methods;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using UMKBCoreAPI.Common;
using UMKBCoreAPI.Models.DataBase;

namespace LansaLin.Core.Cache
{
    /// <summary>
    /// Сборщик кеша
    /// </summary>
    public class CahceBuilder
    {
        /// <summary>
        /// Менедежр запросов к UMKB.CoreAPI
        /// </summary>
        private readonly RequestManager _requestManager;
        /// <summary>
        /// Объект логгирования
        /// </summary>
        private readonly ILogger<CahceBuilder> _logger;
        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="logger">Сервис логгирования</param>
        /// <param name="requestManager">Сервис работы с UMKB API</param>
        public CahceBuilder(ILogger<CahceBuilder> logger, RequestManager requestManager)
        {
            // Both dependencies are only stored here; every remote call in the builder goes
            // through _requestManager, and each step logs its progress through _logger.
            _requestManager = requestManager;
            _logger = logger;
        }
        /// <summary>
        /// Метод сборки кеша
        /// </summary>
        /// <param name="container">Контейнер кеша</param>
        /// <param name="message">Сообщение об ошибке</param>
        /// <returns>Успешно ли?</returns>
        internal bool TryGetCacheContainer(out CacheContainer container, out string message)
        {
            // Set to null first so that every early false return leaves the caller with a null
            // container and the message of the step that failed.
            container = null;

            // Start time is captured before any request, so the elapsed value in the final log
            // covers all four steps.
            var start = DateTime.Now;

            _logger.LogInformation("Старт сборки кеша: " + start.ToString("yyyy.MM.dd HH:mm:ss"));

            // Protocol elements are loaded first because the parser, group and event steps all
            // take their ids from this dictionary, which is keyed by the protocol LongIdStr.
            if (!TryGetAllProtocolElements(out var protocolElements, out message))
                return false;

            _logger.LogInformation("Количество протоколов: " + protocolElements.Count.ToString());

            // parserCount is the number of parser links that were collected, repeats included, not
            // the number of keys in parserResults.
            if (!TryGetProtocolParsers(protocolElements, out var parserResults, out int parserCount, out message))
                return false;

            _logger.LogInformation("Количество парсеров: " + parserCount.ToString());

            // The distinct LongId values of the protocols become the input set for the group
            // lookup.
            if (!TryGetGroupProtocols(protocolElements.Select(k => k.Value.LongId).ToHashSet(), out var groupProtocols, out message))
                return false;

            // Builds the event and clarification tree; cacheElements and bindingDatas returned
            // here are passed unchanged into the container.
            if (!TryGetCreationPattern(protocolElements, out var cacheElements, out var bindingDatas, out message))
                return false;

            _logger.LogInformation("Общее количество элеменов: " + cacheElements.Count.ToString());

            // The container is only created after all four steps succeed.
            container = new CacheContainer(protocolElements, parserResults, cacheElements, bindingDatas, groupProtocols);

            // Elapsed time is the tick difference turned into a DateTime and printed as HH:mm:ss;
            // for example, a start at 10:00:00 and an end at 10:01:30 prints [00:01:30].
            _logger.LogInformation("Окончание сборки кеша: " + DateTime.Now.ToString("yyyy.MM.dd HH:mm:ss") + $" [{(new DateTime(DateTime.Now.Ticks - start.Ticks)).ToString("HH:mm:ss")}]");
            return true;
        }
        /// <summary>
        /// Метод получения групп протоколов
        /// </summary>
        /// <param name="protocols">Протоколы</param>
        /// <param name="groupProtocols">Группы протоколов</param>
        /// <param name="message">Сообщение об ошибке</param>
        /// <returns>Успешно ли?</returns>
        private bool TryGetGroupProtocols(HashSet<ulong> protocols, out Dictionary<ulong, ulong> groupProtocols, out string message)
        {
            // groupProtocols is created before the request, so on failure the caller still gets a
            // non-null but possibly partly filled dictionary.
            message = null;
            groupProtocols = new Dictionary<ulong, ulong>();

            // Library 81 is always in the request; the lib of each protocol id is added to it
            // once, in first-seen order.
            var libList = new List<ushort>() { 81 };
            var itemIdDict = new Dictionary<ulong, int>();
            var itemIdList = new List<string>();

            foreach (var item in protocols)
            {
                var lib = item.GetLib();

                if (!libList.Contains(lib))
                    libList.Add(lib);

                // Because protocols is a HashSet, each id is added once, so its position in
                // itemIdList is the index used below to read its entry from groupResult.
                itemIdList.Add(item.ToString());

                if (!itemIdDict.ContainsKey(item))
                {
                    // itemIdDict remembers that position for each protocol id; for example, the
                    // third protocol visited maps to index 2.
                    itemIdDict.Add(item, itemIdList.Count - 1);
                    // Every protocol starts as its own group, so a protocol with no matching link
                    // keeps mapping to itself.
                    groupProtocols.Add(item, item);
                }
            }

            _logger.LogInformation("Получение групп протоколов");

            // Semantic parents are requested for all protocol ids at once, with the collected
            // libs.
            if (!_requestManager.TryGetSemanticParents(libList, itemIdList, out var groupResult))
            {
                message = "Error: Не удалось получить группы протоколов";
                return false;
            }

            foreach (var item in groupProtocols.Keys)
            {
                // The loop only reads and overwrites values of keys that already exist; it adds no
                // new keys.
                if (itemIdDict.TryGetValue(item, out var index))
                {
                    // The response is read by position, so entry index must belong to the protocol
                    // that was placed at that index in itemIdList.
                    foreach (var plex in groupResult[index])
                    {
                        // Only links with Type 0 whose IdB is a key of DefaultProtocolDatas change
                        // the group, and a later match overwrites an earlier one; for example,
                        // protocol 500 with matches 10 then 20 ends mapped to 20.
                        if (plex.Type == 0 && ConstsTechnical.DefaultProtocolDatas.ContainsKey(plex.IdB))
                            groupProtocols[item] = plex.IdB;
                    }
                }
            }

            _logger.LogInformation("Success: Группы протоколов получены успешно");
            return true;
        }
        /// <summary>
        /// Метод получения парсеров
        /// </summary>
        /// <param name="protocolElements">Элементы протоколов</param>
        /// <param name="result">Результат</param>
        /// <param name="count">Количество задействованных парсеров</param>
        /// <param name="message">Сообщение об ошибке</param>
        /// <returns>Успешно ли?</returns>
        private bool TryGetProtocolParsers(Dictionary<string, ProtocolElement> protocolElements, out Dictionary<string, List<uint>> result, out int count, out string message)
        {
            result = null;
            message = null;
            count = 0;
            _logger.LogInformation("Получение парсеров");

            // The request ids are the dictionary keys, which are the LongIdStr strings of the
            // protocols.
            var itemsId = new List<string>(protocolElements.Keys);

            // One request covers all protocols, with library 81 and level 1945; the second output
            // is not used in this method.
            if (!_requestManager.TryGetSemantic(new List<ushort>() { 81 },
                new List<ushort>() { 1945 },
                itemsId,
                out var parserResult,
                out var parserLifeResult))
            {
                message = "Error: Не удалось получить парсеры!";
                return false;
            }

            // result is only created after the request succeeds, so on failure the out value stays
            // null.
            result = new Dictionary<string, List<uint>>();

            foreach (var plexList in parserResult)
            {
                // Empty or null entries in the response are skipped without error.
                if (plexList == null || plexList.Count == 0) continue;

                foreach (var plex in plexList)
                {
                    // Only links whose LevelB is 1916 count as parsers; all others are ignored.
                    if (plex.LevelB == 1916)
                    {
                        // The IdA side of the link becomes the key and the GetID part of IdB
                        // becomes the value, so several parsers for one protocol collect in one
                        // list.
                        var protocolId = plex.IdA.ToString();
                        var val = plex.IdB.GetID();

                        if (!result.TryGetValue(protocolId, out var vals))
                            result.Add(protocolId, vals = new List<uint>());

                        vals.Add(val);

                        // count is raised once for each value added, so two links to the same
                        // parser count as 2.
                        count++;
                    }
                }
            }
            _logger.LogInformation("Success: Парсеры успешно получены");

            return true;
        }
        /// <summary>
        /// Метод получения всех данных по протоколам
        /// </summary>
        /// <param name="protocolElements">Природые протоколы</param>
        /// <param name="message">Сообщение об ошибке</param>
        /// <returns>Успешно ли?</returns>
        private bool TryGetAllProtocolElements(out Dictionary<string, ProtocolElement> protocolElements, out string message)
        {
            protocolElements = null;
            message = null;

            var defaultProtocols = new HashSet<ulong>(ConstsTechnical.DefaultProtocolDatas.Keys);
            // The request ids are the string forms of every DefaultProtocolDatas key.
            var defaultProtocolsId = new List<string>(ConstsTechnical.DefaultProtocolDatas.Keys.Select(x => x.ToString()));
            // defaultProtocolsInt starts with every default id and loses each one that the first
            // response names; whatever is left at the end is named by a second request.
            var defaultProtocolsInt = new List<ulong>(ConstsTechnical.DefaultProtocolDatas.Keys);

            _logger.LogInformation("Получение протоколов");

            // Children are requested under library 81 for all default ids, with the level sets,
            // the null argument and the depth of 6 passed as given.
            if (!_requestManager.TryGetSemanticChields(new List<ushort>() { 81 },
                defaultProtocolsId,
                out var protocolElementsResult,
                out var protocolElementsNamesDict,
                new HashSet<ushort>() { 1, 60, 167, 168 }, null, new HashSet<ushort>() { 1 }, 6))
            {
                message = "Error: Не удалось получить протоколы!";
                return false;
            }

            // Like the other steps, the result dictionary exists only after the request succeeds.
            protocolElements = new Dictionary<string, ProtocolElement>();
            // protocolGroups holds every id already added, so an id that appears in many links, as
            // parent or as child, yields a single element and protocolElements.Add never meets a
            // repeated key in this loop.
            var protocolGroups = new HashSet<ulong>();

            foreach (var plexList in protocolElementsResult)
            {
                if (plexList == null || plexList.Count == 0) continue;

                foreach (var plex in plexList)
                {
                    ulong? parentId = null;
                    ulong? childId = null;

                    // An endpoint at level 1 is never turned into a protocol element; only the
                    // other end of such a link can be.
                    if (plex.LevelA != 1)
                        parentId = plex.IdA;

                    if (plex.LevelB != 1)
                        childId = plex.IdB;

                    // The parent end becomes an element only when it has not been added yet and
                    // the names dictionary from the same response holds its name.
                    if (parentId.HasValue && !protocolGroups.Contains(parentId.Value) && protocolElementsNamesDict.TryGetValue(parentId.Value, out string name))
                    {
                        var id = parentId.Value.ToString();

                        protocolElements.Add(id, new ProtocolElement()
                        {
                            Name = name,
                            LongId = parentId.Value,
                            LongIdStr = id
                        });

                        protocolGroups.Add(parentId.Value);
                        // A default id that is named here no longer needs the second name request.
                        defaultProtocolsInt.Remove(parentId.Value);
                    }

                    // The child end of the same link follows the same rule as the parent end.
                    if (childId.HasValue && !protocolGroups.Contains(childId.Value) && protocolElementsNamesDict.TryGetValue(childId.Value, out string childName))
                    {
                        var id = childId.Value.ToString();

                        protocolElements.Add(id, new ProtocolElement()
                        {
                            Name = childName,
                            LongId = childId.Value,
                            LongIdStr = id
                        });

                        protocolGroups.Add(childId.Value);
                        defaultProtocolsInt.Remove(childId.Value);
                    }
                }
            }

            // If every default id was named by the first response, the name request is skipped and
            // the method ends here.
            if (defaultProtocolsInt.Count == 0)
            {
                _logger.LogInformation("Success: Протоколы успешно получены");
                return true;
            }

            _logger.LogInformation("Success: Протоколы успешно получены");

            _logger.LogInformation("Получение наименований протоколов");

            // Names are requested only for the default ids that the first response did not name.
            if (!_requestManager.TryGetNameDetails(defaultProtocolsInt, out var nameResult))
            {
                message = "Error: Не удалось получить наимевания протоколов!";
                return false;
            }

            foreach (var id in defaultProtocolsInt)
            {
                // A remaining id is added only when its name list has at least one field; ids with
                // no fields are left out of the result without an error.
                if (!protocolGroups.Contains(id) && nameResult.TryGetValue(id, out var fieldList) && fieldList != null && fieldList.Count != 0)
                {
                    // The first field's Text is used as the name, so any further fields are
                    // ignored.
                    var name = fieldList.First().Text;
                    var idStr = id.ToString();

                    protocolElements.Add(idStr, new ProtocolElement()
                    {
                        Name = name,
                        LongId = id,
                        LongIdStr = idStr
                    });
                }
            }

            _logger.LogInformation("Success: Наименования протоколов получены успешно");
            return true;
        }
        /// <summary>
        /// Метод получения игнорируемых элементов дочерних не параметрических событий
        /// </summary>
        /// <param name="libResult">Данные библиотеки</param>
        /// <param name="allBels">Все не параметрические события _str</param>
        /// <param name="allBelsLongId">Все не параметрические события long_int</param>
        /// <returns>Игнорируемые элементы дочерних не параметрических событий</returns>
        private HashSet<ulong> GetIgnoreChields(List<FieldsBel> libResult, out List<string> allBels, out List<ulong> allBelsLongId)
        {
            // Both out lists and the returned set start empty, so an empty libResult gives three
            // empty collections.
            allBels = new List<string>();
            allBelsLongId = new List<ulong>();
            var ignoreChields = new HashSet<ulong>();

            foreach (var item in libResult)
            {
                // Only items where both IdA and IdB are zero or less are taken; every other item
                // is skipped.
                if (item.IdA <= 0 && item.IdB <= 0)
                {
                    // The long id is built by Converters.GetLongID from the item's Lib and Id, and
                    // its string form goes into allBels.
                    var bel = Converters.GetLongID(item.Lib, item.Id);
                    var belStr = bel.ToString();

                    allBels.Add(belStr);
                    allBelsLongId.Add(bel);

                    // Every qualifying item goes into both lists, but only items with a non-zero
                    // ParentId are returned in the set.
                    if (item.ParentId.HasValue && item.ParentId.Value != 0)
                        ignoreChields.Add(bel);

                }
            }

            return ignoreChields;
        }
        /// <summary>
        /// Метод получения события
        /// </summary>
        /// <param name="protocolElements">Элементы протокола</param>
        /// <param name="cacheElements">Элементы кеша</param>
        /// <param name="bindingDatas">Связи элементов между собой</param>
        /// <param name="message">Сообщение об ошибке</param>
        /// <returns>Успешно ли?</returns>
        private bool TryGetCreationPattern(Dictionary<string, ProtocolElement> protocolElements, out Dictionary<string, CacheElement> cacheElements, out Dictionary<Key2S<string>, BindingData> bindingDatas, out string message)
        {
            // Both outs start null; TryGetEventData may still assign bindingDatas, even when it
            // fails.
            cacheElements = null;

            bindingDatas = null;

            // TryGetEventData links protocols to their events and returns the id sets that the
            // later stages need: non-parametric ids, parametric ids, and the map from event to
            // base concept.
            if (!TryGetEventData(protocolElements,
                out var noParametricLibIdsStr, out var parametricLibidsStr, out var parametricLibids, out var parametricMap, out var cacheElement, out bindingDatas, out message))
                return false;

            // With no events, empty dictionaries are returned and the call still counts as a
            // success; any bindings collected for level-1 nodes are dropped.
            if (cacheElement.Count == 0)
            {
                cacheElements = new Dictionary<string, CacheElement>();
                bindingDatas = new Dictionary<Key2S<string>, BindingData>();
                return true;
            }

            // The parametric step runs only when parametric ids exist; the list made here is what
            // the value results are matched against, by position.
            if (parametricLibids.Count > 0 && !TryFillParametricTableValues(parametricLibids.ToList(), parametricLibidsStr, parametricMap, cacheElement, out message))
                return false;

            // TryFillParametricTableValues only edits existing elements, so this check sees the
            // same count as the one above.
            if (cacheElement.Count == 0)
            {
                cacheElements = new Dictionary<string, CacheElement>();
                bindingDatas = new Dictionary<Key2S<string>, BindingData>();
                return true;
            }

            // The count is taken before the clarification step, so the next log line can show how
            // many elements that step added.
            var eventElementCount = cacheElement.Count;
            _logger.LogInformation("Количество событий: " + eventElementCount.ToString());

            // Clarifications are added into the same cacheElement and bindingDatas dictionaries.
            if (!TryGetClarificationsData(noParametricLibIdsStr, ref cacheElement, ref bindingDatas, out message))
                return false;

            _logger.LogInformation("Количество уточнений: " + (cacheElement.Count - eventElementCount).ToString());

            // The result is a new dictionary keyed by LongId.ToString(); because every element is
            // stored under LongIdStr, which is the same string, the keys match those of
            // cacheElement.
            cacheElements = new Dictionary<string, CacheElement>();
            foreach (var item in cacheElement)
            {
                cacheElements.Add(item.Value.LongId.ToString(), item.Value);
            }
            return true;
        }
        /// <summary>
        /// Метод получения событий для протоколов
        /// </summary>
        /// <param name="protocolElements">Протоколы</param>
        /// <param name="noParametricLibIdsStr">События без параметров</param>
        /// <param name="parametricLibidsStr">Параметрические события</param>
        /// <param name="parametricLibids">Параметрические события</param>
        /// <param name="parametricMap">Соотношение события и базового концепта</param>
        /// <param name="cacheElements">Кешированные элементы</param>
        /// <param name="bindingDatas">Связи между элементами</param>
        /// <param name="message">Сообщение об ошибке</param>
        /// <returns>Успешно ли?</returns>
        private bool TryGetEventData(Dictionary<string, ProtocolElement> protocolElements,
            out HashSet<string> noParametricLibIdsStr,
            out HashSet<string> parametricLibidsStr,
            out HashSet<ulong> parametricLibids,
            out Dictionary<string, string> parametricMap,
            out Dictionary<string, CacheElement> cacheElements,
            out Dictionary<Key2S<string>, BindingData> bindingDatas,
            out string message)
        {
            cacheElements = null;
            noParametricLibIdsStr = null;
            parametricLibidsStr = null;
            parametricLibids = null;
            parametricMap = null;
            message = null;
            bindingDatas = null;
            // The request needs the distinct libs of all protocols plus their id strings; the libs
            // are kept in first-seen order without repeats.
            var protocolLibList = new List<ushort>();
            var protocolIdsList = new List<string>();

            // Получаем синонимичные события
            foreach (var protocol in protocolElements)
            {
                var lib = protocol.Value.LongId.GetLib();

                if (!protocolLibList.Contains(lib)) protocolLibList.Add(lib);

                protocolIdsList.Add(protocol.Key);
            }

            _logger.LogInformation("Получение событий");

            // Events for all protocols come from one request, with library list protocolLibList,
            // levels 1065 and 1407, and the level sets passed as given.
            if (!_requestManager.TryGetSemantic(protocolLibList,
                new List<ushort>() { 1065, 1407 },
                protocolIdsList,
                out var eventSynResult,
                out var eventDict,
                new HashSet<ushort>() { 1, 820, 822, 920, 1312 }, invisibleLevelB: new HashSet<ushort>() { 1 }))
            {
                message = "Error: Не удалось пролучить события!";
                // On failure bindingDatas is returned empty rather than null, while the other outs
                // stay null.
                bindingDatas = new Dictionary<Key2S<string>, BindingData>();
                return false;
            }

            cacheElements = new Dictionary<string, CacheElement>();
            noParametricLibIdsStr = new HashSet<string>();
            parametricLibids = new HashSet<ulong>();
            parametricLibidsStr = new HashSet<string>();
            bindingDatas = new Dictionary<Key2S<string>, BindingData>();

            // bindingParents maps a child id to every id seen as its parent, across both the event
            // and the child requests; it is also passed to the recursive fill as
            // noParametricParents, so the fill can walk up through ids that have no cache element.
            var bindingParents = new Dictionary<string, HashSet<string>>();
            // nestedParents collects level-1 ids; they are removed from noParametricLibIdsStr at
            // the end so that later steps do not query them.
            var nestedParents = new HashSet<string>();
            // cacheBindingDatas keeps the first binding seen for each pair, and bindingDatas is
            // the set that is returned.
            var cacheBindingDatas = new Dictionary<Key2S<string>, BindingData>();


            foreach (var eventList in eventSynResult)
            {
                if (eventList == null || eventList.Count == 0) continue;

                foreach (var plex in eventList)
                {
                    var idA = plex.IdA.ToString();
                    var idB = plex.IdB.ToString();

                    // The LevelB of the target decides the case: level 1 is a nested node, 820 a
                    // parametric event, and any other level a plain event.
                    switch (plex.LevelB)
                    {
                        // A level-1 target is treated as non-parametric and gets its parent and
                        // its binding stored at once, whether or not it later gets a CacheElement.
                        case 1:
                            noParametricLibIdsStr.Add(idB);

                            if (!bindingParents.TryGetValue(idB, out var parentsSet))
                                bindingParents.Add(idB, parentsSet = new HashSet<string>());

                            parentsSet.Add(idA);

                            nestedParents.Add(idB);

                            var bindingKey = new Key2S<string>(idA, idB);
                            var bindingValue = new BindingData()
                            {
                                Type = (BindingElementType)plex.Level,
                                Route = plex.Route
                            };

                            // cacheBindingDatas keeps the first binding seen for a pair and is the
                            // lookup source when nested children are attached.
                            if (!cacheBindingDatas.ContainsKey(bindingKey))
                                cacheBindingDatas.Add(bindingKey, bindingValue);

                            bindingDatas.Add(bindingKey, bindingValue);
                            break;
                        // Parametric events go only into the parametric sets; they get no entry in
                        // bindingParents, so the child walk cannot pass through them.
                        case 820: parametricLibids.Add(plex.IdB); parametricLibidsStr.Add(idB); break;
                        // A plain event records its parent so that its children, found in the
                        // child request below, can be attached to that parent.
                        default:
                            noParametricLibIdsStr.Add(idB);

                            if (!bindingParents.TryGetValue(idB, out var eventParentsSet)) bindingParents.Add(idB, eventParentsSet = new HashSet<string>());

                            eventParentsSet.Add(idA);
                            break;
                    }

                    // An event that is already cached only gains another protocol parent;
                    // otherwise it is created, but only if the response gave it a name.
                    if (noParametricLibIdsStr.Contains(idB) || parametricLibidsStr.Contains(idB))
                    {
                        if (cacheElements.TryGetValue(idB, out var element))
                        {
                            // idA is a protocol id here, because the request used protocol ids as
                            // sources.
                            protocolElements[idA].ChieldCacheElements.Add(idB);
                            element.ProtocolParents.Add(idA);
                        }
                        else
                        {
                            // Events without a name in eventDict are never cached, though they
                            // stay in the id sets and in bindingParents.
                            if (eventDict.TryGetValue(plex.IdB, out var name))
                            {
                                cacheElements.Add(idB, element = new CacheElement()
                                {
                                    Name = name,
                                    LongId = plex.IdB,
                                    LongIdStr = idB,
                                    Lib = plex.IdB.GetLib(),
                                    Level = plex.LevelB,
                                    ProtocolParents = new HashSet<string> { idA }
                                });

                                // The protocol records the new event as a child, mirroring the
                                // event's ProtocolParents.
                                protocolElements[idA].ChieldCacheElements.Add(idB);

                                var bindingKey = new Key2S<string>(idA, idB);
                                var bindingValue = new BindingData()
                                {
                                    Type = (BindingElementType)plex.Level,
                                    Route = plex.Route
                                };

                                if (!cacheBindingDatas.ContainsKey(bindingKey))
                                    cacheBindingDatas.Add(bindingKey, bindingValue);

                                // A named level-1 node already has this pair from the branch above.
                                bindingDatas.TryAdd(bindingKey, bindingValue);
                            }
                        }
                    }                   
                }
            }

            _logger.LogInformation("Success: События получены успешно");

            _logger.LogInformation("Получение деление концепта для параметрических событий");

            // Base concepts are requested for all parametric events with library 44 and level 820.
            if (!_requestManager.TryGetSemantic(new List<ushort>() { 44 },
                new List<ushort>() { 820 },
                parametricLibidsStr.ToList(),
                out var parentEventDivideResult,
                out var eventDivideDict))
            {
                message = "Error: Не удалось получить деление концептов для параметрических событий!";
                return false;
            }

            // parametricMap is created only after this request succeeds, so it stays null on
            // failure.
            parametricMap = new Dictionary<string, string>();
            foreach (var eventList in parentEventDivideResult)
            {
                if (eventList == null || eventList.Count == 0) continue;

                foreach (var plex in eventList)
                {
                    ulong? id = null;

                    // Whichever end of the link is at level 820 is taken as the base concept id;
                    // when both ends are, IdA is used.
                    if (plex.LevelA == 820) id = plex.IdA;
                    else if (plex.LevelB == 820) id = plex.IdB;

                    if (id.HasValue)
                    {
                        var strId = id.Value.ToString();
                        // Base concepts are added to the parametric sets so that their values and
                        // unit names are fetched as well; this lets an event with no units of its
                        // own borrow them through parametricMap.
                        parametricLibids.Add(id.Value);
                        parametricLibidsStr.Add(strId);
                        // The map is keyed by the event at the other end of the link, and its first
                        // base concept is kept. It is read later to borrow units from the base
                        // concept when an event has none of its own.
                        parametricMap.TryAdd((id.Value == plex.IdA ? plex.IdB : plex.IdA).ToString(), strId);
                    }
                }
            }
            _logger.LogInformation("Success: Деление концептов для параметрических событий получены успешно");

            _logger.LogInformation("Получение потомков событий для не параметрических событий");

            // Children of every non-parametric id are requested, down to depth 4, under libraries
            // 10, 25 and 44.
            if (!_requestManager.TryGetSemanticChields(new List<ushort>() { 10, 25, 44 },
                noParametricLibIdsStr.ToList(),
                out var eventResultChields,
                out var eventChieldDict,
                deep: 4))
            {
                message = "Error: Не удалось получить потомков для не параметрических событий!";
                return false;
            }

            foreach (var plexList in eventResultChields)
            {
                if (plexList == null || plexList.Count == 0) continue;

                foreach (var plex in plexList)
                {
                    var idA = plex.IdA.ToString();
                    var idB = plex.IdB.ToString();

                    // Every child joins the non-parametric set and records idA as a parent before
                    // any attaching, so later links in the same response can walk up through it.
                    noParametricLibIdsStr.Add(idB);

                    if (!bindingParents.TryGetValue(idB, out var bindingParentList)) bindingParents.Add(idB, bindingParentList = new HashSet<string>());

                    bindingParentList.Add(idA);

                    // A level-1 child is only marked as nested and is never cached.
                    if (plex.LevelB == 1)
                    {
                        nestedParents.Add(idB);
                    }
                    else
                    {
                        HashSet<string> parentsList = null;

                        // A child is attached only when idA already has recorded parents, and it
                        // is attached to each of those parents, not to idA. For example, with
                        // protocol P, event E and child C, bindingParents[E] = {P}, so the link
                        // E→C calls the fill with P, and C becomes a child of protocol P.
                        if (bindingParents.TryGetValue(idA, out parentsList))
                        {
                            if (cacheElements.TryGetValue(idB, out var element))
                            {
                                foreach (var parentIdStr in parentsList)
                                {
                                    var key = new Key2S<string>(parentIdStr, idB);

                                    // The binding comes from the first-seen pair map; it stays
                                    // null when the pair was never seen in the event request.
                                    BindingData? bindingData = null;

                                    if (cacheBindingDatas.TryGetValue(key, out var data)) bindingData = data;

                                    TryFillParentChieldsRecursive(element, parentIdStr, bindingData, protocolElements, cacheElements, bindingDatas, bindingParents, cacheBindingDatas);
                                }
                            }
                            else
                            {
                                // An uncached child is created only if the child response gave it
                                // a name; otherwise the link only updates the id sets and
                                // bindingParents.
                                if (eventChieldDict.TryGetValue(plex.IdB, out var name))
                                {
                                    // ProtocolParents starts empty so that the recursive fill can
                                    // add the protocols it reaches.
                                    cacheElements.Add(idB, element = new CacheElement()
                                    {
                                        Name = name,
                                        LongId = plex.IdB,
                                        LongIdStr = idB,
                                        Lib = plex.IdB.GetLib(),
                                        Level = plex.LevelB,
                                        ProtocolParents = new HashSet<string>()
                                    });

                                    foreach (var parentIdStr in parentsList)
                                    {
                                        var key = new Key2S<string>(parentIdStr, idB);

                                        BindingData? bindingData = null;

                                        if (cacheBindingDatas.TryGetValue(key, out var data)) bindingData = data;

                                        TryFillParentChieldsRecursive(element, parentIdStr, bindingData, protocolElements, cacheElements, bindingDatas, bindingParents, cacheBindingDatas);
                                    }
                                }
                            }

                        }
                    }
                }
            }

            // Level-1 ids are removed last, after every child link has used them, so the
            // clarification requests only ask about real events.
            foreach (var val in nestedParents)
                noParametricLibIdsStr.Remove(val);

            _logger.LogInformation("Success: Потомки событий для не параметрических событий получены успешно");
            return true;
        }
        /// <summary>
        /// Метод рекурсивного заполнения родителей, потомков и свизывающих данных
        /// </summary>
        /// <param name="currentElement">Текущий элемент</param>
        /// <param name="parent">Родитель</param>
        /// <param name="data">Данные связки</param>
        /// <param name="protocolElements">Элементы протоколов</param>
        /// <param name="cacheElements">Кешированные данные</param>
        /// <param name="bindingDatas">Связи между элементами</param>
        /// <param name="noParametricParents">Не параметрические родители</param>
        /// <param name="datas">Данные по связям</param>
        private void TryFillParentChieldsRecursive(CacheElement currentElement, string parent, BindingData? data, Dictionary<string, ProtocolElement> protocolElements, Dictionary<string, CacheElement> cacheElements, Dictionary<Key2S<string>, BindingData> bindingDatas, Dictionary<string, HashSet<string>> noParametricParents, Dictionary<Key2S<string>, BindingData> datas)
        {
            // The parent is handled as a protocol, as a cached element, or as an uncached id whose
            // own recorded parents are walked in its place.
            if (protocolElements.TryGetValue(parent, out var parentProtocol))
            {
                currentElement.ProtocolParents.Add(parent);
                parentProtocol.ChieldCacheElements.Add(currentElement.LongIdStr);

                // A binding is stored only when one was found, and an existing binding for the
                // same pair is kept.
                if (data.HasValue)
                {
                    var key = new Key2S<string>(parent, currentElement.LongIdStr);

                    if (!bindingDatas.ContainsKey(key))
                        bindingDatas.Add(key, data.Value);
                }
            }
            else if (cacheElements.TryGetValue(parent, out var parentElement))
            {
                // Parents is created on first use, because elements built in the event step start
                // without it.
                if (currentElement.Parents == null) currentElement.Parents = new HashSet<string>();

                currentElement.Parents.Add(parent);
                parentElement.ChieldCacheElements.Add(currentElement.LongIdStr);

                if (data.HasValue)
                {
                    var key = new Key2S<string>(parent, currentElement.LongIdStr);

                    if (!bindingDatas.ContainsKey(key))
                        bindingDatas.Add(key, data.Value);
                }
            }
            else
            {
                // For an uncached id, each of its recorded parents is tried in turn, using the
                // binding of grandparent to parent if one is known and the incoming one if not.
                // For example, for a level-1 node N with parent P, the fill of C under N becomes
                // the fill of C under P, using the binding of P→N when one is known. An id with no
                // recorded parents ends the walk without changes.
                if (noParametricParents.TryGetValue(parent, out var list))
                {
                    foreach (var item in list)
                    {
                        var key = new Key2S<string>(item, parent);

                        BindingData? parentData = null;

                        if (datas.TryGetValue(key, out var valuesBindingData)) parentData = valuesBindingData;

                        TryFillParentChieldsRecursive(currentElement, item, parentData ?? data, protocolElements, cacheElements, bindingDatas, noParametricParents, datas);
                    }
                }
            }
        }
        /// <summary>
        /// Метод заполнения таблицы параметрических значений для событий
        /// </summary>
        /// <param name="parametricLibids">Параметрические события</param>
        /// <param name="parametricLibidsStr">Параметрические события</param>
        /// <param name="parametricMap">Соотношение события и базового концепта</param>
        /// <param name="cacheElements">Кешированные элементы</param>
        /// <param name="message">Сообщение об ошибке</param>
        /// <returns>Успешно ли?</returns>
        private bool TryFillParametricTableValues(List<ulong> parametricLibids, HashSet<string> parametricLibidsStr,  Dictionary<string,string> parametricMap, Dictionary<string, CacheElement> cacheElements, out string message)
        {
            message = null;

            _logger.LogInformation("Получение параметрических данных для событий");

            // Values come back as a list that is read by position, so entry i must belong to
            // parametricLibids[i].
            if (!_requestManager.TryGetValue(parametricLibids, out var parametricValue))
            {
                message = "Error: Не удалось получить параметрические данные по событиям!";
                return false;
            }

            // units collects the distinct unit long ids, eventUnitNames maps an event to its unit
            // pairs, and dictParametric maps a unit to the events that use it.
            var units = new HashSet<ulong>();
            var eventUnitNames = new Dictionary<string, List<Key2S<string>>>();
            var dictParametric = new Dictionary<ulong, List<string>>();

            for (int i = 0; i < parametricValue.Count; i++)
            {
                var record = parametricValue[i];

                var eventId = parametricLibids[i].ToString();

                if (record == null || record.Count == 0)
                    continue;

                uint? unitId = null;

                // The unit comes from a "norm" or "scale" row whose Lib1 is 56; a later matching
                // row overrides an earlier one, so a norm row followed by a scale row leaves the
                // scale row's unit.
                foreach (var row in record)
                {
                    switch (row.Field)
                    {
                        case "norm":
                            if (row.Lib1 != null && row.Lib1 == 56) unitId = row.Id1; break;
                        case "scale":
                            if (row.Lib1 != null && row.Lib1 == 56) unitId = row.Id1; break;
                    }
                }

                if (unitId.HasValue)
                {
                    // The unit long id is built from library 56 and the row's Id1, so events that
                    // share a unit id share one entry in dictParametric.
                    var unitLongId = Converters.GetLongID(56, unitId.Value);
                    units.Add(unitLongId);

                    if (!dictParametric.TryGetValue(unitLongId, out var unitEvents))
                        dictParametric.Add(unitLongId, unitEvents = new List<string>());

                    unitEvents.Add(eventId);
                }
            }

            _logger.LogInformation("Success: Параметрические данные по событиям получены успешно");

            _logger.LogInformation("Получение наименований единиц измерений для параметрических данных событий");

            // The name request is skipped when no event had a unit, leaving eventUnitNames empty,
            // so every element then falls back to base concept units or to the defaults.
            if (units.Count > 0)
            {
                if (!_requestManager.TryGetNameDetails(units.ToList(), out var unitResult))
                {
                    message = "Error: Не удалось пролучить наименования удиниц измерений для параметрических данных событий!";
                    return false;
                }

                foreach (var item in unitResult)
                {
                    if (dictParametric.TryGetValue(item.Key, out var ids))
                    {
                        // The pair stores the GetID part of the unit long id, as a string,
                        // alongside the name.
                        var unitId = item.Key.GetID();

                        foreach (var names in item.Value)
                        {
                            // Only "short" fields become unit names; a unit with several short
                            // fields adds one pair for each of them to every event that uses it.
                            if (names.Field != "short") continue;

                            foreach (var id in ids)
                            {
                                if (!eventUnitNames.TryGetValue(id, out var list)) eventUnitNames.Add(id, list = new List<Key2S<string>>());

                                // eventUnitNames maps an event id to its pairs of unit id and short name.
                                // For example, unit 12 with short name "mg" under event "900" is
                                // stored as "900" → ("12", "mg").
                                list.Add(new Key2S<string>(unitId.ToString(), names.Text));
                            }
                        }
                    }
                }
            }

            // Every parametric id is visited, base concepts included; ids without a CacheElement,
            // such as base concepts that were never named in the event request, are skipped.
            foreach (var item in parametricLibidsStr)
            {
                if (cacheElements.TryGetValue(item, out var element))
                {
                    // When SatelliteData is missing it is created with an empty ValueUnits list;
                    // an existing SatelliteData whose ValueUnits is not a List is left untouched.
                    if (element.SatelliteData == null)
                        element.SatelliteData = new ContainerCreation(null, new List<ValueUnitCreation>(), null, null, null);

                    if (element.SatelliteData.ValueUnits is not List<ValueUnitCreation> valueUnits) continue;

                    // Each call appends one more ValueUnitCreation of type PersentAndAdding to the
                    // element.
                    var unitCreation = new ValueUnitCreation(LansaLin.Base.Enums.DataType.PersentAndAdding, new List<UnitCreation>());
                    valueUnits.Add(unitCreation);

                    // Units are chosen in this order: the event's own, then those of its base
                    // concept from parametricMap, then the defaults; in the middle case the out
                    // variable of the second TryGetValue fills names, and the empty block falls
                    // through to the loop below.
                    if (!eventUnitNames.TryGetValue(item, out var names))
                    {
                        if (parametricMap.TryGetValue(item, out var baseConceptId) && eventUnitNames.TryGetValue(baseConceptId, out names))
                        {

                        }
                        else
                        {
                            // Default units are added as the value, followed by the key's string,
                            // and the loop then moves on to the next element.
                            foreach (var defaultValue in LansaLin.Base.Consts.DEFAULT_UNITS)
                                unitCreation.Units.Add(new UnitCreation(defaultValue.Value, defaultValue.Key.ToString()));

                            continue;
                        }
                    }

                    // Key2 holds the short name and Key1 the unit id, so the pair ("12", "mg")
                    // becomes UnitCreation("mg", "12").
                    foreach (var name in names)
                        unitCreation.Units.Add(new UnitCreation(name.Key2, name.Key1));
                }
            }

            _logger.LogInformation("Success: Наименования единиц измерений для параметрических данных событий получены успешно");
            return true;
        }
        /// <summary>
        /// Метод получения данных по уточнениям характера и исследований для не параметрических событий
        /// </summary>
        /// <param name="noParametricLibIdsStr">События без параметров</param>
        /// <param name="cacheElements">Данные по событиям</param>
        /// <param name="bindingDatas">Данные по связям событий</param>
        /// <param name="message">Сообщение об ошибке</param>
        /// <returns>Успешно ли?</returns>
        private bool TryGetClarificationsData(
            HashSet<string> noParametricLibIdsStr,
            ref Dictionary<string, CacheElement> cacheElements,
            ref Dictionary<Key2S<string>, BindingData> bindingDatas,
            out string message)
        {
            _logger.LogInformation("Получение уточнений по характеру и исследованиям");

            message = null;

            // The first phase requests clarifications of the character and research kind, with
            // levels 1063 and 1582 under libraries 25 and 44, for the non-parametric events that
            // remain.
            if (!_requestManager.TryGetSemantic(
                new List<ushort>() { 25, 44 },
                new List<ushort>() { 1063, 1582 },
                noParametricLibIdsStr.ToList(),
                out var eventSynResult,
                out var eventDict,
                invisibleLevelB: new HashSet<ushort>() { 1 }))
            {
                message = "Error: Не удалось получить уточнения по характеру и исследованиям!";
                return false;
            }

            // allChields gathers every clarification id so that its children can be requested;
            // bindingParents may list the same parent more than once, and childBindingDatas keeps
            // the first binding seen for each child id, whichever parent it came from.
            var allChields = new HashSet<string>();
            var bindingParents = new Dictionary<string, List<string>>();
            var childBindingDatas = new Dictionary<string, BindingData>();

            foreach (var eventList in eventSynResult)
            {
                if (eventList == null || eventList.Count == 0) continue;

                foreach (var plex in eventList)
                {
                    var idA = plex.IdA.ToString();
                    var idB = plex.IdB.ToString();

                    // Level-1 clarifications are gathered as well, so that their children can be
                    // found and attached to the parents recorded for them.
                    allChields.Add(idB);

                    if (!bindingParents.TryGetValue(idB, out var bindingParentList)) bindingParents.Add(idB, bindingParentList = new List<string>());

                    bindingParentList.Add(idA);

                    var bindingValue = new BindingData()
                    {
                        Type = (BindingElementType)plex.Level,
                        Route = plex.Route
                    };

                    if (!childBindingDatas.ContainsKey(idB)) childBindingDatas.Add(idB, bindingValue);

                    // A level-1 clarification is never cached; only its parents and its binding
                    // are remembered.
                    if (plex.LevelB != 1)
                    {
                        // A clarification is attached only when its parent is a cached event and
                        // the response named the clarification; the lookup of the element is only
                        // a check, and the parent is then read again by key.
                        if (cacheElements.TryGetValue(idA, out var element) && eventDict.TryGetValue(plex.IdB, out var childName))
                        {
                            if (cacheElements.TryGetValue(idB, out var childElement))
                            {
                                if (childElement.Parents == null)
                                    childElement.Parents = new HashSet<string>();

                                childElement.Parents.Add(idA);
                                cacheElements[idA].ChieldCacheElements.Add(idB);

                                var key = new Key2S<string>(idA, idB);
                                if (!bindingDatas.ContainsKey(key))
                                    bindingDatas.Add(key, bindingValue);
                            }
                            else
                            {
                                // A new clarification gets an empty Parents set and the current
                                // parent, and the parent lists it among its ChieldCacheElements.
                                cacheElements.Add(idB, childElement = new CacheElement()
                                {
                                    Name = childName,
                                    LongIdStr = idB,
                                    LongId = plex.IdB,
                                    Lib = plex.IdB.GetLib(),
                                    Level = plex.LevelB,
                                    Parents = new HashSet<string>()
                                });

                                childElement.Parents.Add(idA);
                                cacheElements[idA].ChieldCacheElements.Add(idB);

                                var key = new Key2S<string>(idA, idB);
                                if (!bindingDatas.ContainsKey(key))
                                    bindingDatas.Add(key, bindingValue);
                            }
                        }
                    }
                }
            }

            _logger.LogInformation("Success: Уточнения по характеру и исследованиям получены успешно");

            _logger.LogInformation("Получение потомков уточнений по характеру и исследованиям");

            // Children of all clarification ids are requested one level down, under library 25.
            if (!_requestManager.TryGetSemanticChields(
                new List<ushort>() { 25 },
                allChields.ToList(),
                out var result,
                out var chieldNames,
                deep: 1))
            {
                message = "Error: Не удалось получить потомков уточнений по характеру и исследованиям!";
                return false;
            }

            for (int i = 0; i < result.Count; i++)
            {
                var eventList = result[i];

                if (eventList == null || eventList.Count == 0) continue;

                foreach (var plex in eventList)
                {
                    // Level-1 children are skipped in this pass.
                    if (plex.LevelB == 1) continue;

                    var idA = plex.IdA.ToString();

                    List<string> parents = null;

                    CacheElement element = null;

                    // If idA is cached, the second lookup is never run and parents stays null
                    // until it is set below; if idA is not cached, its recorded clarification
                    // parents are used; if neither applies, the link is skipped.
                    if (!cacheElements.TryGetValue(idA, out element) && !bindingParents.TryGetValue(idA, out parents)) continue;

                    // The binding of idA's first clarification link is reused for the child; when
                    // there is none, the child link's own Level and Route are used.
                    if(!childBindingDatas.TryGetValue(idA, out var bindingData))
                        bindingData = new BindingData()
                        {
                            Type = (BindingElementType)plex.Level,
                            Route = plex.Route
                        };

                    // A cached idA is the child's only parent, so for example a child of cached
                    // clarification 300 is linked just to 300.
                    if (element != null)
                        parents = new List<string>() { idA };

                    if (chieldNames.TryGetValue(plex.IdB, out var childName))
                    {
                        var idB = plex.IdB.ToString();

                        if (cacheElements.TryGetValue(idB, out var childElement))
                        {
                            // Parents from bindingParents that were not cached (unnamed events
                            // and level-1 nodes) are skipped.
                            foreach (var parent in parents.Where(cacheElements.ContainsKey))
                            {
                                if (childElement.Parents == null)
                                    childElement.Parents = new HashSet<string>();

                                childElement.Parents.Add(parent);
                                cacheElements[parent].ChieldCacheElements.Add(idB);

                                var key = new Key2S<string>(parent, idB);

                                if (!bindingDatas.ContainsKey(key))
                                    bindingDatas.Add(key, bindingData);
                            }
                        }
                        else
                        {
                            cacheElements.Add(idB, childElement = new CacheElement()
                            {
                                Name = childName,
                                LongIdStr = idB,
                                LongId = plex.IdB,
                                Lib = plex.IdB.GetLib(),
                                Level = plex.LevelB,
                                Parents = new HashSet<string>()
                            });

                            foreach (var parent in parents.Where(cacheElements.ContainsKey))
                            {
                                childElement.Parents.Add(parent);
                                cacheElements[parent].ChieldCacheElements.Add(idB);

                                var key = new Key2S<string>(parent, idB);

                                if (!bindingDatas.ContainsKey(key))
                                    bindingDatas.Add(key, bindingData);
                            }
                        }
                    }
                }
            }
            _logger.LogInformation("Success: Потомки уточнений по характеру и исследованиям получены успешно");

            _logger.LogInformation("Получение уточнений по локализациям");

            // The second phase requests localization clarifications, level 1062 under library 25,
            // for the same event ids.
            if (!_requestManager.TryGetSemantic(
                new List<ushort>() { 25 },
                new List<ushort>() { 1062 },
                noParametricLibIdsStr.ToList(),
                out var eventLocalSynResult,
                out var eventLocalDict,
                invisibleLevelB: new HashSet<ushort>() { 1 }))
            {
                message = "Error: Не удалось получить уточнения по локализациям!";
                return false;
            }

            // The working collections are reset, so the second phase sees only localization links
            // and none from the first phase.
            allChields = new HashSet<string>();
            bindingParents = new Dictionary<string, List<string>>();
            childBindingDatas = new Dictionary<string, BindingData>();

            foreach (var eventList in eventLocalSynResult)
            {
                if (eventList == null || eventList.Count == 0) continue;

                foreach (var plex in eventList)
                {
                    var idB = plex.IdB.ToString();
                    var idA = plex.IdA.ToString();

                    allChields.Add(idB);

                    if (!bindingParents.TryGetValue(idB, out var bindingParentList)) bindingParents.Add(idB, bindingParentList = new List<string>());

                    bindingParentList.Add(idA);

                    var bindingValue = new BindingData()
                    {
                        Type = (BindingElementType)plex.Level,
                        Route = plex.Route
                    };

                    if (!childBindingDatas.ContainsKey(idB)) childBindingDatas.Add(idB, bindingValue);

                    // Same rule as in the first phase: level-1 targets are not cached, and others
                    // are attached only under a cached, named parent.
                    if (plex.LevelB != 1)
                    {
                        if (cacheElements.TryGetValue(idA, out var element) && eventLocalDict.TryGetValue(plex.IdB, out var childName))
                        {
                            if (cacheElements.TryGetValue(idB, out var childElement))
                            {
                                if (childElement.Parents == null) childElement.Parents = new HashSet<string>();

                                childElement.Parents.Add(idA);
                                cacheElements[idA].ChieldCacheElements.Add(idB);

                                var key = new Key2S<string>(idA, idB);

                                if (!bindingDatas.ContainsKey(key))
                                    bindingDatas.Add(key, bindingValue);
                            }
                            else
                            {
                                cacheElements.Add(idB, childElement = new CacheElement()
                                {
                                    Name = childName,
                                    LongIdStr = idB,
                                    LongId = plex.IdB,
                                    Lib = plex.IdB.GetLib(),
                                    Level = plex.LevelB,
                                    Parents = new HashSet<string>()
                                });

                                childElement.Parents.Add(idA);
                                cacheElements[idA].ChieldCacheElements.Add(idB);

                                var key = new Key2S<string>(idA, idB);

                                if (!bindingDatas.ContainsKey(key))
                                    bindingDatas.Add(key, bindingValue);
                            }
                        }
                    }
                }
            }

            _logger.LogInformation("Success: Уточнения по локализациям получены успешно");

            _logger.LogInformation("Получение потомков уточнений по локализациям");

            // Children of the localization ids are requested one level down under libraries 1, 6,
            // 16 and 20, reusing the result and chieldNames variables.
            if (!_requestManager.TryGetSemanticChields(
                new List<ushort>() { 1, 6, 16, 20 },
                allChields.ToList(),
                out result,
                out chieldNames,
                deep: 1))
            {
                message = "Error: Не удалось получить потомков уточнений по локализациям!";
                return false;
            }

            for (int i = 0; i < result.Count; i++)
            {
                var eventList = result[i];

                if (eventList == null || eventList.Count == 0) continue;

                foreach (var plex in eventList)
                {
                    if (plex.LevelB == 1) continue;

                    var idA = plex.IdA.ToString();

                    // Unlike the first phase, a child is considered only when idA was itself a
                    // localization clarification and the child has a name; a child whose idA is
                    // merely a cached event is skipped.
                    if (bindingParents.TryGetValue(idA, out var parents) && chieldNames.TryGetValue(plex.IdB, out var childName))
                    {
                        // The binding falls back to the child link's own values when idA had no
                        // recorded clarification binding.
                        if (!childBindingDatas.TryGetValue(idA, out var bindingData))
                            bindingData = new BindingData()
                            {
                                Type = (BindingElementType)plex.Level,
                                Route = plex.Route
                            };

                        var idB = plex.IdB.ToString();

                        if (cacheElements.TryGetValue(idB, out var childElement))
                        {
                            if (childElement.Parents == null) childElement.Parents = new HashSet<string>();

                            // Only parents that are cached elements get the link, so level-1 and
                            // unnamed parents are passed over.
                            foreach (var parent in parents.Where(cacheElements.ContainsKey))
                            {
                                childElement.Parents.Add(parent);
                                cacheElements[parent].ChieldCacheElements.Add(idB);

                                var key = new Key2S<string>(parent, idB);

                                if (!bindingDatas.ContainsKey(key))
                                    bindingDatas.Add(key, bindingData);
                            }
                        }
                        else
                        {
                            // A new child is created with an empty Parents set before it is linked
                            // to its cached parents, so it is cached even when none of its parents
                            // are.
                            cacheElements.Add(idB, childElement = new CacheElement()
                            {
                                Name = childName,
                                LongIdStr = idB,
                                LongId = plex.IdB,
                                Lib = plex.IdB.GetLib(),
                                Level = plex.LevelB,
                                Parents = new HashSet<string>()
                            });

                            foreach (var parent in parents.Where(cacheElements.ContainsKey))
                            {
                                childElement.Parents.Add(parent);
                                cacheElements[parent].ChieldCacheElements.Add(idB);

                                var key = new Key2S<string>(parent, idB);

                                if (!bindingDatas.ContainsKey(key))
                                    bindingDatas.Add(key, bindingData);
                            }
                        }
                    }
                }
            }

            _logger.LogInformation("Success: Потомки уточнений по локализациям успешно получены");
            return true;
        }
    }
}
