/*
 * Extends ProtocolData with patient, date, status, author, clinic and department values. It builds
 * a ProtocolExtended from them together with the base protocol fields and the converted events.
 */
using System;
using LansaLin.Base.Models.Api.Request.Shared;
using LansaLin.Base.Models.Api.Request.Shared.Satellite;
using LansaLin.Base.Enums;
using System.Collections.Generic;

namespace LansaLin.Core.Models
{
    internal class ProtocolDataExtended : ProtocolData
    {
        internal ObjectConcept PatientId { get; set; }
        internal DateTime Date { get; set; }
        internal RecordStatus Status { get; set; }
        internal ObjectConcept Author { get; set; }
        internal ObjectConcept Clinic { get; set; }
        internal ObjectConcept Department { get; set; }

        /// <summary>
        /// Declared with new, so it hides the base method rather than overriding it: a call through
        /// a ProtocolData reference still returns a plain Protocol. The stored concepts are
        /// assigned as they are, so null stays null.
        /// </summary>
        internal new ProtocolExtended ToProtocol()
        {
            ProtocolExtended protocol = new ProtocolExtended
            {
                LibId = LibId,
                Name = Name,
                Text = Text,
                Events = new List<Event>(),
                Status = Status,
                Author = Author,
                Department = Department,
                Clinic = Clinic,
                Date = Date,
                SatelliteData = SatelliteData,
                Patient = PatientId
            };

            if (Events == null || Events.Count == 0)
            {
                return protocol;
            }

            foreach (KeyValuePair<int, EventData> eventData in Events)
            {
                protocol.Events.Add(eventData.Value.ToEvent());
            }

            return protocol;
        }
    }
}
