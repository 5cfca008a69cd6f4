/*
 * Rebuilds the cache through the cache manager in a background loop that the constructor starts.
 * The loop runs either once a day at a fixed clock time or every fixed number of minutes. Each run
 * executes the shared update action, which logs the manager's message on failure. After the run
 * the loop works out the next wait from the clock.
 */
using System;
using System.Threading.Tasks;
using LansaLin.Base.Interfaces;
using Microsoft.Extensions.Logging;

namespace LansaLin.Core.Cache
{
    public class CacheUpdater
    {
        private readonly DateTime? updateTime;
        private readonly int? updateIterationTimeMinutes;
        private readonly Action updateAction;
        private readonly ILogger<CacheUpdater> _logger;

        public CacheUpdater(ILogger<CacheUpdater> logger, DateTime updateTime, ICacheManager cacheManager)
        {
            _logger = logger;
            this.updateTime = updateTime;
            updateAction = () =>
            {
                if (!cacheManager.TryCreateNewContainer(out var message))
                {
                    _logger.LogError(message);
                }
            };
            // Starts the loop without awaiting it. The loop never exits, and the constructor
            // returns at once.
            Task.Run(TimeTimer);
        }
        public CacheUpdater(ILogger<CacheUpdater> logger, int updateIterationTimeMinutes, ICacheManager cacheManager)
        {
            _logger = logger;
            this.updateIterationTimeMinutes = updateIterationTimeMinutes;
            updateAction = () =>
            {
                if (!cacheManager.TryCreateNewContainer(out var message))
                {
                    _logger.LogError(message);
                }
            };
            Task.Run(IterationTimer);
        }

        private async Task IterationTimer()
        {
            int toDelay = updateIterationTimeMinutes.Value * 1000 * 60;
            while (true)
            {
                await Task.Delay(toDelay);
                DateTime updateStart = DateTime.Now;
                Console.WriteLine("Запуск автоматического обновления");
                await Task.WhenAll(Task.Run(updateAction));
                long dif = DateTime.Now.Ticks - updateStart.Ticks;
                // The first run waits a full interval. Later waits subtract the run's duration: a
                // 10-minute interval and a 2-minute run give 8 minutes, and a run that takes
                // longer than the interval gives 0.
                toDelay = updateIterationTimeMinutes.Value * 1000 * 60 - ToMilisecond(dif);
                if (toDelay < 0)
                    toDelay = 0;
            }
        }

        private async Task TimeTimer()
        {
            int toDelay = 0;
            DateTime dtNow = DateTime.Now;
            // Compares now with today's occurrence of the configured time. If that time has
            // passed, the wait runs to tomorrow's occurrence: a 03:00 target at 10:00 gives 24h −
            // 7h = 17h. If the two times are equal, toDelay stays 0 and the first run starts at
            // once.
            DateTime todayUpdateTime = new DateTime(dtNow.Year, dtNow.Month, dtNow.Day, updateTime.Value.Hour, updateTime.Value.Minute, updateTime.Value.Second);
            long dif = todayUpdateTime.Ticks - dtNow.Ticks;
            if (dif < 0)
            {
                toDelay = (24 * 3600 * 1000) - ToMilisecond(-dif);
            }
            else if (dif > 0)
            {
                toDelay = ToMilisecond(dif);
            }
            while (true)
            {
                if (toDelay > 0)
                    await Task.Delay(toDelay);

                Console.WriteLine("Запуск автоматического обновления");
                await Task.WhenAll(Task.Run(updateAction));
                // Recomputed after each run. If the run ends exactly at the target time, the
                // previous delay is reused.
                dtNow = DateTime.Now;
                todayUpdateTime = new DateTime(dtNow.Year, dtNow.Month, dtNow.Day, updateTime.Value.Hour, updateTime.Value.Minute, updateTime.Value.Second);
                dif = todayUpdateTime.Ticks - dtNow.Ticks;
                if (dif < 0)
                {
                    toDelay = (24 * 3600 * 1000) - ToMilisecond(-dif);
                }
                else if (dif > 0)
                {
                    toDelay = ToMilisecond(dif);
                }
            }
        }
        /// <summary>
        /// Builds a DateTime from the tick count and sums only its time-of-day parts. A span of 90
        /// minutes gives 5,400,000 ms, and whole days are dropped.
        /// </summary>
        private static int ToMilisecond(long ticks)
        {
            var time = new DateTime(ticks);
            return (time.Hour * 3600 * 1000) + (time.Minute * 60 * 1000) + (time.Second * 1000) + time.Millisecond;
        }
    }
}
