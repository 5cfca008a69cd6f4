/*
 * Tests for the cache that is built from the in-memory knowledge base and for Technical's answers
 * read from it. A cache that has not been built yet makes Technical fail until CacheTests creates
 * its container, either directly or through CacheUpdater's timer. Built services from TestServices
 * are used to check protocol groups, creation patterns and element listing. A Technical wrapped
 * around a failing search shows how a knowledge-base error reaches the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using LansaLin.Base.Enums;
using LansaLin.Core.Cache;
using LansaLin.Core.Methods.Front;
using Microsoft.Extensions.Logging.Abstractions;
using UMKBCoreAPI.Interfaces;
using UMKBCoreAPI.Models.Api.Requests.Anj;
using UMKBCoreAPI.Models.Api.Responses;
using UMKBCoreAPI.Models.Api.Responses.Anj;
using UMKBCoreAPI.Server;
using Xunit;

namespace LansaLin.Core.Tests
{
    /// <summary>
    /// The cache built from the knowledge base stand-in, its updater, and Front.Technical over it.
    /// Run apart from the parallel tests, so that the updater's timer is not kept waiting for a pool thread.
    /// </summary>
    [CollectionDefinition(nameof(CacheTests), DisableParallelization = true)]
    [Collection(nameof(CacheTests))]
    public class CacheTests
    {
        /// <summary>
        /// Technical and the cache share one request manager. The cache comes back not yet built,
        /// so a test can check Technical both before and after the container is created.
        /// </summary>
        private static (CacheManager cache, Technical technical) NewUnbuilt()
        {
            var requestManager = TestServices.NewRequestManager();
            var cache = TestServices.NewCacheManager(requestManager, build: false);
            return (cache, new Technical(NullLogger<Methods.Front.Transferrer>.Instance, requestManager, cache));
        }

        /// <summary>
        /// The knowledge base whose concept search answers an error.
        /// </summary>
        private sealed class FailingSearchUmkb(UmkbApi umkb) : IUmkbApiInterface, IAnjApi
        {
            /// <summary>
            /// Everything except Anj goes to the wrapped UmkbApi, and Anj returns this object. As a
            /// result, only SearchConceptList differs from the normal knowledge base.
            /// </summary>
            public IUmkbApi Umkb => umkb;
            public IAnjApi Anj => this;
            public IParsApi Pars => umkb;
            public IUserApi User => umkb;
            /// <summary>
            /// The alert here is an internal error, but the test below expects Technical to report
            /// code 400 when a search meets it.
            /// </summary>
            public ResponseSearchConceptList SearchConceptList(RequestSearchConceptList request) => new() { Alert = Alert.GetInternalError("Поиск недоступен!") };
        }

        [Fact]
        public void TryCreateNewContainer_GivesTechnicalEveryProtocol_BeforeItTechnicalFails()
        {
            var (cache, technical) = NewUnbuilt();

            // Before TryCreateNewContainer, the 500 alert with its message is the only sign that
            // the cache is empty.
            Assert.False(technical.TryGetAllCreationProtocols(out _, out var alert));
            Assert.Equal(("500", "Кеш не сформирован!"), (alert.Code, alert.Message));

            Assert.True(cache.TryCreateNewContainer(out _));
            Assert.True(technical.TryGetAllCreationProtocols(out var protocols, out _));

            // The ids are compared as ordered strings, so "2690081", "2700081" and "2710081" sort
            // between "20081" and "30081".
            Assert.Equal(new[] { "10081", "20081", "2690081", "2700081", "2710081", "30081", "40081" }, protocols.Select(x => x.Id).OrderBy(x => x));
            Assert.Equal("Осмотр терапевта", protocols.Single(x => x.Id == "20081").Name);
        }

        [Fact]
        public void TryGetCreationPattern_GivesEventsUnitsClarificationsAndTheGroupType()
        {
            var technical = TestServices.NewServices().Technical;

            Assert.True(technical.TryGetGroupProtocols(new HashSet<ulong> { 30081, 40081 }, out var groups));
            // Each requested protocol is mapped to its group protocol: 30081 to 10081 and 40081 to
            // 2690081.
            Assert.Equal((10081ul, 2690081ul), (groups[30081], groups[40081]));

            Assert.True(technical.TryGetCreationPattern(20081, out var pattern, out var type, out _));
            Assert.Equal(ProtocolType.Default, type);
            Assert.Equal(18, pattern.Count);
            Assert.Equal(("температура тела", "°C"), (pattern["10044"].Name, pattern["10044"].SatelliteData.ValueUnits.Single().Units.Single().Name));
            // A division without units of its own takes those of its base concept.
            Assert.Equal("°C", pattern["30044"].SatelliteData.ValueUnits.Single().Units.Single().Name);
            Assert.Equal("мм рт. ст.", pattern["20044"].SatelliteData.ValueUnits.Single().Units.Single().Name);
            // Parents names the event a clarification hangs under. Both 40025 and the localization
            // 10006 sit under 10025, and 120010 sits under 30025.
            Assert.Equal(new[] { "10025" }, pattern["40025"].Parents);
            Assert.Equal(new[] { "10025" }, pattern["10006"].Parents);
            Assert.Equal(new[] { "30025" }, pattern["120010"].Parents);

            Assert.True(technical.TryGetCreationPattern(40081, out pattern, out type, out _));
            Assert.Equal((ProtocolType.OnlyEMC, "насморк"), (type, Assert.Single(pattern).Value.Name));

            // A protocol id missing from the cache gives a 400 alert rather than an empty pattern.
            Assert.False(technical.TryGetCreationPattern(990081, out _, out _, out var alert));
            Assert.Equal("400", alert.Code);
        }

        [Fact]
        public void TryGetElements_TopLevel_ChildrenOfAnEvent_TypeFilter_Search_TenAtMost()
        {
            var s = TestServices.NewServices();
            var technical = s.Technical;

            // With no parent, search text or type, only the top-level events of 20081 are
            // returned, and count equals the five keys.
            Assert.True(technical.TryGetElements(20081, null, null, null, out var elements, out int count, out var type, out _));
            Assert.Equal((ProtocolType.Default, 5), (type, count));
            Assert.Equal(new[] { "10025", "10044", "20044", "30025", "30044" }, elements.Keys.OrderBy(x => x));

            Assert.True(technical.TryGetElements(20081, "10025", null, null, out elements, out count, out _, out _));
            Assert.Equal(new[] { "сухой", "грудная клетка" }, elements.Values.Select(x => x.Name).OrderByDescending(x => x));

            // The type filter applies to count as well: of 10025's two children, only the
            // localization is left, so count is 1.
            Assert.True(technical.TryGetElements(20081, "10025", null, CreationElementType.Localization, out elements, out count, out _, out _));
            Assert.Equal(("10006", CreationElementType.Localization, 1), (elements.Single().Key, elements.Single().Value.Type, count));

            // An unbound child (головная боль) and the bound ones are searched apart; кашель is found by both.
            Assert.True(technical.TryGetElements(20081, null, "каш", null, out elements, out count, out _, out _));
            // кашель is found both unbound and bound, yet it is returned once and counted once.
            Assert.Equal(("кашель", 1), (Assert.Single(elements).Value.Name, count));

            Assert.True(technical.TryGetElements(20081, "30025", null, null, out elements, out count, out _, out _));
            // count reports all 11 matches while elements holds at most 10, so a caller can tell
            // that the list was cut.
            Assert.Equal((10, 11), (elements.Count, count));

            // This instance uses the already built cache, so only the search path meets the
            // failing knowledge base.
            var failing = new Technical(NullLogger<Methods.Front.Transferrer>.Instance,
                new Methods.RequestManager(NullLogger<Methods.RequestManager>.Instance, new FailingSearchUmkb(s.Umkb)), s.CacheManager);
            Assert.False(failing.TryGetElements(20081, null, "каш", null, out _, out _, out _, out var alert));
            Assert.Equal("400", alert.Code);
        }

        [Fact]
        public void CacheUpdater_AtATimeOfDay_BuildsTheCache()
        {
            var (cache, technical) = NewUnbuilt();

            // The updater is discarded at once; the test relies only on its timer, which is due
            // two seconds from now.
            _ = new CacheUpdater(NullLogger<CacheUpdater>.Instance, DateTime.Now.AddSeconds(2), cache);
            // At this point the due time has not yet come, so the cache must still be empty.
            Assert.False(technical.TryGetAllCreationProtocols(out _, out _));

            bool built = false;
            // Polls up to 100 times at 100 ms, which gives the timer about ten seconds to build
            // the cache.
            for (int i = 0; i < 100 && !(built = technical.TryGetAllCreationProtocols(out _, out _)); i++)
                Thread.Sleep(100);
            Assert.True(built);
        }
    }
}
