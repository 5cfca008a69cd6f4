// Stand-in for the EMC.Api.Base client library of the EMC medical card store (not on NuGet):
// the writer/reader interfaces and their request and response models, written from their callers in src/.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using EMC.Api.Base.Models;
using EMC.Api.Base.Models.Enums;
using EMC.Api.Base.Models.Reading.Requests;
using EMC.Api.Base.Models.Reading.Responses;
using EMC.Api.Base.Models.Shared;
using EMC.Api.Base.Models.Writing.Requests;
using EMC.Api.Base.Models.Writing.Responses;
using UMKBCoreAPI.Interfaces;
using UMKBCoreAPI.Models.Api.Responses;

namespace EMC.Api.Base.Interfaces
{
    /// <summary>
    /// Запись в ЭМК
    /// </summary>
    public interface IWriter
    {
        Task<SavingResponse> AddRecordsTree(SavingRequest request);
        Task<ReplaceRecordsResponse> ReplaceRecordsByHeaderIds(ReplaceRecordsRequest request);
    }

    /// <summary>
    /// Чтение из ЭМК
    /// </summary>
    public interface IReader
    {
        /// <summary>
        /// Answers a PatientsEntitiesCheckResponse
        /// </summary>
        Task<ResponseBase> CheckEntities(PatientsEntitiesCheckRequest request);
        Task<RecordsByPatientsResponse> GetRecordsByPatients(RecordsByPatientsRequest request);
        Task<RecordsByHeadersResponse> GetRecordsByHeaders(RecordsByHeadersRequest request);
    }
}

namespace EMC.Api.Base.Models.Shared
{
    /// <summary>
    /// Итог замены одного протокола
    /// </summary>
    public class ReplaceResult
    {
        public ReplaceStatus Status { get; set; }
        public string Comment { get; set; }
    }
}

namespace EMC.Api.Base.Models.Reading.Requests
{
    /// <summary>
    /// Есть ли у пациента (long id) элементы с данными EndId
    /// </summary>
    public class PatientsEntitiesCheckRequest
    {
        public ulong PatientId { get; set; }
        public string[] EntitiesIds { get; set; }
    }

    /// <summary>
    /// Элементы пациентов за период, при наличии — только группы GroupIds
    /// </summary>
    public class RecordsByPatientsRequest
    {
        public HashSet<ILibId> Patients { get; }
        public HashSet<string> GroupIds { get; }
        public DateTime? DateFrom { get; }
        public DateTime? DateTo { get; }

        /// <param name="arg3">always null in src/; meaning unknown, unused</param>
        /// <param name="arg4">always null in src/; meaning unknown, unused</param>
        /// <param name="arg5">always null in src/; meaning unknown, unused</param>
        public RecordsByPatientsRequest(
            HashSet<ILibId> patients,
            HashSet<string> groupIds,
            object arg3,
            object arg4,
            object arg5,
            DateTime? dateFrom,
            DateTime? dateTo)
        {
            Patients = patients;
            GroupIds = groupIds;
            DateFrom = dateFrom;
            DateTo = dateTo;
        }
    }

    /// <summary>
    /// Элементы протоколов по их HeaderId
    /// </summary>
    public class RecordsByHeadersRequest
    {
        public HashSet<string> HeaderIds { get; }
        public bool IsCompleted { get; }

        public RecordsByHeadersRequest(HashSet<string> headerIds, bool isCompleted)
        {
            HeaderIds = headerIds;
            IsCompleted = isCompleted;
        }
    }
}

namespace EMC.Api.Base.Models.Reading.Responses
{
    /// <summary>
    /// EndId → есть ли элемент у пациента
    /// </summary>
    public class PatientsEntitiesCheckResponse : ResponseBase
    {
        public Dictionary<string, bool> Result { get; set; }
    }

    /// <summary>
    /// Ключ пациента из запроса → его элементы
    /// </summary>
    public class RecordsByPatientsResponse : ResponseBase
    {
        public Dictionary<ILibId, List<EMCElement>> Result { get; set; }
    }

    /// <summary>
    /// HeaderId → элементы протокола
    /// </summary>
    public class RecordsByHeadersResponse : ResponseBase
    {
        public Dictionary<string, List<EMCElement>> Result { get; set; }
    }
}

namespace EMC.Api.Base.Models.Writing.Requests
{
    /// <summary>
    /// Запись дерева элементов
    /// </summary>
    public class SavingRequest
    {
        public EMCElement[] Items { get; set; }
    }

    /// <summary>
    /// Замена элементов протоколов: HeaderId → новые элементы
    /// </summary>
    public class ReplaceRecordsRequest
    {
        public Dictionary<string, List<EMCElement>> Records { get; }
        public ulong Author { get; }

        public ReplaceRecordsRequest(Dictionary<string, List<EMCElement>> records, ulong author)
        {
            Records = records;
            Author = author;
        }
    }
}

namespace EMC.Api.Base.Models.Writing.Responses
{
    public class SavingResponse : ResponseBase
    {
    }

    /// <summary>
    /// HeaderId → итог замены
    /// </summary>
    public class ReplaceRecordsResponse : ResponseBase
    {
        public Dictionary<string, ReplaceResult> Result { get; set; }
    }
}
