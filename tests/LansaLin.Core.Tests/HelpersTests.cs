/*
 * Checks the small helpers the services depend on: turning id strings into ILibId sets, sorting
 * protocols by date, comparing chains of parent keys, and reading a number, unit and range out of
 * ParamData. Each test builds its inputs inline and shares no service state.
 */
using System;
using System.Collections.Generic;

using LansaLin.Base.Models.Api.Request.Shared;
using LansaLin.Base.Models.Front.Shared;
using LansaLin.Core.Common.Comparers;
using LansaLin.Core.Common.Converters;
using LansaLin.Core.Common.Models.CustomParentKeys;
using LansaLin.Core.Interfaces.Common;
using LansaLin.Core.Models.IdentificationLogic;
using UMKBCoreAPI.Interfaces;
using UMKBCoreAPI.Models;
using Xunit;

namespace LansaLin.Core.Tests
{
    /// <summary>
    /// Helpers the services rest on: ids, comparers, keys, value parsing.
    /// </summary>
    public class HelpersTests
    {
        [Fact]
        public void TryToILibIds_TakesLongIdsOrPlainIds_RejectsAMix()
        {
            // Every string here is a long id, so "50119" maps to the same key as UmkbId(119, 5).
            // The map keeps each input string pointing at its parsed id.
            Assert.True(new HashSet<string> { "50119", "70119" }.TryToILibIds(119, out HashSet<ILibId> result, out Dictionary<string, ILibId> map));
            Assert.Equal(new HashSet<ILibId> { new UmkbId(119, 5), new UmkbId(119, 7) }, result);
            Assert.Equal(new UmkbId(119, 5), map["50119"]);

            // Plain ids take the default library.
            Assert.True(new HashSet<string> { "42" }.TryToILibIds(119, out result, out map));
            Assert.Equal(new UmkbId(119, 42), map["42"]);

            // Long and plain ids mixed in one set are refused, and both outputs are left null.
            Assert.False(new HashSet<string> { "50119", "42" }.TryToILibIds(119, out result, out map));
            Assert.Null(result);
            Assert.Null(map);
        }

        [Fact]
        public void DateComparers_PutUndatedFirst_ThenNewest()
        {
            DateTime? old = new DateTime(2020, 1, 1), recent = new DateTime(2024, 1, 1);

            var extended = new List<ProtocolExtended> { new() { Date = old }, new() { Date = null }, new() { Date = recent } };
            // Both comparers put a null date first and then order dated items from newest to
            // oldest, so recent comes before old.
            extended.Sort(new ProtocolExtendedDateComparer());
            Assert.Equal(new DateTime?[] { null, recent, old }, extended.ConvertAll(x => x.Date));

            var front = new List<ProtocolInterface> { new() { Date = old }, new() { Date = null }, new() { Date = recent } };
            front.Sort(new ProtocolInterfaceDateComparer());
            Assert.Equal(new DateTime?[] { null, recent, old }, front.ConvertAll(x => x.Date));
        }

        [Fact]
        public void ParentKeys_ChainFindsItsEvent_EqualKeysHashAlike()
        {
            // The event is keyed by a single-level key, and the clarification wraps that key twice
            // with fixed keys 0 and 2.
            var eventDatas = new Dictionary<IParentKeyIV, string> { [new ParentKey1(0, 1)] = "event" };
            var clarification = new ParentKeyIKeyFixed(new ParentKeyIKeyFixed(new ParentKey1(0, 1), 0), 2);
            var other = new ParentKeyIKeyFixed(new ParentKeyIKeyFixed(new ParentKey1(0, 2), 0), 2);

            // IsContainsParent follows the wrapped chain down to its root. A chain built on
            // ParentKey1(0, 1) finds the event, while one built on ParentKey1(0, 2) does not.
            Assert.True(clarification.IsContainsParent(eventDatas.Keys));
            Assert.False(other.IsContainsParent(eventDatas.Keys));

            var same = new ParentKeyIKeyFixed(new ParentKeyIKeyFixed(new ParentKey1(0, 1), 0), 2);
            // Keys built the same way are equal and hash alike, which any Dictionary lookup on
            // these keys needs.
            Assert.Equal(clarification, same);
            Assert.Equal(clarification.GetHashCode(), same.GetHashCode());
            Assert.NotEqual(clarification, other);
        }

        [Fact]
        public void TryGetContainerAdapter_ReadsValueAndRange_NoUnitGivesNull()
        {
            // The comma decimal "38,5" reads as 38.5. The long unit id 70056 gives UnitId 7, and
            // the unit name is kept.
            var value = ParamData.TryGetContainerAdapter(new ParamData { ValueObject1 = "38,5", UnitObject1 = 70056, UnitName1 = "°C" }, out double? rvalue);
            var adapter = Assert.Single(value.ValueUnitAdapters);
            Assert.Equal((38.5, 7L, "°C"), (adapter.Value, adapter.UnitId, adapter.UnitName));
            Assert.Null(value.RangeAdapters);
            Assert.Equal(38.5, rvalue);

            // A hyphenated "5-7" becomes a range from 5 to 7 in the same unit, with no single
            // value.
            var range = Assert.Single(ParamData.TryGetContainerAdapter(new ParamData { ValueObject1 = "5-7", UnitObject1 = 70056 }, out _).RangeAdapters);
            Assert.Equal((5.0, 7.0, 7L), (range.Value1, range.Value2, range.UnitId));

            // Without a unit no adapter is returned at all, yet the parsed number still comes out
            // through rvalue.
            Assert.Null(ParamData.TryGetContainerAdapter(new ParamData { ValueObject1 = "38,5" }, out rvalue));
            Assert.Equal(38.5, rvalue);
        }
    }
}
