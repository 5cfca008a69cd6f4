using System;
using System.IO;
using LansaLin.Core.Methods;
using Microsoft.Extensions.Logging.Abstractions;
using UMKBCoreAPI.Server;

namespace LansaLin.Core.Tests
{
    /// <summary>
    /// Services joined as the host joins them, over the knowledge base stand-in loaded from the shipped seed.
    /// </summary>
    internal static class TestServices
    {
        public static UmkbApi NewUmkb()
            => new UmkbApi(KnowledgeBase.Load(Path.Combine(AppContext.BaseDirectory, "knowledge-base.json")));

        public static RequestManager NewRequestManager(UmkbApi umkb = null)
            => new RequestManager(NullLogger<RequestManager>.Instance, umkb ?? NewUmkb());
    }
}
