/*
 * Builds the core services the way the host wires them, over a knowledge base loaded from
 * knowledge-base.json, with null loggers so nothing is logged. NewServices builds each service
 * from those made before it. The request manager has to exist before the cache, and the cache is
 * filled before Parsing receives it. The resulting Services object gives tests every stage, so
 * they can call any layer directly or rebuild one around the same EMC store.
 */
using System;
using System.IO;
using EMC.Api.Base.Server;
using LansaLin.Core.Cache;
using LansaLin.Core.Methods;
using LansaLin.Core.Methods.Front;
using LansaLin.Core.Methods.IdentificationLogics;
using Microsoft.Extensions.Logging.Abstractions;
using UMKBCoreAPI.Server;

namespace LansaLin.Core.Tests
{
    /// <summary>
    /// Services joined as the host joins them, over the knowledge base stand-in loaded from the shipped seed.
    /// </summary>
    internal static class TestServices
    {
        /// <summary>
        /// The seed is read from the test output directory, so the file has to be copied there, and
        /// every call loads a fresh, unshared instance.
        /// </summary>
        public static UmkbApi NewUmkb()
            => new UmkbApi(KnowledgeBase.Load(Path.Combine(AppContext.BaseDirectory, "knowledge-base.json")));

        /// <summary>
        /// With no knowledge base passed, a new one is loaded, so a manager built without an
        /// argument shares nothing with other services.
        /// </summary>
        public static RequestManager NewRequestManager(UmkbApi umkb = null)
            => new RequestManager(NullLogger<RequestManager>.Instance, umkb ?? NewUmkb());

        public static CacheManager NewCacheManager(RequestManager requestManager, bool build = true)
        {
            var cacheManager = new CacheManager(NullLogger<CacheManager>.Instance, new CahceBuilder(NullLogger<CahceBuilder>.Instance, requestManager));
            // With build true the container is created at once, and a failure surfaces as
            // InvalidOperationException carrying the cache's own message. With build false the
            // manager is returned without a container.
            if (build && !cacheManager.TryCreateNewContainer(out string message))
                throw new InvalidOperationException(message);
            return cacheManager;
        }

        /// <summary>
        /// The whole chain: knowledge base → cache → Parsing → FormalizeManager → Transferrer (EMC) → Technical → Front.Transferrer.
        /// </summary>
        public static Services NewServices()
        {
            // A single EMCStore is handed to both writer and reader, so whatever Transferrer
            // writes it can read back, and tests can inspect Store directly.
            var services = new Services { Umkb = NewUmkb(), Store = new EMCStore() };
            services.RequestManager = NewRequestManager(services.Umkb);
            services.CacheManager = NewCacheManager(services.RequestManager);
            services.Parsing = new Parsing(NullLogger<Parsing>.Instance, services.CacheManager, services.RequestManager);
            services.FormalizeManager = new FormalizeManager(NullLogger<FormalizeManager>.Instance, services.RequestManager, services.Parsing);
            services.Transferrer = new Methods.Transferrer(NullLogger<Methods.Transferrer>.Instance, services.FormalizeManager,
                new EMCWriter(services.Store), new EMCReader(services.Store));
            services.Technical = new Technical(NullLogger<Methods.Front.Transferrer>.Instance, services.RequestManager, services.CacheManager);
            services.Front = new Methods.Front.Transferrer(NullLogger<Methods.Front.Transferrer>.Instance, services.RequestManager, services.Transferrer, services.Technical);
            return services;
        }
    }

    /// <summary>
    /// Holds plain mutable fields that only NewServices fills in; nothing checks that they are set.
    /// </summary>
    internal sealed class Services
    {
        public UmkbApi Umkb;
        public EMCStore Store;
        public RequestManager RequestManager;
        public CacheManager CacheManager;
        public Parsing Parsing;
        public FormalizeManager FormalizeManager;
        public Methods.Transferrer Transferrer;
        public Technical Technical;
        public Methods.Front.Transferrer Front;
    }
}
