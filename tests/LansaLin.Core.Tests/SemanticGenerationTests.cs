/*
 * Starts the semantic generator server once for the test class, on a free loopback port.
 * RequestManager reaches it over HTTP with a key. The tests check three things: plexes generated
 * from text, how WebUtil reports failed multipart requests, and formalization that goes through
 * GenerateSemantic. xUnit shares the fixture across the class and disposes it after the last test,
 * so tests must not depend on each other's calls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading.Tasks;
using LansaLin.Base;
using LansaLin.Base.Enums;
using LansaLin.Base.Models.Api.Request.Shared;
using LansaLin.Core.Common;
using LansaLin.Core.Methods;
using LansaLin.Core.Methods.IdentificationLogics;
using LansaLin.Core.Models.UMKBCoreApiShared.Responses;
using LansaLin.Core.Models.UMKBCoreApiShared.SemanticGenerator;
using Microsoft.Extensions.Logging.Abstractions;
using UMKBCoreAPI.Common;
using UMKBCoreAPI.Server;
using Xunit;

namespace LansaLin.Core.Tests
{
    /// <summary>
    /// The semantic generator stand-in on a free loopback port, one for the test class.
    /// </summary>
    public sealed class SemanticGeneratorFixture : IDisposable
    {
        public const string Key = "test-key";
        public string Url { get; }
        private readonly SemanticGeneratorServer _server;

        public SemanticGeneratorFixture()
        {
            // Port 0 lets the system choose a free port. The listener is stopped right away so the
            // server can bind that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Url = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
            probe.Stop();
            // The server reads the same knowledge-base.json copied next to the test assembly, so
            // its answers match the seed used by the other tests.
            _server = new SemanticGeneratorServer(Url, Key, KnowledgeBase.Load(Path.Combine(AppContext.BaseDirectory, "knowledge-base.json")));
            _server.Start();
        }

        /// <summary>
        /// Each call builds a manager with the given GenerateSemanticByText key, so a wrong key can
        /// be tried without restarting the server.
        /// </summary>
        public RequestManager NewRequestManager(string key = Key)
            => new RequestManager(NullLogger<RequestManager>.Instance, TestServices.NewUmkb(),
                new UMKBApiCustom(Url, new WebUtil(new HttpClient()), new CustomKeys { GenerateSemanticByText = key }));

        public void Dispose() => _server.Dispose();
    }

    public class SemanticGenerationTests : IClassFixture<SemanticGeneratorFixture>
    {
        private readonly SemanticGeneratorFixture _fixture;

        public SemanticGenerationTests(SemanticGeneratorFixture fixture)
        {
            _fixture = fixture;
        }

        [Fact]
        public void TryGenerateSemantic_GivesPerSentenceEventAndClarificationPointingAtIt_WrongKeyFails()
        {
            var start = new ConceptLevel(119, 1, 3000);
            var contexts = new List<string> { "Осмотр терапевта" };

            Assert.True(_fixture.NewRequestManager().TryGenerateSemantic("Сухой кашель. Кашель в груди.", contexts, Consts.CONTEXT_LIBS, start, out var plexes));

            // Two sentences give two plexes. Zip pairs each with its expected clarification: сухой
            // gives 40025 in the first, and в груди gives 10006 in the second.
            Assert.Equal(2, plexes.Count);
            foreach (var (sentence, clarification) in plexes.Zip(new[] { 40025ul, 10006ul }))
            {
                Assert.Equal(2, sentence.Count);
                Assert.Equal((0, 10025ul, "кашель"), ((int)sentence[0].Layer, Converters.GetLongID(sentence[0].PointB.Lib, sentence[0].PointB.Id), sentence[0].Name));
                // Layer 0 holds the event кашель (10025). Layer 1 holds the clarification, and its
                // CSVPointA equals the event's Id, linking the two.
                Assert.Equal((1, clarification, (uint?)sentence[0].Id), ((int)sentence[1].Layer, Converters.GetLongID(sentence[1].PointB.Lib, sentence[1].PointB.Id), sentence[1].CSVPointA));
            }

            // The server refuses a wrong key, and the call reports false.
            Assert.False(_fixture.NewRequestManager("wrong").TryGenerateSemantic("Сухой кашель.", contexts, Consts.CONTEXT_LIBS, start, out _));
        }

        [Fact]
        public async Task WebUtilMultipart_BadRequestGivesAlert_OtherFailureNone_NoDataThrows()
        {
            var webUtil = new WebUtil(new HttpClient());

            // A form post to the generator endpoint gets a "400" alert with level "error". A file
            // post to an unknown path fails with no alert at all.
            var badRequest = await webUtil.GetResponse<ResponseGenerateSemanticList>(_fixture.Url + "api/semanticGenerator/generateSemanticByText", formDataDictionary: new Dictionary<string, string> { ["text"] = "Кашель." });
            var notFound = await webUtil.GetResponse<ResponseGenerateSemanticList>(_fixture.Url + "api/other", new Dictionary<string, (string, byte[])> { ["file"] = ("a.txt", new byte[] { 1 }) });

            Assert.Equal(("400", "error"), (badRequest.Alert.Code, badRequest.Alert.Level));
            Assert.Null(notFound.Alert);
            // Calling with neither form data nor files throws a plain Exception.
            await Assert.ThrowsAsync<Exception>(() => webUtil.GetResponse<ResponseGenerateSemanticList>(_fixture.Url));
        }

        [Fact]
        public void GenerateSemantic_FormalizesTextIntoEventsClarificationsAndValues()
        {
            var rm = _fixture.NewRequestManager();
            // FormalizeManager gets the generator-backed manager and a GenerateSemantic over it,
            // so parsing goes through the server.
            var formalizeManager = new FormalizeManager(NullLogger<FormalizeManager>.Instance, rm, new GenerateSemantic(NullLogger<GenerateSemantic>.Instance, rm));
            // A local factory hands each formalize call its own new list.
            List<Protocol> Protocols() => new List<Protocol> { new Protocol { Name = "Осмотр терапевта", Text = "Жалобы на сухой кашель в груди. Температура тела 38,5 °C." } };

            Assert.True(formalizeManager.TryFormalizeProtocols(Protocols(), RecordStatus.None, 1, DateTime.Now, null, null, null, out var protocols, out _));

            var events = protocols.Single().Events;
            // Event names come back in lower case, and clarifications take the concept's name, so
            // "в груди" appears as грудная клетка.
            Assert.Equal(new[] { ("кашель", 10025ul), ("температура тела", 10044ul) }, events.Select(x => (x.Name, x.LibId)));
            Assert.Equal(new[] { ("сухой", 40025ul), ("грудная клетка", 10006ul) }, events[0].Clarifications.Select(x => (x.Name, x.LibId)));

            Assert.True(formalizeManager.TryFormalizeElement(Protocols(), RecordStatus.None, 1, DateTime.Now, null, null, null, out var elements, out _, out _));

            var value = elements.Single(x => x.EndId == "10044").SatelliteData.Values.Single();
            // Value and unit match the parser-based result in ParsingTests: 38.5 in unit 1.
            Assert.Equal((38.5, 1L), (value.Value, value.UnitId));
        }
    }
}
