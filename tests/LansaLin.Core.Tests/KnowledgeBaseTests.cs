/*
 * Exercises RequestManager against the knowledge base loaded from the seed file. It covers name
 * lookups, concept search, meaning-object parsing, semantic links up and down the hierarchy,
 * library listings and field values. Most calls take lists of ids or texts and answer with a list
 * aligned by position, so a repeated input gets a repeated answer. The keyed overloads answer with
 * a dictionary keyed like their input.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace LansaLin.Core.Tests
{
    /// <summary>
    /// RequestManager calls over the knowledge base stand-in loaded from the shipped seed.
    /// </summary>
    public class KnowledgeBaseTests
    {
        /// <summary>
        /// A new manager per test instance. Long ids below are id then library, so 10056 is id 1 in
        /// library 56.
        /// </summary>
        private readonly Methods.RequestManager _rm = TestServices.NewRequestManager();

        [Fact]
        public void TryGetNameDetails_GivesNameAndOtherNames()
        {
            Assert.True(_rm.TryGetNameDetails(new List<ulong> { 10056 }, out var result));

            // Each id maps to rows of field and text, with the main name first and the other names
            // after it.
            Assert.Equal(new[] { ("name", "градус Цельсия"), ("short", "°C") }, result[10056].Select(x => (x.Field, x.Text)));
        }

        [Fact]
        public void TrySearchConcepts_BatchesAndAnswersARepeatOnce_KeyedOverloadMapsBack()
        {
            // The repeated "кашель" at positions 0 and 2 gets one shared answer object. The
            // trailing space in "Температура тела " still finds id 1 of library 44.
            Assert.True(_rm.TrySearchConcepts(new HashSet<ushort> { 25, 44 }, new List<string> { "кашель", "Температура тела ", "кашель" }, out var result, limit: 2));

            Assert.Equal(3, result.Count);
            // An exact match scores a Chance of exactly 1.0.
            Assert.Equal((25, 1u, 1.0), (result[0][0].Lib, result[0][0].Id, result[0][0].Chance));
            Assert.Equal((44, 1u), (result[1][0].Lib, result[1][0].Id));
            Assert.Same(result[0], result[2]);

            Assert.True(_rm.TrySearchConcepts(new HashSet<ushort> { 81 }, new Dictionary<int, string> { [5] = "осмотр терапевта" }, out Dictionary<int, List<UMKBCoreAPI.Models.Api.Responses.Shared.SearchConcept>> keyed));

            // The keyed overload answers under the caller's key 5. The exact name match, id 2,
            // comes first, and the looser "Повторный осмотр терапевта", id 3, follows with a
            // Chance below 1.
            Assert.Equal(new uint[] { 2, 3 }, keyed[5].Select(x => x.Id));
            Assert.True(keyed[5][1].Chance < 1);
        }

        [Fact]
        public void TryMeaningObjects_GivesAScenarioPerSentenceWithObjectsAtTheirOffsets()
        {
            const string text = "Жалобы на кашель в груди. Температура тела 38,5 °C.";

            // Parser 1 splits the text into sentences keyed 0 and 1, and each object found keeps
            // its character offset in the original text.
            Assert.True(_rm.TryMeaningObjects(new List<string> { text }, 1, out var result));

            var scenarios = result[0];
            Assert.Equal(new ushort[] { 0, 1 }, scenarios.Keys);
            Assert.Equal(new[] { ("SymptomBasis", 10025ul, "кашель", text.IndexOf("кашель")), ("LocalizationAnatomicalRegions", 10006ul, "груди", text.IndexOf("груди")) },
                scenarios[0].MeaningObject.Select(x => (x.Pattern, x.IdConcept, x.Val, x.OriginTextIndex)));
            // Offsets count from the start of the whole text. "Температура тела" begins at 26,
            // just after the first sentence and its space; 38,5 begins at 43 and °C at 48. The
            // number keeps its comma and carries concept 0.
            Assert.Equal(new[] { ("ParametricIndex", 10044ul, "Температура тела", 26), ("Number", 0ul, "38,5", 43), ("Unit", 10056ul, "°C", 48) },
                scenarios[1].MeaningObject.Select(x => (x.Pattern, x.IdConcept, x.Val, x.OriginTextIndex)));
        }

        [Fact]
        public void TryGetSemantic_GivesEachIdItsDirectLinks_NamesMerged()
        {
            // Each result list holds the links that start at the matching input id, in input
            // order. The names map covers the far ends of the links too, such as 30025 reached
            // from 20025.
            Assert.True(_rm.TryGetSemantic(new List<ushort> { 81, 25 }, new List<ushort> { 2, 1065, 1407 }, new List<string> { "20081", "20025" }, out var result, out var names, deep: 2));

            Assert.All(result[0], x => Assert.Equal(20081ul, x.IdA));
            Assert.Equal(new ulong[] { 30081, 10025, 20025, 10044, 20044, 30044 }, result[0].Select(x => x.IdB));
            Assert.Equal(30025ul, Assert.Single(result[1]).IdB);
            Assert.Equal("Осмотр терапевта", names[20081]);
            Assert.Equal("головная боль", names[30025]);

            // Two keys with one id in one batch both get its links.
            Assert.True(_rm.TryGetSemantic(new List<ushort> { 25 }, new List<ushort> { 2 }, new Dictionary<int, ulong> { [1] = 20025, [2] = 20025 }, out var keyed, out _));
            // The second key gets the same link as the first, even though the id repeats within
            // one batch.
            Assert.Equal(30025ul, Assert.Single(keyed[2]).IdB);
        }

        [Fact]
        public void TryGetSemanticParents_GivesTheChainUpToTheDefaultProtocol()
        {
            // Parents climb from 30081 through 20081 to 10081, whose own list is empty. The repeat
            // of 30081 gets an equal chain.
            Assert.True(_rm.TryGetSemanticParents(new List<ushort> { 81 }, new List<string> { "30081", "10081", "30081" }, out var result));

            Assert.Equal(new[] { (30081ul, 20081ul), (20081ul, 10081ul) }, result[0].Select(x => (x.IdA, x.IdB)));
            Assert.Empty(result[1]);
            Assert.Equal(result[0], result[2]);
        }

        [Fact]
        public void TryGetSemanticChields_SendsTheDepthAskedFor()
        {
            // Depth 1 gives only the direct child. The default depth also reaches 30081 below
            // 20081, as the second result shows.
            Assert.True(_rm.TryGetSemanticChields(new List<ushort> { 81 }, new List<string> { "10081" }, out var shallow, out _, deep: 1));
            Assert.True(_rm.TryGetSemanticChields(new List<ushort> { 81 }, new List<string> { "10081", "10081" }, out var deep, out var names));

            Assert.Equal(20081ul, Assert.Single(shallow[0]).IdB);
            Assert.Equal(new[] { (10081ul, 20081ul), (20081ul, 30081ul) }, deep[0].Select(x => (x.IdA, x.IdB)));
            Assert.Equal(deep[0], deep[1]);
            Assert.Equal("Повторный осмотр терапевта", names[30081]);
        }

        [Fact]
        public void TryGetBelList_GivesTheLibraryEntries()
        {
            // Library 25 lists ids 1 to 4, and entry 3 has entry 2 as its parent.
            Assert.True(_rm.TryGetBelList(25, out var result));

            Assert.Equal(new uint[] { 1, 2, 3, 4 }, result.Select(x => x.Id));
            Assert.Equal(2u, result.Single(x => x.Id == 3).ParentId);
        }

        [Fact]
        public void TryGetValue_GivesTheRowsOfEachIdInOrder_FilteredByField()
        {
            // The field filter keeps only "norm" rows. 10044 has one, pointing at library 56 id 1,
            // while 20044 keeps an empty list rather than losing its slot.
            Assert.True(_rm.TryGetValue(new List<ulong> { 10044, 20044 }, out var result, new HashSet<string> { "norm" }));

            Assert.Equal(("norm", (ushort?)56, (uint?)1), result[0].Select(x => (x.Field, x.Lib1, x.Id1)).Single());
            Assert.Empty(result[1]);
        }

        [Fact]
        public void TryMeaningObjects_UnknownParser_IsAFailure()
        {
            // An unknown parser id makes the call return false.
            Assert.False(_rm.TryMeaningObjects(new List<string> { "кашель" }, 999, out _));
        }
    }
}
