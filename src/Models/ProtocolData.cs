/*
 * Holds a protocol with its text, group id, satellite container and events keyed by int. It
 * converts this into a Protocol, a ProtocolExtended or a flat list of EMCElement records. The
 * object conversions call EventData.ToEvent for each event, which in turn converts its
 * clarifications. ToEMCElement creates the list itself and puts the protocol element first. Each
 * event then appends itself and its clarifications, with the protocol element acting as header for
 * all of them.
 */
using LansaLin.Base.Models.Api.Request.Shared;
using System.Collections.Generic;
using LansaLin.Base.Models.Api.Request.Shared.Satellite;
using LansaLin.Base.Enums;
using System;
using EMC.Api.Base.Models;
using EMC.Api.Base.Models.Enums;
using EMC.Api.Base.Models.Shared.SatelliteData;
using LansaLin.Core.Common;

namespace LansaLin.Core.Models
{
    internal class ProtocolData
    {
        internal ulong LibId { get; set; }
        internal string Name { get; set; }
        internal string Text { get; set; }
        internal Dictionary<int, EventData> Events { get; set; }
        internal ProtocolContainerAdapter SatelliteData { get; set; }
        internal string GroupId { get; set; }

        internal Protocol ToProtocol()
        {
            Protocol protocol = new Protocol
            {
                LibId = LibId,
                Name = Name,
                Text = Text,
                Events = new List<Event>(),
                SatelliteData = SatelliteData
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

        /// <summary>
        /// Clinic, department and author concepts are created only for non-null ids, so absent ids
        /// stay null rather than becoming concepts. Events are converted as in ToProtocol.
        /// </summary>
        internal ProtocolExtended ToProtocolExtended(RecordStatus status, uint patientId, DateTime creationTime, uint? clinicId, uint? departmentId, uint? authorId)
        {
            ProtocolExtended protocol = new ProtocolExtended
            {
                LibId = LibId,
                Name = Name,
                Text = Text,
                Events = new List<Event>(),
                SatelliteData = SatelliteData,
                Status = status,
                Patient = new ObjectConcept
                {
                    Id = patientId
                },
                Date = creationTime
            };

            if (clinicId != null)
            {
                protocol.Clinic = new ObjectConcept
                {
                    Id = (uint)clinicId
                };
            }

            if (departmentId != null)
            {
                protocol.Department = new ObjectConcept
                {
                    Id = (uint)departmentId
                };
            }

            if (authorId != null)
            {
                protocol.Author = new ObjectConcept
                {
                    Id = (uint)authorId
                };
            }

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

        internal EMCElement ToEMCElement(string rootId, RecordStatus status, ulong patientId, System.DateTime creationTime, ulong? clinicId, ulong? departmentId, ulong? authorId, out string id, out List<EMCElement> eMCElements)
        {
            eMCElements = new List<EMCElement>();
            // The same GUID is the element Id, its HeaderId and the out id. This makes the element
            // the header that every event and clarification below points to through HeaderId.
            id = Guid.NewGuid().ToString();
            // StartId is GroupId when one is set, otherwise the patient id as text. Level is a
            // fixed value for protocol elements.
            EMCElement eMCElement = new EMCElement
            {
                RootId = rootId,
                HeaderId = id,
                Id = id,
                PatientId = patientId,
                StartId = string.IsNullOrWhiteSpace(GroupId) ? patientId.ToString() : GroupId,
                EndId = LibId.ToString(),
                Level = 3002ul,
                CreationTime = creationTime,
                Status = EMCUtility.RecordStatusToEMCStatus(status),
                Type = ElementType.Protocol,
                ProtocolSatelliteData = (ProtocolContainer)SatelliteData
            };

            eMCElements.Add(eMCElement);

            // The organisation ids must be set before events are converted, because the event
            // overload reads ClinicId, DepartmentId and DoctorId from this element.
            if (clinicId != null)
            {
                eMCElement.ClinicId = clinicId;
            }

            if (departmentId != null)
            {
                eMCElement.DepartmentId = departmentId;
            }

            if (authorId != null)
            {
                eMCElement.DoctorId = authorId;
            }

            // Non-blank text goes to TextValue; otherwise only Value is set, to an empty array.
            if (!string.IsNullOrWhiteSpace(Text))
            {
                eMCElement.TextValue = Text;
            }
            else
            {
                eMCElement.Value = new byte[0];
            }
            // Null events are skipped. Example: one event with two leaf clarifications yields four
            // elements: the protocol, the event, then both clarifications.
            if (Events?.Count > 0)
            {
                foreach (KeyValuePair<int, EventData> eventData in Events)
                {
                    if (eventData.Value != null)
                    {
                        eventData.Value.ToEMCElement(rootId, eMCElement, status, patientId, creationTime, out _, eMCElements);
                    }
                }
            }
            return eMCElement;
        }
    }
}
