/*
 * Connects API request models with the EMC store. It checks incoming records and fills in their
 * defaults, then turns their protocols into EMC elements through the formalize manager. It writes
 * those elements with the EMC writer and then confirms them with the reader. It also reads records
 * and protocols back, and replaces protocols by header id. Every Try method returns a bool with an
 * Alert, and calls to the asynchronous writer and reader are awaited by blocking. Patient ids
 * given as plain uint are placed in library 119, and the uint, long and string overloads convert
 * their ids, delegate to the library-id version and then re-key its result.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using UMKBCoreAPI.Models.Api.Responses;
using LansaLin.Base.Interfaces;
using LansaLin.Base.Enums;
using EMC.Api.Base.Models.Shared;
using EMC.Api.Base.Models.Writing.Responses;
using LansaLin.Base.Models.Api.Request;
using LansaLin.Base.Models.Api.Request.Shared;
using LansaLin.Base.Models.Api.Response;
using LansaLin.Base.Models.Api.Response.Shared;
using EMC.Api.Base.Models.Reading.Requests;
using EMC.Api.Base.Models.Reading.Responses;
using EMC.Api.Base.Models.Writing.Requests;
using UMKBCoreAPI.Interfaces;
using LansaLin.Core.Common;
using EMCElement = EMC.Api.Base.Models.EMCElement;
using UmkbId = UMKBCoreAPI.Models.UmkbId;
using Converters = UMKBCoreAPI.Common.Converters;

namespace LansaLin.Core.Methods
{
    /// <summary>
    /// Трансфер данных ЭМК
    /// </summary>
    public class Transferrer : ITransferrer
    {
        /// <summary>
        /// Writes a log for this class.
        /// </summary>
        private readonly ILogger<Transferrer> _logger;
        /// <summary>
        /// Builds EMC elements and protocols from request data, and converts EMC elements back into
        /// records and protocols. Every formalize and read path depends on it.
        /// </summary>
        private readonly FormalizeManager _formalizeManager;
        /// <summary>
        /// Writes element trees to the EMC and replaces them there. It is set only by the main
        /// constructor.
        /// </summary>
        private readonly EMC.Api.Base.Interfaces.IWriter _EMCWriter;
        /// <summary>
        /// Reads records, headers and entity existence from the EMC. It is set only by the main
        /// constructor.
        /// </summary>
        private readonly EMC.Api.Base.Interfaces.IReader _EMCReader;

        /// <summary>
        /// Основной конструктор
        /// </summary>
        /// <param name="logger">Интерфейс логгера</param>
        /// <param name="formalizeManager">Менеджер формализации</param>
        /// <param name="EMCWriter">Библиотека записи ЭМК</param>
        /// <param name="EMCReader">Библиотека чтения ЭМК</param>
        public Transferrer(
            ILogger<Transferrer> logger,
            FormalizeManager formalizeManager,
            EMC.Api.Base.Interfaces.IWriter EMCWriter,
            EMC.Api.Base.Interfaces.IReader EMCReader)
        {
            // Stores all four dependencies. This is the only constructor under which the write,
            // read and replace methods have a writer and reader to call.
            _logger = logger;
            _formalizeManager = formalizeManager;
            _EMCWriter = EMCWriter;
            _EMCReader = EMCReader;
        }

        /// <summary>
        /// Конструктор для тестов
        /// </summary>
        /// <param name="logger">Интерфейс логгера</param>
        /// <param name="formalizeManager">Менеджер формализации</param>
        public Transferrer(
            ILogger<Transferrer> logger,
            FormalizeManager formalizeManager)
        {
            // Leaves the writer and reader null, so only the methods that go through the formalize
            // manager alone can be used with this instance.
            _logger = logger;
            _formalizeManager = formalizeManager;
            _EMCWriter = null;
            _EMCReader = null;
        }

        /// <summary>
        /// Метод основанный на TryFormalizeEMCRecords, использующий принятую Record,
        /// для вызова библиотеки по созданию записей ЭМК.
        /// </summary>
        /// <param name="record">Обязательные параметры для передачи 
        /// в ЭМК(пациент, протоколы)</param>
        public bool TryFormalizeEMCRecords(
            Base.Models.Api.Request.Record record,
            [NotNullWhen(true)] out List<EMC.Api.Base.Models.EMCElement>? emcRecords,
            out Dictionary<int, EMC.Api.Base.Models.EMCElement> protocolEMCElementMap,
            [NotNullWhen(false)] out Alert? alert)
        {
            // Every out value starts as null, so each early return leaves nothing partially
            // filled.
            emcRecords = null;
            alert = null;
            protocolEMCElementMap = null;
            // Checks run in a fixed order: null record, then patient, then protocols. The first
            // check that fails decides the alert.
            if (record is null)
            {
                alert = Alert.GetBadRequest("Сервер обнаружил в запросе клиента синтаксическую ошибку.");
                return false;
            }
            if (!record.CheckValidPatient)
            {
                alert = Alert.GetBadRequest("Не заполнен пацинет!");
                return false;
            }
            // A null protocol list and an empty one are rejected in the same way.
            if (record.Protocols is null || record.Protocols.Count == 0)
            {
                alert = Alert.GetBadRequest("Сервер обнаружил в запросе клиента синтаксическую ошибку.");
                return false;
            }
            // The caller's record is changed here: a missing date becomes the current UTC time.
            // TryWriteRecord later relies on this when it reads record.Date.
            if (!record.Date.HasValue)
            {
                record.Date = DateTime.UtcNow;
            }
            // Clinic, department and author stay null unless their Id is above zero, so a zero id
            // is sent as absent rather than as zero.
            uint? clinicId = null;
            uint? departmentId = null;
            uint? author = null;
            if (record.Clinic is not null && record.Clinic.Id > 0)
            {
                clinicId = record.Clinic.Id;
            }
            if (record.Department is not null && record.Department.Id > 0)
            {
                departmentId = record.Department.Id;
            }
            if (record.Author is not null && record.Author.Id > 0)
            {
                author = record.Author.Id;
            }
            // Hands the unpacked fields to the list overload. That overload sets the success alert
            // with the element count.
            return TryFormalizeEMCRecords(
                record.Protocols, 
                record.Status, 
                record.Patient.Id,
                record.Date.Value, 
                clinicId, 
                departmentId, 
                author,
                out emcRecords, 
                out protocolEMCElementMap,
                out alert);
        }

        /// <summary>
        /// Метод основанный на TryFormalizeProtocols, использующий принятую Record,
        /// Изменяет все протоколы в Record,
        /// инициализируя отсутствующие собственной логикой:
        /// Date
        /// </summary>
        /// <param name="record">Обязательные параметры для передачи 
        /// в ЭМК(пациент, протоколы)</param>
        public bool TryFormalizeRecord(
            Base.Models.Api.Request.Record record,
            [NotNullWhen(true)] out Base.Models.Api.Request.Record? resultRecord,
            [NotNullWhen(false)] out Alert? alert)
        {
            // Runs the same checks and fills the same defaults as TryFormalizeEMCRecords(Record).
            // It then produces extended protocols instead of EMC elements.
            resultRecord = null;
            alert = null;
            if (record is null)
            {
                alert = Alert.GetBadRequest("Сервер обнаружил в запросе клиента синтаксическую ошибку.");
                return false;
            }
            if (!record.CheckValidPatient)
            {
                alert = Alert.GetBadRequest("Не заполнен пациент!");
                return false;
            }
            if (record.Protocols is null || record.Protocols.Count == 0)
            {
                alert = Alert.GetBadRequest("Сервер обнаружил в запросе клиента синтаксическую ошибку.");
                return false;
            }
            // The missing date is written back into the caller's record, even if formalizing fails
            // later.
            if (!record.Date.HasValue)
            {
                record.Date = DateTime.UtcNow;
            }
            uint? clinicId = null;
            uint? departmentId = null;
            uint? author = null;
            if (record.Clinic is not null && record.Clinic.Id > 0)
            {
                clinicId = record.Clinic.Id;
            }
            if (record.Department is not null && record.Department.Id > 0)
            {
                departmentId = record.Department.Id;
            }
            if (record.Author is not null && record.Author.Id > 0)
            {
                author = record.Author.Id;
            }

            // The input protocols are left alone until formalizing succeeds. On failure they stay
            // as they were, and the manager's alert is passed back.
            if (!TryFormalizeProtocols(
                record.Protocols, 
                record.Status, 
                record.Patient.Id,
                record.Date.Value, 
                clinicId, 
                departmentId, 
                author,
                out List<ProtocolExtended> resultProtocols,
                out alert))
            {
                return false;
            }
            // The list is emptied and refilled in place, so the returned record is the same
            // instance the caller passed in, now holding the extended protocols.
            record.Protocols.Clear();
            record.Protocols.AddRange(resultProtocols);
            resultRecord = record;
            return true;
        }

        /// <summary>
        /// Delegates all the work to the formalize manager. The element list and the map it returns
        /// are passed straight through.
        /// </summary>
        public bool TryFormalizeEMCRecords(
            List<Protocol> protocols,
            RecordStatus status,
            uint patientId,
            DateTime creationTime,
            uint? clinicId,
            uint? departmentId,
            uint? author,
            [NotNullWhen(true)] out List<EMC.Api.Base.Models.EMCElement>? emcRecords,
            out Dictionary<int, EMC.Api.Base.Models.EMCElement> recordResult,
            [NotNullWhen(false)] out Alert? alert)
        {
            // On failure the manager's own alert is passed back unchanged.
            if (!_formalizeManager.TryFormalizeElement(
                protocols, 
                status,
                patientId, 
                creationTime, 
                clinicId, 
                departmentId, 
                author,
                out emcRecords, 
                out recordResult,
                out alert)
                )
            {
                return false;
            }
            // On success the manager's alert is replaced by an OK message that reports how many
            // elements were formed. For example, three elements give "Сформировано 3 записи."
            alert = Alert.GetOk($"Записи успешно сформированы. " +
                $"Сформировано {emcRecords.Count} записи.");
            return true;
        }

        /// <summary>
        /// Same as the EMC overload, except that the formalize manager returns extended protocols
        /// instead of EMC elements.
        /// </summary>
        public bool TryFormalizeProtocols(
            List<Protocol> protocols,
            RecordStatus status,
            uint patientId,
            DateTime creationTime,
            uint? clinicId,
            uint? departmentId,
            uint? author,
            out List<ProtocolExtended> resultProtocols,
            [NotNullWhen(false)] out Alert? alert)
        {
            // On failure the manager's alert and its out list are passed back as they are.
            if (!_formalizeManager.TryFormalizeProtocols(
                protocols,
                status,
                patientId,
                creationTime,
                clinicId,
                departmentId,
                author,
                out resultProtocols,
                out alert)
                )
            {
                return false;
            }
            // On success the manager's alert is overwritten with an OK message that counts the
            // formed protocols.
            alert = Alert.GetOk($"Записи успешно сформированы. " +
                $"Сформировано {resultProtocols.Count} записи.");
            return true;
        }

        /// <summary>
        /// Formalizes the record, writes the resulting element tree, and then asks the reader which
        /// elements exist. It builds one result per protocol map entry. Once the write is accepted
        /// it returns true, even if the check fails or some elements are missing, and the alert and
        /// per-protocol statuses describe the outcome.
        /// </summary>
        public bool TryWriteRecord(
            Base.Models.Api.Request.Record record,
            out RecordResult recordResult,
            [NotNullWhen(false)] out Alert? alert)
        {
            // Stays null on every false return.
            recordResult = null;
            // This overload also validates the record and fills in its date. All validation alerts
            // are passed straight through.
            if (!this.TryFormalizeEMCRecords(
                record,
                out List<EMCElement>? emcRecords,
                out var protocolEMCElementMap,
                out alert))
            {
                return false;
            }
            // The writer's asynchronous call runs on the thread pool and is waited on here, so
            // this method stays synchronous.
            var responseTask = Task.Run(async () =>
            {
                return await _EMCWriter.AddRecordsTree(new SavingRequest
                {
                    Items = emcRecords.ToArray()
                })!;
            });
            // Blocks until the write finishes. Any exception from the writer comes out of this
            // line.
            var response = responseTask.GetAwaiter().GetResult();
            // Возникли проблемы с записью
            if (response.Alert.Code != "200" && response.Alert.Level != "success")
            {
                alert = Alert.GetInternalError(
                    $"Не удалось добавить записи! " +
                    $"Было сформировано {emcRecords.Count} записи.");
                return false;
            }
            // record.Date has a value here because TryFormalizeEMCRecords(Record) sets it when it
            // is missing.
            recordResult = new(record.Date!.Value);

            // Проверяем запись
            var idsKeysList = protocolEMCElementMap.Keys.ToList();
            idsKeysList.Sort();
            // Counts written elements that the check does not confirm. It is used only for the
            // final alert.
            var counterFail = 0;
            // The check request names the patient by a long id built from library 119 and the
            // patient's id.
            var patientLibId = UMKBCoreAPI.Common.Converters.GetLongID(119, record.Patient.Id);
            // Asks the reader whether each written element exists, by its EndId. It is blocked on
            // in the same way as the write.
            var checkTask = Task.Run(async () =>
            {
                return await _EMCReader.CheckEntities(new PatientsEntitiesCheckRequest()
                {
                    PatientId = patientLibId,
                    EntitiesIds = emcRecords.Select(x => x.EndId).ToArray()
                })!;
            });
            var checkResult = checkTask.GetAwaiter().GetResult();
            // If the result is not a PatientsEntitiesCheckResponse, this is null and the method
            // takes the unverified branch below.
            var checkResponse = checkResult as PatientsEntitiesCheckResponse;
            // The same "code or level" rule as for the write decides whether the check counts as
            // answered.
            if (checkResponse is null
                || (checkResult.Alert.Code != "200" && checkResult.Alert.Level != "success"))
            {
                // The data is already written, so this branch still reports OK and returns true,
                // only without confirmation.
                alert = Alert.GetOk($"Данные успешно записаны. " +
                    $"Добавлено {emcRecords.Count} записи. " +
                    $"Не удалось проверить корректность записи!");
                // In the unverified case, a protocol with no formed element gets Fail, and every
                // other protocol gets Warning.
                foreach (var id in idsKeysList)
                {
                    if (protocolEMCElementMap[id] is null)
                    {
                        recordResult.ProtocolResults.Add(new(null, ProtocolResultStatus.Fail,
                            "Не удалось сформировать протокол для записи!"));
                    }
                    else
                    {
                        recordResult.ProtocolResults.Add(new(protocolEMCElementMap[id].Id, ProtocolResultStatus.Warning,
                            "Не удалось проверить существование записи!"));
                    }
                }
                return true;
            }
            // An element counts as failed if the check result lacks its EndId or reports it as
            // absent. For example, five elements with two missing give counterFail = 2.
            foreach (var emcRecord in emcRecords)
            {
                if (!checkResponse.Result.TryGetValue(emcRecord.EndId, out var exists) || !exists)
                {
                    counterFail++;
                }
            }
            // Protocols are judged by their own element's EndId. A null entry in the map means no
            // element was formed for that protocol, so it fails without a lookup.
            foreach (var id in idsKeysList)
            {
                if (protocolEMCElementMap[id] is null)
                {
                    recordResult.ProtocolResults.Add(new(null, ProtocolResultStatus.Fail,
                        "Не удалось сформировать протокол для записи!"));
                }
                else
                {
                    // Если запись прошла удачно, добавляем соответствующий результат
                    if (!checkResponse.Result.TryGetValue(protocolEMCElementMap[id].EndId, out var exists)
                        || !exists)
                    {
                        recordResult.ProtocolResults.Add(new(protocolEMCElementMap[id].Id, ProtocolResultStatus.Fail,
                            "Запись не удалась!"));
                    }
                    else
                    {
                        recordResult.ProtocolResults.Add(new(protocolEMCElementMap[id].Id, ProtocolResultStatus.Success,
                            "Запись добавлена!"));
                    }
                }
            }
            // A partial success still returns true. For example, five elements with two failures
            // report three added and two not written.
            if (counterFail > 0)
            {
                alert = Alert.GetOk($"Данные записаны. " +
                    $"Добавлено {emcRecords.Count - counterFail} записей. " +
                    $"Не удалось записать {counterFail} записи.");
                return true;
            }
            alert = Alert.GetOk($"Данные успешно записаны. " +
                $"Добавлено {emcRecords.Count} записи.");
            return true;
        }

        /// <summary>
        /// Reads one patient's records for a date range whose start and end are both dateTime. It
        /// groups the returned elements by RootId and converts each group into a Record.
        /// </summary>
        public bool TryReadRecord(
            uint patientId,
            DateTime dateTime,
            [NotNullWhen(true)] out List<Base.Models.Api.Request.Record>? records,
            [NotNullWhen(false)] out Alert? alert)
        {
            records = null;
            alert = null;
            // The patient is addressed as library 119 with the given id. The same instance is used
            // later as the lookup key in the response.
            var patientUmkid = new UmkbId(119, patientId);
            // Every filter except the patient set and the date bounds is passed as null.
            var task = _EMCReader.GetRecordsByPatients(
                new RecordsByPatientsRequest(
                    new HashSet<ILibId>() { patientUmkid },
                    null,
                    null,
                    null,
                    null,
                    dateTime,
                    dateTime
                    ));
            // Blocks on the reader's task directly.
            var response = task.GetAwaiter().GetResult();
            // A null response, a null alert, a failing alert or a null result all lead to the same
            // internal-error alert.
            if (response is null)
            {
                alert = Alert.GetInternalError(
                    $"Не удалось получить данные из ЭМК!");
                return false;
            }
            if (response.Alert is null)
            {
                alert = Alert.GetInternalError(
                    $"Не удалось получить данные из ЭМК!");
                return false;
            }
            // As elsewhere, the response counts as failed only when both the code and the level
            // differ from their success values.
            if (response.Alert.Code != "200" && response.Alert.Level != "success")
            {
                alert = Alert.GetInternalError(
                    $"Не удалось получить данные из ЭМК!");
                return false;
            }
            if (response.Result is null)
            {
                alert = Alert.GetInternalError(
                    $"Не удалось получить данные из ЭМК!");
                return false;
            }
            // A patient with no entry in the result has no records.
            if (!response.Result.TryGetValue(patientUmkid, out List<EMCElement>? elements))
            {
                records = new();
                alert = Alert.GetOk($"Успешный запрос.");
                return true;
            }
            // Groups elements by RootId, keeping the order of their first appearance within each
            // group. For example, RootIds A, B, A give two groups: A with two elements and B with
            // one.
            Dictionary<string, List<EMCElement>> pairs = new();
            foreach (var element in elements)
            {
                var key = element.RootId;
                if (!pairs.TryGetValue(key, out List<EMCElement>? values))
                {
                    pairs.Add(key, values = new());
                }
                values.Add(element);
            }
            records = new();
            // Each group becomes at most one record. Groups that the formalize manager cannot
            // convert are dropped, so the list may be shorter than the number of groups, or empty.
            foreach (var resultElements in pairs)
            {
                if (_formalizeManager.TryEMCElementsToRecord(patientId, dateTime, resultElements.Value, out Base.Models.Api.Request.Record? resultRecord))
                {
                    records.Add(resultRecord);
                }
            }
            alert = Alert.GetOk($"Успешный запрос.");
            return true;
        }

        /// <summary>
        /// Reads protocols by header id through the reader. It asks for records with isCompleted
        /// set to false and converts everything returned into extended protocols keyed by string.
        /// </summary>
        public bool TryReadProtocols(
            HashSet<string> protocolIds,
            [NotNullWhen(true)] out Dictionary<string, ProtocolExtended>? protocols,
            [NotNullWhen(false)] out Alert? alert)
        {
            protocols = null;
            alert = null;
            var task = _EMCReader.GetRecordsByHeaders(
                new RecordsByHeadersRequest(
                    protocolIds,
                    isCompleted: false)
                );
            var response = task.GetAwaiter().GetResult();
            // The shared alert check fills in the failure alert itself, so this method only
            // returns.
            if (!EMCUtility.CheckResponseAlert(
                response, 
                $"Не удалось получить данные из ЭМК!",
                out alert))
            {
                return false;
            }
            if (response.Result is null)
            {
                alert = Alert.GetInternalError(
                    $"Не удалось получить данные из ЭМК!");
                return false;
            }
            // The manager's bool result is ignored. Whatever it places in protocols is returned
            // with an OK alert.
            _formalizeManager.TryEMCElementsToProtocols(response.Result, out protocols);
            alert = Alert.GetOk($"Успешный запрос.");
            return true;
        }

        /// <summary>
        /// Reads protocols for a set of library-addressed patients in a date range. It returns one
        /// entry per requested patient, and patients the response leaves out get an empty
        /// dictionary.
        /// </summary>
        public bool TryReadProtocolsByPatientLibIds(
            HashSet<ILibId> patients,
            DateTime? dateFrom,
            DateTime? dateTo,
            [NotNullWhen(true)] out Dictionary<ILibId, Dictionary<string, ProtocolExtended>>? protocols,
            [NotNullWhen(false)] out Alert? alert)
        {
            protocols = null;
            alert = null;
            // Without an upper bound, the range ends at the current UTC time.
            if (!dateTo.HasValue)
            {
                dateTo = DateTime.UtcNow;
            }
            // Without a lower bound, the range starts on 1 January 2010. That DateTime has an
            // unspecified kind, unlike the UTC upper bound.
            if (!dateFrom.HasValue)
            {
                dateFrom = new(2010, 1, 1);
            }
            var task = _EMCReader.GetRecordsByPatients(
                new RecordsByPatientsRequest(
                    patients,
                    null,
                    null,
                    null,
                    null,
                    dateFrom,
                    dateTo)
                );
            var response = task.GetAwaiter().GetResult();
            if (!EMCUtility.CheckResponseAlert(
                response,
                $"Не удалось получить данные из ЭМК!",
                out alert))
            {
                return false;
            }
            if(response.Result is null)
            {
                alert = Alert.GetInternalError(
                    $"Не удалось получить данные из ЭМК!");
                return false;
            }

            // Every requested patient is first given a null entry, and the loop then replaces each
            // one. Patients are matched by the response dictionary's own key comparison.
            protocols = patients.ToDictionary(k => k, v => (Dictionary<string,ProtocolExtended>)null);
            foreach (var patient in patients)
            {
                if (!response.Result.TryGetValue(patient, out List<EMCElement>? elements))
                {
                    protocols[patient] = new();
                    continue;
                }
                // The manager's bool result is ignored, and its out dictionary is stored as it is
                // for this patient.
                _formalizeManager.TryEMCElementsToProtocols(elements, out Dictionary<string, ProtocolExtended>? protocolsOfPatient);
                protocols[patient] = protocolsOfPatient;
            }
            alert = Alert.GetOk($"Успешный запрос.");
            return true;
        }

        /// <summary>
        /// Puts each uint patient id into library 119, reads by library id, and then re-keys the
        /// result by the plain id.
        /// </summary>
        public bool TryReadProtocolsByPatientIds(
            HashSet<uint> patients,
            DateTime? dateFrom,
            DateTime? dateTo,
            [NotNullWhen(true)] out Dictionary<uint, Dictionary<string, ProtocolExtended>>? protocols,
            [NotNullWhen(false)] out Alert? alert)
        {
            protocols = null;
            alert = null;
            HashSet<ILibId> patientLibIds = new();
            foreach (var patient in patients)
            {
                patientLibIds.Add(new UmkbId(119, patient));
            }
            // Failure alerts from the library-id read are passed back unchanged. Note that this
            // path does not set an alert on success.
            if (!TryReadProtocolsByPatientLibIds(
                patientLibIds,
                dateFrom,
                dateTo,
                out Dictionary<ILibId, Dictionary<string, ProtocolExtended>> rawProtocols,
                out alert))
            {
                return false;
            }
            protocols = new();
            // All keys were built with library 119 from a set of distinct ids, so their Id values
            // are distinct and Add cannot meet a duplicate.
            foreach (var rawProtocol in rawProtocols)
            {
                protocols.Add(rawProtocol.Key.Id, rawProtocol.Value);
            }
            return true;
        }

        /// <summary>
        /// Splits each long patient id into its library and id, reads by library id, and then
        /// rebuilds the long id from each result key to re-key the result.
        /// </summary>
        public bool TryReadProtocolsByPatientLongIds(
            HashSet<ulong> patients,
            DateTime? dateFrom,
            DateTime? dateTo,
            [NotNullWhen(true)] out Dictionary<ulong, Dictionary<string, ProtocolExtended>>? protocols,
            [NotNullWhen(false)] out Alert? alert)
        {
            protocols = null;
            alert = null;
            HashSet<ILibId> patientLibIds = new();
            foreach (var patient in patients)
            {
                // GetPairID and GetLongID are used as a pair: the id is split here and joined
                // again at the end, so the caller gets back keys of the same long form.
                Converters.GetPairID(patient, out ushort lib, out uint id);
                patientLibIds.Add(new UmkbId(lib, id));
            }
            if (!this.TryReadProtocolsByPatientLibIds(
                patientLibIds, 
                dateFrom, 
                dateTo, 
                out Dictionary<ILibId, Dictionary<string, ProtocolExtended>> rawProtocols,
                out alert))
            {
                return false;
            }
            protocols = new();
            foreach (var rawProtocol in rawProtocols)
            {
                protocols.Add(Converters.GetLongID(rawProtocol.Key.Lib, rawProtocol.Key.Id) , rawProtocol.Value);
            }
            return true;
        }

        /// <summary>
        /// Parses string patient ids and queries them by long id and, for some of them, also by
        /// uint id. Each input string then gets the first protocol dictionary found, with uint
        /// results taking precedence over long ones, or an empty dictionary.
        /// </summary>
        public bool TryReadProtocolsByPatientStringIds(
            HashSet<string> patients,
            DateTime? dateFrom,
            DateTime? dateTo,
            [NotNullWhen(true)] out Dictionary<string, Dictionary<string, ProtocolExtended>>? protocols,
            [NotNullWhen(false)] out Alert? alert)
        {
            protocols = null;
            alert = null;
            // uintMap and longMap map each input string back to the numeric key it was queried
            // under, so results can be assigned to the original strings.
            var uintProtocolsIds = new HashSet<uint>();
            var longProtocolsIds = new HashSet<ulong>();
            var uintMap = new Dictionary<string, uint>();
            var longMap = new Dictionary<string, ulong>();
            foreach (var patient in patients)
            {
                var id = 0u;
                // A string that is not a valid ulong must still parse as a uint, or the whole call
                // fails with a bad-request alert.
                if (!ulong.TryParse(patient, out var idL))
                {
                    if(!uint.TryParse(patient, out id))
                    {
                        alert = Alert.GetBadRequest(
                            $"Не корректный идентификатор пациента!");
                        return false;
                    }
                    uintProtocolsIds.Add(id);
                    uintMap.Add(patient, id);
                }
                // A ulong that fits the uint range and whose library part is not 119 is also
                // queried as a plain uint id, which the uint path places in library 119.
                Converters.GetPairID(idL, out ushort lib, out id);
                // An id beyond the uint range is read only as a long id.
                if(lib != 119 && idL <= uint.MaxValue)
                {
                    if (!uint.TryParse(patient, out id))
                    {
                        alert = Alert.GetBadRequest(
                            $"Не корректный идентификатор пациента!");
                        return false;
                    }
                    uintProtocolsIds.Add(id);
                    uintMap.Add(patient, id);
                }
                // Every string reaches this point, so its long id is always queried and recorded.
                longProtocolsIds.Add(idL);
                longMap.Add(patient, idL);
            }
            // With no ids to query, every patient gets an empty dictionary and the reader is not
            // called. This includes the case of an empty input set.
            if(uintProtocolsIds.Count == 0 && longProtocolsIds.Count == 0)
            {
                protocols = patients.ToDictionary(k => k, v => new Dictionary<string, ProtocolExtended>());
                return true;
            }
            Dictionary<uint, Dictionary<string, ProtocolExtended>> uintDictionary = null;
            Dictionary<ulong, Dictionary<string, ProtocolExtended>> longDictionary = null;
            // The uint and long queries are separate reader calls. A failure in either one ends
            // the method with that call's alert.
            if (uintProtocolsIds.Count > 0)
            {
                if (!TryReadProtocolsByPatientIds(
                    uintProtocolsIds,
                    dateFrom,
                    dateTo,
                    out uintDictionary,
                    out alert))
                {
                    return false;
                }
            }
            if (longProtocolsIds.Count > 0)
            {
                if (!TryReadProtocolsByPatientLongIds(
                    longProtocolsIds,
                    dateFrom,
                    dateTo,
                    out longDictionary,
                    out alert))
                {
                    return false;
                }
            }
            // The early return above means at least one of the two dictionaries was filled. This
            // condition is true when every dictionary that was filled is empty, and then each
            // patient gets an empty dictionary.
            if(uintDictionary is null && longDictionary.Count == 0
                || uintDictionary is not null && uintDictionary.Count == 0 && longDictionary is null
                || uintDictionary is not null && uintDictionary.Count == 0 && longDictionary.Count == 0)
            {
                protocols = patients.ToDictionary(k => k, v => new Dictionary<string, ProtocolExtended>());
                return true;
            }
            // Each patient starts with a null entry, and the loop below replaces every one.
            protocols = patients.ToDictionary(k => k, v => (Dictionary<string, ProtocolExtended>)null!);
            foreach (var patient in patients)
            {
                Dictionary<string, ProtocolExtended> pairs = null;
                // The uint result is checked before the long one. A string queried both ways takes
                // its uint-path dictionary when that path returned one for it.
                if (uintDictionary is not null
                    && uintMap.TryGetValue(patient, out uint uintId)
                    && uintDictionary.TryGetValue(uintId, out pairs))
                {
                    protocols[patient] = pairs;
                    continue;
                }
                if (longDictionary is not null
                    && longMap.TryGetValue(patient, out ulong longId)
                    && longDictionary.TryGetValue(longId, out pairs))
                {
                    protocols[patient] = pairs;
                    continue;
                }
                // A patient missing from both results gets an empty dictionary rather than null.
                protocols[patient] = new();
            }
            return true;
        }

        /// <summary>
        /// Replaces existing protocols, keyed by header id, with new content. It first reads the
        /// current versions, then checks and formalizes each replacement on its own, and sends all
        /// the formed ones to the writer in a single call. It returns one result per requested key,
        /// and a key that failed checks or formalizing gets Fail with its reason.
        /// </summary>
        public bool TryReplaceProtocolsByHeaderIds(
            Dictionary<string, ProtocolExtended> replacedDatas,
            ulong author,
            [NotNullWhen(true)] out Dictionary<string, ProtocolResultExtended>? result,
            [NotNullWhen(false)] out Alert? alert)
        {
            alert = null;
            result = null;
            // A read failure ends the method before any replacement is attempted.
            if (!TryReadProtocols(replacedDatas.Keys.ToHashSet(), out Dictionary<string, ProtocolExtended>? oldProtocols, out alert))
            {
                return false;
            }
            Dictionary<string, string> failMap = new();
            Dictionary<string, List<EMCElement>> map = new();
            Dictionary<string, string> newHeaderIdMap = new();
            Dictionary<string, DateTime> dateMap = new();
            // Each entry either goes into failMap with a reason or, once it passes all checks and
            // is formed, into map, dateMap and newHeaderIdMap together. Later steps depend on this.
            foreach (var par in replacedDatas)
            {
                var protocol = par.Value;
                var protocolId = par.Key;
                uint? patientId = null;
                DateTime? protocolDate = protocol.Date;
                uint? clinicId = null;
                uint? departmentId = null;
                uint? protocolAuthor = null;
                // Checks run in order: exists, not deleted, patient, date. The first one that
                // fails records its reason and skips the protocol.
                if (!oldProtocols.TryGetValue(protocolId, out var oldProtocol))
                {
                    failMap.Add(protocolId, "Протокол не найден!");
                    continue;
                }
                if (oldProtocol.Status == Base.Enums.RecordStatus.Deleted)
                {
                    failMap.Add(protocolId, "Протокол отменен!");
                    continue;
                }
                // A patient given in the replacement must match the old protocol's patient when
                // the old one has a patient. Without a given patient, the old one's is used, and
                // if neither has one the protocol fails.
                if (protocol.Patient is not null)
                {
                    patientId = protocol.Patient.Id;
                    if (oldProtocol.Patient is not null 
                        && patientId.Value != oldProtocol.Patient.Id)
                    {
                        failMap.Add(protocolId, "Не соответствие пациентов!");
                        continue;
                    }
                }
                else
                {
                    if (oldProtocol.Patient is null)
                    {
                        failMap.Add(protocolId, "Не заполнен пациент!");
                        continue;
                    }
                    patientId = oldProtocol.Patient.Id;
                }

                // A missing date is taken from the old protocol. If that is missing too, the
                // protocol fails.
                if (!protocolDate.HasValue)
                {
                    if (!oldProtocol.Date.HasValue)
                    {
                        failMap.Add(protocolId, "Не заполнена дата протокола!");
                        continue;
                    }
                    protocolDate = oldProtocol.Date;
                }

                // Unlike the record path, clinic, department and author ids are passed as given,
                // including zero. Only a null object leaves them null.
                if (protocol.Clinic is not null)
                {
                    clinicId = protocol.Clinic.Id;
                }
                if (protocol.Department is not null)
                {
                    departmentId = protocol.Department.Id;
                }
                if (protocol.Author is not null)
                {
                    protocolAuthor = protocol.Author.Id;
                }

                // Each replacement is formalized alone, as a one-protocol list. Any alert it sets
                // is overwritten later.
                if (!TryFormalizeEMCRecords(
                    new() { protocol },
                    protocol.Status,
                    patientId.Value,
                    protocolDate.Value,
                    clinicId,
                    departmentId,
                    protocolAuthor,
                    out List<EMCElement> resultRecords,
                    out Dictionary<int, EMCElement> protocolEMCElementMap,
                    out alert))
                {
                    failMap.Add(protocolId, "Не удалось сформировать протокол на замену!");
                    continue;
                }
                map.Add(protocolId, resultRecords);
                dateMap.Add(protocolId, protocolDate.Value);
                // The new header id is taken from the first entry of the element map for this
                // single protocol.
                newHeaderIdMap.Add(protocolId, protocolEMCElementMap.First().Value.HeaderId);
            }
            // If nothing was formed, every requested key gets Fail, using its recorded reason or a
            // generic message. The method returns true with the bad-request alert still set.
            if(map.Count == 0)
            {
                alert = Alert.GetBadRequest("Не удалось сформировать ни один протокол на замену!");
                // An empty failMap together with an empty map can only mean the input was empty,
                // so the method returns false.
                if(failMap.Count == 0)
                {
                    return false;
                }
                result = new();
                foreach (var protocol in replacedDatas)
                {
                    var message = "Не удалось сформировать протокол на замену!";
                    if(failMap.TryGetValue(protocol.Key, out string failMsg))
                    {
                        message = failMsg;
                    }
                    result.Add(protocol.Key, new(null, ProtocolResultStatus.Fail, message));
                }
                return true;
            }
            // The writer call runs on the thread pool and is waited on here. It receives every
            // formed element list, keyed by old header id, along with the author.
            var responseTask = Task.Run(() =>
            {
                return _EMCWriter.ReplaceRecordsByHeaderIds(new(map, author));
            });
            var response = responseTask.GetAwaiter().GetResult();
            if(!EMCUtility.CheckResponseAlert(response, $"Не удалось заменить протоколы!", out alert))
            {
                return false;
            }
            // A response with a null or empty result counts as a failed replacement, even if its
            // alert passed.
            if(response.Result is null || response.Result.Count == 0)
            {
                alert = Alert.GetInternalError($"Не удалось заменить протоколы!" );
                return false;
            }
            result = new();
            alert = Alert.GetOk($"Успешный запрос.");
            foreach (var protocol in replacedDatas)
            {
                // A key gets a real result only if the writer reported it and the new header id
                // and date were recorded for it. Otherwise it gets Fail with its earlier reason or
                // a generic message.
                if(!response.Result.TryGetValue(protocol.Key, out ReplaceResult resultProtocol)
                    || !newHeaderIdMap.TryGetValue(protocol.Key, out string newHeaderId)
                    || !dateMap.TryGetValue(protocol.Key, out DateTime newDate))
                {
                    string message = "Результат не содержит статуса операции!";
                    if (failMap.TryGetValue(protocol.Key, out string failMsg))
                    {
                        message = failMsg;
                    }
                    result.Add(protocol.Key, new(null, ProtocolResultStatus.Fail, message));
                    continue;
                }
                // The writer's per-key result is combined with the new header id and date recorded
                // during formalizing.
                result.Add(protocol.Key, EMCUtility.FromReplacedResult(resultProtocol, newHeaderId, newDate));
            }
            return true;
        }

        /// <summary>
        /// For each patient, and for each group id asked for that patient, collects the Ids of
        /// returned elements whose StartId equals that group id. Group ids with no matching element
        /// are left null rather than given an empty set.
        /// </summary>
        public bool TryGetPatientLibIdsProtocolIdsByGroupIds(
            Dictionary<ILibId, HashSet<string>> groupIds,
            DateTime? dateFrom,
            DateTime? dateTo,
            [NotNullWhen(true)] out Dictionary<ILibId, Dictionary<string, HashSet<string>>>? result,
            [NotNullWhen(false)] out Alert? alert)
        {
            result = null;
            alert = null;
            // Missing bounds get the same defaults as in TryReadProtocolsByPatientLibIds.
            if (!dateTo.HasValue)
            {
                dateTo = DateTime.UtcNow;
            }
            if (!dateFrom.HasValue)
            {
                dateFrom = new(2010, 1, 1);
            }
            // A single reader call covers every patient, with the union of all patients' group ids
            // as the second filter. Results are split back per patient below.
            var task = _EMCReader.GetRecordsByPatients(
                new RecordsByPatientsRequest(
                    groupIds.Keys.ToHashSet(),
                    groupIds.Values.SelectMany(x => x ).ToHashSet(),
                    null,
                    null,
                    null,
                    dateFrom,
                    dateTo)
                );
            var response = task.GetAwaiter().GetResult();
            if (!EMCUtility.CheckResponseAlert(
                response,
                $"Не удалось получить данные из ЭМК!",
                out alert))
            {
                return false;
            }
            if (response.Result is null)
            {
                alert = Alert.GetInternalError(
                    $"Не удалось получить данные из ЭМК!");
                return false;
            }
            // Each patient gets an inner dictionary in which every requested group id starts out
            // null.
            result = groupIds.ToDictionary(k => k.Key, v => v.Value.ToDictionary(kv => kv, vv => (HashSet<string>)null));
            foreach (var group in groupIds)
            {
                foreach (var protocolId in group.Value)
                {
                    // The whole response is scanned for each group id. The cost grows with the
                    // number of patients times group ids times returned elements.
                    foreach (var patientElements in response.Result)
                    {
                        // Patient keys are compared by value: the response's keys need not be the
                        // request's own instances.
                        if(patientElements.Key.Equals(group.Key))
                        {
                            foreach (var element in patientElements.Value)
                            {
                                if (element.StartId != protocolId)
                                {
                                    continue;
                                }
                                // The set is created on the first matching element, so only group
                                // ids with at least one match get a non-null set.
                                if(result[group.Key][protocolId] is null)
                                {
                                    result[group.Key][protocolId] = new();
                                }
                                result[group.Key][protocolId].Add(element.Id);
                            }
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Puts each uint patient id into library 119, delegates to the library-id version, and
        /// then re-keys the result by the plain id.
        /// </summary>
        public bool TryGetPatientIdsProtocolIdsByGroupIds(
            Dictionary<uint, HashSet<string>> groupIds,
            DateTime? dateFrom,
            DateTime? dateTo,
            [NotNullWhen(true)] out Dictionary<uint, Dictionary<string, HashSet<string>>>? result,
            [NotNullWhen(false)] out Alert? alert)
        {
            result = null;
            alert = null;
            Dictionary<ILibId, HashSet<string>> innerPatientsByProtocols = new();
            foreach (var group in groupIds)
            {
                // The input dictionary's keys are distinct, so the library-119 keys built here are
                // distinct too.
                innerPatientsByProtocols.Add(
                    new UmkbId(119, group.Key),
                    group.Value
                    );
            }
            if(!TryGetPatientLibIdsProtocolIdsByGroupIds(
                innerPatientsByProtocols, 
                dateFrom, 
                dateTo, 
                out Dictionary<ILibId, Dictionary<string, HashSet<string>>> innerResult,
                out alert))
            {
                return false;
            }
            result = new();
            // Keys go from library id back to the plain Id. Success here leaves the alert null.
            foreach (var innerItem in innerResult)
            {
                result.Add(innerItem.Key.Id, innerItem.Value);
            }
            return true;
        }
    }
}
