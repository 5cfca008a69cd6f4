/*
 * Holds the current cache container and replaces it on request. The builder creates the new
 * container outside the lock. Only the reference swap and the read are locked, so a reader gets
 * either the old container or the new one.
 */
using LansaLin.Base.Interfaces;
using Microsoft.Extensions.Logging;

namespace LansaLin.Core.Cache
{
    public class CacheManager : ICacheManager
    {
        private readonly ILogger<CacheManager> _logger;
        private CacheContainer container;
        private object locker;
        private readonly CahceBuilder cahceBuilder;

        internal CacheContainer Container 
        {
            get
            {
                lock (locker)
                    return container;
            }
        }

        /// <summary>
        /// If the build fails, the current container is kept and the builder's message is passed
        /// back.
        /// </summary>
        public bool TryCreateNewContainer(out string message)
        {
            if(!cahceBuilder.TryGetCacheContainer(out CacheContainer createdContainer, out message))
            {
                return false;
            }
            lock (locker)
            {
                container = createdContainer;
            }
            return true;
        }
        
        public CacheManager(ILogger<CacheManager> logger, CahceBuilder cahceBuilder)
        {
            this.cahceBuilder = cahceBuilder;
            _logger = logger;
            locker = new object();
        }

    }
}
