/*
 * A named group of protocols with its id as a string; the list passed in is stored as is, not
 * copied.
 */
using System.Collections.Generic;
using LansaLin.Base.Models.Front.Shared;

namespace LansaLin.Base.Models.Front
{
    /// <summary>
    /// Группа протоколов пациента
    /// </summary>
    public class ProtocolGroup
    {
        public string Name { get; }
        /// <summary>
        /// LongID группы строкой
        /// </summary>
        public string Id { get; }
        public List<ProtocolInterface> Data { get; }

        public ProtocolGroup(string name, string id, List<ProtocolInterface> data)
        {
            Name = name;
            Id = id;
            Data = data;
        }
    }
}
