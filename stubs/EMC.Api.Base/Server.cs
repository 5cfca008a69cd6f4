// Stand-in for the EMC medical card store server (not available): one in-memory store of EMC elements
// with the writer and reader the client library talks to; every answer is computed from what was written.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using EMC.Api.Base.Interfaces;
using EMC.Api.Base.Models;
using EMC.Api.Base.Models.Enums;
using EMC.Api.Base.Models.Reading.Requests;
using EMC.Api.Base.Models.Reading.Responses;
using EMC.Api.Base.Models.Shared;
using EMC.Api.Base.Models.Writing.Requests;
using EMC.Api.Base.Models.Writing.Responses;
using UMKBCoreAPI.Common;
using UMKBCoreAPI.Models.Api.Responses;

namespace EMC.Api.Base.Server
{
    /// <summary>
    /// Хранилище ЭМК: элементы по HeaderId (протокол, его события и уточнения), в порядке записи
    /// </summary>
    public class EMCStore
    {
        private readonly object _lock = new();
        private readonly Dictionary<string, List<EMCElement>> _headers = new();

        public void Add(IEnumerable<EMCElement> items)
        {
            lock (_lock)
            {
                foreach (var item in items)
                {
                    if (!_headers.TryGetValue(item.HeaderId, out var elements))
                    {
                        _headers.Add(item.HeaderId, elements = new());
                    }
                    elements.Add(item);
                }
            }
        }

        public bool Has(ulong patientId, string endId)
        {
            lock (_lock)
            {
                return _headers.Values.Any(x => x.Any(e => e.PatientId == patientId && e.EndId == endId));
            }
        }

        /// <summary>
        /// Деревья протоколов пациента, чей элемент протокола (Id == HeaderId) попал в период и,
        /// если группы заданы, в группы по StartId; дерево отдаётся целиком
        /// </summary>
        public List<EMCElement> GetByPatient(ulong patientId, HashSet<string> groupIds, DateTime? dateFrom, DateTime? dateTo)
        {
            lock (_lock)
            {
                var result = new List<EMCElement>();
                foreach (var pair in _headers)
                {
                    var header = pair.Value.FirstOrDefault(x => x.Id == pair.Key);
                    if (header is null
                        || header.PatientId != patientId
                        || dateFrom.HasValue && header.CreationTime < dateFrom.Value
                        || dateTo.HasValue && header.CreationTime > dateTo.Value
                        || groupIds is not null && groupIds.Count > 0 && !groupIds.Contains(header.StartId))
                    {
                        continue;
                    }
                    result.AddRange(pair.Value);
                }
                return result;
            }
        }

        public bool TryGetByHeader(string headerId, out List<EMCElement> elements)
        {
            lock (_lock)
            {
                elements = _headers.TryGetValue(headerId, out var stored) ? stored.ToList() : null;
                return elements is not null;
            }
        }

        /// <summary>
        /// Заменить элементы протокола новыми (они хранятся под своими HeaderId); false, если заголовка нет
        /// </summary>
        public bool TryReplace(string headerId, List<EMCElement> items)
        {
            lock (_lock)
            {
                if (!_headers.Remove(headerId))
                {
                    return false;
                }
                Add(items);
                return true;
            }
        }
    }

    /// <summary>
    /// Запись в хранилище ЭМК
    /// </summary>
    public class EMCWriter : IWriter
    {
        private readonly EMCStore _store;

        public EMCWriter(EMCStore store)
        {
            _store = store;
        }

        public Task<SavingResponse> AddRecordsTree(SavingRequest request)
        {
            if (request?.Items is null || request.Items.Length == 0)
            {
                return Task.FromResult(new SavingResponse { Alert = Alert.GetBadRequest("Нет элементов для записи!") });
            }
            _store.Add(request.Items);
            return Task.FromResult(new SavingResponse { Alert = Alert.GetOk() });
        }

        public Task<ReplaceRecordsResponse> ReplaceRecordsByHeaderIds(ReplaceRecordsRequest request)
        {
            if (request?.Records is null)
            {
                return Task.FromResult(new ReplaceRecordsResponse { Alert = Alert.GetBadRequest("Нет протоколов для замены!") });
            }
            var result = new Dictionary<string, ReplaceResult>();
            foreach (var record in request.Records)
            {
                if (_store.TryReplace(record.Key, record.Value))
                {
                    result.Add(record.Key, new ReplaceResult { Status = ReplaceStatus.Replace });
                }
            }
            return Task.FromResult(new ReplaceRecordsResponse { Alert = Alert.GetOk(), Result = result });
        }
    }

    /// <summary>
    /// Чтение из хранилища ЭМК
    /// </summary>
    public class EMCReader : IReader
    {
        private readonly EMCStore _store;

        public EMCReader(EMCStore store)
        {
            _store = store;
        }

        public Task<ResponseBase> CheckEntities(PatientsEntitiesCheckRequest request)
        {
            if (request?.EntitiesIds is null)
            {
                return Task.FromResult(new ResponseBase { Alert = Alert.GetBadRequest("Не заданы сущности!") });
            }
            var result = new Dictionary<string, bool>();
            foreach (var endId in request.EntitiesIds)
            {
                result[endId] = _store.Has(request.PatientId, endId);
            }
            return Task.FromResult<ResponseBase>(new PatientsEntitiesCheckResponse { Alert = Alert.GetOk(), Result = result });
        }

        /// <summary>
        /// Каждый запрошенный пациент (ключ из запроса) есть в ответе, без элементов — с пустым списком
        /// </summary>
        public Task<RecordsByPatientsResponse> GetRecordsByPatients(RecordsByPatientsRequest request)
        {
            if (request?.Patients is null)
            {
                return Task.FromResult(new RecordsByPatientsResponse { Alert = Alert.GetBadRequest("Не заданы пациенты!") });
            }
            return Task.FromResult(new RecordsByPatientsResponse
            {
                Alert = Alert.GetOk(),
                Result = request.Patients.ToDictionary(
                    k => k,
                    v => _store.GetByPatient(Converters.GetLongID(v.Lib, v.Id), request.GroupIds, request.DateFrom, request.DateTo))
            });
        }

        public Task<RecordsByHeadersResponse> GetRecordsByHeaders(RecordsByHeadersRequest request)
        {
            if (request?.HeaderIds is null)
            {
                return Task.FromResult(new RecordsByHeadersResponse { Alert = Alert.GetBadRequest("Не заданы протоколы!") });
            }
            var result = new Dictionary<string, List<EMCElement>>();
            foreach (var headerId in request.HeaderIds)
            {
                if (_store.TryGetByHeader(headerId, out var elements))
                {
                    result.Add(headerId, elements);
                }
            }
            return Task.FromResult(new RecordsByHeadersResponse { Alert = Alert.GetOk(), Result = result });
        }
    }
}
