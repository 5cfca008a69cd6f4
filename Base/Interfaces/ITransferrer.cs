/*
 * Declares the medical card operations: turning a record or a protocol list into EMC elements or
 * formalized protocols, writing and reading records, reading protocols, replacing them by header
 * id, and finding protocol ids by group. Every member reports success as a bool and returns its
 * data and an Alert through out parameters. The reading methods repeat one query for four patient
 * key types: library ids, uint, ulong and string.
 */
using System;
using System.Collections.Generic;
using EMC.Api.Base.Models;
using LansaLin.Base.Enums;
using LansaLin.Base.Models.Api.Request;
using LansaLin.Base.Models.Api.Request.Shared;
using LansaLin.Base.Models.Api.Response;
using LansaLin.Base.Models.Api.Response.Shared;
using UMKBCoreAPI.Interfaces;
using UMKBCoreAPI.Models.Api.Responses;

namespace LansaLin.Base.Interfaces
{
    /// <summary>
    /// Трансфер данных ЭМК: формализация, запись и чтение протоколов
    /// </summary>
    public interface ITransferrer
    {
        /// <summary>
        /// Besides the flat element list, it returns a map from an int key to an EMCElement.
        /// </summary>
        bool TryFormalizeEMCRecords(Record record, out List<EMCElement> emcRecords, out Dictionary<int, EMCElement> protocolEMCElementMap, out Alert alert);

        bool TryFormalizeRecord(Record record, out Record resultRecord, out Alert alert);

        /// <summary>
        /// This overload for a protocol list takes the record-level fields one by one; clinic,
        /// department and author are nullable, while patient and creation time are required.
        /// </summary>
        bool TryFormalizeEMCRecords(List<Protocol> protocols, RecordStatus status, uint patientId, DateTime creationTime, uint? clinicId, uint? departmentId, uint? author, out List<EMCElement> emcRecords, out Dictionary<int, EMCElement> recordResult, out Alert alert);

        bool TryFormalizeProtocols(List<Protocol> protocols, RecordStatus status, uint patientId, DateTime creationTime, uint? clinicId, uint? departmentId, uint? author, out List<ProtocolExtended> resultProtocols, out Alert alert);

        bool TryWriteRecord(Record record, out RecordResult recordResult, out Alert alert);

        bool TryReadRecord(uint patientId, DateTime dateTime, out List<Record> records, out Alert alert);

        bool TryReadProtocols(HashSet<string> protocolIds, out Dictionary<string, ProtocolExtended> protocols, out Alert alert);

        /// <summary>
        /// Results nest first by patient key, then by a string key, down to each protocol; both
        /// date bounds are nullable.
        /// </summary>
        bool TryReadProtocolsByPatientLibIds(HashSet<ILibId> patients, DateTime? dateFrom, DateTime? dateTo, out Dictionary<ILibId, Dictionary<string, ProtocolExtended>> protocols, out Alert alert);

        bool TryReadProtocolsByPatientIds(HashSet<uint> patients, DateTime? dateFrom, DateTime? dateTo, out Dictionary<uint, Dictionary<string, ProtocolExtended>> protocols, out Alert alert);

        bool TryReadProtocolsByPatientLongIds(HashSet<ulong> patients, DateTime? dateFrom, DateTime? dateTo, out Dictionary<ulong, Dictionary<string, ProtocolExtended>> protocols, out Alert alert);

        bool TryReadProtocolsByPatientStringIds(HashSet<string> patients, DateTime? dateFrom, DateTime? dateTo, out Dictionary<string, Dictionary<string, ProtocolExtended>> protocols, out Alert alert);

        /// <summary>
        /// Replacements are keyed by header id, and the result for each one comes back under the
        /// same key.
        /// </summary>
        bool TryReplaceProtocolsByHeaderIds(Dictionary<string, ProtocolExtended> replacedDatas, ulong author, out Dictionary<string, ProtocolResultExtended> result, out Alert alert);

        bool TryGetPatientLibIdsProtocolIdsByGroupIds(Dictionary<ILibId, HashSet<string>> groupIds, DateTime? dateFrom, DateTime? dateTo, out Dictionary<ILibId, Dictionary<string, HashSet<string>>> result, out Alert alert);

        bool TryGetPatientIdsProtocolIdsByGroupIds(Dictionary<uint, HashSet<string>> groupIds, DateTime? dateFrom, DateTime? dateTo, out Dictionary<uint, Dictionary<string, HashSet<string>>> result, out Alert alert);
    }
}
