using System;
using System.Collections.Generic;
using EMC.Api.Base.Models;
using LansaLin.Base.Enums;
using LansaLin.Base.Models.Api.Request;
using LansaLin.Base.Models.Api.Request.Shared;
using LansaLin.Base.Models.Api.Response;
using LansaLin.Base.Models.Api.Response.Shared;
using LansaLin.Base.Models.Front;
using LansaLin.Base.Models.Front.CreationPattern;
using LansaLin.Base.Models.Front.Shared;
using UMKBCoreAPI.Interfaces;
using UMKBCoreAPI.Models.Api.Responses;

namespace LansaLin.Base.Interfaces
{
    /// <summary>
    /// Менеджер кеша
    /// </summary>
    public interface ICacheManager
    {
        /// <summary>
        /// Собрать новый контейнер кеша и заменить им текущий
        /// </summary>
        bool TryCreateNewContainer(out string message);
    }

    /// <summary>
    /// Трансфер данных ЭМК: формализация, запись и чтение протоколов
    /// </summary>
    public interface ITransferrer
    {
        bool TryFormalizeEMCRecords(Record record, out List<EMCElement> emcRecords, out Dictionary<int, EMCElement> protocolEMCElementMap, out Alert alert);

        bool TryFormalizeRecord(Record record, out Record resultRecord, out Alert alert);

        bool TryFormalizeEMCRecords(List<Protocol> protocols, RecordStatus status, uint patientId, DateTime creationTime, uint? clinicId, uint? departmentId, uint? author, out List<EMCElement> emcRecords, out Dictionary<int, EMCElement> recordResult, out Alert alert);

        bool TryFormalizeProtocols(List<Protocol> protocols, RecordStatus status, uint patientId, DateTime creationTime, uint? clinicId, uint? departmentId, uint? author, out List<ProtocolExtended> resultProtocols, out Alert alert);

        bool TryWriteRecord(Record record, out RecordResult recordResult, out Alert alert);

        bool TryReadRecord(uint patientId, DateTime dateTime, out List<Record> records, out Alert alert);

        bool TryReadProtocols(HashSet<string> protocolIds, out Dictionary<string, ProtocolExtended> protocols, out Alert alert);

        bool TryReadProtocolsByPatientLibIds(HashSet<ILibId> patients, DateTime? dateFrom, DateTime? dateTo, out Dictionary<ILibId, Dictionary<string, ProtocolExtended>> protocols, out Alert alert);

        bool TryReadProtocolsByPatientIds(HashSet<uint> patients, DateTime? dateFrom, DateTime? dateTo, out Dictionary<uint, Dictionary<string, ProtocolExtended>> protocols, out Alert alert);

        bool TryReadProtocolsByPatientLongIds(HashSet<ulong> patients, DateTime? dateFrom, DateTime? dateTo, out Dictionary<ulong, Dictionary<string, ProtocolExtended>> protocols, out Alert alert);

        bool TryReadProtocolsByPatientStringIds(HashSet<string> patients, DateTime? dateFrom, DateTime? dateTo, out Dictionary<string, Dictionary<string, ProtocolExtended>> protocols, out Alert alert);

        bool TryReplaceProtocolsByHeaderIds(Dictionary<string, ProtocolExtended> replacedDatas, ulong author, out Dictionary<string, ProtocolResultExtended> result, out Alert alert);

        bool TryGetPatientLibIdsProtocolIdsByGroupIds(Dictionary<ILibId, HashSet<string>> groupIds, DateTime? dateFrom, DateTime? dateTo, out Dictionary<ILibId, Dictionary<string, HashSet<string>>> result, out Alert alert);

        bool TryGetPatientIdsProtocolIdsByGroupIds(Dictionary<uint, HashSet<string>> groupIds, DateTime? dateFrom, DateTime? dateTo, out Dictionary<uint, Dictionary<string, HashSet<string>>> result, out Alert alert);
    }

    /// <summary>
    /// Технические методы фронта: группы протоколов и шаблоны создания
    /// </summary>
    public interface ITechnical
    {
        bool TryGetGroupProtocols(HashSet<ulong> protocols, out Dictionary<ulong, ulong> groupProtocols);

        bool TryGetAllCreationProtocols(out List<FindedProtocol> findedProtocols, out Alert alert);

        bool TryGetCreationPattern(ulong protocolId, out Dictionary<string, CreationElement> creationElements, out ProtocolType? protocolType, out Alert alert);

        bool TryGetElements(ulong protocolId, string lastElement, string searchText, CreationElementType? elementType, out Dictionary<string, CreationElement> creationElements, out int count, out ProtocolType? protocolType, out Alert alert);
    }

    /// <summary>
    /// Трансфер данных для фронта: пользователи, пациенты, протоколы
    /// </summary>
    public interface IFrontTransferrer
    {
        bool TryGetAllRulesByUserIdFromUMKB(uint userId, out HashSet<ILibId> patients, out HashSet<ILibId> authors, out Alert alert);

        bool TryGetPaientsByAuthorUserId(uint authorUserId, out List<Patient> patients, out Alert alert);

        bool TryGetProtocolsByPatientUserId(uint userId, DateTime? dateFrom, DateTime? dateTo, out Dictionary<string, PatientProtocols> patientProtocols, out Alert alert);

        bool TryGetPatientsProtocolsByAuthorUserId(uint authorUserId, HashSet<string> patients, DateTime? dateFrom, DateTime? dateTo, out Dictionary<string, PatientProtocols> patientProtocols, out Alert alert);

        bool TryCreatePatient(string email, string lastName, string firstName, string middleName, out Alert alert);

        bool TryCreateDoctor(string email, string lastName, string firstName, string middleName, out Alert alert);

        bool TryCreatePatient(uint userId, string lastName, string firstName, string middleName, out Alert alert);

        bool TryCreateDoctor(uint userId, string lastName, string firstName, string middleName, out Alert alert);

        bool TryGetUserInfoByEmail(string email, out uint userId, out Alert alert);

        bool TryAddProtocol(ProtocolInterface protocol, uint authorUserId, out WriteProtocolResult result, out Alert alert);

        bool TryReplaceProtocol(string headerId, ProtocolInterface protocol, uint authorUserId, out ProtocolResultExtended result, out Alert alert);

        bool TryFormalizeProtocol(ProtocolInterface protocol, out ProtocolInterface resultProtocol, out Alert alert);
    }
}
