/*
 * Holds one event with its nested clarifications and converts it into either an Event object tree
 * or flat EMCElement records. ToEvent converts each ClarificationData child recursively through
 * ToClarification. ToEMCElement appends the event's own element to the shared list first. Each
 * clarification then appends itself and its descendants, with the event's new Id as their StartId.
 */
using LansaLin.Base.Models.Api.Request.Shared;
using LansaLin.Base.Models.Api.Request.Shared.Satellite;
using EMC.Api.Base.Models.Shared.SatelliteData;
using LansaLin.Base.Enums;
using System.Collections.Generic;
using EMC.Api.Base.Models;
using EMC.Api.Base.Models.Enums;
using LansaLin.Core.Common;
using System;

namespace LansaLin.Core.Models
{
    internal class EventData
    {
        internal string Name { get; set; }
        internal ulong LibId { get; set; }
        internal uint Level { get; set; }
        internal double? Value { get; set; }
        internal Dictionary<int, ClarificationData> Clarifications { get; set; }
        internal ContainerAdapter SatelliteData { get; set; }
        /// <summary>
        /// Returns an Event whose Clarifications list is empty, not null, when there are no
        /// children. Level and Value are not copied.
        /// </summary>
        internal Event ToEvent()
        {
            Event e = new Event
            {
                LibId = LibId,
                Name = Name,
                Clarifications = new List<Clarification>(),
                SatelliteData = SatelliteData
            };

            if (Clarifications == null || Clarifications.Count == 0)
            {
                return e;
            }

            foreach (KeyValuePair<int, ClarificationData> clarificationData in Clarifications)
            {
                e.Clarifications.Add(clarificationData.Value.ToClarification());
            }

            return e;
        }
        /// <summary>
        /// Uses headerElement.Id as both startId and headerId, so the event hangs directly under
        /// the header element. It also copies the header's clinic, department and doctor ids.
        /// </summary>
        internal EMCElement ToEMCElement(string rootId, EMCElement headerElement, RecordStatus status, ulong patientId, System.DateTime creationTime, out string id, List<EMCElement> eMCElements)
        {
            return ToEMCElement(rootId, headerElement.Id, status, patientId, headerElement.Id, creationTime, headerElement.ClinicId, headerElement.DepartmentId, headerElement.DoctorId, out id, eMCElements);
        }

        internal EMCElement ToEMCElement(string rootId, string startId, RecordStatus status, ulong patientId, string headerId, System.DateTime creationTime, ulong? clinicId, ulong? departmentId, ulong? authorId, out string id, List<EMCElement> eMCElements)
        {
            // Id and the out id share one new GUID. EndId is the library id as text, and Value is
            // an empty array.
            EMCElement eMCElement = new EMCElement
            {
                RootId = rootId,
                Id = id = Guid.NewGuid().ToString(),
                StartId = startId,
                Status = EMCUtility.RecordStatusToEMCStatus(status),
                Type = ElementType.Event,
                PatientId = patientId,
                HeaderId = headerId,
                EndId = LibId.ToString(),
                Level = Level,
                CreationTime = creationTime,
                ClinicId = clinicId,
                DepartmentId = departmentId,
                DoctorId = authorId,
                Value = new byte[0],
                SatelliteData = (Container)SatelliteData
            };

            eMCElements.Add(eMCElement);
            // Null clarification entries are skipped. Every child inherits rootId, headerId,
            // status, patient, time and organisation ids unchanged, and takes this element's Id as
            // its start.
            if (Clarifications?.Count > 0)
            {
                foreach (KeyValuePair<int, ClarificationData> clarificationData in Clarifications)
                {
                    if (clarificationData.Value != null)
                    {
                        clarificationData.Value.ToEMCElement(rootId, eMCElement.Id, status, patientId, headerId, creationTime, clinicId, departmentId, authorId, out _, eMCElements);
                    }
                }
            }
            return eMCElement;
        }
    }
}
