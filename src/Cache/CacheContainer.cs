/*
 * Holds one built snapshot of cache data in five dictionaries: protocol elements, per-protocol
 * lists of parser ids, cache elements, bindings keyed by string pairs, and a protocol-to-group
 * map. The container wraps the dictionaries it is given rather than copying them and exposes them
 * through read-only properties. It resolves sets of protocols to their group ids, and Dispose
 * empties all five dictionaries.
 */
using System;
using System.Collections.Generic;
using LansaLin.Base.Models.Cache;
using LansaLin.Core.Cache.Models;
using LansaLin.Core.Common.Models;

namespace LansaLin.Core.Cache
{
    internal class CacheContainer : IDisposable
    {
        private readonly Dictionary<string, ProtocolElement> protocolElements;
        private readonly Dictionary<string, List<uint>> protocolParsers;
        private readonly Dictionary<string, CacheElement> cacheElements;
        private readonly Dictionary<ulong, ulong> groupProtocolsMap;
        private readonly Dictionary<Key2S<string>, BindingData> bindingDatas;

        internal Dictionary<string, ProtocolElement> ProtocolElements { get => protocolElements;}
        internal Dictionary<string, List<uint>> ProtocolParsers => protocolParsers;
        internal Dictionary<string, CacheElement> CacheElements => cacheElements;
        internal Dictionary<ulong, ulong> GroupProtocolsMap => groupProtocolsMap;
        internal Dictionary<Key2S<string>, BindingData> BindingDatas => bindingDatas;
        /// <summary>
        /// Stores the caller's dictionary references as they are, so changes made through either
        /// side are seen by both, including the clearing done by Dispose.
        /// </summary>
        internal CacheContainer(Dictionary<string, ProtocolElement> protocolElements, Dictionary<string, List<uint>> protocolParsers, Dictionary<string, CacheElement> cacheElements, Dictionary<Key2S<string>, BindingData> bindingDatas, Dictionary<ulong, ulong>  groupProtocolsMap)
        {
            this.protocolElements = protocolElements;
            this.protocolParsers = protocolParsers;
            this.cacheElements = cacheElements;
            this.bindingDatas = bindingDatas;
            this.groupProtocolsMap = groupProtocolsMap;
        }
        /// <summary>
        /// Maps each protocol to its group from GroupProtocolsMap, or to itself when it has no
        /// entry. For example, the map {5→1} with protocols {5,7} gives {5:1, 7:7}. Add never meets
        /// a duplicate key because the input is a set.
        /// </summary>
        internal void TryGetGroupProtocols(HashSet<ulong> protocols, out Dictionary<ulong, ulong> groupProtocols)
        {
            groupProtocols = new Dictionary<ulong, ulong>();
            foreach (var item in protocols)
            {
                if (!GroupProtocolsMap.TryGetValue(item, out var value))
                    groupProtocols.Add(item, item);
                else
                    groupProtocols.Add(item, value);
            }
        }

        public void Dispose()
        {
            groupProtocolsMap.Clear();
            bindingDatas.Clear();
            cacheElements.Clear();
            protocolParsers.Clear();
            protocolElements.Clear();
        }
    }
}
