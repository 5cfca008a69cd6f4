/*
 * Has the same shape as a clarification: id, name, optional value and attached values, plus the
 * clarifications directly beneath the event.
 */
using System.Collections.Generic;
using LansaLin.Base.Models.Api.Request.Shared.Satellite;

namespace LansaLin.Base.Models.Api.Request.Shared
{
    /// <summary>
    /// Событие протокола
    /// </summary>
    public class Event
    {
        public ulong LibId { get; set; }
        public string Name { get; set; }
        public double? Value { get; set; }
        public List<Clarification> Clarifications { get; set; }
        public ContainerAdapter SatelliteData { get; set; }
    }
}
