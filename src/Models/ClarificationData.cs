/*
 * Holds one clarification node with nested child clarifications keyed by int, and turns the tree
 * into one of two shapes. ToClarification rebuilds it recursively as Clarification objects
 * carrying name, library id and satellite data. ToEMCElement instead flattens it into a list of
 * EMCElement records that the caller supplies. Each node appends itself first and then recurses
 * into its children, passing its own new Id down as their StartId. RootId, HeaderId, status,
 * patient, time and organisation ids pass down unchanged.
 */
using LansaLin.Base.Models.Api.Request.Shared;
using LansaLin.Base.Models.Api.Request.Shared.Satellite;
using LansaLin.Core.Common;
using EMC.Api.Base.Models;
using EMC.Api.Base.Models.Enums;
using EMC.Api.Base.Models.Shared.SatelliteData;
using LansaLin.Base.Enums;
using System.Collections.Generic;

namespace LansaLin.Core.Models
{
    internal class ClarificationData
    {
        internal string Name { get; set; }
        internal ulong LibId { get; set; }
        internal uint Level { get; set; }
        internal double? Value { get; set; }
        internal Dictionary<int, ClarificationData> Clarifications { get; set; }
        internal ContainerAdapter SatelliteData { get; set; }

        /// <summary>
        /// Level and Value are not carried into the Clarification. Children are converted in the
        /// dictionary's enumeration order.
        /// </summary>
        internal Clarification ToClarification()
        {
            var clarification = new Clarification
            {
                LibId = LibId,
                Name = Name,
                SatelliteData = SatelliteData,
                Clarifications = new List<Clarification>()
            };

            // The list is created before this check, so a leaf returns with an empty
            // Clarifications list, not null.
            if (Clarifications == null || Clarifications.Count == 0)
            {
                return clarification;
            }

            foreach (KeyValuePair<int, ClarificationData> clarificationData in Clarifications)
            {
                clarification.Clarifications.Add(clarificationData.Value.ToClarification());
            }

            return clarification;
        }

        /// <summary>
        /// Takes the parent link from startElement.Id and the header id, clinic, department and
        /// doctor ids from headerElement, then delegates to the full overload.
        /// </summary>
        internal EMCElement ToEMCElement(string rootId, EMCElement startElement, RecordStatus status, ulong patientId, EMCElement headerElement, System.DateTime creationTime, out string id, List<EMCElement> eMCElements)
        {
            return ToEMCElement(rootId, startElement.Id, status, patientId, headerElement.Id, creationTime, headerElement.ClinicId, headerElement.DepartmentId, headerElement.DoctorId, out id, eMCElements);
        }

        internal EMCElement ToEMCElement(string rootId, string startId, RecordStatus status, ulong patientId, string headerId, System.DateTime creationTime, ulong? clinicId, ulong? departmentId, ulong? authorId, out string id, List<EMCElement> eMCElements)
        {
            // One fresh GUID becomes both the element Id and the out id, so each call yields a
            // distinct id. The library id is stored as text in EndId, and Value is an empty array
            // rather than null.
            EMCElement eMCElement = new EMCElement
            {
                Id = id = System.Guid.NewGuid().ToString(),
                RootId = rootId,
                StartId = startId,
                Status = EMCUtility.RecordStatusToEMCStatus(status),
                Type = ElementType.Clarification,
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
            // Null children are skipped. Each child gets this element's Id as its StartId, which
            // links the flat rows back into a tree. Example: a clarification with two leaf
            // children appends three elements, parent first.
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
