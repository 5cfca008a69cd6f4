using System.Collections.Generic;
using LansaLin.Base.Models.Api.Request.Shared.Satellite;

namespace LansaLin.Base.Models.Api.Request.Shared
{
    /// <summary>
    /// Протокол: код (LongID), имя, текст, события
    /// </summary>
    public class Protocol
    {
        public ulong LibId { get; set; }
        public string Name { get; set; }
        public string Text { get; set; }
        /// <summary>
        /// Группа протокола (LongID строкой); пустая значит, что начало протокола — пациент
        /// </summary>
        public string GroupId { get; set; }
        public List<Event> Events { get; set; }
        public ProtocolContainerAdapter SatelliteData { get; set; }
    }
}
