using System.Collections.Generic;
using LansaLin.Base.Models.Front;
using LansaLin.Base.Models.Front.Shared;

namespace LansaLin.Base
{
    /// <summary>
    /// Технические константы: группы протоколов по умолчанию.
    /// </summary>
    public static class ConstsTechnical
    {
        /// <summary>
        /// Группы протоколов по умолчанию (библиотека 81): LongID → наименование.
        /// </summary>
        public static readonly Dictionary<ulong, string> DefaultProtocolDatas = new Dictionary<ulong, string>
        {
            [10081] = "Общий осмотр",
            [2690081] = "Осмотр педиатра",
            [2700081] = "Осмотр новорождённого",
            [2710081] = "Профилактический осмотр детей"
        };

        /// <summary>
        /// Creates a fresh, empty ProtocolGroup for every default group on each call,
        /// as a list (in the order of DefaultProtocolDatas) and as a map by group long id.
        /// </summary>
        public static void CreateDefaultProtocolGroups(out List<ProtocolGroup> protocolGroups, out Dictionary<ulong, ProtocolGroup> libIdProtocolGroups)
        {
            protocolGroups = new List<ProtocolGroup>(DefaultProtocolDatas.Count);
            libIdProtocolGroups = new Dictionary<ulong, ProtocolGroup>(DefaultProtocolDatas.Count);

            foreach (KeyValuePair<ulong, string> protocolData in DefaultProtocolDatas)
            {
                ProtocolGroup protocolGroup = new ProtocolGroup(protocolData.Value, protocolData.Key.ToString(), new List<ProtocolInterface>());
                protocolGroups.Add(protocolGroup);
                libIdProtocolGroups.Add(protocolData.Key, protocolGroup);
            }
        }
    }
}
