// Stand-in for the UMKB knowledge-base server (not available): the client operations answered in
// memory over a loaded KnowledgeBase (names, semantic links, values, search, parsing, users, modeling).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UMKBCoreAPI.Common;
using UMKBCoreAPI.Interfaces;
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

namespace UMKBCoreAPI.Server
{
    /// <summary>
    /// Клиент базы знаний, отвечающий из памяти
    /// </summary>
    public class UmkbApi : IUmkbApiInterface, IUmkbApi, IAnjApi, IParsApi, IUserApi
    {
        private const ushort PARSER_LEVEL = 1916;

        private static readonly Regex SentenceEnd = new Regex(@"(?<=[.!?])\s+(?=\p{Lu})");
        private static readonly Regex NumberRegex = new Regex(@"(?<![\w,.])\d+(?:[.,]\d+)?(?:\s*[-/:]\s*\d+(?:[.,]\d+)?)?(?![\w])");
        private static readonly Regex DenyRegex = new Regex(@"(?<!\w)не(?!\w)", RegexOptions.IgnoreCase);

        private readonly KnowledgeBase _kb;

        public UmkbApi(KnowledgeBase knowledgeBase)
        {
            _kb = knowledgeBase;
        }

        public IUmkbApi Umkb => this;
        public IAnjApi Anj => this;
        public IParsApi Pars => this;
        public IUserApi User => this;

        private static T Fail<T>(string message) where T : ResponseBase, new()
            => new T { Alert = Alert.GetBadRequest(message) };

        public ResponseGetNameDetailsDB GetNameDetailsDB(RequestKeyLibIds request)
        {
            lock (_kb)
            {
                var result = new Dictionary<ulong, List<FieldsNames>>();
                foreach (var longId in request.LongIds.Distinct())
                {
                    var concept = _kb.Find(longId);
                    if (concept == null)
                        continue;

                    var names = new List<FieldsNames> { new FieldsNames { Field = "name", Text = concept.Name } };
                    names.AddRange(concept.Names.Select(x => new FieldsNames { Field = x.Key, Text = x.Value }));
                    result.Add(longId, names);
                }
                return new ResponseGetNameDetailsDB { Alert = Alert.GetOk(), Result = result };
            }
        }

        /// <summary>
        /// Обход связей классов Level от LibId на Deep связей: Route 0 по A→B, Route 2 по B→A
        /// (связь отдаётся развёрнутой: IdA = узел, IdB = родитель).
        /// </summary>
        public ResponseGetSemantic GetSemantic(RequestGetSemantic request)
        {
            var starts = new List<ulong>();
            foreach (var libId in request.LibId)
            {
                if (!ulong.TryParse(libId, out var start))
                    return Fail<ResponseGetSemantic>("Неверный id: " + libId);
                starts.Add(start);
            }

            bool reverse = request.Route == 2;
            var graph = new List<Plex>();
            var reported = new HashSet<ulong>();
            var names = new Dictionary<ulong, string>();

            lock (_kb)
            {
                void AddName(ulong longId)
                {
                    var concept = _kb.Find(longId);
                    if (concept != null && request.InvisibleLevelB?.Contains(concept.Level) != true)
                        names.TryAdd(longId, concept.Name);
                }

                foreach (var start in starts)
                {
                    if (request.Lib != null && !request.Lib.Contains(start.GetLib()))
                        continue;

                    AddName(start);
                    var visited = new HashSet<ulong> { start };
                    var front = new List<ulong> { start };

                    for (int depth = 0; depth < request.Deep && front.Count > 0; depth++)
                    {
                        var next = new List<ulong>();
                        foreach (var node in front)
                        {
                            foreach (var link in _kb.Links)
                            {
                                if ((reverse ? link.B : link.A) != node || request.Level?.Contains(link.Class) != true)
                                    continue;

                                var reached = reverse ? link.A : link.B;
                                var reachedLevel = _kb.LevelOf(reached);
                                if (request.SelectLevelB?.Contains(reachedLevel) == false || request.IgnoreLongIDB?.Contains(reached) == true)
                                    continue;

                                if (reported.Add(link.Id))
                                {
                                    graph.Add(new Plex
                                    {
                                        Id = link.Id,
                                        IdA = node,
                                        IdB = reached,
                                        LevelA = _kb.LevelOf(node),
                                        LevelB = reachedLevel,
                                        Level = link.Class,
                                        Route = request.Route,
                                        Type = link.Type
                                    });
                                }

                                AddName(reached);
                                if (visited.Add(reached))
                                    next.Add(reached);
                            }
                        }
                        front = next;
                    }
                }
            }

            return new ResponseGetSemantic { Alert = Alert.GetOk(), Graph = graph, Names = names };
        }

        /// <summary>
        /// Записи библиотеки: её концепты (ParentId: родитель из той же библиотеки) и её связи
        /// </summary>
        public ResponseGetBelList GetBelList(RequestGetBelList request)
        {
            lock (_kb)
            {
                var result = _kb.Concepts.Where(x => x.Lib == request.Lib).Select(x => new FieldsBel
                {
                    Lib = x.Lib,
                    Id = x.Id,
                    ParentId = _kb.Links.Where(l => l.B == x.LongId && l.A.GetLib() == x.Lib).Select(l => (uint?)l.A.GetID()).FirstOrDefault()
                }).ToList();

                result.AddRange(_kb.Links.Where(x => x.Lib == request.Lib).Select(x => new FieldsBel
                {
                    Lib = x.Lib,
                    Id = (uint)x.Id,
                    IdA = (long)x.A,
                    IdB = (long)x.B
                }));

                return new ResponseGetBelList { Alert = Alert.GetOk(), Result = result };
            }
        }

        /// <summary>
        /// Концепты библиотеки, у которых varchar-поле из "field" имеет значение из "value"
        /// </summary>
        public ResponseGetVarcharWhere GetVarcharWhere(RequestGetVarcharWhere request)
        {
            var result = new Dictionary<ushort, List<FieldsVarchar>>();
            lock (_kb)
            {
                foreach (var item in request.Request)
                {
                    if (item.Value.Keys.Any(x => x != "field" && x != "value")
                        || !item.Value.TryGetValue("field", out var fields) || !item.Value.TryGetValue("value", out var values))
                        return Fail<ResponseGetVarcharWhere>("Ожидаются ключи \"field\" и \"value\"");

                    result.Add(item.Key, _kb.Concepts
                        .Where(x => x.Lib == item.Key && x.Varchar.Any(v => fields.Contains(v.Key) && values.Contains(v.Value)))
                        .Select(x => new FieldsVarchar { MasterId = x.Id })
                        .ToList());
                }
            }
            return new ResponseGetVarcharWhere { Alert = Alert.GetOk(), Result = result };
        }

        /// <summary>
        /// Action "add": строки Model "concept" создают концепты, строки "bel" — связи от IdA/LibA
        /// к концепту строки CsvIdB. Всё или ничего.
        /// </summary>
        public ResponseModeling Modeling(RequestModeling request)
        {
            if (request.Action != "add")
                return Fail<ResponseModeling>("Неизвестное действие: " + request.Action);

            lock (_kb)
            {
                var concepts = new List<Concept>();
                var links = new List<Link>();
                var csvIds = new Dictionary<string, ulong>();

                foreach (var row in request.Modeling)
                {
                    if (row.Model == "concept" && ushort.TryParse(row.Level, out var level))
                    {
                        var concept = new Concept
                        {
                            Lib = row.Lib,
                            Id = _kb.NextId(row.Lib) + (uint)concepts.Count(x => x.Lib == row.Lib),
                            Level = level,
                            Name = row.Text
                        };
                        concepts.Add(concept);
                        csvIds[row.CsvId] = concept.LongId;
                    }
                    else if (row.Model == "bel" && ushort.TryParse(row.Level, out var linkClass)
                        && ushort.TryParse(row.LibA, out var libA) && uint.TryParse(row.IdA, out var idA)
                        && row.CsvIdB != null && csvIds.TryGetValue(row.CsvIdB, out var b))
                    {
                        links.Add(new Link
                        {
                            Id = _kb.NextLinkId() + (ulong)links.Count,
                            A = Converters.GetLongID(libA, idA),
                            B = b,
                            Class = linkClass,
                            Lib = row.Lib
                        });
                    }
                    else
                        return Fail<ResponseModeling>("Неверная строка модели: " + row.CsvId);
                }

                concepts.ForEach(_kb.Add);
                _kb.Links.AddRange(links);

                return new ResponseModeling { Alert = Alert.GetOk(), Result = new ResultModeling { CsvIds = csvIds } };
            }
        }

        public ResponseGetValue GetValue(RequestKeyLibIds request)
        {
            lock (_kb)
            {
                var result = request.LongIds
                    .Select(x => (_kb.Find(x)?.Values ?? new List<FieldsValue>())
                        .Where(v => request.SelectField == null || request.SelectField.Contains(v.Field))
                        .ToList())
                    .ToList();
                return new ResponseGetValue { Alert = Alert.GetOk(), Result = result };
            }
        }

        /// <summary>
        /// Для каждого текста — концепты Libs, чьё имя равно тексту (Chance 1) или содержит его
        /// либо содержится в нём (Chance = отношение длин); лучшие первыми.
        /// </summary>
        public ResponseSearchConceptList SearchConceptList(RequestSearchConceptList request)
        {
            var result = new List<List<SearchConcept>>();
            lock (_kb)
            {
                foreach (var text in request.Texts)
                {
                    var query = (text ?? string.Empty).Trim().ToLowerInvariant();
                    var found = new List<SearchConcept>();

                    foreach (var concept in _kb.Concepts)
                    {
                        if (request.Libs?.Contains(concept.Lib) == false
                            || request.FilterSearch?.SelectLevelConcept?.Contains(concept.Level) == false
                            || (request.FilterClassification != null && !IsClassified(concept.LongId, request.FilterClassification)))
                            continue;

                        double chance = concept.AllNames.Select(x => Chance(query, x.Trim().ToLowerInvariant())).Max();
                        if (chance > 0 && chance >= request.Chance)
                        {
                            found.Add(new SearchConcept
                            {
                                Lib = concept.Lib,
                                Id = concept.Id,
                                Idlevel = concept.Level,
                                Level = concept.Level.ToString(),
                                Name = concept.Name,
                                Chance = chance
                            });
                        }
                    }

                    found = found.OrderByDescending(x => x.Chance).ToList();
                    if (request.LimitCount > 0)
                        found = found.Take(request.LimitCount).ToList();
                    result.Add(found);
                }
            }
            return new ResponseSearchConceptList { Alert = Alert.GetOk(), Result = result };
        }

        private static double Chance(string query, string name)
        {
            if (query.Length == 0 || name.Length == 0)
                return 0;
            if (query == name)
                return 1;
            if (name.Contains(query) || query.Contains(name))
                return (double)Math.Min(query.Length, name.Length) / Math.Max(query.Length, name.Length);
            return 0;
        }

        /// <summary>
        /// Связан ли концепт с UmkbId (любым A, если он не задан) связью класса Level; Route 2 — обратно
        /// </summary>
        private bool IsClassified(ulong longId, FilterClassification filter)
        {
            ulong? from = filter.UmkbId == null ? null : Converters.GetLongID(filter.UmkbId.Lib, filter.UmkbId.Id);
            return _kb.Links.Any(x => x.Class == filter.Level && (filter.Route == 2
                ? x.A == longId && (from == null || x.B == from)
                : x.B == longId && (from == null || x.A == from)));
        }

        /// <summary>
        /// Разбор текстов парсером Method: по сценарию на предложение, в нём слева направо имена
        /// концептов с Pattern, числа ("Number") и слово "не" ("Deny") со смещениями во всём тексте.
        /// </summary>
        public ResponseMeaningObjects MeaningObjects(RequestMeaningObjects request)
        {
            var result = new List<Dictionary<ushort, ParsingScenario>>();
            lock (_kb)
            {
                if (!_kb.Concepts.Any(x => x.Id == request.Method && x.Level == PARSER_LEVEL))
                    return Fail<ResponseMeaningObjects>("Неизвестный парсер: " + request.Method);

                var patterns = _kb.Concepts
                    .Where(x => !string.IsNullOrEmpty(x.Pattern))
                    .SelectMany(c => c.AllNames.Select(n => (Concept: c, Regex: NameRegex(n))))
                    .ToList();

                foreach (var text in request.Texts)
                {
                    var scenarios = new Dictionary<ushort, ParsingScenario>();
                    foreach (var (start, end) in Sentences(text))
                        scenarios.Add((ushort)scenarios.Count, new ParsingScenario { MeaningObject = FindObjects(text, start, end, patterns) });
                    result.Add(scenarios);
                }
            }
            return new ResponseMeaningObjects { Alert = Alert.GetOk(), Result = result };
        }

        /// <summary>
        /// Предложения текста (начало, конец): конец — точка, ! или ? перед заглавной буквой
        /// </summary>
        internal static IEnumerable<(int Start, int End)> Sentences(string text)
        {
            int start = 0;
            foreach (Match m in SentenceEnd.Matches(text))
            {
                yield return (start, m.Index);
                start = m.Index + m.Length;
            }
            yield return (start, text.Length);
        }

        /// <summary>
        /// Имя концепта целым словом, без учёта регистра
        /// </summary>
        internal static Regex NameRegex(string name) => new Regex(@"(?<!\w)" + Regex.Escape(name) + @"(?!\w)", RegexOptions.IgnoreCase);

        private static List<MeaningObject> FindObjects(string text, int start, int end, List<(Concept Concept, Regex Regex)> patterns)
        {
            var sentence = text.Substring(start, end - start);
            var found = new List<MeaningObject>();

            foreach (var (concept, regex) in patterns)
                foreach (Match m in regex.Matches(sentence))
                    found.Add(new MeaningObject { Pattern = concept.Pattern, IdConcept = concept.LongId, Name = concept.Name, Val = m.Value, OriginTextIndex = start + m.Index, OriginTextLength = m.Length });

            foreach (Match m in NumberRegex.Matches(sentence))
                found.Add(new MeaningObject { Pattern = "Number", Val = m.Value, OriginTextIndex = start + m.Index, OriginTextLength = m.Length });

            foreach (Match m in DenyRegex.Matches(sentence))
                found.Add(new MeaningObject { Pattern = "Deny", Name = m.Value, Val = m.Value, OriginTextIndex = start + m.Index, OriginTextLength = m.Length });

            // Left to right; of overlapping matches the longer one is kept
            var result = new List<MeaningObject>();
            foreach (var mo in found.OrderBy(x => x.OriginTextIndex).ThenByDescending(x => x.OriginTextLength))
            {
                if (result.Count == 0 || mo.OriginTextIndex >= result[^1].OriginTextIndex + result[^1].OriginTextLength)
                    result.Add(mo);
            }
            return result;
        }

        public ResponseGetUserInfoByEmail GetUserInfoByEmail(RequestGetUserInfoByEmail request)
        {
            lock (_kb)
            {
                var user = _kb.Concepts.FirstOrDefault(x => x.Lib == 902 && x.Varchar.TryGetValue("email", out var email) && email == request.Email);
                if (user == null)
                    return new ResponseGetUserInfoByEmail { Alert = new Alert { Code = "204", Level = "warning", Message = "Пользователь не найден" } };

                return new ResponseGetUserInfoByEmail { Alert = Alert.GetOk(), UserId = user.Id };
            }
        }
    }
}
