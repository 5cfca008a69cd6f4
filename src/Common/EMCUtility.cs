/*
 * Converts EMC API elements into protocol, event and clarification objects, and maps status enums
 * between the two sides. The three TryTo methods share dictionaries keyed by HeaderId or element
 * Id, so an element attaches directly only if its parent was processed earlier. Otherwise the
 * element is parked in a list keyed by its StartId. The status mappers throw on any value without
 * a case, and that exception can surface through the conversion methods. CheckResponseAlert turns
 * a missing or failed response alert into an internal-error Alert.
 */
using LansaLin.Core.Models;
using EMC.Api.Base.Models;
using EMC.Api.Base.Models.Shared;
using LansaLin.Base.Enums;
using UMKBCoreAPI.Models.Api.Responses;
using LansaLin.Base.Models.Api.Response.Shared;
using EMC.Api.Base.Models.Enums;
using System;
using System.Collections.Generic;
using LansaLin.Core.Common.Models;
using LansaLin.Base.Models.Api.Request.Shared;
using System.Linq;
using LansaLin.Base.Models.Api.Request.Shared.Satellite;

namespace LansaLin.Core.Common
{
  internal static class EMCUtility
  {
    /// <summary>
    /// Only None, AllNo, Deleted and the marker -100500 map. Any other value throws, so a new
    /// status needs a case here and in the reverse mapping.
    /// </summary>
    internal static ElementStatus RecordStatusToEMCStatus(RecordStatus status)
      => status switch
      {
        RecordStatus.None => ElementStatus.None,
        RecordStatus.AllNo => ElementStatus.AllNotCorrect,
        RecordStatus.Deleted => unchecked((ElementStatus)(-100)),
        (RecordStatus)(-100500) => unchecked((ElementStatus)(-100500)),
        _ => throw new Exception("Incorrected Record status!")
      };

    /// <summary>
    /// Reverse of RecordStatusToEMCStatus with the same four pairs, so a round trip returns its
    /// input and any other value throws.
    /// </summary>
    internal static RecordStatus EMCStatusToRecordStatus(ElementStatus status)
      => status switch
      {
        ElementStatus.None => RecordStatus.None,
        ElementStatus.AllNotCorrect => RecordStatus.AllNo,
        unchecked((ElementStatus)(-100)) => RecordStatus.Deleted,
        unchecked((ElementStatus)(-100500)) => (RecordStatus)(-100500),
        _ => throw new Exception("Incorrected Record status!")
      };

    /// <summary>
    /// Only None and Replace map, to None and Modified. ReplaceStatus.Not and any unlisted value
    /// throw, and FromReplacedResult inherits that behavior.
    /// </summary>
    internal static ProtocolResultStatus EMCStatusToRecordStatus(ReplaceStatus status)
      => status switch
      {
        ReplaceStatus.None => ProtocolResultStatus.None,
        ReplaceStatus.Replace => ProtocolResultStatus.Modified,
        ReplaceStatus.Not => throw new Exception("Incorrected Replace status!"),
        _ => throw new Exception("Incorrected Replace status!")
      };

    internal static ProtocolResultExtended FromReplacedResult(ReplaceResult other, string headerId, DateTime? date)
      => new(headerId, EMCStatusToRecordStatus(other.Status), other.Comment, date);

    /// <summary>
    /// Builds the protocol for one element and stores it under the element's HeaderId. It fills
    /// author, department, clinic and status only where they are still null, so across calls the
    /// first element supplying each value wins. Returns false with nothing changed when EndId is
    /// not a ulong.
    /// </summary>
    internal static bool TryToProtocolData(EMCElement element, Dictionary<string, ProtocolDataExtended> protocolDatas, ref RecordStatus? status, ref ObjectConcept author, ref ObjectConcept clinic, ref ObjectConcept department, out ProtocolDataExtended result)
    {
      result = default;

      if (!ulong.TryParse(element.EndId, out ulong libID))
        return false;

      ObjectConcept elementDoctor = default;
      ObjectConcept elementDepartment = default;
      ObjectConcept elementClinic = default;
      
      // The patient id is the uint part returned by GetPairID; the ushort part is discarded.
      UMKBCoreAPI.Common.Converters.GetPairID(element.PatientId, out ushort _, out uint patientID);
      ObjectConcept patientIdInfo = new()
      {
        Id = patientID,
      };

      if (element.DoctorId is not null)
      {
        UMKBCoreAPI.Common.Converters.GetPairID(element.DoctorId.Value, out var _, out uint doctorId);
        // When GetPairID yields 0 and the raw id is positive, the raw value itself is used, and
        // the uint cast keeps only its low 32 bits. A raw id of 0 or less leaves the id at 0.
        // Department and clinic below follow the same rule.
        if (doctorId == 0)
        {
          if(element.DoctorId.Value > 0)
            doctorId = (uint)element.DoctorId.Value;
        }

        elementDoctor = new()
        {
          Id = doctorId,
        };
      }

      if (element.DepartmentId is not null)
      {
        UMKBCoreAPI.Common.Converters.GetPairID(element.DepartmentId.Value, out var _, out uint departmentId);
        if (departmentId == 0)
        {
          if (element.DepartmentId.Value > 0)
            departmentId = (uint)element.DepartmentId.Value;
        }

        elementDepartment = new()
        {
          Id = departmentId,
        };
      }

      if (element.ClinicId is not null)
      {
        UMKBCoreAPI.Common.Converters.GetPairID(element.ClinicId.Value, out var _, out uint clinicId);
        if (clinicId == 0)
        {
          if (element.ClinicId.Value > 0)
            clinicId = (uint)element.ClinicId.Value;
        }

        elementClinic = new()
        {
          Id = clinicId,
        };
      }

      // The status is mapped before any shared state changes, so an unknown status throws with the
      // dictionary and ref values untouched.
      var recordStatus = EMCStatusToRecordStatus(element.Status);
      result = new()
      {
        LibId = libID,
        Events = new(),
        Date = element.CreationTime,
        Author = elementDoctor,
        Department = elementDepartment,
        Clinic = elementClinic,
        Status = recordStatus,
        SatelliteData = (ProtocolContainerAdapter)element.ProtocolSatelliteData,
        PatientId = patientIdInfo,
      };

      if (element.TextValue is not null)
        result.Text = element.TextValue;

      if (elementDoctor is not null && author is null)
        author = elementDoctor;
      if (elementDepartment is not null && department is null)
        department = elementDepartment;
      if (elementClinic is not null && clinic is null)
        clinic = elementClinic;
      if (status is null)
        status = recordStatus;

      // Dictionary.Add throws if this HeaderId is already present.
      protocolDatas.Add(element.HeaderId, result);
      return true;
    }

    /// <summary>
    /// Registers the event in eventDatas under element.Id so that clarifications can find it. It is
    /// then attached to the protocol stored under the same HeaderId or, when no such protocol
    /// exists yet, appended to the mapEventsToProtocols list for StartId.
    /// </summary>
    internal static bool TryToEventData(EMCElement element, Dictionary<string, ProtocolDataExtended> protocolDatas, Dictionary<string, EventData> eventDatas, Dictionary<string, List<EventData>> mapEventsToProtocols, out EventData result)
    {
      result = default;

      protocolDatas.TryGetValue(element.HeaderId, out ProtocolDataExtended protocolData);

      if (!ulong.TryParse(element.EndId, out ulong libID))
        return false;

      result = new()
      {
         LibId = libID,
         Clarifications = new(),
         SatelliteData = (ContainerAdapter)element.SatelliteData
      };

      if (element.Level is not null)
        result.Level = (uint)element.Level.Value;

      // Add throws if another element already used this Id.
      eventDatas.Add(element.Id, result);

      if (protocolData is null)
      {
        if (!mapEventsToProtocols.TryGetValue(element.StartId, out var events))
          mapEventsToProtocols.Add(element.StartId, events = new());

        events.Add(result);
        return true;
      }

      // The new key is one past the last key in enumeration order, or 0 when the collection is
      // empty. With keys 0, 1 and 2 added in order, the next key is 3.
      int eventId = protocolData.Events.Count == 0 ? 0 : protocolData.Events.Keys.Last() + 1;
      protocolData.Events.Add(eventId, result);
      return true;
    }

    /// <summary>
    /// The parent is looked up by StartId among both clarifications and events, and a clarification
    /// parent wins when both exist. When neither exists yet, the result goes to mapClarificationsTo
    /// under StartId, so nesting depends on the order in which elements are processed.
    /// </summary>
    internal static bool TryToClarificationData(EMCElement element, Dictionary<string, EventData> eventDatas, Dictionary<string, ClarificationData> clarificationDatas, Dictionary<string, List<ClarificationData>> mapClarificationsTo, out ClarificationData result)
    {
      result = default;

      eventDatas.TryGetValue(element.StartId, out EventData eventData);
      clarificationDatas.TryGetValue(element.StartId, out ClarificationData parentClarificationData);

      if (!ulong.TryParse(element.EndId, out ulong libID))
        return false;

      result = new()
      {
        LibId = libID,
        SatelliteData = (ContainerAdapter)element.SatelliteData,
        Clarifications = new()
      };

      if (element.Level is not null)
        result.Level = (uint)element.Level.Value;

      clarificationDatas.Add(element.Id, result);

      if (eventData is null && parentClarificationData is null)
      {
        if (!mapClarificationsTo.TryGetValue(element.StartId, out var clarifications))
          mapClarificationsTo.Add(element.StartId, clarifications = new());

        clarifications.Add(result);
        return true;
      }

      if (parentClarificationData is null)
      {
        int clarificationId = eventData.Clarifications.Count == 0 ? 0 : eventData.Clarifications.Keys.Last() + 1;
        eventData.Clarifications.Add(clarificationId, result);
      }
      else
      {
        int clarificationId = parentClarificationData.Clarifications.Count == 0 ? 0 : parentClarificationData.Clarifications.Keys.Last() + 1;
        parentClarificationData.Clarifications.Add(clarificationId, result);
      }
      return true;
    }

    /// <summary>
    /// Returns true, leaving alert at its default, when an alert is present and passes the test
    /// below. Otherwise alert becomes an internal error carrying message.
    /// </summary>
    internal static bool CheckResponseAlert(this ResponseBase response, string message, out UMKBCoreAPI.Models.Api.Responses.Alert alert)
    {
      alert = default;
      if (response is null)
      {
        alert = UMKBCoreAPI.Models.Api.Responses.Alert.GetInternalError(message, "Internal Server Error");
        return false;
      }

      if (response.Alert is null)
      {
        alert = UMKBCoreAPI.Models.Api.Responses.Alert.GetInternalError(message, "Internal Server Error");
        return false;
      }

      // Fails only when the code is not "200" and the level is not "success" at the same time. A
      // code of "500" with level "success" therefore passes.
      if (response.Alert.Code != "200" && response.Alert.Level != "success")
      {
        alert = UMKBCoreAPI.Models.Api.Responses.Alert.GetInternalError(message, "Internal Server Error");
        return false;
      }
      return true;
    }
  }
}
