/*
 * Answers front-end queries about protocols and their elements from the in-memory cache held by
 * CacheManager.Container. When a search text is given, it also runs concept searches through
 * RequestManager. Each public method first checks that the container exists; if it does not,
 * TryGetGroupProtocols maps each protocol to itself and the other methods return an internal-error
 * alert. TryGetCreationPattern collects every descendant of a protocol. TryGetElements returns
 * only the direct children of the protocol or of a chosen element, optionally filtered by binding
 * type, capped at ten and narrowed by Find's searches.
 */
using LansaLin.Base.Enums;
using LansaLin.Base.Extensions;
using LansaLin.Base.Interfaces;
using LansaLin.Base.Models.Cache;
using LansaLin.Base.Models.Front.CreationPattern;
using LansaLin.Core.Cache.Models;
using LansaLin.Core.Common.Models;
using Microsoft.Extensions.Logging;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UMKBCoreAPI.Common;
using UMKBCoreAPI.Interfaces;
using UMKBCoreAPI.Models;
using UMKBCoreAPI.Models.Api.Requests.Shared;
using UMKBCoreAPI.Models.Api.Responses;
using UMKBCoreAPI.Models.Api.Responses.Shared;

namespace LansaLin.Core.Methods.Front
{
    /// <summary>
    /// Holds no state of its own beyond the injected services. The cache container may be null
    /// until the cache is built, so every method reads Container again instead of keeping it.
    /// </summary>
    public class Technical : ITechnical
    {
        private readonly ILogger<Transferrer> _logger;
        private readonly RequestManager _requestManager;
        private readonly Cache.CacheManager _cacheManager;
        /// <summary>
        /// Cap on entries returned by TryGetElements, both in the plain listing and in Find. The
        /// count reported by Find is not capped.
        /// </summary>
        private const int MAX_COUNT_RETURNED_ELEMENTS = 10;

        public Technical(
            ILogger<Transferrer> logger,
            RequestManager requestManager,
            Cache.CacheManager _cacheManager)
        {
            _logger = logger;
            _requestManager = requestManager;
            this._cacheManager = _cacheManager;
        }

        /// <summary>
        /// Maps each requested protocol id to its group protocol id. The result is false only when
        /// there is no cache.
        /// </summary>
        public bool TryGetGroupProtocols(HashSet<ulong> protocols, out Dictionary<ulong, ulong> groupProtocols)
        {
            groupProtocols = null;
            if (_cacheManager.Container == null)
            {
                // Without a cache each protocol is its own group, e.g. {5, 7} becomes {5→5, 7→7}.
                // Callers that index by protocol id still find an entry.
                groupProtocols = protocols.ToDictionary(k => k, v => v);
                return false;
            }

            // The container call's own result is ignored, and true is returned whenever the cache
            // exists. The dictionary content is whatever the container puts out.
            _cacheManager.Container.TryGetGroupProtocols(protocols, out groupProtocols);

            return true;
        }

        /// <summary>
        /// Builds one FindedProtocol per ProtocolElements entry, in the dictionary's enumeration
        /// order. If the cache has no protocols, the list is empty and the result is still true.
        /// </summary>
        public bool TryGetAllCreationProtocols(out List<Base.Models.Front.FindedProtocol> findedProtocols, out Alert alert)
        {
            findedProtocols = null;
            alert = null;

            if (_cacheManager.Container == null)
            {
                alert = Alert.GetInternalError("Кеш не сформирован!");
                return false;
            }

            findedProtocols = new List<Base.Models.Front.FindedProtocol>();

            foreach (KeyValuePair<string, ProtocolElement> kvp in _cacheManager.Container.ProtocolElements)
            {
                findedProtocols.Add(kvp.Value.ToFindedProtocol());
            }

            return true;
        }

        public bool TryGetCreationPattern(ulong protocolId, out Dictionary<string, CreationElement> creationElements, out ProtocolType? protocolType, out Alert alert)
        {
            creationElements = null;
            alert = null;
            protocolType = ProtocolType.Unknown;

            if (_cacheManager.Container == null)
            {
                alert = Alert.GetInternalError("Кеш не сформирован!");
                return false;
            }

            // The cache is known to exist here, so the group map comes from the container and the
            // returned flag can be discarded. The indexer below needs an entry for protocolId in
            // that map.
            _ = TryGetGroupProtocols(new HashSet<ulong> { protocolId }, out Dictionary<ulong, ulong> tempGroupProtocols);

            // The group id is compared as text against fixed values. Any group not listed leaves
            // protocolType as Unknown. This runs before the protocol's existence is checked, so on
            // the bad-request path protocolType may already hold a value.
            switch (tempGroupProtocols[protocolId].ToString())
            {
                case "2690081":
                case "2700081":
                case "2710081":
                    protocolType = ProtocolType.OnlyEMC;
                    break;
                case "10081":
                    protocolType = ProtocolType.Default;
                    break;
            }

            if (!_cacheManager.Container.ProtocolElements.TryGetValue(protocolId.ToString(), out ProtocolElement tempProtocolElement))
            {
                alert = Alert.GetBadRequest("Не существующий протокол!");
                return false;
            }

            creationElements = new Dictionary<string, CreationElement>();
            // Gathers all descendants reachable through ChieldCacheElements, not only direct
            // children. Every entry gets type Unknown.
            RecursiveAddElements(tempProtocolElement.ChieldCacheElements, creationElements);

            return true;
        }

        /// <summary>
        /// Walks the child graph one level per call. Each pass adds the current level's keys to
        /// creationElements and collects the unseen children of the keys it added as the next
        /// level. Because only keys not yet collected go forward, cycles and shared children are
        /// added once and the walk ends.
        /// </summary>
        private void RecursiveAddElements(HashSet<string> addedElements, Dictionary<string, CreationElement> creationElements)
        {
            // An empty level ends the recursion, which covers both leaf levels and levels whose
            // children were all collected already.
            if (addedElements.Count == 0)
            {
                return;
            }

            HashSet<string> newElements = new HashSet<string>();

            // список уже ранее добавленных
            // если текущ элемент не существует, то добавить
            // проверить связи
            foreach (string key in addedElements)
            {
                // Keys already collected, or absent from CacheElements, are skipped without a log.
                // An absent key contributes no children.
                if (!creationElements.ContainsKey(key) &&
                    _cacheManager.Container.CacheElements.TryGetValue(key, out CacheElement tempElement))
                {
                    creationElements.Add(key, tempElement.ToCreationElement(CreationElementType.Unknown));
                    foreach (string chield in tempElement.ChieldCacheElements)
                    {
                        // Children in the current level are left out because this same pass
                        // handles them. newElements being a set removes repeats among siblings.
                        if (!addedElements.Contains(chield) && !creationElements.ContainsKey(chield))
                        {
                            newElements.Add(chield);
                        }
                    }
                }
            }

            // Example: protocol children {A}, A has {B, C}, and B has {A}. Pass one adds A and
            // passes on {B, C}. Pass two adds B and C; A is already collected, so nothing new is
            // passed on. Pass three gets an empty set and returns.
            RecursiveAddElements(newElements, creationElements);
        }

        public bool TryGetElements(ulong protocolId,
            string lastElement,
            string searchText,
            CreationElementType? elementType,
            out Dictionary<string, CreationElement> creationElements,
            out int count,
            out ProtocolType? protocolType,
            out Alert alert)
        {
            alert = null;
            creationElements = null;
            count = 0;
            protocolType = ProtocolType.Unknown;

            if (_cacheManager.Container == null)
            {
                alert = Alert.GetInternalError("Кеш не сформирован!");
                return false;
            }

            // Group lookup and protocol type follow the same rule as in TryGetCreationPattern, so
            // this also needs the group map to hold protocolId.
            _ = TryGetGroupProtocols(new HashSet<ulong> { protocolId }, out Dictionary<ulong, ulong> tempGroupProtocols);

            switch (tempGroupProtocols[protocolId].ToString())
            {
                case "2690081":
                case "2700081":
                case "2710081":
                    protocolType = ProtocolType.OnlyEMC;
                    break;
                case "10081":
                    protocolType = ProtocolType.Default;
                    break;
            }

            if (!_cacheManager.Container.ProtocolElements.TryGetValue(protocolId.ToString(), out ProtocolElement tempProtocolElement))
            {
                alert = Alert.GetBadRequest("Не существующий протокол!");
                return false;
            }

            HashSet<string> chieldElements = null;
            ILibId lastElementLibId = null;

            Dictionary<string, CreationElementType> elementTypes = new Dictionary<string, CreationElementType>();
            // A nonblank lastElement makes that element the parent; otherwise the protocol itself
            // is the parent. An unknown lastElement is a bad request.
            if (!string.IsNullOrWhiteSpace(lastElement))
            {
                if (!_cacheManager.Container.CacheElements.TryGetValue(lastElement, out CacheElement tempLastCacheElement))
                {
                    alert = Alert.GetBadRequest("Не существующий элемент!");
                    return false;
                }

                // lastElementLibId stays null when lastElement is not a number. It is used only as
                // the classification filter in Find.
                if (ulong.TryParse(lastElement, out ulong tempLastElementId))
                {
                    _ = Converters.GetPairID(tempLastElementId, out ushort tempLastElementLib, out uint tempLastElementConceptId);

                    lastElementLibId = new UmkbId(tempLastElementLib, tempLastElementConceptId);
                }

                if (!elementType.HasValue)
                {
                    // Without a type filter, the cache element's own child set is used, not a
                    // copy, so it must not be changed further down; Find only reads it.
                    chieldElements = tempLastCacheElement.ChieldCacheElements;
                }
                else
                {
                    chieldElements = new HashSet<string>();

                    // With a filter, a child is kept only when a binding from parent to child
                    // exists and its type converts to the requested one; children without a
                    // binding are dropped. Each kept child's type is recorded in elementTypes for
                    // the result.
                    foreach (string chieldElement in tempLastCacheElement.ChieldCacheElements)
                    {
                        if (!_cacheManager.Container.CacheElements.TryGetValue(chieldElement, out CacheElement finedElement))
                        {
                           _logger.LogWarning("Не найден элемент [" + chieldElement + "] от родительского [" + lastElement + "] элемента!");

                            continue;
                        }

                        if (_cacheManager.Container.BindingDatas.TryGetValue(new Key2S<string>(tempLastCacheElement.LongIdStr, finedElement.LongIdStr), out BindingData finedBindData))
                        {
                            CreationElementType finedBindDataType = finedBindData.Type.ToType();

                            if (finedBindDataType == elementType.Value)
                            {
                                elementTypes.Add(finedElement.LongIdStr, finedBindDataType);
                                chieldElements.Add(chieldElement);
                            }
                        }
                    }
                }


            }
            else
            {
                if (!elementType.HasValue)
                {
                    // Same choice as for an element parent, using the protocol's children and its
                    // LongIdStr as the binding parent.
                    chieldElements = tempProtocolElement.ChieldCacheElements;
                }
                else
                {
                    chieldElements = new HashSet<string>();

                    foreach (string chieldElement in tempProtocolElement.ChieldCacheElements)
                    {
                        if (!_cacheManager.Container.CacheElements.TryGetValue(chieldElement, out CacheElement finedElement))
                        {
                            _logger.LogWarning("Не найден элемент [" + chieldElement + "] от родительского [" + tempProtocolElement.LongIdStr + "] элемента!");

                            continue;
                        }

                        if (_cacheManager.Container.BindingDatas.TryGetValue(new Key2S<string>(tempProtocolElement.LongIdStr, finedElement.LongIdStr), out BindingData finedBindData))
                        {
                            CreationElementType finedBindDataType = finedBindData.Type.ToType();

                            if (finedBindDataType == elementType.Value)
                            {
                                elementTypes.Add(finedElement.LongIdStr, finedBindDataType);
                                chieldElements.Add(chieldElement);
                            }
                        }
                    }
                }
            }

            // No children, or none of the wanted type, is a success with an empty dictionary and
            // count 0.
            if (chieldElements == null || chieldElements.Count == 0)
            {
                creationElements = new Dictionary<string, CreationElement>();
                return true;
            }

            int tempCounter = 0;

            if (string.IsNullOrWhiteSpace(searchText))
            {
                // count is the full number of candidate children, including any missing from the
                // cache, while at most ten entries are returned. For example, 25 children give
                // count 25 and ten entries, taken in the set's enumeration order.
                count = chieldElements.Count;
                creationElements = new Dictionary<string, CreationElement>();
                foreach (string chieldElement in chieldElements)
                {
                    if (!_cacheManager.Container.CacheElements.TryGetValue(chieldElement, out CacheElement chield))
                    {
                        // Если каким-то способом не получили элемент из кеша.
                        _logger.LogWarning("Не найден элемент [" + chieldElement + "] от родительского [" + lastElement + "] элемента!");

                        continue;
                    }

                    // Unfiltered listings leave elementTypes empty, so every entry gets Unknown.
                    if (!elementTypes.TryGetValue(chieldElement, out CreationElementType finedBindDataType))
                    {
                        finedBindDataType = CreationElementType.Unknown;
                    }

                    creationElements.Add(chieldElement, chield.ToCreationElement(finedBindDataType));

                    ++tempCounter;

                    // Children skipped for missing cache entries do not advance tempCounter, so
                    // later children can fill their place.
                    if (tempCounter == MAX_COUNT_RETURNED_ELEMENTS)
                    {
                        break;
                    }
                }

                return true;
            }

            // With search text, Find supplies the dictionary and the number of distinct matching
            // children. That number can exceed the ten entries it returns.
            if (!Find(searchText, chieldElements, tempProtocolElement, lastElementLibId, elementType, lastElement, out creationElements, out tempCounter, out alert))
            {
                return false;
            }

            count = tempCounter;

            return true;
        }

        /// <summary>
        /// Splits the children by their binding to the parent into one plain search plus one
        /// classification search per distinct binding. It runs the searches in parallel and keeps
        /// only hits that are among the children, typed by the binding that produced them.
        /// </summary>
        private bool Find(
            string searchText,
            HashSet<string> chieldElements,
            ProtocolElement protocolElement,
            ILibId lastElementLibId,
            CreationElementType? elementType,
            string lastElement,
            out Dictionary<string, CreationElement> creationElements,
            out int counter,
            out Alert alert)
        {
            alert = null;

            HashSet<ushort> libs = new HashSet<ushort>();
            HashSet<ushort> levels = new HashSet<ushort>();
            HashSet<string> newElements = new HashSet<string>();
            Dictionary<BindingData, (HashSet<string> keys, HashSet<ushort> libs)> bindingDataKeys =
                new Dictionary<BindingData, (HashSet<string>, HashSet<ushort>)>();

            // Bindings are looked up from this parent key: the chosen element or, without one, the
            // protocol.
            string tempKeyParent = string.IsNullOrWhiteSpace(lastElement) ? protocolElement.LongIdStr : lastElement;

            foreach (string chieldElement in chieldElements)
            {
                // Если каким-то способом не получили элемент из кеша.
                if (!_cacheManager.Container.CacheElements.TryGetValue(chieldElement, out CacheElement finedElement))
                {
                    if (string.IsNullOrEmpty(lastElement))
                        _logger.LogWarning("Не найден элемент [" + chieldElement + "] от родительского [" + protocolElement.LongIdStr + "] элемента!");
                    else
                        _logger.LogWarning("Не найден элемент [" + chieldElement + "] от родительского [" + lastElement + "] элемента!");

                    continue;
                }

                // Если связка существующая (Это искомые связки).
                if (!_cacheManager.Container.BindingDatas.TryGetValue(new Key2S<string>(tempKeyParent, chieldElement), out BindingData finedBindData))
                {
                    // Children with no binding to the parent share one plain search that pools
                    // their libs and levels. Children with a binding are grouped by equal
                    // BindingData, so each group gets one classification search.
                    libs.Add(finedElement.Lib);

                    levels.Add(finedElement.Level);

                    // Иначе - добавить в итоговый массив элементов, так как добавление не будет производиться ранее.
                    newElements.Add(chieldElement);
                    continue;
                }

                if (!bindingDataKeys.TryGetValue(finedBindData, out (HashSet<string> keys, HashSet<ushort> libs) tempData))
                {
                    // The assignment also puts the new tuple into tempData. Its sets are the same
                    // objects stored in the dictionary, so the adds below fill the group in place.
                    bindingDataKeys.Add(finedBindData, tempData = (new HashSet<string>(), new HashSet<ushort>()));
                }
                tempData.keys.Add(chieldElement);
                tempData.libs.Add(finedElement.Lib);
            }

            // Далее необходимо по нему выполнить классический поиск.
            List<Task<(List<List<SearchConcept>>, bool, Alert)>> listTasks = new List<Task<(List<List<SearchConcept>>, bool, Alert)>>();
            List<HashSet<string>> keys = new List<HashSet<string>>();
            // listTasks and bindingDatas are filled in step, so result i pairs with
            // bindingDatas[i]. A null entry marks the plain search.
            List<BindingData?> bindingDatas = new List<BindingData?>();

            // 1. Поиск по классической семантики без учета связок.
            if (newElements.Count > 0)
            {
                listTasks.Add(Task.Run(() => FindByFilterSearch(libs, levels, searchText, elementType)));
                keys.Add(newElements);
                bindingDatas.Add(null);
            }

            // 2. Поиск по связкам Элемент + Родитель с учетом СМС
            if (bindingDataKeys.Count > 0)
            {
                foreach (KeyValuePair<BindingData, (HashSet<string> keys, HashSet<ushort> libs)> settings in bindingDataKeys)
                {
                    if (settings.Value.keys.Count == 0)
                        continue;

                    // Each iteration's settings is a fresh variable, so each task captures its own
                    // group. The binding's Type is passed as the level and its Route as the route.
                    listTasks.Add(Task.Run(() => FindByClassification(
                        settings.Value.libs,
                        lastElementLibId,
                        (ushort)settings.Key.Type,
                        settings.Key.Route,
                        searchText,
                        elementType)));

                    keys.Add(settings.Value.keys);
                    bindingDatas.Add(settings.Key);
                }
            }

            (List<List<SearchConcept>> concepts, bool isSuccess, Alert alert)[] finded = Task.WhenAll(listTasks).Result;

            // Task.WhenAll keeps task order in its result array, and Result blocks until every
            // search ends. With no tasks, e.g. every child missing from the cache, the loop is
            // skipped and an empty result with counter 0 is returned.
            creationElements = new Dictionary<string, CreationElement>();
            HashSet<string> findedKeys = new HashSet<string>();
            counter = 0;

            for (int i = 0; i < finded.Length; i++)
            {
                (List<List<SearchConcept>> concepts, bool isSuccess, Alert findAlert) = finded[i];
                BindingData? tempBindData = bindingDatas[i];

                // The first failed search ends the call with false and that search's alert.
                // Entries already added stay in creationElements, but the caller gets false.
                if (!isSuccess)
                {
                    alert = findAlert;
                    return false;
                }

                if (concepts == null)
                    continue;

                // Exactly one search text is sent, so only the first result list is read. A
                // concept counts only if its long id is one of the requested children, and only
                // once: a child found by several searches keeps the first search's result;
                // everything else the search returns is dropped.
                foreach (SearchConcept headWord in concepts.First())
                {
                    // Hits are matched to children by rebuilding the long id from lib and id and
                    // comparing its text with the child keys.
                    string key = Converters.GetLongID(headWord.Lib, headWord.Id).ToString();
                    if (chieldElements.Contains(key) && findedKeys.Add(key))
                    {
                        if (!_cacheManager.Container.CacheElements.TryGetValue(key, out CacheElement finedElement))
                        {
                            _logger.LogWarning("Не найден элемент [" + key + "] от родительского [" + lastElement + "] элемента!");

                            continue;
                        }

                        // Beyond ten, matches are still counted but not added. For example, 14
                        // matching children give ten entries and counter 14.
                        if (counter < MAX_COUNT_RETURNED_ELEMENTS)
                        {
                            // Hits from the plain search get Unknown; hits from a binding group
                            // get that binding's converted type.
                            creationElements.Add(key, finedElement.ToCreationElement(tempBindData == null ? CreationElementType.Unknown : tempBindData.Value.Type.ToType()));
                        }

                        ++counter;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Searches the given libs for the text, restricted by a classification filter built from
        /// the parent element's id and the binding's level and route. It returns the concepts with
        /// success, or null with a bad-request alert.
        /// </summary>
        private (List<List<SearchConcept>> concepts, bool isSuccess, Alert alert) FindByClassification(
            HashSet<ushort> libs,
            ILibId lastElementLibId,
            ushort level,
            short route,
            string searchText,
            CreationElementType? elementType
            )
        {
            Alert alert = null;
            List<List<SearchConcept>> concepts = null;

            // lastElementLibId is null when no numeric parent element was chosen; the filter is
            // passed on with it as it is.
            FilterClassification filterClassification = new FilterClassification
            {
                UmkbId = lastElementLibId,
                Level = level,
                Route = route,
            };

            // concept_type is 2 when no type or Concept is requested, and 3 for any other
            // requested type.
            int concept_type = 2;
            if (elementType != null && elementType != CreationElementType.Concept)
                concept_type = 3;

            // Only one search text is sent, so concepts holds one result list per text. All other
            // arguments match FindByFilterSearch, which differs only in the filter it passes.
            if (!_requestManager.TrySearchConcepts(
                libs,
                new List<string> { searchText },
                out concepts,
                10000,
                concept_type,
                2,
                2,
                0,
                1,
                0.1f,
                "ru",
                true,
                30,
                filterSearch: null,
                filterClassification
            ))
            {
                // A failed request is reported as a bad request, and Find then fails as a whole.
                alert = Alert.GetBadRequest("Не удалось найти элементы!");
                return (null, false, alert);
            }

            return (concepts, true, alert);
        }

        /// <summary>
        /// Plain search over the pooled libs, restricted to the pooled levels of the children that
        /// have no binding to the parent.
        /// </summary>
        private (List<List<SearchConcept>> concepts, bool isSuccess, Alert alert) FindByFilterSearch(
            HashSet<ushort> libs,
            HashSet<ushort> levels,
            string searchText,
            CreationElementType? elementType
            )
        {
            Alert alert = null;
            List<List<SearchConcept>> concepts = null;

            FilterSearch filterSearch = new FilterSearch
            {
                SelectLevelConcept = levels,
            };

            // Same concept_type rule as in FindByClassification.
            int concept_type = 2;
            if (elementType != null && elementType != CreationElementType.Concept)
                concept_type = 3;

            // Only the level filter is set here; the classification filter is null.
            if (!_requestManager.TrySearchConcepts(
                libs,
                new List<string> { searchText },
                out concepts,
                10000,
                concept_type,
                2,
                2,
                0,
                1,
                0.1f,
                "ru",
                true,
                30,
                filterSearch,
                filterClassification: null
            ))
            {
                alert = Alert.GetBadRequest("Не удалось найти элементы!");
                return (null, false, alert);
            }

            return (concepts, true, alert);
        }
    }
}
