using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

using LansaLin.Core.Extensions.Methods;
using Xunit;

namespace LansaLin.Core.Tests
{
    /// <summary>
    /// The timer that runs functions under a time window.
    /// Run apart from the parallel tests, so that the functions are not kept waiting for a pool thread.
    /// </summary>
    [CollectionDefinition(nameof(TaskTimerTests), DisableParallelization = true)]
    [Collection(nameof(TaskTimerTests))]
    public class TaskTimerTests
    {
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
    }
}
