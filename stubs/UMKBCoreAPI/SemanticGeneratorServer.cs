// Stand-in for the UMKB semantic generator HTTP endpoint (not available): POST
// api/semanticGenerator/generateSemanticByText answered over HttpListener from the posted text and the knowledge base.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using UMKBCoreAPI.Common;
using UMKBCoreAPI.Models;
using UMKBCoreAPI.Models.Api.Responses;

namespace UMKBCoreAPI.Server
{
    /// <summary>
    /// Семантический генератор: по предложениям текста — события протокола (слой 0) и их уточнения (слой 1)
    /// </summary>
    public class SemanticGeneratorServer : IDisposable
    {
        private const string PATH = "api/semanticGenerator/generateSemanticByText";
        private const ushort PARAMETRIC_LEVEL = 820;
        private const ushort UNITS_LIB = 56;
        private static readonly ushort[] EventClasses = { 1065, 1407 };
        /// <summary>
        /// Уточнения характера и исследования (1063, 1582) и локализации (1062)
        /// </summary>
        private static readonly ushort[] ClarificationClasses = { 1063, 1582, 1062 };
        private static readonly Regex ValueRegex = new Regex(@"\G\s*(\d+(?:[.,]\d+)?)(?:\s*/\s*(\d+(?:[.,]\d+)?))?(?![.,/]?\d)");
        private static readonly JsonSerializerOptions Json = new JsonSerializerOptions(JsonSerializerDefaults.Web) { DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull };

        private readonly HttpListener _listener = new HttpListener();
        private readonly string _path;
        private readonly string _key;
        private readonly KnowledgeBase _kb;

        /// <summary>
        /// url — loopback prefix such as "http://127.0.0.1:5055/"; key — the key requests must carry
        /// </summary>
        public SemanticGeneratorServer(string url, string key, KnowledgeBase knowledgeBase)
        {
            url = url.EndsWith("/") ? url : url + "/";
            _listener.Prefixes.Add(url);
            _path = new Uri(url).AbsolutePath + PATH;
            _key = key;
            _kb = knowledgeBase;
        }

        public void Start()
        {
            _listener.Start();
            Task.Run(async () =>
            {
                while (true)
                {
                    HttpListenerContext context;
                    try
                    {
                        context = await _listener.GetContextAsync();
                    }
                    catch (Exception) when (!_listener.IsListening)
                    {
                        return;
                    }
                    Answer(context);
                }
            });
        }

        public void Dispose() => _listener.Close();

        private void Answer(HttpListenerContext context)
        {
            using var response = context.Response;
            if (context.Request.HttpMethod != "POST" || !string.Equals(context.Request.Url.AbsolutePath, _path, StringComparison.OrdinalIgnoreCase))
            {
                response.StatusCode = 404;
                return;
            }

            Request request = null;
            try
            {
                request = JsonSerializer.Deserialize<Request>(context.Request.InputStream, Json);
            }
            catch (JsonException)
            {
                // нечитаемое тело — 400 ниже
            }

            object body;
            if (request == null || request.Key != _key)
            {
                response.StatusCode = 400;
                body = new { alert = Alert.GetBadRequest(request == null ? "Нечитаемый запрос" : "Неверный ключ") };
            }
            else
            {
                lock (_kb)
                    body = new { alert = Alert.GetOk(), plexLists = Generate(request) };
            }

            response.ContentType = "application/json";
            JsonSerializer.Serialize(response.OutputStream, body, Json);
        }

        /// <summary>
        /// События — концепты ContextLib, связанные классом события с протоколом, названным в Contexts;
        /// уточнения — концепты ContextLib, связанные с событием классом уточнения. Берутся упомянутые в предложении.
        /// </summary>
        private List<List<object>> Generate(Request request)
        {
            var libs = request.ContextLib ?? new List<ushort>();
            var protocols = _kb.Concepts
                .Where(c => request.Contexts?.Any(x => string.Equals(x?.Trim(), c.Name.Trim(), StringComparison.OrdinalIgnoreCase)) == true)
                .Select(c => c.LongId)
                .ToHashSet();
            var events = _kb.Links
                .Where(l => EventClasses.Contains(l.Class) && protocols.Contains(l.A) && libs.Contains(l.B.GetLib()))
                .GroupBy(l => l.B)
                .Select(g => (Concept: _kb.Find(g.Key), g.First().Class))
                .Where(x => x.Concept != null)
                .ToList();
            var units = _kb.Concepts.Where(c => c.Lib == UNITS_LIB).ToList();

            var text = request.Text ?? string.Empty;
            var result = new List<List<object>>();
            uint count = 0;
            foreach (var (start, end) in UmkbApi.Sentences(text))
            {
                var sentence = text.Substring(start, end - start);
                var plexes = new List<object>();
                foreach (var (concept, linkClass, match) in events
                    .Select(e => (e.Concept, e.Class, Match: Mention(e.Concept, sentence)))
                    .Where(x => x.Match != null)
                    .OrderBy(x => x.Match.Index))
                {
                    var eventId = ++count;
                    var cell = concept.Level == PARAMETRIC_LEVEL ? ValueCell(sentence, match.Index + match.Length, units) : null;
                    plexes.Add(new
                    {
                        id = eventId,
                        level = linkClass,
                        layer = 0,
                        name = concept.Name,
                        pointB = new { lib = concept.Lib, id = concept.Id, level = concept.Level },
                        satelliteData = cell == null ? null : new { tableData = new[] { cell } }
                    });

                    foreach (var link in _kb.Links.Where(l => l.A == concept.LongId && ClarificationClasses.Contains(l.Class) && libs.Contains(l.B.GetLib())))
                    {
                        var clarification = _kb.Find(link.B);
                        if (clarification == null || Mention(clarification, sentence) == null)
                            continue;

                        plexes.Add(new
                        {
                            id = ++count,
                            level = link.Class,
                            layer = 1,
                            name = clarification.Name,
                            pointB = new { lib = clarification.Lib, id = clarification.Id, level = clarification.Level },
                            csvPointA = eventId
                        });
                    }
                }
                result.Add(plexes);
            }
            return result;
        }

        /// <summary>
        /// Первое упоминание концепта (любым его именем) в предложении или null
        /// </summary>
        private static Match Mention(Concept concept, string sentence)
            => concept.AllNames.Select(n => UmkbApi.NameRegex(n).Match(sentence)).Where(m => m.Success).OrderBy(m => m.Index).FirstOrDefault();

        /// <summary>
        /// Число (или отношение a/b) сразу после события и единица сразу после числа → ячейка таблицы
        /// </summary>
        private static object ValueCell(string sentence, int at, List<Concept> units)
        {
            var value = ValueRegex.Match(sentence, at);
            if (!value.Success)
                return null;

            var afterValue = value.Index + value.Length;
            var unit = units
                .Select(u => (Unit: u, Match: Mention(u, sentence.Substring(afterValue))))
                .FirstOrDefault(x => x.Match != null && string.IsNullOrWhiteSpace(sentence.Substring(afterValue, x.Match.Index))).Unit;

            return new
            {
                type = value.Groups[2].Success ? "Ratio" : "Value",
                value1 = Number(value.Groups[1].Value),
                value2 = value.Groups[2].Success ? Number(value.Groups[2].Value) : 0,
                concept = unit == null ? null : new UmkbId(unit.Lib, unit.Id)
            };
        }

        private static double Number(string text) => double.Parse(text.Replace(',', '.'), CultureInfo.InvariantCulture);

        private class Request
        {
            public string Key { get; set; }
            public string Text { get; set; }
            public List<string> Contexts { get; set; }
            public List<ushort> ContextLib { get; set; }
        }
    }
}
