/*
 * Converts between flat lists of EMC elements and nested protocol, event and clarification models,
 * in both directions. Going inward, ExtractProtocolDatasFromEMCElements scans the elements once
 * through the EMCUtility helpers. It then attaches the events and clarifications the helpers set
 * aside under a header or parent key. The record and protocol builders wrap that scan and then
 * fill empty names with one batched TryGetNameDetails lookup. Going outward, FormalizeProtocols
 * flattens the input protocols into index-keyed maps with ExecuteData, resolves name-only events
 * and clarifications through concept search, and rebuilds ProtocolData trees. TryFormalizeElement
 * and TryFormalizeProtocols turn those trees into EMC elements or ProtocolExtended objects.
 */
using EMC.Api.Base.Models;
using EMC.Api.Base.Models.Enums;
using LansaLin.Base;
using LansaLin.Base.Enums;
using LansaLin.Base.Models.Api.Request;
using LansaLin.Base.Models.Api.Request.Shared;
using LansaLin.Base.Models.Api.Request.Shared.Satellite;
using LansaLin.Core.Common;
using LansaLin.Core.Common.Models.CustomParentKeys;
using LansaLin.Core.Interfaces;
using LansaLin.Core.Interfaces.Common;
using LansaLin.Core.Models;
using LansaLin.Core.Models.ExtractedData;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using UMKBCoreAPI.Common;
using UMKBCoreAPI.Models.Api.Responses;
using UMKBCoreAPI.Models.Api.Responses.Shared;
using UMKBCoreAPI.Models.DataBase;
using EMCElement = EMC.Api.Base.Models.EMCElement;

namespace LansaLin.Core.Methods
{
    /// <summary>
    /// Holds no state of its own beyond the three injected services, so one instance can serve
    /// successive calls; every map built during a conversion is local to that call.
    /// </summary>
    public class FormalizeManager
    {
        /// <summary>
        /// Logger injected by both constructors.
        /// </summary>
        private readonly ILogger<FormalizeManager> _logger;
        /// <summary>
        /// Used for the batched name lookup and the concept searches.
        /// </summary>
        private readonly RequestManager _requestManager;
        /// <summary>
        /// Consulted by FormalizeProtocols to derive event data from protocol text when no input
        /// event carries a library id.
        /// </summary>
        private readonly IIdentificatio _identificatio;

        /// <summary>
        /// Full constructor. The name-filling methods and the formalize path dereference both
        /// _requestManager and _identificatio, so callers of those methods need an instance built
        /// here.
        /// </summary>
        public FormalizeManager(ILogger<FormalizeManager> logger, RequestManager requestManager, IIdentificatio identificatio)
        {
            _logger = logger;
            _requestManager = requestManager;
            _identificatio = identificatio;
        }

        /// <summary>
        /// Sets only the logger. _requestManager is assigned null and _identificatio keeps its
        /// default, so paths that reach either of them need the three-argument constructor.
        /// </summary>
        public FormalizeManager(ILogger<FormalizeManager> logger)
        {
            _logger = logger;
            _requestManager = null;
        }
        #region Private Methods

        /// <summary>
        /// The output dictionary is keyed by the string header key that the EMCUtility helpers
        /// assign. status, author, clinic and department start as null and are only set by the
        /// protocol helper through its ref parameters. The loop keeps the element order of the
        /// list. Each helper gets the shared lookup maps, so an event can find its protocol and a
        /// clarification can find its event or parent clarification. The two trailing loops attach
        /// whatever was parked in eventsByHeaders and clarificationsByParentKeys.
        /// </summary>
        private void ExtractProtocolDatasFromEMCElements(List<EMCElement> elements, out Dictionary<string, ProtocolDataExtended> protocolDatas, out RecordStatus? status, out ObjectConcept author, out ObjectConcept clinic, out ObjectConcept department)
        {
            protocolDatas = new Dictionary<string, ProtocolDataExtended>();
            // Index from element key to event, filled by the event helper and read by the
            // clarification helper and by the final attach loop.
            var eventsByKeys = new Dictionary<string, EventData>();
            // Index from element key to clarification, so a nested clarification can be attached
            // under another clarification rather than an event.
            var clarificationsByKeys = new Dictionary<string, ClarificationData>();
            status = null;
            author = null;
            clinic = null;
            department = null;

            // Events the event helper parks per header key, attached to their protocol after the
            // scan.
            var eventsByHeaders = new Dictionary<string, List<EventData>>();
            // Clarifications the helper parks per parent key, where the parent may be an event or
            // another clarification.
            var clarificationsByParentKeys = new Dictionary<string, List<ClarificationData>>();

            int? nextKey = null;
            // The helpers' boolean results do not change control flow: true leads to continue and
            // false leads to break out of the switch, and both move on to the next element.
            foreach (var item in elements)
            {
                nextKey = null;
                switch (item.Type)
                {
                    case ElementType.Protocol:

                        if (EMCUtility.TryToProtocolData(item, protocolDatas, ref status, ref author, ref clinic, ref department, out _))
                        {
                            continue;
                        }
                        break;

                    case ElementType.Event:

                        if (EMCUtility.TryToEventData(item, protocolDatas, eventsByKeys, eventsByHeaders, out _))
                        {
                            continue;
                        }
                        break;
                    case ElementType.Clarification:
                        if (EMCUtility.TryToClarificationData(item, eventsByKeys, clarificationsByKeys, clarificationsByParentKeys, out _))
                        {
                            continue;
                        }
                        break;

                    default:
                        break;
                }
            }

            // Events deferred per header are added to their protocol. A header without a protocol
            // element is skipped, and later headers are still processed.
            foreach (var elementsByHeader in eventsByHeaders)
            {
                if (!protocolDatas.TryGetValue(elementsByHeader.Key, out ProtocolDataExtended protocol))
                {
                    continue;
                }

                // Numbering continues after the last key already present. For example, a protocol
                // whose Events has keys 0, 1 and 2 gets its two deferred events at keys 3 and 4,
                // and an empty Events starts at 0.
                nextKey = protocol.Events.Count == 0 ? 0 : protocol.Events.Keys.Last() + 1;
                foreach (var item in elementsByHeader.Value)
                {
                    protocol.Events.Add(nextKey.Value, item);
                    nextKey += 1;
                }
            }

            // Each parked group is attached under the node whose key matches the group key,
            // appended after the existing children in the same way as the events above.
            foreach (var clarificationsByParentKey in clarificationsByParentKeys)
            {
                Dictionary<int, ClarificationData> children = null;
                // Both lookups run, and an event with the key takes precedence over a
                // clarification with the same key. A key that matches neither is skipped, and the
                // parked clarifications under it are not placed anywhere.
                eventsByKeys.TryGetValue(clarificationsByParentKey.Key, out EventData eventData);
                clarificationsByKeys.TryGetValue(clarificationsByParentKey.Key, out ClarificationData clarificationData);

                if (eventData != null)
                {
                    children = eventData.Clarifications;
                }
                else if (clarificationData != null)
                {
                    children = clarificationData.Clarifications;
                }
                else
                {
                    continue;
                }

                // Same numbering rule as for events. A parent that already has children keyed 0
                // and 1 receives its parked clarifications from key 2 onward. Dictionary.Add
                // throws if a computed key is already taken.
                nextKey = children.Count == 0 ? 0 : children.Keys.Last() + 1;
                foreach (var item in clarificationsByParentKey.Value)
                {
                    children.Add(nextKey.Value, item);
                    nextKey += 1;
                }
            }
        }

        #endregion

        #region Public Methods

        #region Перевод в Api.Request.Record

        /// <summary>
        /// The patient id and date come from the caller, while status, clinic, department and
        /// author come from the protocol elements found by the extraction. Returns false with a
        /// null record when no protocol element set a status. Otherwise it returns true even if
        /// name filling fails, because the result of TryFillNamesForRecord is ignored.
        /// </summary>
        public bool TryEMCElementsToRecord(uint patientId, DateTime dateTime, List<EMCElement> elements, out Record record)
        {
            record = null;
            ExtractProtocolDatasFromEMCElements(elements, out Dictionary<string, ProtocolDataExtended> protocolDatas, out RecordStatus? status, out ObjectConcept author, out ObjectConcept clinic, out ObjectConcept department);

            // Without a protocol element no status is set, and there is no record.
            if (!status.HasValue)
            {
                return false;
            }

            record = new Record()
            {
                Patient = new ObjectConcept() { Id = patientId },
                Status = status.Value,
                Date = dateTime,
                Clinic = clinic,
                Department = department,
                Author = author,
                Protocols = new List<Protocol>()
            };

            // Protocols are appended in the extraction dictionary's enumeration order, each
            // converted through ToProtocol.
            foreach (var item in protocolDatas)
            {
                ProtocolExtended protocol = item.Value.ToProtocol();
                record.Protocols.Add(protocol);
            }

            // Runs after all protocols are added, so one lookup covers the header fields and every
            // protocol, event and clarification.
            TryFillNamesForRecord(record);

            return true;
        }

        #endregion

        #region Перевод в Dictionary<string, LansaLin.Base.Models.Api.Request.Shared.ProtocolExtended>
        /// <summary>
        /// Every input key appears in the output. It is preset to null and replaced only when that
        /// group's extraction yields a protocol under the same header key. Protocols in a group
        /// under any other header key are discarded, and the per-group status, author, clinic and
        /// department are not used. Always returns true, even when the name lookup fails.
        /// </summary>
        public bool TryEMCElementsToProtocols(Dictionary<string, List<EMCElement>> elements, out Dictionary<string, ProtocolExtended> protocols)
        {
            protocols = elements.ToDictionary(k => k.Key, v => (ProtocolExtended)null);
            foreach (var element in elements)
            {
                // Each group is extracted on its own, so events and clarifications can only find
                // parents within the same group.
                ExtractProtocolDatasFromEMCElements(element.Value, out Dictionary<string, ProtocolDataExtended> protocolDatas, out RecordStatus? status, out ObjectConcept author, out ObjectConcept clinic, out ObjectConcept department);

                if (protocolDatas.TryGetValue(element.Key, out ProtocolDataExtended protocolData))
                {
                    protocols[element.Key] = protocolData.ToProtocol();
                }
            }

            TryFillNamesForProtocols(protocols);
            return true;
        }


        /// <summary>
        /// Groups the flat list by HeaderId, keeping each group's elements in list order, and
        /// delegates to the dictionary overload. For example, elements with header ids A, B, A form
        /// groups A with two elements and B with one.
        /// </summary>
        public bool TryEMCElementsToProtocols(List<EMCElement> elements, out Dictionary<string, ProtocolExtended> protocols)
        {
            var protocolElements = new Dictionary<string, List<EMCElement>>();

            foreach (var item in elements)
            {
                if (!protocolElements.TryGetValue(item.HeaderId, out List<EMCElement> emcElements))
                {
                    protocolElements.Add(item.HeaderId, emcElements = new List<EMCElement>());
                }

                emcElements.Add(item);
            }

            TryEMCElementsToProtocols(protocolElements, out protocols);

            return true;
        }

        #endregion

        #region Заполнение Имен по ЛибИд             

        /// <summary>
        /// Получить все либ ид для данного типа рекорда. Так же проверяем имена на пустоту
        /// </summary>
        private void GetIdsByClarifications(List<Clarification> clarifications, HashSet<ulong> ulongIds)
        {
            if (clarifications == null || clarifications.Count == 0)
                return;

            foreach (var clarification in clarifications)
            {
                if (string.IsNullOrEmpty(clarification.Name))
                {
                    var entityLib = Converters.GetLib(clarification.LibId);
                    if (Consts.GET_NAMES_LIBS.Contains(entityLib))
                    {
                        ulongIds.Add(clarification.LibId);
                    }
                }
                // Recursion stops at the null or empty check at the top, which also makes a null
                // child list harmless.
                GetIdsByClarifications(clarification.Clarifications, ulongIds);
            }
        }

        /// <summary>
        /// Заполнить имена по либ ид для данного типа рекорда
        /// </summary>
        private void FillNamesForClarifications(List<Clarification> clarifications, Dictionary<ulong, List<FieldsNames>> result)
        {
            if (clarifications == null || clarifications.Count == 0)
                return;

            foreach (var clarification in clarifications)
            {
                if (string.IsNullOrEmpty(clarification.Name) && result.TryGetValue(clarification.LibId, out List<FieldsNames> names) && names.Count > 0)
                {
                    clarification.Name = names[0].Text;
                }
                FillNamesForClarifications(clarification.Clarifications, result);
            }
        }

        /// <summary>
        /// Получить NameDetails для пациента, автора, отделения, клиники, либ ид, имен событий, имен уточнений
        /// </summary>
        public bool TryFillNamesForProtocols(Dictionary<string, ProtocolExtended> protocols)
        {
            var ulongIds = new HashSet<ulong>();
            foreach (var item in protocols)
            {
                // A group without a protocol element has a null entry, and it has no names.
                var protocol = item.Value;
                if (protocol is null)
                {
                    continue;
                }
                if (protocol.Patient is not null && string.IsNullOrEmpty(protocol.Patient.Name))
                {
                    // The patient, author, department and clinic ids are turned into long ids with
                    // GetLongID and a fixed first argument. The fill pass below repeats the same
                    // argument so that it produces the same dictionary key.
                    var ulongId = Converters.GetLongID(119, protocol.Patient.Id);
                    ulongIds.Add(ulongId);
                }

                if (protocol.Author is not null && string.IsNullOrEmpty(protocol.Author.Name))
                {
                    var ulongId = Converters.GetLongID(120, protocol.Author.Id);
                    ulongIds.Add(ulongId);
                }

                if (protocol.Department is not null && string.IsNullOrEmpty(protocol.Department.Name))
                {
                    var ulongId = Converters.GetLongID(121, protocol.Department.Id);
                    ulongIds.Add(ulongId);
                }

                if (protocol.Clinic is not null && string.IsNullOrEmpty(protocol.Clinic.Name))
                {
                    var ulongId = Converters.GetLongID(121, protocol.Clinic.Id);
                    ulongIds.Add(ulongId);
                }

                // Protocol and event ids are already long library ids and are used directly. They
                // are only requested when their library is listed in GET_NAMES_LIBS.
                if (string.IsNullOrEmpty(protocol.Name))
                {
                    var entityLib = Converters.GetLib(protocol.LibId);
                    if (Consts.GET_NAMES_LIBS.Contains(entityLib))
                    {
                        ulongIds.Add(protocol.LibId);
                    }
                }

                foreach (var evnt in protocol.Events)
                {
                    if (string.IsNullOrEmpty(evnt.Name))
                    {
                        var entityLib = Converters.GetLib(evnt.LibId);
                        if (Consts.GET_NAMES_LIBS.Contains(entityLib))
                        {
                            ulongIds.Add(evnt.LibId);
                        }
                    }

                    GetIdsByClarifications(evnt.Clarifications, ulongIds);
                }
            }

            // One request covers every protocol in the dictionary, and ids shared by several
            // protocols are sent once.
            if (!_requestManager.TryGetNameDetails(ulongIds.ToList(), out Dictionary<ulong, List<FieldsNames>> nameDetails))
            {
                //! Не смоглил получить NameDetails, значит и для самого рекорда тоже
                return false;
            }

            // Second pass: it reapplies the empty-name checks, so a name filled by an earlier
            // protocol through a shared object is not overwritten.
            foreach (var item in protocols)
            {
                var protocol = item.Value;
                if (protocol is null)
                {
                    continue;
                }
                if (protocol.Patient is not null && string.IsNullOrEmpty(protocol.Patient.Name))
                {
                    var ulongId = Converters.GetLongID(119, protocol.Patient.Id);
                    if (nameDetails.TryGetValue(ulongId, out List<FieldsNames> names) && names.Count > 0)
                    {
                        protocol.Patient.Name = names[0].Text;
                    }
                }

                if (protocol.Author is not null && string.IsNullOrEmpty(protocol.Author.Name))
                {
                    var ulongId = Converters.GetLongID(120, protocol.Author.Id);
                    if (nameDetails.TryGetValue(ulongId, out List<FieldsNames> names) && names.Count > 0)
                    {
                        protocol.Author.Name = names[0].Text;
                    }
                }

                if (protocol.Department is not null && string.IsNullOrEmpty(protocol.Department.Name))
                {
                    var ulongId = Converters.GetLongID(121, protocol.Department.Id);
                    if (nameDetails.TryGetValue(ulongId, out List<FieldsNames> names) && names.Count > 0)
                    {
                        protocol.Department.Name = names[0].Text;
                    }
                }

                if (protocol.Clinic is not null && string.IsNullOrEmpty(protocol.Clinic.Name))
                {
                    var ulongId = Converters.GetLongID(121, protocol.Clinic.Id);
                    if (nameDetails.TryGetValue(ulongId, out List<FieldsNames> names) && names.Count > 0)
                    {
                        protocol.Clinic.Name = names[0].Text;
                    }
                }

                // The library check from the first pass is not repeated here; an id that was not
                // requested cannot be found in nameDetails.
                if (string.IsNullOrEmpty(protocol.Name) && nameDetails.TryGetValue(protocol.LibId, out List<FieldsNames> protocolNames) && protocolNames.Count > 0)
                {
                    protocol.Name = protocolNames[0].Text;
                }

                foreach (var evnt in protocol.Events)
                {
                    if (string.IsNullOrEmpty(evnt.Name) && nameDetails.TryGetValue(evnt.LibId, out List<FieldsNames> names) && names.Count > 0)
                    {
                        evnt.Name = names[0].Text;
                    }

                    // Fills the event's clarification tree from the same result set.
                    FillNamesForClarifications(evnt.Clarifications, nameDetails);
                }
            }

            return true;
        }

        /// <summary>
        /// Same two-pass scheme as TryFillNamesForProtocols, applied to the record header fields
        /// once and then to every protocol, event and clarification in the record. Returns false
        /// and leaves the record unchanged when the name lookup fails.
        /// </summary>
        public bool TryFillNamesForRecord(Record record)
        {
            var ulongIds = new HashSet<ulong>();
            if (record.Patient is not null && string.IsNullOrEmpty(record.Patient.Name))
            {
                var ulongId = Converters.GetLongID(119, record.Patient.Id);
                ulongIds.Add(ulongId);
            }

            if (record.Author is not null && string.IsNullOrEmpty(record.Author.Name))
            {
                var ulongId = Converters.GetLongID(120, record.Author.Id);
                ulongIds.Add(ulongId);
            }

            if (record.Department is not null && string.IsNullOrEmpty(record.Department.Name))
            {
                var ulongId = Converters.GetLongID(121, record.Department.Id);
                ulongIds.Add(ulongId);
            }

            if (record.Clinic is not null && string.IsNullOrEmpty(record.Clinic.Name))
            {
                var ulongId = Converters.GetLongID(121, record.Clinic.Id);
                ulongIds.Add(ulongId);
            }

            // Protocol names are collected alongside the header ids, so the whole record needs a
            // single request.
            foreach (var protocol in record.Protocols)
            {
                if (string.IsNullOrEmpty(protocol.Name))
                {
                    var entityLib = Converters.GetLib(protocol.LibId);
                    if (Consts.GET_NAMES_LIBS.Contains(entityLib))
                    {
                        ulongIds.Add(protocol.LibId);
                    }
                }

                foreach (var evnt in protocol.Events)
                {
                    if (string.IsNullOrEmpty(evnt.Name))
                    {
                        var entityLib = Converters.GetLib(evnt.LibId);
                        if (Consts.GET_NAMES_LIBS.Contains(entityLib))
                        {
                            ulongIds.Add(evnt.LibId);
                        }
                    }

                    GetIdsByClarifications(evnt.Clarifications, ulongIds);
                }
            }

            // The lookup is all or nothing for the record: when it fails, the header fields are
            // not filled either.
            if (!_requestManager.TryGetNameDetails(ulongIds.ToList(), out Dictionary<ulong, List<FieldsNames>> nameDetails))
            {
                //! Не смоглил получить NameDetails, значит и для рекорда тоже получить не смогу
                return false;
            }

            // Fill pass: each name that is still empty takes the first text returned for its id,
            // and an id with no entry or an empty list leaves the name unchanged.
            if (record.Patient is not null && string.IsNullOrEmpty(record.Patient.Name))
            {
                var ulongId = Converters.GetLongID(119, record.Patient.Id);
                if (nameDetails.TryGetValue(ulongId, out List<FieldsNames> names) && names.Count > 0)
                {
                    record.Patient.Name = names[0].Text;
                }
            }

            if (record.Author is not null && string.IsNullOrEmpty(record.Author.Name))
            {
                var ulongId = Converters.GetLongID(120, record.Author.Id);
                if (nameDetails.TryGetValue(ulongId, out List<FieldsNames> names) && names.Count > 0)
                {
                    record.Author.Name = names[0].Text;
                }
            }

            if (record.Patient is not null && string.IsNullOrEmpty(record.Patient.Name))
            {
                var ulongId = Converters.GetLongID(119, record.Patient.Id);
                if (nameDetails.TryGetValue(ulongId, out List<FieldsNames> names) && names.Count > 0)
                {
                    record.Patient.Name = names[0].Text;
                }
            }

            if (record.Department is not null && string.IsNullOrEmpty(record.Department.Name))
            {
                var ulongId = Converters.GetLongID(121, record.Department.Id);
                if (nameDetails.TryGetValue(ulongId, out List<FieldsNames> names) && names.Count > 0)
                {
                    record.Department.Name = names[0].Text;
                }
            }

            if (record.Clinic is not null && string.IsNullOrEmpty(record.Clinic.Name))
            {
                var ulongId = Converters.GetLongID(121, record.Clinic.Id);
                if (nameDetails.TryGetValue(ulongId, out List<FieldsNames> names) && names.Count > 0)
                {
                    record.Clinic.Name = names[0].Text;
                }
            }

            // Protocol, event and clarification names are filled after the header fields, using
            // the keys gathered in the first pass.
            foreach (var protocol in record.Protocols)
            {
                if (string.IsNullOrEmpty(protocol.Name) && nameDetails.TryGetValue(protocol.LibId, out List<FieldsNames> protocolNames) && protocolNames.Count > 0)
                {
                    protocol.Name = protocolNames[0].Text;
                }

                foreach (var evnt in protocol.Events)
                {
                    if (string.IsNullOrEmpty(evnt.Name) && nameDetails.TryGetValue(evnt.LibId, out List<FieldsNames> names) && names.Count > 0)
                    {
                        evnt.Name = names[0].Text;
                    }

                    FillNamesForClarifications(evnt.Clarifications, nameDetails);
                }
            }

            return true;
        }

        #endregion
        #endregion

        /// <summary>
        /// Throws when protocolDatas is null and returns false when it is empty, leaving both
        /// outputs null. Otherwise all protocols get one new GUID string as the shared record
        /// header id. emcElements gets every element that each protocol's conversion produces, in
        /// dictionary order, and protocolEMCElementMap maps each input key to that protocol's own
        /// top-level element.
        /// </summary>
        private bool TryProtocolDatasToEMCElements(Dictionary<int, ProtocolData> protocolDatas, RecordStatus status, uint patientId, DateTime creationTime, uint? clinicId, uint? departmentId, uint? authorId, out List<EMCElement> emcElements, out Dictionary<int, EMCElement> protocolEMCElementMap)
        {
            emcElements = null;
            protocolEMCElementMap = null;
            if (protocolDatas == null)
            {
                throw new NullReferenceException("Параметр protocolDatas пуст!");
            }

            if (protocolDatas.Count == 0)
            {
                return false;
            }

            emcElements = new List<EMCElement>();
            protocolEMCElementMap = new Dictionary<int, EMCElement>();
            var recordHeaderId = Guid.NewGuid().ToString();

            foreach (var item in protocolDatas)
            {
                // The caller passes short ids, and GetLongID turns them into long ids with a fixed
                // first argument per kind. A null clinic, department or author id stays null
                // instead of being converted.
                var pId = Converters.GetLongID(119, patientId);

                ulong? clId = null;
                ulong? depId = null;
                ulong? auId = null;

                if (clinicId != null)
                    clId = Converters.GetLongID(121, clinicId.Value);

                if (departmentId != null)
                    depId = Converters.GetLongID(121, departmentId.Value);

                if (authorId != null)
                    auId = Converters.GetLongID(120, authorId.Value);

                // ToEMCElement returns the protocol's own element and, through localEMCElements,
                // the element list that is appended to the combined output.
                EMCElement protocolEMC = item.Value.ToEMCElement(recordHeaderId, status, pId, creationTime, clId, depId, auId, out _, out List<EMCElement> localEMCElements);
                emcElements.AddRange(localEMCElements);
                protocolEMCElementMap.Add(item.Key, protocolEMC);
            }

            return true;
        }

        /// <summary>
        /// Same guards as TryProtocolDatasToEMCElements: it throws on null and returns false on
        /// empty. Each protocol is converted with ToProtocolExtended, which is given the raw short
        /// ids. The list follows the dictionary's enumeration order and has no entries for input
        /// positions that formed no protocol.
        /// </summary>
        private bool TryProtocolDatasToProtocols(Dictionary<int, ProtocolData> protocolDatas, RecordStatus status, uint patientId, DateTime creationTime, uint? clinicId, uint? departmentId, uint? authorId, out List<ProtocolExtended> resultProtocols)
        {
            resultProtocols = null;
            if (protocolDatas == null)
            {
                throw new NullReferenceException("Параметр protocolDatas пуст!");
            }

            if (protocolDatas.Count == 0)
            {
                return false;
            }

            resultProtocols = new List<ProtocolExtended>();

            foreach (var item in protocolDatas)
            {
                var resultData = item.Value.ToProtocolExtended(status, patientId, creationTime, clinicId, departmentId, authorId);
                resultProtocols.Add(resultData);
            }

            return true;
        }

        /// <summary>
        /// Сформировать EMC для входного ProtocolDatas 
        /// </summary>
        public bool TryFormalizeElement(List<Protocol> protocols, RecordStatus status, uint patientId, DateTime creationTime, uint? clinicId, uint? departmentId, uint? authorId, out List<EMCElement> EMCElements, out Dictionary<int, EMCElement> protocolEMCElementMap, out Alert alert)
        {
            alert = null;
            protocolEMCElementMap = null;
            EMCElements = null;

            // Returns an empty dictionary when nothing could be formed. That becomes a bad-request
            // alert, while any other false return leaves alert null.
            var protocolDatas = FormalizeProtocols(protocols, patientId);
            if (protocolDatas is null || protocolDatas.Count == 0)
            {
                alert = Alert.GetBadRequest("Не удалось сформировать ни одного протокола!");
                return false;
            }

            if (!TryProtocolDatasToEMCElements(protocolDatas, status, patientId, creationTime, clinicId, departmentId, authorId, out EMCElements, out Dictionary<int, EMCElement> protocolEMCMap))
            {
                return false;
            }

            protocolEMCElementMap = new Dictionary<int, EMCElement>();

            // Rebuilds the map so that it has one entry for every position in the input list. For
            // example, with three input protocols where the one at index 1 was null or empty, the
            // map is 0 to its element, 1 to null, and 2 to its element.
            for (int i = 0; i < protocols.Count; i++)
            {
                if (!protocolEMCMap.TryGetValue(i, out var protocolEMCElement))
                {
                    protocolEMCElementMap.Add(i, null);
                    continue;
                }
                protocolEMCElementMap.Add(i, protocolEMCElement);
            }
            return true;
        }

        /// <summary>
        /// Сформировать ProtocolExtended для входного ProtocolDatas 
        /// </summary>
        public bool TryFormalizeProtocols(List<Protocol> protocols, RecordStatus status, uint patientId, DateTime creationTime, uint? clinicId, uint? departmentId, uint? authorId, out List<ProtocolExtended> resultProtocols, out Alert alert)
        {
            alert = null;
            resultProtocols = null;

            var protocolDatas = FormalizeProtocols(protocols, patientId);
            if (protocolDatas is null || protocolDatas.Count == 0)
            {
                alert = Alert.GetBadRequest("Не удалось сформировать ни одного протокола!");
                return false;
            }

            if (!TryProtocolDatasToProtocols(protocolDatas, status, patientId, creationTime, clinicId, departmentId, authorId, out resultProtocols))
            {
                return false;
            }

            return true;
        }

        #region FormalizeProtocols 

        /// <summary>
        /// The returned dictionary is keyed by the protocol's index in the input list. ExecuteData
        /// flattens the input into maps. Text identification runs only when no event carries a
        /// library id, and FillEventDatas and then FillClarificationDatas resolve the event and
        /// clarification maps. FillTextData adds the missing texts. The final loop builds one
        /// ProtocolData for each indexed protocol that has text or resolved events.
        /// </summary>
        private Dictionary<int, ProtocolData> FormalizeProtocols(List<Protocol> protocols, uint patientId)
        {
            Dictionary<int, ProtocolData> protocolDatas = new Dictionary<int, ProtocolData>();

            ExecuteData(
                protocols,
                protocolDataMaps: out ProtocolExtractedData protocolDataMaps,
                eventDataMaps: out EventExtractedData eventDataMaps,
                clarificationDataMaps: out ClarificationExtractedData clarificationDataMaps);

            // The short-circuit skips TrySetDataByText as soon as any event has a positive LibId.
            // When identification runs and fails, the empty dictionary is returned, which both
            // callers report as a bad request.
            if (eventDataMaps.EventLibIdMap.Count == 0 && !_identificatio.TrySetDataByText(patientId, protocolDataMaps, eventDataMaps, clarificationDataMaps))
            {
                return protocolDatas;
            }

            // Keys are event keys of the kind ParentKey1 creates, built from the protocol index
            // and the event index, so events can later be matched back to their protocol.
            var eventDatas = new Dictionary<IParentKeyIV, EventData>();

            FillEventDatas(eventDatas, eventDataMaps);

            // Must follow FillEventDatas: clarifications are attached only to event entries that
            // already exist, and with no events the step returns at once.
            FillClarificationDatas(eventDatas, clarificationDataMaps);

            // Runs after the resolution steps and only adds texts for indices that do not yet have
            // an entry, so texts already in the map are kept.
            FillTextData(protocols, protocolDataMaps);

            // Only indices in ProtocolLibIdMap produce a protocol; an index present only in
            // ProtocolNameMap is not emitted here.
            foreach (var protocolLibIdKVP in protocolDataMaps.ProtocolLibIdMap)
            {
                protocolDataMaps.ProtocolNameMap.TryGetValue(protocolLibIdKVP.Key, out string name);
                protocolDataMaps.ProtocolTextMap.TryGetValue(protocolLibIdKVP.Key, out string text);
                protocolDataMaps.ProtocolDataMap.TryGetValue(protocolLibIdKVP.Key, out ProtocolContainerAdapter satelliteData);

                // The query is deferred, so each later Any() and the foreach below evaluate the
                // filter over eventDatas again.
                var relativeEventDatas = eventDatas.Where(kvp => kvp.Key.EqualParent(protocolLibIdKVP.Key));

                // A protocol needs either text or at least one resolved event; for example, a
                // protocol whose events were all left unresolved by concept search and that has
                // blank text is left out.
                if (string.IsNullOrWhiteSpace(text) && !relativeEventDatas.Any()) continue;

                // GroupId is read from the input list, which works because the dictionary key is
                // the original protocol index.
                var protocol = new ProtocolData()
                {
                    LibId = protocolLibIdKVP.Value,
                    Name = name,
                    SatelliteData = satelliteData,
                    Text = text,
                    GroupId = protocols[protocolLibIdKVP.Key].GroupId
                };

                protocolDatas.Add(protocolLibIdKVP.Key, protocol);
                if (!relativeEventDatas.Any()) continue;

                var relativeEventDatasMap = new Dictionary<int, EventData>();
                foreach (var item in relativeEventDatas)
                {
                    // Events are keyed by their original index within the protocol, so gaps are
                    // possible. If events 0 and 2 resolved and event 1 did not, the keys are 0 and
                    // 2.
                    relativeEventDatasMap.Add(item.Key.Current, item.Value);

                    // A Level of 0 means it was not set or that concept search gave a value that
                    // did not parse, and it is replaced with a fixed default.
                    if (item.Value.Level == 0)
                    {
                        item.Value.Level = 1065;
                    }

                    if (item.Value.Clarifications == null)
                    {
                        continue;
                    }

                    // Only first-level clarifications get the default Level; nested clarifications
                    // keep whatever Level they have.
                    foreach (var clarificationItem in item.Value.Clarifications)
                    {
                        if (clarificationItem.Value.Level == 0)
                        {
                            clarificationItem.Value.Level = 1063;
                        }
                    }
                }

                if (relativeEventDatas.Any())
                {
                    protocol.Events = relativeEventDatasMap;
                }
            }

            return protocolDatas;
        }

        /// <summary>
        /// Adds the raw text for each non-null protocol that has no entry yet, which covers
        /// protocols whose text was null or whitespace. Those can get a null or blank text, and
        /// FormalizeProtocols later drops them unless they have resolved events.
        /// </summary>
        private static void FillTextData(List<Protocol> protocols, ProtocolExtractedData protocolDatas)
        {
            for (int i = 0; i < protocols.Count; i++)
            {
                Protocol protocol = protocols[i];

                if (protocol is null || protocolDatas.ProtocolTextMap.ContainsKey(i))
                {
                    continue;
                }

                protocolDatas.ProtocolTextMap.Add(i, protocol.Text);
            }
        }

        /// <summary>
        /// Flattens the input tree into separate maps for names, library ids, values and satellite
        /// data, all keyed by position. Protocols use their list index, events use ParentKey1 of
        /// protocol index and event index, and clarifications use nested ParentKeyIKeyFixed keys.
        /// The same position key links the data from every map back to one node.
        /// </summary>
        private void ExecuteData(
            List<Protocol> protocols,
            out ProtocolExtractedData protocolDataMaps,
            out EventExtractedData eventDataMaps,
            out ClarificationExtractedData clarificationDataMaps)
        {
            protocolDataMaps = new ProtocolExtractedData();
            eventDataMaps = new EventExtractedData();
            clarificationDataMaps = new ClarificationExtractedData();

            for (int protocolIndex = 0; protocolIndex < protocols.Count; protocolIndex++)
            {
                Protocol protocol = protocols[protocolIndex];
                // && binds tighter than ||, so a protocol is skipped when it is null, or when its
                // text is blank and it has no events. A protocol with blank text but at least one
                // event is kept.
                if (protocol is null || string.IsNullOrWhiteSpace(protocol.Text) && (protocol.Events is null || protocol.Events.Count == 0))
                {
                    continue;
                }

                // A positive LibId wins, and the name is recorded only when there is no usable
                // LibId. A protocol with neither reaches no identity map.
                if (protocol.LibId > 0)
                {
                    protocolDataMaps.ProtocolLibIdMap.Add(protocolIndex, protocol.LibId);
                }
                else if (!string.IsNullOrWhiteSpace(protocol.Name))
                {
                    protocolDataMaps.ProtocolNameMap.Add(protocolIndex, protocol.Name);
                }

                if (protocol.SatelliteData is not null)
                {
                    protocolDataMaps.ProtocolDataMap.Add(protocolIndex, protocol.SatelliteData);
                }

                if (!string.IsNullOrWhiteSpace(protocol.Text))
                {
                    protocolDataMaps.ProtocolTextMap.Add(protocolIndex, protocol.Text);
                }

                if (protocol.Events is null)
                {
                    continue;
                }

                for (int eventIndex = 0; eventIndex < protocol.Events.Count; eventIndex++)
                {
                    IParentKeyIV eventKey = new ParentKey1(protocolIndex, eventIndex);

                    Event evnt = protocol.Events[eventIndex];
                    // An event may be recorded in both the name and library-id maps.
                    // FillEventDatas sends only events without a LibId to concept search and
                    // copies the input name onto those with one.
                    if (!string.IsNullOrWhiteSpace(evnt.Name))
                    {
                        eventDataMaps.EventNameMap.Add(eventKey, evnt.Name);
                    }

                    if (evnt.LibId > 0)
                    {
                        eventDataMaps.EventLibIdMap.Add(eventKey, evnt.LibId);
                    }

                    if (evnt.Value.HasValue)
                    {
                        eventDataMaps.EventValueMap.Add(eventKey, evnt.Value.Value);
                    }

                    if (evnt.SatelliteData is not null)
                    {
                        eventDataMaps.EventDataMap.Add(eventKey, evnt.SatelliteData);
                    }

                    if (evnt.Clarifications is null || evnt.Clarifications.Count == 0)
                    {
                        continue;
                    }

                    // Each clarification's index within the event becomes the last part of its
                    // key.
                    for (int clarificationIndex = 0; clarificationIndex < evnt.Clarifications.Count; clarificationIndex++)
                    {
                        GetClarifications(evnt.Clarifications[clarificationIndex], clarificationDataMaps, eventKey, clarificationIndex);
                    }
                }
            }
        }

        /// <summary>
        /// Recursive. Each level wraps its parent key with its own index. For example,
        /// sub-clarification 0 of clarification 2 of event 1 in protocol 0 is keyed
        /// ParentKeyIKeyFixed(ParentKeyIKeyFixed(ParentKey1(0, 1), 2), 0). Names, library ids,
        /// values and satellite data are each recorded only when present.
        /// </summary>
        private static void GetClarifications(Clarification clarification, ClarificationExtractedData clarificationDataMaps, IParentKeyIV parentKey, int currentKey)
        {
            var clarificationKey = new ParentKeyIKeyFixed(parentKey, currentKey);
            if (!string.IsNullOrWhiteSpace(clarification.Name))
            {
                clarificationDataMaps.ClarificationNameMap.Add(clarificationKey, clarification.Name);
            }

            if (clarification.LibId > 0)
            {
                clarificationDataMaps.ClarificationLibIdMap.Add(clarificationKey, clarification.LibId);
            }

            if (clarification.Value.HasValue)
            {
                clarificationDataMaps.ClarificationValueMap.Add(clarificationKey, clarification.Value.Value);
            }

            if (clarification.SatelliteData is not null)
            {
                clarificationDataMaps.ClarificationDataMap.Add(clarificationKey, clarification.SatelliteData);
            }

            // Leaves have no children list or an empty one, which ends the recursion.
            if (clarification.Clarifications is null || clarification.Clarifications.Count == 0) return;

            for (int i = 0; i < clarification.Clarifications.Count; i++)
            {
                GetClarifications(clarification.Clarifications[i], clarificationDataMaps, clarificationKey, i);
            }
        }

        /// <summary>
        /// Resolves clarifications in the same way FillEventDatas resolves events. Name-only
        /// clarifications go to concept search, and those with a library id are taken directly.
        /// Values and satellite data are then copied onto whatever resolved, and
        /// SetClarificationDatas links the results into the event tree. With no resolved events it
        /// returns at once, leaving every clarification unattached.
        /// </summary>
        private void FillClarificationDatas(Dictionary<IParentKeyIV, EventData> eventDatas, ClarificationExtractedData clarificationDataMaps)
        {
            if (eventDatas.Count == 0) return;

            var localClarificationDatas = new Dictionary<ParentKeyIKeyFixed, ClarificationData>();

            if (clarificationDataMaps.ClarificationNameMap.Count > 0)
            {
                var clarificationsNameMap = new Dictionary<ParentKeyIKeyFixed, string>();
                foreach (var item in clarificationDataMaps.ClarificationNameMap)
                {
                    // A clarification goes to concept search only when it has no LibId and
                    // IsContainsParent matches it against the resolved event keys. Because of that
                    // exclusion, the library-id loop below never adds a key that this step has
                    // already added.
                    if (item.Key.IsContainsParent(eventDatas.Keys) && !clarificationDataMaps.ClarificationLibIdMap.TryGetValue(item.Key, out _))
                    {
                        clarificationsNameMap.Add(item.Key, item.Value);
                    }
                }

                if (clarificationsNameMap.Count > 0)
                {
                    // The search is limited to one concept group id, and the results are keyed the
                    // same way as the request map.
                    _requestManager.TrySearchConcepts(new HashSet<ushort>() { 25 }, clarificationsNameMap, out Dictionary<ParentKeyIKeyFixed, List<SearchConcept>> concepts);

                    foreach (var item in concepts)
                    {
                        // Takes the first candidate, in the order returned, whose Chance is
                        // strictly above 0.97. Candidates at 0.99 then 0.98 give the 0.99 one, and
                        // a list whose best is 0.97 gives no clarification.
                        var match = item.Value.FirstOrDefault(c => c.Chance > 0.97);
                        if (match != null)
                        {
                            // A Level that does not parse becomes 0, which FormalizeProtocols
                            // later replaces with the default.
                            uint.TryParse(match.Level, out uint level);

                            localClarificationDatas.Add(item.Key, new ClarificationData()
                            {
                                Name = match.Name,
                                LibId = Converters.GetLongID(match.Lib, match.Id),
                                Level = level
                            });
                        }
                    }
                }
            }

            // These are added without checking for a resolved parent; SetClarificationDatas drops
            // those whose parent is never found.
            if (clarificationDataMaps.ClarificationLibIdMap.Count > 0)
            {
                foreach (var item in clarificationDataMaps.ClarificationLibIdMap)
                {
                    var cData = new ClarificationData
                    {
                        LibId = item.Value
                    };

                    localClarificationDatas.Add(item.Key, cData);

                    // The input name is copied unchanged and is not checked against the library.
                    if (clarificationDataMaps.ClarificationNameMap.TryGetValue(item.Key, out string name))
                    {
                        cData.Name = name;
                    }
                }
            }

            // Values and satellite data apply only to clarifications that resolved; data for an
            // unresolved position is discarded.
            if (clarificationDataMaps.ClarificationValueMap.Count > 0)
            {
                foreach (var item in clarificationDataMaps.ClarificationValueMap)
                {
                    if (localClarificationDatas.TryGetValue(item.Key, out ClarificationData cData))
                    {
                        cData.Value = item.Value;
                    }
                }
            }

            if (clarificationDataMaps.ClarificationDataMap.Count > 0)
            {
                foreach (var item in clarificationDataMaps.ClarificationDataMap)
                {
                    if (localClarificationDatas.TryGetValue(item.Key, out ClarificationData cData))
                    {
                        cData.SatelliteData = item.Value;
                    }
                }
            }

            SetClarificationDatas(localClarificationDatas, eventDatas);
        }

        /// <summary>
        /// Each clarification is attached under the Current index of its key, either to the event
        /// named by its parent key or to the parent clarification in the same set. Objects are
        /// shared by reference, so attachment order does not matter, and children added to a parent
        /// after it is attached still show up. A clarification whose parent is neither is left out,
        /// along with its whole subtree.
        /// </summary>
        private static void SetClarificationDatas(Dictionary<ParentKeyIKeyFixed, ClarificationData> allClarifications, Dictionary<IParentKeyIV, EventData> eventDatas)
        {
            foreach (var item in allClarifications)
            {
                var clarificationKey = item.Key;
                if (eventDatas.TryGetValue(clarificationKey.Parent, out EventData eventData))
                {
                    if (eventData.Clarifications == null)
                    {
                        eventData.Clarifications = new Dictionary<int, ClarificationData>();
                    }

                    // Current indices are unique among siblings because they come from positions
                    // in the same input list, so Add does not meet a duplicate here.
                    eventData.Clarifications.Add(clarificationKey.Current, item.Value);
                }
                else if (clarificationKey.Parent is ParentKeyIKeyFixed parentKey && allClarifications.TryGetValue(parentKey, out ClarificationData parentClarification))
                {
                    if (parentClarification.Clarifications == null)
                    {
                        parentClarification.Clarifications = new Dictionary<int, ClarificationData>();
                    }

                    parentClarification.Clarifications.Add(clarificationKey.Current, item.Value);
                }
            }
        }

        /// <summary>
        /// Name-only events are sent to concept search across three concept group ids, and the
        /// first candidate with Chance above 0.97 becomes the event, with its Level parsed and 0 on
        /// failure. Events with a LibId are then added directly, taking their input name when there
        /// is one. Values and satellite data are copied only onto events that resolved.
        /// </summary>
        private void FillEventDatas(Dictionary<IParentKeyIV, EventData> eventDatas, EventExtractedData eventDataMaps)
        {
            if (eventDataMaps.EventNameMap.Count > 0)
            {
                var eventsNameMap = new Dictionary<IParentKeyIV, string>();
                foreach (var item in eventDataMaps.EventNameMap)
                {
                    // Events that already carry a LibId do not need search, which keeps search
                    // results and library-id entries from sharing a key.
                    if (!eventDataMaps.EventLibIdMap.TryGetValue(item.Key, out _))
                    {
                        eventsNameMap.Add(item.Key, item.Value);
                    }
                }

                if (eventsNameMap.Count > 0)
                {
                    _requestManager.TrySearchConcepts(new HashSet<ushort>() { 9, 25, 44 }, eventsNameMap, out Dictionary<IParentKeyIV, List<SearchConcept>> concepts);

                    foreach (var item in concepts)
                    {
                        var match = item.Value.FirstOrDefault(c => c.Chance > 0.97);
                        if (match != null)
                        {
                            // An unparsable Level stays 0 and later receives the default in
                            // FormalizeProtocols.
                            uint.TryParse(match.Level, out uint level);

                            eventDatas.Add(item.Key, new EventData()
                            {
                                Name = match.Name,
                                LibId = Converters.GetLongID(match.Lib, match.Id),
                                Level = level
                            });
                        }
                    }
                }
            }

            if (eventDataMaps.EventLibIdMap.Count > 0)
            {
                foreach (var item in eventDataMaps.EventLibIdMap)
                {
                    // The lookup guards Add against an existing key; the name filter above means
                    // search results do not have keys from the library-id map.
                    if (!eventDatas.TryGetValue(item.Key, out EventData eData))
                    {
                        eData = new EventData()
                        {
                            LibId = item.Value
                        };
                        eventDatas.Add(item.Key, eData);
                    }


                    // The input name overwrites the empty name of a library-id event; with no
                    // input name it stays empty for the name lookup.
                    if (eventDataMaps.EventNameMap.TryGetValue(item.Key, out string name))
                    {
                        eData.Name = name;
                    }
                }
            }

            // Nothing resolved, so values and satellite data have no event to attach to.
            if (eventDatas.Count == 0)
            {
                return;
            }

            if (eventDataMaps.EventValueMap.Count > 0)
            {
                foreach (var item in eventDataMaps.EventValueMap)
                {
                    // Value and satellite data for an unresolved event position are dropped along
                    // with that event.
                    if (eventDatas.ContainsKey(item.Key))
                    {
                        eventDatas[item.Key].Value = item.Value;
                    }
                }
            }

            if (eventDataMaps.EventDataMap.Count > 0)
            {
                foreach (var item in eventDataMaps.EventDataMap)
                {
                    if (eventDatas.ContainsKey(item.Key))
                    {
                        eventDatas[item.Key].SatelliteData = item.Value;
                    }
                }
            }
        }
        #endregion
    }
}
