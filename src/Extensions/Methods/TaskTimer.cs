/*
 * Runs a list of functions in parallel on the thread pool, each racing one shared deadline, and
 * collects whatever finished in time. Every overload waits at least the minimum delay and until
 * each function has either returned or lost to the deadline. It then reads the results in list
 * order, not completion order. The first overload draws both delays from GetOffsetTime and passes
 * them to the second, which returns the first passing result with its function index; the third
 * returns one entry per function. Functions that miss the deadline are not cancelled and keep
 * running.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace LansaLin.Core.Extensions.Methods
{
    public static class TaskTimer
    {
        /// <summary>
        /// Random.Shared is thread-safe, so concurrent calls of GetOffsetTime can share it.
        /// </summary>
        private static Random random = Random.Shared;

        /// <summary>
        /// Turns seconds plus a random jitter into millisecond bounds and delegates to the overload
        /// below; a negative milisecondOffset makes Random.Next throw.
        /// </summary>
        public static async Task<(T, int)> StartTimer<T>(
                                         List<Func<T>> functions                                                  /// We wait for the first function output to be obtained
                                       , int secondMin
                                       , int secondsMax
                                       , int milisecondOffset
                                       , Func<T, bool> checkResultFunc
                                    ) where T : new()
        {
            (int offsetMiliSecondMin, int offsetMiliSecondMax) = GetOffsetTime(secondMin, secondsMax, milisecondOffset);
            return await StartTimer(functions, offsetMiliSecondMin, offsetMiliSecondMax, checkResultFunc);
        }

        /// <summary>
        /// Returns the first result, in list order, that finished before the deadline and passes
        /// checkResultFunc, together with its index; otherwise it returns (new T(), -1). A
        /// non-positive maximum returns that default at once without running anything.
        /// </summary>
        public static async Task<(T, int)> StartTimer<T>(
                                                 List<Func<T>> functions                                                  /// We wait for the first function output to be obtained
                                               , int? offsetMiliSecondMin
                                               , int offsetMiliSecondMax
                                               , Func<T, bool> checkResultFunc
                                            ) where T : new()
        {
            if (offsetMiliSecondMax <= 0)
                return (new T(), -1);

            // Created before the functions start, so the minimum counts from the call, not from
            // their completion; a null or non-positive minimum sets no lower bound.
            var firstTaskMin = offsetMiliSecondMin.HasValue && offsetMiliSecondMin.Value > 0 ? Task.Delay(offsetMiliSecondMin.Value) : null;
            var whenAnyTasks = new Task<Task<(T, int)>>[functions.Count];
            // A single deadline shared by all functions; its result is never read, and the task is
            // only compared by reference below.
            var delayTask = Task.Run(async () =>
            {
                await Task.Delay(offsetMiliSecondMax);
                return (new T(), -1);
            });

            for (int i = 0; i < functions.Count; i++)
            {
                // Copied so that each lambda captures its own index rather than the shared loop
                // variable.
                var tempI = i;
                var task = Task.Run(() => (functions[tempI](), tempI));
                var whenAnyTask = Task.Run(async () =>
                {
                    // Completes with whichever of the function's task and the deadline finishes
                    // first.
                    return await Task.WhenAny(task, delayTask);
                });
                whenAnyTasks[tempI] = whenAnyTask;
            }

            if (firstTaskMin != null) await firstTaskMin;
            // Resumes once every function has finished or the deadline has passed, whichever comes
            // first for each.
            var allTasks = await Task.WhenAll(whenAnyTasks);

            for (int i = 0; i < allTasks.Length; i++)
            {
                // Reference check: a slot that completed with the deadline task means that
                // function timed out.
                if (allTasks[i] == delayTask) continue;

                // The task has already completed, so this does not block; an exception thrown by
                // the function is rethrown here.
                var result = allTasks[i].GetAwaiter().GetResult();
                if (checkResultFunc.Invoke(result.Item1))
                    return result;
            }

            return (new T(), -1);
        }

        /// <summary>
        /// Returns one entry per function in list order: (result, index) for functions done before
        /// the deadline, and (null, index) for the rest. A non-positive maximum gives an empty list
        /// without running any function.
        /// </summary>
        public static async Task<List<(T, int)>> StartTimer<T>(
                                                 List<Func<T>> functions                                                  /// We wait for the first function output to be obtained
                                               , int? offsetMiliSecondMin
                                               , int offsetMiliSecondMax
                                            ) where T : class, new()
        {
            if (offsetMiliSecondMax <= 0)
                return new List<(T, int)>();

            var firstTaskMin = offsetMiliSecondMin.HasValue && offsetMiliSecondMin.Value > 0 ? Task.Delay(offsetMiliSecondMin.Value) : null;
            var whenAnyTasks = new Task<Task<(T, int)>>[functions.Count];
            var delayTask = Task.Run(async () =>
            {
                await Task.Delay(offsetMiliSecondMax);
                return (new T(), -1);
            });

            for (int i = 0; i < functions.Count; i++)
            {
                var tempI = i;
                var task = Task.Run(() => (functions[tempI](), tempI));
                var whenAnyTask = Task.Run(async () =>
                {
                    return await Task.WhenAny(task, delayTask);
                });
                whenAnyTasks[tempI] = whenAnyTask;
            }

            if (firstTaskMin != null) await firstTaskMin;
            var allTasks = await Task.WhenAll(whenAnyTasks);
            var resultTasks = new List<(T, int)>();

            for (int i = 0; i < allTasks.Length; i++)
            {
                if (allTasks[i] == delayTask)
                {
                    resultTasks.Add((null, i));
                    continue;
                }

                var result = allTasks[i].GetAwaiter().GetResult();
                resultTasks.Add(result);
            }

            return resultTasks;
        }

        /// <summary>
        /// The draw lies in [0, 2 × offset), so min lands within offset of secondMin seconds on
        /// either side, and max gets 0 up to offset − 1 added. Example: (2, 5, 500) with a draw of
        /// 300 gives min 2000 + 300 − 500 = 1800 ms and max 5000 + 150 = 5150 ms. An offset of 0
        /// makes the draw 0.
        /// </summary>
        public static (int, int) GetOffsetTime(int secondMin, int secondsMax, int milisecondOffset)
        {
            var randomParam = random.Next(milisecondOffset * 2);
            var offsetMiliSecondMin = secondMin * 1000 + randomParam - milisecondOffset;
            var offsetMiliSecondMax = secondsMax * 1000 + (randomParam / 2);
            return (offsetMiliSecondMin, offsetMiliSecondMax);
        }
    }
}
