/*
 * Wraps calls to a remote knowledge-base API behind Try-style methods. The calls go through the
 * injected IUmkbApiInterface, or the UMKBApiCustom client for semantic generation. Each method
 * returns false and prints a console message when a response has no Alert or an unsuccessful one.
 * The keyed TrySearchConcepts, TryMeaningObjects and TryGetSemantic overloads flatten their keyed
 * or nested input into a list, delegate to a list-based overload, and write each answer back under
 * its original key. The list-based overloads skip texts or ids already answered in an earlier
 * batch, send the rest in batches of at most limit entries, and copy each answer to its input
 * position. The parent and child graph methods also extend each id's edge list transitively
 * through FillParents.
 */
using LansaLin.Base;
using LansaLin.Core.Common.Models;
using LansaLin.Core.Common.Models.CustomParentKeys;
using LansaLin.Core.Interfaces.Common;
using LansaLin.Core.Models.UMKBCoreApiShared.Enums.Semantic;
using LansaLin.Core.Models.UMKBCoreApiShared.Requests;
using LansaLin.Core.Models.UMKBCoreApiShared.SemanticGenerator;
using LansaLin.Core.Models.UMKBCoreApiShared.Responses;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using UMKBCoreAPI.Interfaces;
using UMKBCoreAPI.Models.Api.Requests;
using UMKBCoreAPI.Models.Api.Requests.Anj;
using UMKBCoreAPI.Models.Api.Requests.Pars;
using UMKBCoreAPI.Models.Api.Requests.Shared;
using UMKBCoreAPI.Models.Api.Requests.Umkb;
using UMKBCoreAPI.Models.Api.Requests.User;
using UMKBCoreAPI.Models.Api.Responses;
using UMKBCoreAPI.Models.Api.Responses.Anj;
using UMKBCoreAPI.Models.Api.Responses.Pars;
using UMKBCoreAPI.Models.Api.Responses.Shared;
using UMKBCoreAPI.Models.Api.Responses.Umkb;
using UMKBCoreAPI.Models.Api.Responses.User;
using UMKBCoreAPI.Models.DataBase;
using UMKBCoreAPI.Models.Enums;

namespace LansaLin.Core.Methods
{
    /// <summary>
    /// Keeps no state between calls except the clients given to its constructors. Every public
    /// method builds its own working lists and dictionaries, so separate calls share nothing else.
    /// </summary>
    public class RequestManager
    {
        private readonly ILogger<RequestManager> _logger;
        /// <summary>
        /// Source of every remote call except semantic generation; each call is made synchronously
        /// and its response is inspected right away.
        /// </summary>
        private readonly IUmkbApiInterface _umkbApiInterface;

        /// <summary>
        /// Read only by TryGenerateSemantic. The first constructor never assigns it, so an instance
        /// built that way leaves it null and needs one of the other two constructors before that
        /// method can run.
        /// </summary>
        private readonly LansaLin.Core.Common.UMKBApiCustom _umkbCustom;

        /// <summary>
        /// Leaves _umkbCustom null, which is enough for every method except TryGenerateSemantic.
        /// </summary>
        public RequestManager(ILogger<RequestManager> logger, IUmkbApiInterface umkbApiInterface)
        {
            _logger = logger;
            _umkbApiInterface = umkbApiInterface;
        }
        public RequestManager(ILogger<RequestManager> logger, IUmkbApiInterface umkbApiInterface, LansaLin.Core.Common.UMKBApiCustom UMKBApiCustom)
        {
            _logger = logger;
            _umkbApiInterface = umkbApiInterface;
            _umkbCustom = UMKBApiCustom;
        }

        /// <summary>
        /// Takes no logger, so _logger stays null on instances built this way.
        /// </summary>
        public RequestManager(IUmkbApiInterface umkbApiInterface, LansaLin.Core.Common.UMKBApiCustom UMKBApiCustom)
        {
            _umkbApiInterface = umkbApiInterface;
            _umkbCustom = UMKBApiCustom;
        }


        /// <summary>
        /// Вывод имен по их лонг АйДи
        /// </summary>
        /// <param name="ulongIds"></param>
        /// <param name="result"></param>
        /// <returns></returns>
        public bool TryGetNameDetails(List<ulong> ulongIds, out Dictionary<ulong, List<FieldsNames>> result)
        {
            // Stays null when the method returns false, so callers must test the return value
            // before reading the dictionary.
            result = null;
            // Sends all ids in one request with no batching, asking for JSON output and names in
            // the "ru" locale; the answer is keyed by ulong id.
            ResponseGetNameDetailsDB responseGetNameDetailsDB = _umkbApiInterface.Umkb.GetNameDetailsDB(new RequestKeyLibIds
            {
                LongIds = ulongIds,
                ResponseTypeID = ResponseTypeID.response_json,
                Locale = "ru"
            });

            // A response without an Alert counts as a failure before any other field of it is
            // read.
            if (responseGetNameDetailsDB.Alert is null)
            {
                Console.WriteLine("При попытке получения графов был возвращен пустой Alert!");
                return false;
            }

            // Failure needs both tests to hold: a code other than "200" together with a level
            // other than "success". A response with code "500" but level "success", or code "200"
            // with level "error", passes and its Result is returned; the same test is used by
            // every method below.
            if (responseGetNameDetailsDB.Alert.Code != "200" && responseGetNameDetailsDB.Alert.Level != "success")
            {
                Console.WriteLine("Не удачный запрос при попытке получения графов!");
                return false;
            }

            // Hands back the service's dictionary as it arrived; ids the service leaves out are
            // simply absent from it.
            result = responseGetNameDetailsDB.Result;

            return true;
        }

        /// <summary>
        /// Глубокая обработка
        /// </summary>
        /// <param name="libs"></param>
        /// <param name="texts"></param>
        /// <param name="result"></param>
        /// <returns></returns>
        public bool TrySearchConcepts(HashSet<ushort> libs, Dictionary<int, Dictionary<int, Dictionary<int, string>>> texts, out Dictionary<int, Dictionary<int,Dictionary<int, List<SearchConcept>>>> result)
        {
            // Flattens three-level input (level, parent, index) into one text list, so every text
            // goes through the single batched list overload, then writes each answer back to its
            // cell. Every cell is created with null first, so after a failure or a missing answer
            // the caller still sees the full key structure, holding null lists.
            result = new Dictionary<int, Dictionary<int, Dictionary<int, List<SearchConcept>>>>();
            List<string> levelTexts = new List<string>();
            Dictionary<int, (int, int, int)> resultIndx = new Dictionary<int, (int, int, int)>();

            foreach (var level in texts)
            {
                result.Add(level.Key, new Dictionary<int, Dictionary<int,List<SearchConcept>>>());
                foreach (var parent in level.Value)
                {
                    result[level.Key].Add(parent.Key, new Dictionary<int, List<SearchConcept>>());
                    foreach (var indx in parent.Value)
                    {
                        result[level.Key][parent.Key].Add(indx.Key, null);
                        levelTexts.Add(indx.Value);
                        // Maps the flat position just appended to its three keys, counting from 0
                        // in the order the nested dictionaries enumerate. Example: level 1 holding
                        // parent 3 with indexes 0 and 2 gives two flat texts and the entries
                        // 0→(1,3,0) and 1→(1,3,2).
                        resultIndx.Add(levelTexts.Count - 1, (level.Key, parent.Key, indx.Key));
                    }
                }
            }

            // On failure returns false with result still holding the prepared keys and null
            // values; answers from batches that finished before the failure are not copied in.
            if (!TrySearchConcepts(libs, levelTexts, out List<List<SearchConcept>> searchConcept))
                return false;

            // Walks only as many positions as the inner call returned, and any later position
            // keeps its null. Each lookup below levelTexts.Count succeeds, because every such
            // position was registered above.
            for (int i = 0; i < searchConcept.Count; i++)
            {
                if (resultIndx.TryGetValue(i, out var Indx))
                    result[Indx.Item1][Indx.Item2][Indx.Item3] = searchConcept[i];
            }

            return true;
        }

        /// <summary>
        /// Глубокая обработка 
        /// </summary>
        /// <param name="libs"></param>
        /// <param name="texts"></param>
        /// <param name="result"></param>
        /// <returns></returns>
        public bool TrySearchConcepts(HashSet<ushort> libs, Dictionary<Key3S<int>, string> texts, out Dictionary<Key3S<int>,List<SearchConcept>> result)
        {
            // Follows the same flatten, delegate and write-back steps as the three-level overload,
            // but each Key3S<int> key is kept whole, so writing back into result depends on that
            // type's equality and hashing.
            result = new Dictionary<Key3S<int>, List<SearchConcept>>();
            List<string> levelTexts = new List<string>();
            Dictionary<int, Key3S<int>> resultIndx = new Dictionary<int, Key3S<int>>();

            foreach (var item in texts)
            {
                result.Add(item.Key, null);
                levelTexts.Add(item.Value);
                resultIndx.Add(levelTexts.Count - 1, item.Key);
            }

            if (!TrySearchConcepts(libs, levelTexts, out List<List<SearchConcept>> searchConcept))
                return false;

            for (int i = 0; i < searchConcept.Count; i++)
            {
                if (resultIndx.TryGetValue(i, out var Indx))
                    result[Indx] = searchConcept[i];
            }

            return true;
        }

        /// <summary>
        /// Глубокая обработка
        /// </summary>
        /// <param name="libs"></param>
        /// <param name="texts"></param>
        /// <param name="result"></param>
        /// <returns></returns>
        public bool TrySearchConcepts(HashSet<ushort> libs, Dictionary<ParentKeyN<ParentKey1>, string> texts, out Dictionary<ParentKeyN<ParentKey1>, List<SearchConcept>> result)
        {
            // ParentKeyN<ParentKey1> keys go through the same steps; the key object stored in
            // resultIndx is the one added to result, so the write-back finds its entry.
            result = new Dictionary<ParentKeyN<ParentKey1>, List<SearchConcept>>();
            List<string> levelTexts = new List<string>();
            Dictionary<int, ParentKeyN<ParentKey1>> resultIndx = new Dictionary<int, ParentKeyN<ParentKey1>>();

            foreach (var item in texts)
            {
                result.Add(item.Key, null);
                levelTexts.Add(item.Value);
                resultIndx.Add(levelTexts.Count - 1, item.Key);
            }

            if (!TrySearchConcepts(libs, levelTexts, out List<List<SearchConcept>> searchConcept))
                return false;

            for (int i = 0; i < searchConcept.Count; i++)
            {
                if (resultIndx.TryGetValue(i, out var Indx))
                    result[Indx] = searchConcept[i];
            }

            return true;
        }

        /// <summary>
        /// Глубокая обработка
        /// </summary>
        /// <param name="libs"></param>
        /// <param name="texts"></param>
        /// <param name="result"></param>
        /// <returns></returns>
        public bool TrySearchConcepts(HashSet<ushort> libs, Dictionary<ParentKeyIKeyFixed, string> texts, out Dictionary<ParentKeyIKeyFixed, List<SearchConcept>> result)
        {
            // ParentKeyIKeyFixed keys follow the same pattern: a null placeholder per key, one
            // flat text per key in enumeration order, and answers copied back by flat position.
            result = new Dictionary<ParentKeyIKeyFixed, List<SearchConcept>>();
            List<string> levelTexts = new List<string>();
            Dictionary<int, ParentKeyIKeyFixed> resultIndx = new Dictionary<int, ParentKeyIKeyFixed>();

            foreach (var item in texts)
            {
                result.Add(item.Key, null);
                levelTexts.Add(item.Value);
                resultIndx.Add(levelTexts.Count - 1, item.Key);
            }

            if (!TrySearchConcepts(libs, levelTexts, out List<List<SearchConcept>> searchConcept))
                return false;

            for (int i = 0; i < searchConcept.Count; i++)
            {
                if (resultIndx.TryGetValue(i, out var Indx))
                    result[Indx] = searchConcept[i];
            }

            return true;
        }

        public bool TrySearchConcepts(HashSet<ushort> libs, Dictionary<int, Dictionary<int, string>> texts, out Dictionary<int, Dictionary<int,List<SearchConcept>>> result)
        {
            // Two-level variant: each outer key gets its own inner dictionary, and a flat position
            // maps to the (outer, inner) pair. Example: {5: {0: "a", 1: "b"}} gives texts
            // ["a","b"] with positions 0→(5,0) and 1→(5,1).
            result = new Dictionary<int, Dictionary<int, List<SearchConcept>>>();
            List<string> levelTexts = new List<string>();
            Dictionary<int, (int, int)> resultIndx = new Dictionary<int, (int, int)>();

            foreach (var level in texts)
            {
                result.Add(level.Key, new Dictionary<int, List<SearchConcept>>());
                foreach (var indx in level.Value)
                {
                    result[level.Key].Add(indx.Key, null);
                    levelTexts.Add(indx.Value);
                    resultIndx.Add(levelTexts.Count - 1, (level.Key,indx.Key));
                }
            }

            if (!TrySearchConcepts(libs, levelTexts, out List<List<SearchConcept>> searchConcept))
                return false;

            for (int i = 0; i < searchConcept.Count; i++)
            {
                if(resultIndx.TryGetValue(i, out var Indx))
                    result[Indx.Item1][Indx.Item2] = searchConcept[i];
            }

            return true;
        }

        /// <summary>
        /// Поиск концептов по тексту
        /// </summary>
        /// <param name="libs"></param>
        /// <param name="texts"></param>
        /// <param name="result"></param>
        /// <returns></returns>
        public bool TrySearchConcepts(HashSet<ushort> libs, Dictionary<Key2S<int>, string> texts, out Dictionary<Key2S<int>, List<SearchConcept>> result)
        {
            // Key2S<int> keys are handled like the other single-key overloads. An empty texts
            // dictionary sends no request and returns true with an empty result.
            result = new Dictionary<Key2S<int>, List<SearchConcept>>();
            List<string> levelTexts = new List<string>();
            Dictionary<int,Key2S<int>> resultIndx = new Dictionary<int, Key2S<int>>();
            foreach (var item in texts)
            {
                result.Add(item.Key,null);
                levelTexts.Add(item.Value);
                resultIndx.Add(levelTexts.Count - 1, item.Key);
            }
            if (!TrySearchConcepts(libs, levelTexts, out List<List<SearchConcept>> searchConcept))
                return false;

            for (int i = 0; i < searchConcept.Count; i++) 
            { 
                if(resultIndx.TryGetValue(i, out var Indx))
                    result[Indx] = searchConcept[i]; 
            }
               

            return true;
        }

        /// <summary>
        /// Глубокое заполниение
        /// </summary>
        /// <param name="libs"></param>
        /// <param name="texts"></param>
        /// <param name="result"></param>
        /// <returns></returns>
        public bool TrySearchConcepts(HashSet<ushort> libs, Dictionary<ParentKey1, string> texts, out Dictionary<ParentKey1, List<SearchConcept>> result)
        {
            // ParentKey1 keys use the same placeholder, flatten and write-back steps; keys whose
            // text has no returned answer keep null.
            result = new Dictionary<ParentKey1, List<SearchConcept>>();
            List<string> levelTexts = new List<string>();
            Dictionary<int, ParentKey1> resultIndx = new Dictionary<int, ParentKey1>();
            foreach (var item in texts)
            {
                result.Add(item.Key, null);
                levelTexts.Add(item.Value);
                resultIndx.Add(levelTexts.Count - 1, item.Key);
            }
            if (!TrySearchConcepts(libs, levelTexts, out List<List<SearchConcept>> searchConcept))
                return false;

            for (int i = 0; i < searchConcept.Count; i++)
            {
                if (resultIndx.TryGetValue(i, out var Indx))
                    result[Indx] = searchConcept[i];
            }


            return true;
        }

        /// <summary>
        /// Глубокое заполниение
        /// </summary>
        /// <param name="libs"></param>
        /// <param name="texts"></param>
        /// <param name="result"></param>
        /// <returns></returns>
        public bool TrySearchConcepts(HashSet<ushort> libs, Dictionary<IParentKeyIV, string> texts, out Dictionary<IParentKeyIV, List<SearchConcept>> result)
        {
            // Keys are typed as the IParentKeyIV interface, so finding an entry again depends on
            // the equality the implementing types provide.
            result = new Dictionary<IParentKeyIV, List<SearchConcept>>();
            List<string> levelTexts = new List<string>();
            Dictionary<int, IParentKeyIV> resultIndx = new Dictionary<int, IParentKeyIV>();
            foreach (var item in texts)
            {
                result.Add(item.Key, null);
                levelTexts.Add(item.Value);
                resultIndx.Add(levelTexts.Count - 1, item.Key);
            }
            if (!TrySearchConcepts(libs, levelTexts, out List<List<SearchConcept>> searchConcept))
                return false;

            for (int i = 0; i < searchConcept.Count; i++)
            {
                if (resultIndx.TryGetValue(i, out var Indx))
                    result[Indx] = searchConcept[i];
            }


            return true;
        }

        /// <summary>
        /// Поиск концепта по тексту
        /// </summary>
        /// <param name="libs"></param>
        /// <param name="texts"></param>
        /// <param name="result"></param>
        /// <returns></returns>
        public bool TrySearchConcepts(HashSet<ushort> libs, Dictionary<int, string> texts, out Dictionary<int, List<SearchConcept>> result)
        {
            // int keys map one to one to flat positions in enumeration order. The call uses every
            // default of the list overload: limit 10,000, chain, deep and greedy 1, no locale and
            // no filters.
            result = new Dictionary<int, List<SearchConcept>>();
            List<string> levelTexts = new List<string>();
            Dictionary<int, int> resultIndx = new Dictionary<int, int>();
            foreach (var item in texts)
            {
                result.Add(item.Key, null);
                levelTexts.Add(item.Value);
                resultIndx.Add(levelTexts.Count - 1, item.Key);
            }
            if (!TrySearchConcepts(libs, levelTexts, out List<List<SearchConcept>> searchConcept))
                return false;

            for (int i = 0; i < searchConcept.Count; i++)
            {
                if (resultIndx.TryGetValue(i, out var Indx))
                    result[Indx] = searchConcept[i];
            }


            return true;
        }


        /// <summary>
        ///  Поиск концептов по названиям
        /// </summary>
        /// <param name="libs"></param>
        /// <param name="texts"></param>
        /// <param name="result"></param>
        /// <param name="limit"></param>
        /// <param name="chain"></param>
        /// <param name="deep"></param>
        /// <param name="greedy"></param>
        /// <param name="secondary"></param>
        /// <param name="latterSearch"></param>
        /// <param name="chanse"></param>
        /// <param name="locale"></param>
        /// <param name="isTryCorrectCulture"></param>
        /// <returns></returns>
        public bool TrySearchConcepts(HashSet<ushort> libs, List<string> texts, out List<List<SearchConcept>> result, int limit = 10_000, int chain = 1, int deep = 1, int greedy = 1, int secondary = 0, int latterSearch = 0, float chanse = 0f, string locale = null, bool isTryCorrectCulture = false, int limitCount = 0, FilterSearch filterSearch = null, FilterClassification filterClassification = null)
        {
            // One null slot per input text. A slot receives the list returned for its text once
            // that text's batch succeeds, and stays null if the service returns fewer lists than
            // texts sent.
            result = new List<List<SearchConcept>>(texts.Select(x => (List<SearchConcept>)null));
            // usedText and addedSearchConcept grow together, one entry per text already sent, so
            // an index found in usedText is also the index of its answer in addedSearchConcept.
            // That holds only while the service returns exactly one list per text, in the order
            // sent. IndexOf scans linearly, so the work grows with the square of the number of
            // texts.
            List<string> usedText = new List<string>(texts.Count);

            List<List<SearchConcept>> addedSearchConcept = new List<List<SearchConcept>>();

            // The current batch: texts not yet sent, and the input positions they came from. The
            // two lists are kept in step, so answer j goes to position searchingTextIndex[j].
            List<string> searchingText = new List<string>();
            List<int> searchingTextIndex = new List<int>();

            for (int i = 0; i < texts.Count; i++)
            {
                int textIndx = -1;

                // Repeats are found only among texts of earlier, already sent batches; two equal
                // texts inside one batch are both queued and sent. Example: ["a","b","a"] with
                // limit 2 sends "a","b" first, then at i=2 finds "a" at usedText index 0 and gives
                // result[2] the same list object as result[0]. With limit 10,000 all three go in
                // one batch and "a" is sent twice.
                if ((textIndx = usedText.IndexOf(texts[i])) < 0)
                {
                    searchingText.Add(texts[i]);
                    textIndx = usedText.Count + (searchingText.Count - 1);
                    searchingTextIndex.Add(i);
                }
                else
                    result[i] = addedSearchConcept[textIndx];

                // A batch is sent when it reaches limit texts or at the last input, whichever
                // comes first. The last input always triggers a send, even if every text since the
                // previous send was a repeat; the request then carries an empty Texts list.
                // Example: 25,000 distinct texts with the default limit give batches of 10,000,
                // 10,000 and 5,000.
                if (searchingText.Count == limit || i == texts.Count - 1)
                {
                    // Every option goes to the service unchanged; latterSearch fills LetterSearch
                    // and chanse fills Chance.
                    RequestSearchConceptList searchRequest = new RequestSearchConceptList
                    {
                        Greedy = greedy,
                        Secondary = secondary,
                        Deep = deep,
                        LetterSearch = latterSearch,
                        Chain = chain,
                        Libs = libs,
                        Texts = searchingText,
                        FilterSearch = filterSearch,
                        Chance = chanse,
                        Locale = locale,
                        IsTryCorrectCulture = isTryCorrectCulture,
                        LimitCount = limitCount,
                        FilterClassification = filterClassification
                    };

                    var responseSearch = _umkbApiInterface.Anj.SearchConceptList(searchRequest);

                    // A failing batch ends the whole call at once. result keeps the answers
                    // already copied from earlier batches and null everywhere else.
                    if (responseSearch.Alert is null)
                    {
                        Console.WriteLine("При попытке получения концептов по названиям был возвращен пустой Alert!");
                        return false;
                    }

                    if (responseSearch.Alert.Code != "200" && responseSearch.Alert.Level != "success")
                    {
                        Console.WriteLine("Не удачный запрос по получению концептов по названиям!");
                        return false;
                    }
                    // Recorded only after a successful batch, so texts from a failed batch are
                    // never treated as answered.
                    usedText.AddRange(searchingText);
                    addedSearchConcept.AddRange(responseSearch.Result);

                    // Copies answers by position: the j-th returned list belongs to the j-th
                    // queued text.
                    for (int j = 0; j < responseSearch.Result.Count; j++)
                    {
                        result[searchingTextIndex[j]] = responseSearch.Result[j];
                    }

                    searchingText = new List<string>();

                    searchingTextIndex = new List<int>();
                }
            }

            return true;
        }

        /// <summary>
        /// Парсинг строки
        /// </summary>
        /// <param name="texts"></param>
        /// <param name="method"></param>
        /// <param name="result"></param>
        /// <returns></returns>
        public bool TryMeaningObjects(Dictionary<int, string> texts, uint method, out Dictionary<int, Dictionary<ushort, ParsingScenario>> result)
        {
            // Keyed wrapper for parsing. Each text gets a null slot, is flattened in enumeration
            // order and parsed with the given method number through the list overload, and its
            // per-ushort scenario map is copied back. limit and fragmentation take the list
            // overload's defaults.
            result = new Dictionary<int, Dictionary<ushort, ParsingScenario>>();
            List<string> levelTexts = new List<string>();
            Dictionary<int, int> resultIndx = new Dictionary<int, int>();
            foreach (var item in texts)
            {
                result.Add(item.Key, null);
                levelTexts.Add(item.Value);
                resultIndx.Add(levelTexts.Count - 1, item.Key);
            }
            if (!TryMeaningObjects(levelTexts, method,out List<Dictionary<ushort, ParsingScenario>> searchConcept))
                return false;

            for (int i = 0; i < searchConcept.Count; i++)
            {
                if (resultIndx.TryGetValue(i, out var Indx))
                    result[Indx] = searchConcept[i];
            }

            return true;
        }

        /// <summary>
        /// Парсинг строк
        /// </summary>
        /// <param name="texts"></param>
        /// <param name="method"></param>
        /// <param name="result"></param>
        /// <returns></returns>
        public bool TryMeaningObjects(List<string> texts,uint method, out List<Dictionary<ushort, ParsingScenario>> result, int limit = 10_000, int? fragmentation = default)
        {
            // Batching and reuse work as in the list TrySearchConcepts: one null slot per text,
            // reuse of the stored dictionary for repeats from earlier batches, and a send at limit
            // texts or at the last input.
            result = new List<Dictionary<ushort, ParsingScenario>>(texts.Select(x => (Dictionary<ushort, ParsingScenario>)null));
            List<string> usedText = new List<string>(texts.Count);

            List<Dictionary<ushort, ParsingScenario>> addedSearchConcept = new List<Dictionary<ushort, ParsingScenario>>();

            List<string> searchingText = new List<string>();
            List<int> searchingTextIndex = new List<int>();

            for (int i = 0; i < texts.Count; i++)
            {
                int textIndx = -1;

                if ((textIndx = usedText.IndexOf(texts[i])) < 0)
                {
                    searchingText.Add(texts[i]);
                    textIndx = usedText.Count + (searchingText.Count - 1);
                    searchingTextIndex.Add(i);
                }
                else
                    result[i] = addedSearchConcept[textIndx];

                // Each batch sends the method number, the queued texts and the optional
                // fragmentation value; a null fragmentation is sent as null.
                if (searchingText.Count == limit || i == texts.Count - 1)
                {
                    RequestMeaningObjects searchRequest = new RequestMeaningObjects
                    {
                        Method = method,
                        Texts = searchingText,
                        Fragmentation = fragmentation
                    };

                    var responseSearch = _umkbApiInterface.Pars.MeaningObjects(searchRequest);

                    if (responseSearch.Alert is null)
                    {
                        Console.WriteLine("При попытке парстить строки был возвращен пустой Alert!");
                        return false;
                    }

                    if (responseSearch.Alert.Code != "200" && responseSearch.Alert.Level != "success")
                    {
                        Console.WriteLine("Не удачный запрос при попытке парсить строки!");
                        return false;
                    }
                    // usedText and addedSearchConcept stay index-aligned only if each response
                    // holds one dictionary per text, in the order sent.
                    usedText.AddRange(searchingText);
                    addedSearchConcept.AddRange(responseSearch.Result);

                    for (int j = 0; j < responseSearch.Result.Count; j++)
                    {
                        result[searchingTextIndex[j]] = responseSearch.Result[j];
                    }

                    searchingText = new List<string>();
                    searchingTextIndex = new List<int>();
                }
            }

            return true;
        }

        /// <summary>
        /// Глубокая обработка
        /// </summary>
        /// <param name="libs"></param>
        /// <param name="levels"></param>
        /// <param name="libids"></param>
        /// <param name="result"></param>
        /// <param name="names"></param>
        /// <returns></returns>
        public bool TryGetSemantic(List<ushort> libs, List<ushort> levels, Dictionary<int,ulong> libids, out Dictionary<int, List<Plex>> result, out Dictionary<ulong, string> names)
        {
            // Converts each ulong id to its decimal text for the string overload, which matches
            // ids against the decimal text of each edge's IdA. Example: 42UL becomes "42".
            return TryGetSemantic(libs, levels, libids.ToDictionary(k => k.Key, v => v.Value.ToString()), out result, out names);
        }

        /// <summary>
        /// Глубокая обработка
        /// </summary>
        /// <param name="libs"></param>
        /// <param name="levels"></param>
        /// <param name="libids"></param>
        /// <param name="result"></param>
        /// <param name="names"></param>
        /// <returns></returns>
        public bool TryGetSemantic(List<ushort> libs, List<ushort> levels, Dictionary<int,string> libids, out Dictionary<int, List<Plex>> result, out Dictionary<ulong, string> names)
        {
            // Flattens the keyed ids into a list in enumeration order, with the same null
            // placeholders and position map as the search wrappers. The list overload is called
            // with its defaults: no level-filter sets, deep 1 and limit 10,000.
            result = new Dictionary<int, List<Plex>>();
            List<string> levelIds = new List<string>();
            Dictionary<int, int> resultIndx = new Dictionary<int, int>();

            foreach (var item in libids)
            {
                result.Add(item.Key, null);
                levelIds.Add(item.Value);
                resultIndx.Add(levelIds.Count - 1, item.Key);
            }

            // names is passed straight through, so on failure the caller still gets the names
            // gathered from batches that succeeded.
            if (!TryGetSemantic(libs, levels, levelIds, out List<List<Plex>> plexes, out names))
                return false;

            for (int i = 0; i < plexes.Count; i++)
            {
                if (resultIndx.TryGetValue(i, out var Indx))
                    result[Indx] = plexes[i];
            }


            return true;
        }

        /// <summary>
        /// Глубокая обработка
        /// </summary>
        /// <param name="libs"></param>
        /// <param name="levels"></param>
        /// <param name="libIds"></param>
        /// <param name="result"></param>
        /// <param name="names"></param>
        /// <param name="deep"></param>
        /// <param name="limit"></param>
        /// <returns></returns>
        public bool TryGetSemantic(List<ushort> libs, List<ushort> levels, List<string> libIds, out List<List<Plex>> result, out Dictionary<ulong, string> names, HashSet<ushort> selectLevelB = default, HashSet<ushort> invisibleLevelB = default, short deep = 1, int limit = 10_000)
        {
            // One null slot per id. names is created before the loop and collects names across all
            // batches.
            result = new List<List<Plex>>(libIds.Select(x => (List<Plex>)null));
            names = new Dictionary<ulong, string>();
            List<string> usedLibIds = new List<string>(libIds.Count);

            List<List<Plex>> addedLibIds = new List<List<Plex>>();

            List<string> searchingLibIds = new List<string>();
            List<int> searchingLibIdsIndex = new List<int>();
            
            for (int i = 0; i < libIds.Count; i++)
            {
                int textIndx = -1;

                // Works as the dedupe in TrySearchConcepts does: only ids from earlier batches are
                // reused, and the reused entry is the same list instance.
                if ((textIndx = usedLibIds.IndexOf(libIds[i])) < 0)
                {
                    searchingLibIds.Add(libIds[i]);
                    textIndx = usedLibIds.Count + (searchingLibIds.Count - 1);
                    searchingLibIdsIndex.Add(i);
                }
                else
                    result[i] = addedLibIds[textIndx];

                if (searchingLibIds.Count == limit || i == libIds.Count - 1)
                {
                    RequestGetSemantic requestGetSemantic = new RequestGetSemantic
                    {
                        Lib = libs,
                        Level = levels,
                        LibId = searchingLibIds
                    };
                    // Route is fixed at 0, while deep and the two level-filter sets come from the
                    // caller; default null sets are sent as null.
                    requestGetSemantic.Route = 0;
                    requestGetSemantic.Deep = deep;
                    requestGetSemantic.SelectLevelB = selectLevelB;
                    requestGetSemantic.InvisibleLevelB = invisibleLevelB;

                    var responseGraph = _umkbApiInterface.Umkb.GetSemantic(requestGetSemantic);

                    if (responseGraph.Alert is null)
                    {
                        Console.WriteLine("При попытке получения графов был возвращен пустой Alert!");
                        return false;
                    }

                    if (responseGraph.Alert.Code != "200" && responseGraph.Alert.Level != "success")
                    {
                        Console.WriteLine("Не удачный запрос при попытке получения графов!");
                        return false;
                    }

                    // One empty list per queued id, so an id the graph has no edge for ends with
                    // an empty list, not null.
                    var responseGraphs = new List<List<Plex>>(searchingLibIds.Select(x => new List<Plex>()));

                    // Files an edge under a queued id when the decimal text of its IdA equals that
                    // id exactly, keeping edges in the order the response lists them. Ids written
                    // with leading zeros or spaces never match and keep an empty list.
                    foreach (var plex in responseGraph.Graph) 
                    { 
                        int indxL = -1;

                        // Every copy of an id queued twice in one batch gets the edge.
                        while ((indxL = searchingLibIds.IndexOf(plex.IdA.ToString(), indxL + 1)) >= 0)
                        {
                            responseGraphs[indxL].Add(plex);
                        }
                    }

                    // Merges names across batches: the first value seen for an id is kept, unless
                    // it is null, empty or whitespace and a later non-blank value arrives.
                    // Example: batch 1 gives 7→"" and batch 2 gives 7→"root", so 7 ends as "root";
                    // a later 7→"other" is ignored.
                    foreach (var item in responseGraph.Names)
                    {
                        if (!names.TryGetValue(item.Key, out string value) )
                        { 
                            names.Add(item.Key, item.Value);
                            continue;
                        }

                        if (string.IsNullOrWhiteSpace(value) && !string.IsNullOrWhiteSpace(item.Value))
                            names[item.Key] = item.Value;
                    }
                    

                    // Registered only after the edges are filed, so a later repeat reuses the
                    // finished list.
                    usedLibIds.AddRange(searchingLibIds);
                    addedLibIds.AddRange(responseGraphs);

                    for (int j = 0; j < responseGraphs.Count; j++)
                    {
                        result[searchingLibIdsIndex[j]] = responseGraphs[j];
                    }

                    searchingLibIds = new List<string>();
                    searchingLibIdsIndex = new List<int>();
                }
            }

            return true;
        }

        /// <summary>
        /// Берклей
        /// </summary>
        /// <param name="libs"></param>
        /// <param name="libIds"></param>
        /// <param name="result"></param>
        /// <param name="limit"></param>
        /// <returns></returns>
        public bool TryGetSemanticParents(List<ushort> libs, List<string> libIds, out List<List<Plex>> result, int limit = 10_000)
        {
            // Collects no names; batching, dedupe and filing of edges by IdA otherwise match
            // TryGetSemantic.
            result = new List<List<Plex>>(libIds.Select(x => (List<Plex>)null));

            List<string> usedLibIds = new List<string>(libIds.Count);

            List<List<Plex>> addedLibIds = new List<List<Plex>>();

            List<string> searchingLibIds = new List<string>();
            List<int> searchingLibIdsIndex = new List<int>();

            for (int i = 0; i < libIds.Count; i++)
            {
                int textIndx = -1;

                if ((textIndx = usedLibIds.IndexOf(libIds[i])) < 0)
                {
                    searchingLibIds.Add(libIds[i]);
                    textIndx = usedLibIds.Count + (searchingLibIds.Count - 1);
                    searchingLibIdsIndex.Add(i);
                }
                else
                    result[i] = addedLibIds[textIndx];

                if (searchingLibIds.Count == limit || i == libIds.Count - 1)
                {
                    // Level, Route and Deep are fixed here (Consts.GET_PARENTS_CHIELDS_LEVELS,
                    // Route 2, Deep 8); only libs, the ids and limit come from the caller.
                    RequestGetSemantic requestGetSemantic = new RequestGetSemantic
                    {
                        Lib = libs,
                        Level = Consts.GET_PARENTS_CHIELDS_LEVELS,
                        LibId = searchingLibIds
                    };
                    requestGetSemantic.Route = 2;
                    requestGetSemantic.Deep = 8;

                    var responseGraph = _umkbApiInterface.Umkb.GetSemantic(requestGetSemantic);

                    if (responseGraph.Alert is null)
                    {
                        Console.WriteLine("При попытке получения графов был возвращен пустой Alert!");
                        return false;
                    }

                    if (responseGraph.Alert.Code != "200" && responseGraph.Alert.Level != "success")
                    {
                        Console.WriteLine("Не удачный запрос при попытке получения графов!");
                        return false;
                    }

                    // Indexes every kept edge in this batch's response by its IdA. Expansion can
                    // then follow an edge from any node the response reached, not only from the
                    // queried ids.
                    Dictionary<ulong, List<Plex>> parenPlexsToChields = new Dictionary<ulong, List<Plex>>(); 
                    var responseGraphs = new List<List<Plex>>(searchingLibIds.Select(x => new List<Plex>()));

                    foreach (var plex in responseGraph.Graph)
                    {
                        // Edges with Type 1 are dropped before indexing, so they neither appear in
                        // any id's list nor get followed during expansion.
                        if (plex.Type == 1)
                            continue;

                        if (!parenPlexsToChields.TryGetValue(plex.IdA, out var childPlexes))
                        {
                            parenPlexsToChields.Add(plex.IdA, childPlexes = new List<Plex>());
                        }
                        childPlexes.Add(plex);


                        int indxL = -1;

                        while ((indxL = searchingLibIds.IndexOf(plex.IdA.ToString(), indxL + 1)) >= 0)
                        {
                            responseGraphs[indxL].Add(plex);
                        }
                    }

                    // The lists are registered before expansion, but addedLibIds holds the same
                    // list objects, so edges FillParents appends below also appear for later
                    // repeats.
                    usedLibIds.AddRange(searchingLibIds);
                    addedLibIds.AddRange(responseGraphs);

                    // Expands each id's list transitively: starting from the IdB of each edge the
                    // id got directly, FillParents appends every edge reachable along IdA→IdB
                    // links. Example: query 5 with edges 5→7, 7→9 and 9→7 starts as [5→7]. 7 is
                    // marked, 7→9 is appended and 9 marked, and 9→7 is skipped because 7 is
                    // marked, giving [5→7, 7→9].
                    foreach (var kv in responseGraphs)
                    {
                        // Ids with no direct edge stay empty, since there is no node to start a
                        // walk from.
                        if (kv is null || kv.Count == 0)
                            continue;

                        // Captured before the loop so only the direct edges seed walks; edges that
                        // FillParents appends are already followed by its own recursion.
                        var stopCount = kv.Count;

                        // A fresh visited set per id, so different ids can each receive the same
                        // reachable edges.
                        HashSet<ulong> addedPlex = new HashSet<ulong>();

                        for (int indxK = 0; indxK < stopCount; indxK++)
                        {
                            var key = kv[indxK].IdB;
                            // Each direct target is marked before its walk starts, so an edge
                            // leading back to it is not appended again.
                            addedPlex.Add(key);
                            FillParents(key, parenPlexsToChields, kv, addedPlex); 
                        }
                    }

                    for (int j = 0; j < responseGraphs.Count; j++)
                    {
                        result[searchingLibIdsIndex[j]] = responseGraphs[j];
                    }

                    searchingLibIds = new List<string>();
                    searchingLibIdsIndex = new List<int>();
                }
            }

            return true;
        }

        /// <summary>
        /// Walks depth-first from lastChield. It appends each indexed edge whose IdA is that node
        /// and whose IdB is not yet in addedParents, marks that IdB, and recurses from it. The
        /// visited set stops cycles, and a node with no indexed edges ends its branch. Appends to
        /// allPlexs in place; the caller iterates that list only up to its stored count.
        /// </summary>
        private static void FillParents(ulong lastChield, Dictionary<ulong, List<Plex>> chieldParenst, List<Plex> allPlexs, HashSet<ulong> addedParents)
        {
            if (!chieldParenst.TryGetValue(lastChield, out var childPlexes))
            {
                return;
            }

            foreach (var childPlex in childPlexes)
            {
                // Checks and marks before recursing, so an IdB reachable along two paths gets only
                // the first edge found to it.
                if (!addedParents.Contains(childPlex.IdB))
                {
                    allPlexs.Add(childPlex);
                    addedParents.Add(childPlex.IdB);
                    FillParents(childPlex.IdB, chieldParenst, allPlexs, addedParents);
                }
            }
        }

        /// <summary>
        /// Потомки
        /// </summary>
        /// <param name="libs"></param>
        /// <param name="libIds"></param>
        /// <param name="result"></param>
        /// <param name="names"></param>
        /// <param name="selectLevelB"></param>
        /// <param name="IgnoreLongIDB"></param>
        /// <param name="invisibleLevelB"></param>
        /// <param name="deep"></param>
        /// <param name="limit"></param>
        /// <returns></returns>
        public bool TryGetSemanticChields(List<ushort> libs, List<string> libIds, out List<List<Plex>> result, out Dictionary<ulong, string> names, 
            HashSet<ushort> selectLevelB = default, HashSet<ulong> IgnoreLongIDB = default, HashSet<ushort> invisibleLevelB = default, short deep = 6, int limit = 10_000)
        {
            // Same expansion as TryGetSemanticParents but with Route 0.
            names = new Dictionary<ulong, string>();
            // Differs from the parent walk in the request it sends: Level stays fixed, but Deep
            // (default 6) and the three filter sets come from the caller, and names are gathered
            // as well.
            result = new List<List<Plex>>(libIds.Select(x => (List<Plex>)null));

            List<string> usedLibIds = new List<string>(libIds.Count);

            List<List<Plex>> addedLibIds = new List<List<Plex>>();

            List<string> searchingLibIds = new List<string>();
            List<int> searchingLibIdsIndex = new List<int>();

            for (int i = 0; i < libIds.Count; i++)
            {
                int textIndx = -1;

                if ((textIndx = usedLibIds.IndexOf(libIds[i])) < 0)
                {
                    searchingLibIds.Add(libIds[i]);
                    textIndx = usedLibIds.Count + (searchingLibIds.Count - 1);
                    searchingLibIdsIndex.Add(i);
                }
                else
                    result[i] = addedLibIds[textIndx];

                if (searchingLibIds.Count == limit || i == libIds.Count - 1)
                {
                    RequestGetSemantic requestGetSemantic = new RequestGetSemantic
                    {
                        Lib = libs,
                        Level = Consts.GET_PARENTS_CHIELDS_LEVELS,
                        LibId = searchingLibIds
                    };
                    requestGetSemantic.Route = 0;
                    requestGetSemantic.Deep = deep;

                    // The three optional sets default to null and are sent unchanged.
                    requestGetSemantic.InvisibleLevelB = invisibleLevelB;
                    requestGetSemantic.IgnoreLongIDB = IgnoreLongIDB;
                    requestGetSemantic.SelectLevelB = selectLevelB;

                    var responseGraph = _umkbApiInterface.Umkb.GetSemantic(requestGetSemantic);

                    if (responseGraph.Alert is null)
                    {
                        Console.WriteLine("При попытке получения графов был возвращен пустой Alert!");
                        return false;
                    }

                    if (responseGraph.Alert.Code != "200" && responseGraph.Alert.Level != "success")
                    {
                        Console.WriteLine("Не удачный запрос при попытке получения графов!");
                        return false;
                    }

                    Dictionary<ulong, List<Plex>> parenPlexsToChields = new Dictionary<ulong, List<Plex>>();
                    var responseGraphs = new List<List<Plex>>(searchingLibIds.Select(x => new List<Plex>()));

                    foreach (var plex in responseGraph.Graph)
                    {
                        if (plex.Type == 1)
                            continue;

                        if (!parenPlexsToChields.TryGetValue(plex.IdA, out var childPlexes))
                        {
                            parenPlexsToChields.Add(plex.IdA, childPlexes = new List<Plex>());
                        }
                        childPlexes.Add(plex);

                        int indxL = -1;

                        while ((indxL = searchingLibIds.IndexOf(plex.IdA.ToString(), indxL + 1)) >= 0)
                        {
                            responseGraphs[indxL].Add(plex);
                        }
                    }

                    // Uses the same merge as TryGetSemantic: the first non-blank name seen for an
                    // id wins.
                    foreach (var item in responseGraph.Names)
                    {
                        if (!names.TryGetValue(item.Key, out string value))
                        {
                            names.Add(item.Key, item.Value);
                            continue;
                        }

                        if (string.IsNullOrWhiteSpace(value) && !string.IsNullOrWhiteSpace(item.Value))
                            names[item.Key] = item.Value;
                    }

                    usedLibIds.AddRange(searchingLibIds);
                    addedLibIds.AddRange(responseGraphs);


                    // Expands each id's list transitively, seeded by its direct edges. The walk
                    // uses only this batch's edge index, so it never continues into edges from
                    // another batch's response.
                    foreach (var kv in responseGraphs)
                    {
                        if (kv is null || kv.Count == 0)
                            continue;


                        var stopCount = kv.Count;

                        HashSet<ulong> addedPlex = new HashSet<ulong>();

                        for (int indxK = 0; indxK < stopCount; indxK++)
                        {
                            var key = kv[indxK].IdB;
                            addedPlex.Add(key);
                            FillParents(key, parenPlexsToChields, kv, addedPlex);
                        }
                    }

                    for (int j = 0; j < responseGraphs.Count; j++)
                    {
                        result[searchingLibIdsIndex[j]] = responseGraphs[j];
                    }

                    searchingLibIds = new List<string>();
                    searchingLibIdsIndex = new List<int>();
                }
            }

            return true;
        }

        /// <summary>
        /// Берклей
        /// </summary>
        /// <param name="lib"></param>
        /// <param name="result"></param>
        /// <returns></returns>
        public bool TryGetBelList(ushort lib, out List<FieldsBel> result)
        {
            // Stays null on failure; the whole lib is requested in one call with no batching.
            result = null;
            var response = _umkbApiInterface.Umkb.GetBelList(new RequestGetBelList
            {
                Lib = lib
            });

            if (response.Alert is null)
            {
                Console.WriteLine("При попытке получения раздела был возвращен пустой Alert!");
                return false;
            }

            if (response.Alert.Code != "200" && response.Alert.Level != "success")
            {
                Console.WriteLine("Не удачный запрос при попытке получения раздела!");
                return false;
            }

            result = response.Result;
            return true;
        }

        /// <summary>
        /// Sends one text with its context strings and context libraries to the custom client,
        /// always with SearchConceptsType.Default, and returns its lists of virtual edges. Needs an
        /// instance built with a constructor that sets _umkbCustom.
        /// </summary>
        public bool TryGenerateSemantic(string text, List<string> contexts, List<ushort> contextLibs, ConceptLevel startPoint, out List<List<VirtualPlex>> result)
        {
            // Starts as an empty list, so a failed call hands back an empty list rather than null.
            result = new List<List<VirtualPlex>>();

            ResponseGenerateSemanticList responseGraph = _umkbCustom.GenerateSemanticByText(new RequestGenerateSemanticByText

            {
                Text = text,
                Contexts = contexts,
                ContextLib = contextLibs,
                StartPoint = startPoint,
                SearchConceptsType = SearchConceptsType.Default
            });
            
            if (responseGraph.Alert is null)
            {
                Console.WriteLine("При попытке получения графов был возвращен пустой Alert!");
                return false;
            }

            if (responseGraph.Alert.Code != "200" && responseGraph.Alert.Level != "success")
            {
                Console.WriteLine("Не удачный запрос при попытке получения графов!");
                return false;
            }

            result = responseGraph.PlexLists;

            return true;
        }

        /// <summary>
        /// Получение варшар по индексам и библиотекам 
        /// </summary>
        /// <param name="requestDatas"></param>
        /// <param name="result"></param>
        /// <returns></returns>
        public bool TryGetVarCharWhere(Dictionary<ushort, Dictionary<string, HashSet<string>>> requestDatas, out Dictionary<ushort, List<FieldsVarchar>> result)
        {
            // Starts as an empty dictionary and keeps it on failure; on success it is replaced by
            // the service's dictionary keyed by ushort. requestDatas is sent as given: per ushort
            // key, a map from string to a set of strings.
            result = new Dictionary<ushort, List<FieldsVarchar>>();

            var response = _umkbApiInterface.Umkb.GetVarcharWhere(
                new RequestGetVarcharWhere
                {
                    Request = requestDatas,
                });


            if (response.Alert is null)
            {
                Console.WriteLine("При попытке получения varchar был возвращен пустой Alert!");
                return false;
            }

            if (response.Alert.Code != "200" && response.Alert.Level != "success")
            {
                Console.WriteLine("Не удачный запрос при попытке получения varchars!");
                return false;
            }

            result = response.Result;

            return true;
        }

        /// <summary>
        ///  Добавление хардов 
        /// </summary>
        /// <param name="lib"></param>
        /// <param name="modeling"></param>
        /// <param name="result"></param>
        /// <returns></returns>
        public bool TryAddFieldUMKB(ushort lib, List<FieldsUMKB> modeling, out ResultModeling result)
        {
            // Stays null unless the call succeeds.
            result = null;

            // Sends the entries for one lib with fixed settings: action "add", mode 0, model
            // "bel", caching on and a fixed user number; only lib and the entries come from the
            // caller.
            var response = _umkbApiInterface.Umkb.Modeling(
                new RequestModeling
                {
                    Action = "add",
                    Mode = 0,
                    Model = "bel",
                    Cache = true,
                    User = 1001721,
                    Lib = lib,
                    Modeling = modeling,
                });


            if (response.Alert is null)
            {
                Console.WriteLine("При попытке получения varchar был возвращен пустой Alert!");
                return false;
            }

            if (response.Alert.Code != "200" && response.Alert.Level != "success")
            {
                Console.WriteLine("Не удачный запрос при попытке получения varchars!");
                return false;
            }

            result = response.Result;

            return true;
        }

        /// <summary>
        ///  Получение пользователя по почте
        /// </summary>
        /// <param name="email"></param>
        /// <param name="userId"></param>
        /// <param name="alert"></param>
        /// <returns></returns>
        public bool TryGetUserInfoByEmail(string email, out uint userId, out Alert alert)
        {
            // userId stays 0 and alert stays null until a usable answer arrives. alert is filled
            // only when the service's own Alert ends the call.
            userId = 0;
            alert = null;

            var response = _umkbApiInterface.User.GetUserInfoByEmail(
                new RequestGetUserInfoByEmail
                {
                    Email = email
                });

            // A missing Alert returns false with alert still null, which lets callers tell this
            // case apart from the 204 and failure cases.
            if (response.Alert is null)
            {
                Console.WriteLine("При попытке получения varchar был возвращен пустой Alert!");
                return false;
            }

            // Code "204" is tested before the general check and returns false with the alert but
            // without a console message. The general check alone would let it through whenever the
            // level is "success".
            if(response.Alert.Code == "204")
            {
                alert = response.Alert;
                return false;
            }

            if (response.Alert.Code != "200" && response.Alert.Level != "success")
            {
                Console.WriteLine("Не удачный запрос при попытке поиска пользователя!");
                alert = response.Alert;
                return false;
            }

            // Read from the response's UserId field, not from a Result field.
            userId = response.UserId;

            return true;
        }

        /// <summary>
        /// Получения значений нод
        /// </summary>
        /// <param name="libIds"></param>
        /// <param name="result"></param>
        /// <param name="fields"></param>
        /// <returns></returns>
        public bool TryGetValue(List<ulong> libIds, out List<List<FieldsValue>> result, HashSet<string> fields = default)
        {
            // Stays null on failure. A null fields set is sent as null, and the answer is returned
            // as the service's list of lists without reordering.
            result = null;

            // Reuses the RequestKeyLibIds type from TryGetNameDetails, here with SelectField set
            // and no locale or response type.
            var response = _umkbApiInterface.Umkb.GetValue(
                new RequestKeyLibIds
                {
                    LongIds = libIds,
                    SelectField = fields,
                });


            if (response.Alert is null)
            {
                Console.WriteLine("При попытке получения varchar был возвращен пустой Alert!");
                return false;
            }

            if (response.Alert.Code != "200" && response.Alert.Level != "success")
            {
                Console.WriteLine("Не удачный запрос при попытке получения varchars!");
                return false;
            }

            result = response.Result;

            return true;
        }
    }
}
