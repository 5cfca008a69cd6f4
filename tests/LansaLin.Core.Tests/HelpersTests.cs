using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

using LansaLin.Base.Models.Api.Request.Shared;
using LansaLin.Base.Models.Front.Shared;
using LansaLin.Core.Common.Comparers;
using LansaLin.Core.Common.Converters;
using LansaLin.Core.Common.Models.CustomParentKeys;
using LansaLin.Core.Extensions.Methods;
using LansaLin.Core.Interfaces.Common;
using LansaLin.Core.Models.IdentificationLogic;
using UMKBCoreAPI.Interfaces;
using UMKBCoreAPI.Models;
using Xunit;

namespace LansaLin.Core.Tests
{
    /// <summary>
    /// Helpers the jobs rest on: ids, timer, comparers, keys, value parsing.
    /// </summary>
    public class HelpersTests
    {
        [Fact]
        public void TryToILibIds_TakesLongIdsOrPlainIds_RejectsAMix()
        {
            Assert.True(new HashSet<string> { "50119", "70119" }.TryToILibIds(119, out HashSet<ILibId> result, out Dictionary<string, ILibId> map));
            Assert.Equal(new HashSet<ILibId> { new UmkbId(119, 5), new UmkbId(119, 7) }, result);
            Assert.Equal(new UmkbId(119, 5), map["50119"]);

            // Plain ids take the default library.
            Assert.True(new HashSet<string> { "42" }.TryToILibIds(119, out result, out map));
            Assert.Equal(new UmkbId(119, 42), map["42"]);

            Assert.False(new HashSet<string> { "50119", "42" }.TryToILibIds(119, out result, out map));
            Assert.Null(result);
            Assert.Null(map);
        }

        private static Func<List<int>> Returns(int value, int sleepMs = 0) => () =>
        {
            Thread.Sleep(sleepMs);
            return new List<int> { value };
        };

        [Fact]
        public async Task StartTimer_GivesAllResultsInListOrder_SlowOneAsNull()
        {
            var results = await TaskTimer.StartTimer(new List<Func<List<int>>> { Returns(0), Returns(1, 2000), Returns(2) }, null, 500);

            Assert.Equal(3, results.Count);
            Assert.Equal((0, 0), (results[0].Item1[0], results[0].Item2));
            Assert.Equal(((List<int>)null, 1), results[1]);
            Assert.Equal((2, 2), (results[2].Item1[0], results[2].Item2));
        }

        [Fact]
        public async Task StartTimer_GivesFirstPassingResultInListOrder_OrDefault()
        {
            // 1 finishes after 2 but comes first in the list; 0 fails the check, 3 misses the window.
            var functions = new List<Func<List<int>>> { Returns(0), Returns(1, 100), Returns(2), Returns(3, 2000) };
            var (first, index) = await TaskTimer.StartTimer(functions, null, 500, x => x[0] > 0);
            Assert.Equal((1, 1), (first[0], index));

            (first, index) = await TaskTimer.StartTimer(functions, null, 500, x => x[0] > 2);
            Assert.Empty(first);
            Assert.Equal(-1, index);
        }

        [Fact]
        public void DateComparers_PutUndatedFirst_ThenNewest()
        {
            DateTime? old = new DateTime(2020, 1, 1), recent = new DateTime(2024, 1, 1);

            var extended = new List<ProtocolExtended> { new() { Date = old }, new() { Date = null }, new() { Date = recent } };
            extended.Sort(new ProtocolExtendedDateComparer());
            Assert.Equal(new DateTime?[] { null, recent, old }, extended.ConvertAll(x => x.Date));

            var front = new List<ProtocolInterface> { new() { Date = old }, new() { Date = null }, new() { Date = recent } };
            front.Sort(new ProtocolInterfaceDateComparer());
            Assert.Equal(new DateTime?[] { null, recent, old }, front.ConvertAll(x => x.Date));
        }

        [Fact]
        public void ParentKeys_ChainFindsItsEvent_EqualKeysHashAlike()
        {
            var eventDatas = new Dictionary<IParentKeyIV, string> { [new ParentKey1(0, 1)] = "event" };
            var clarification = new ParentKeyIKeyFixed(new ParentKeyIKeyFixed(new ParentKey1(0, 1), 0), 2);
            var other = new ParentKeyIKeyFixed(new ParentKeyIKeyFixed(new ParentKey1(0, 2), 0), 2);

            Assert.True(clarification.IsContainsParent(eventDatas.Keys));
            Assert.False(other.IsContainsParent(eventDatas.Keys));

            var same = new ParentKeyIKeyFixed(new ParentKeyIKeyFixed(new ParentKey1(0, 1), 0), 2);
            Assert.Equal(clarification, same);
            Assert.Equal(clarification.GetHashCode(), same.GetHashCode());
            Assert.NotEqual(clarification, other);
        }

        [Fact]
        public void TryGetContainerAdapter_ReadsValueAndRange_NoUnitGivesNull()
        {
            var value = ParamData.TryGetContainerAdapter(new ParamData { ValueObject1 = "38,5", UnitObject1 = 70056, UnitName1 = "°C" }, out double? rvalue);
            var adapter = Assert.Single(value.ValueUnitAdapters);
            Assert.Equal((38.5, 7L, "°C"), (adapter.Value, adapter.UnitId, adapter.UnitName));
            Assert.Null(value.RangeAdapters);
            Assert.Equal(38.5, rvalue);

            var range = Assert.Single(ParamData.TryGetContainerAdapter(new ParamData { ValueObject1 = "5-7", UnitObject1 = 70056 }, out _).RangeAdapters);
            Assert.Equal((5.0, 7.0, 7L), (range.Value1, range.Value2, range.UnitId));

            Assert.Null(ParamData.TryGetContainerAdapter(new ParamData { ValueObject1 = "38,5" }, out rvalue));
            Assert.Equal(38.5, rvalue);
        }
    }
}
