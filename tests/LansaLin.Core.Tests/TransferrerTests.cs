/*
 * Exercises Methods.Transferrer end to end. Records are formalized into flat EMC elements, written
 * into the shared store, and read back as records or protocols; they are also replaced by header
 * id and searched by patient and by group. Each test gets a fresh service chain through the field
 * initializer, so the store starts empty. Most tests lean on Write, which asserts that a write
 * succeeds and returns the header ids of the protocols in record order; later calls use these as
 * keys. Some tests rearrange stored elements by hand to show how FormalizeManager handles elements
 * out of order or without their protocol element.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using EMC.Api.Base.Interfaces;
using EMC.Api.Base.Models;
using EMC.Api.Base.Models.Enums;
using EMC.Api.Base.Models.Reading.Requests;
using EMC.Api.Base.Models.Reading.Responses;
using EMC.Api.Base.Server;
using LansaLin.Base.Enums;
using Microsoft.Extensions.Logging.Abstractions;
using Record = LansaLin.Base.Models.Api.Request.Record;
using LansaLin.Base.Models.Api.Request.Shared;
using UMKBCoreAPI.Interfaces;
using UMKBCoreAPI.Models;
using UMKBCoreAPI.Models.Api.Responses;
using Xunit;

namespace LansaLin.Core.Tests
{
    /// <summary>
    /// Methods.Transferrer (FormalizeManager over the knowledge base stand-in, Parsing as IIdentificatio)
    /// over the EMC store stand-in.
    /// </summary>
    public class TransferrerTests
    {
        /// <summary>
        /// A fixed UTC instant, so records written with it match exactly when read back by the same
        /// date, and other records can be placed hours or days away from it.
        /// </summary>
        private static readonly DateTime Date = new(2024, 3, 1, 10, 0, 0, DateTimeKind.Utc);
        /// <summary>
        /// xUnit creates a new class instance for every test, so each test gets its own store,
        /// cache and services.
        /// </summary>
        private readonly Services _s = TestServices.NewServices();

        /// <summary>
        /// Each clarification is built with only its LibId set.
        /// </summary>
        private static Event Ev(ulong libId, params ulong[] clarifications)
            => new() { LibId = libId, Clarifications = clarifications.Select(x => new Clarification { LibId = x }).ToList() };

        /// <summary>
        /// Patient 1, doctor 1: 20081 (кашель with «сухой», температура тела) and 40081 (головная боль), then the given protocols
        /// </summary>
        private static Record NewRecord(DateTime? date, params Protocol[] more)
            => new()
            {
                Patient = new ObjectConcept { Id = 1 },
                Author = new ObjectConcept { Id = 1 },
                Date = date,
                Protocols = new List<Protocol>
                {
                    new() { LibId = 20081, Events = new() { Ev(10025, 40025), Ev(10044) } },
                    new() { LibId = 40081, Events = new() { Ev(30025) } }
                }.Concat(more).ToList()
            };

        /// <summary>
        /// The store's reader answering with patient keys of its own, as a reader over the wire does.
        /// </summary>
        private sealed class OwnKeysReader(EMCReader reader) : IReader
        {
            /// <summary>
            /// Entity checks and header reads pass straight through to the store's reader.
            /// </summary>
            public Task<ResponseBase> CheckEntities(PatientsEntitiesCheckRequest request) => reader.CheckEntities(request);
            public Task<RecordsByHeadersResponse> GetRecordsByHeaders(RecordsByHeadersRequest request) => reader.GetRecordsByHeaders(request);

            public async Task<RecordsByPatientsResponse> GetRecordsByPatients(RecordsByPatientsRequest request)
            {
                var response = await reader.GetRecordsByPatients(request);
                // Each key is rebuilt as a new UmkbId from its Lib and Id while values and the
                // alert pass through unchanged, so the caller receives key objects other than the
                // ones it sent.
                return new() { Alert = response.Alert, Result = response.Result.ToDictionary(x => (ILibId)new UmkbId(x.Key.Lib, x.Key.Id), x => x.Value) };
            }
        }

        private List<string> Write(Record record)
        {
            // Fails the test at once if the write is refused; the alert is discarded.
            Assert.True(_s.Transferrer.TryWriteRecord(record, out var result, out _));
            // The returned ids follow the record's protocol order, as the statuses checked in the
            // write test show. For NewRecord, index 0 is the header of 20081 and index 1 is the
            // header of 40081.
            return result.ProtocolResults.Select(x => x.Id).ToList();
        }

        [Fact]
        public void TryFormalizeEMCRecords_LinksEventsAndClarificationsToTheirProtocol_RejectsNoPatientOrProtocols()
        {
            Assert.True(_s.Transferrer.TryFormalizeEMCRecords(NewRecord(Date), out var elements, out var map, out var alert));

            Assert.Equal("200", alert.Code);
            // Elements come out depth first: a protocol, then each of its events followed by that
            // event's clarifications. The two NewRecord protocols give six elements.
            Assert.Equal(new[] { ElementType.Protocol, ElementType.Event, ElementType.Clarification, ElementType.Event, ElementType.Protocol, ElementType.Event },
                elements.Select(x => x.Type));
            Assert.Equal(new[] { "20081", "10025", "40025", "10044", "40081", "30025" }, elements.Select(x => x.EndId));
            // map holds the protocol elements by the protocol's position in the record, so map[0]
            // is the element for 20081 and map[1] the element for 40081.
            var (p0, cough, dry, p1) = (map[0], elements[1], elements[2], map[1]);
            Assert.Same(elements[0], p0);
            // A protocol element is its own header. The expected start id and patient id for
            // patient 1, and the doctor id for author 1, are the values this knowledge base gives.
            Assert.Equal((p0.Id, "10119", 10119ul, 10120ul), (p0.HeaderId, p0.StartId, p0.PatientId, p0.DoctorId));
            // An event starts at its protocol element, while a clarification starts at its event;
            // both keep the protocol as header and each has its own expected level.
            Assert.Equal((p0.Id, p0.Id, 1065ul), (cough.StartId, cough.HeaderId, cough.Level));
            Assert.Equal((cough.Id, p0.Id, 1063ul), (dry.StartId, dry.HeaderId, dry.Level));
            Assert.Equal((p1.Id, p1.Id), (elements[5].StartId, elements[5].HeaderId));
            // Every element, including those of the second protocol, shares the first protocol's
            // root and takes the record's Date as creation time.
            Assert.All(elements, x => Assert.Equal((p0.RootId, Date), (x.RootId, x.CreationTime)));

            // A missing patient fails with code 400 even when protocols are present, and so does
            // an empty protocol list.
            Assert.False(_s.Transferrer.TryFormalizeEMCRecords(new Record { Protocols = NewRecord(Date).Protocols }, out _, out _, out alert));
            Assert.Equal(("400", "Не заполнен пацинет!"), (alert.Code, alert.Message));
            Assert.False(_s.Transferrer.TryFormalizeEMCRecords(new Record { Patient = new ObjectConcept { Id = 1 }, Protocols = new() }, out _, out _, out alert));
            Assert.Equal("400", alert.Code);
        }

        [Fact]
        public void TryFormalizeRecord_GivesTheSameRecordWithExtendedProtocols()
        {
            var record = NewRecord(Date);

            Assert.True(_s.Transferrer.TryFormalizeRecord(record, out var result, out _));

            // Formalizing works in place: the same Record comes back with its protocols replaced
            // by ProtocolExtended objects carrying the record's patient, its date and status None.
            Assert.Same(record, result);
            var protocols = result.Protocols.Cast<ProtocolExtended>().ToList();
            Assert.Equal(new ulong[] { 20081, 40081 }, protocols.Select(x => x.LibId));
            Assert.All(protocols, x => Assert.Equal((1u, Date, RecordStatus.None), (x.Patient.Id, x.Date, x.Status)));
            Assert.Equal(new ulong[] { 10025, 10044 }, protocols[0].Events.Select(x => x.LibId));
            Assert.Equal(40025ul, protocols[0].Events[0].Clarifications.Single().LibId);
        }

        [Fact]
        public void TryWriteRecord_ChecksEachProtocol_OneThatFormsNothingFails()
        {
            // The appended 20081 protocol has no events. The call still returns true, but that
            // protocol alone fails, with a null Id, while the other two get stored header ids.
            Assert.True(_s.Transferrer.TryWriteRecord(NewRecord(Date, new Protocol { LibId = 20081 }), out var result, out var alert));

            Assert.Equal(Date, result.Date);
            Assert.Equal(new[] { ProtocolResultStatus.Success, ProtocolResultStatus.Success, ProtocolResultStatus.Fail }, result.ProtocolResults.Select(x => x.Status));
            Assert.All(result.ProtocolResults.Take(2), x => Assert.True(_s.Store.TryGetByHeader(x.Id, out _)));
            Assert.Equal((null, "Не удалось сформировать протокол для записи!"), (result.ProtocolResults[2].Id, result.ProtocolResults[2].Message));
            // The count is of written EMC elements (2 protocols, 3 events, 1 clarification), not of protocols
            Assert.Equal(("200", "Данные успешно записаны. Добавлено 6 записи."), (alert.Code, alert.Message));
        }

        [Fact]
        public void TryReadRecord_GivesTheRecordOfThatDate_WithNamesFromTheKnowledgeBase()
        {
            Write(NewRecord(Date));
            // Two records one day apart, so reading by Date must return only the first.
            Write(NewRecord(Date.AddDays(1)));

            Assert.True(_s.Transferrer.TryReadRecord(1, Date, out var records, out _));

            var record = Assert.Single(records);
            // The record carries only ids; the patient, author, protocol, event and clarification
            // names are filled in from the knowledge base when reading.
            Assert.Equal((1u, "Петрова Анна Сергеевна", "Иванов Иван Иванович", Date), (record.Patient.Id, record.Patient.Name, record.Author.Name, record.Date));
            Assert.Equal(new[] { "Осмотр терапевта", "Первичный осмотр педиатра" }, record.Protocols.Select(x => x.Name));
            Assert.Equal(new[] { "кашель", "температура тела" }, record.Protocols[0].Events.Select(x => x.Name));
            Assert.Equal("сухой", record.Protocols[0].Events[0].Clarifications.Single().Name);

            // Events met before their protocol element wait for it; a header without one does not stop the others.
            var headers = Write(NewRecord(Date.AddDays(2)));
            Assert.True(_s.Store.TryGetByHeader(headers[0], out var first));
            Assert.True(_s.Store.TryGetByHeader(headers[1], out var second));
            // The list starts with the second group's events, whose protocol element is left out,
            // followed by the first group's events and clarification, with its protocol element
            // last. Only the first group can become a protocol.
            var elements = second.Where(x => x.Type != ElementType.Protocol).Concat(first.Skip(1)).Append(first[0]).ToList();
            Assert.True(_s.FormalizeManager.TryEMCElementsToRecord(1, Date, elements, out record));
            Assert.Equal(new ulong[] { 10025, 10044 }, Assert.Single(record.Protocols).Events.Select(x => x.LibId));
            // An empty element list gives no record and the call returns false.
            Assert.False(_s.FormalizeManager.TryEMCElementsToRecord(1, Date, new List<EMCElement>(), out _));
        }

        [Fact]
        public void TryReadProtocols_ByHeadersAndByPatientsInEveryKeyForm_WithinTheDateWindow()
        {
            var headers = Write(NewRecord(Date));
            // A 2023 record lies outside the from–to window, so every patient lookup below returns
            // only the 2024 headers.
            Write(NewRecord(new DateTime(2023, 6, 1, 0, 0, 0, DateTimeKind.Utc)));
            var (from, to) = (new DateTime(2024, 1, 1), new DateTime(2024, 12, 31));

            Assert.True(_s.Transferrer.TryReadProtocols(headers.ToHashSet(), out var byHeaders, out _));
            // Results are keyed by header id, so each header finds its own protocol: 20081 first,
            // then 40081.
            Assert.Equal(new ulong[] { 20081, 40081 }, headers.Select(x => byHeaders[x].LibId));
            Assert.Equal(("Петрова Анна Сергеевна", Date, "Осмотр терапевта"), (byHeaders[headers[0]].Patient.Name, byHeaders[headers[0]].Date, byHeaders[headers[0]].Name));
            // A group without its protocol element gives no protocol.
            Assert.True(_s.Store.TryGetByHeader(headers[0], out var elements));
            // Skip(1) drops the protocol element. The call still returns true, and the key "x"
            // stays in the result mapped to null.
            Assert.True(_s.FormalizeManager.TryEMCElementsToProtocols(new Dictionary<string, List<EMCElement>> { ["x"] = elements.Skip(1).ToList() }, out var noProtocol));
            Assert.Null(noProtocol["x"]);

            // A patient with nothing in the window still gets an entry, which is empty rather than
            // missing.
            Assert.True(_s.Transferrer.TryReadProtocolsByPatientIds(new() { 1, 2 }, from, to, out var byIds, out _));
            Assert.Equal(headers, byIds[1].Keys);
            Assert.Empty(byIds[2]);

            Assert.True(_s.Transferrer.TryReadProtocolsByPatientLongIds(new() { 10119, 20119 }, from, to, out var byLongIds, out _));
            Assert.Equal(headers, byLongIds[10119].Keys);
            Assert.Empty(byLongIds[20119]);

            // The string form accepts more than one spelling of the same patient: both "10119" and
            // "1" find patient 1's protocols, while the other strings give empty results.
            Assert.True(_s.Transferrer.TryReadProtocolsByPatientStringIds(new() { "10119", "1", "2", "5000000120" }, from, to, out var byStrings, out _));
            Assert.Equal(headers, byStrings["10119"].Keys);
            Assert.Equal(headers, byStrings["1"].Keys);
            Assert.Empty(byStrings["2"]);
            Assert.Empty(byStrings["5000000120"]);

            ILibId one = new UmkbId(119, 1), two = new UmkbId(119, 2);
            // Results are keyed by the same ILibId instances that were passed in, and patient 2
            // again gets an empty entry.
            Assert.True(_s.Transferrer.TryReadProtocolsByPatientLibIds(new() { one, two }, from, to, out var byLibIds, out _));
            Assert.Equal(headers, byLibIds[one].Keys);
            Assert.Empty(byLibIds[two]);
        }

        [Fact]
        public void TryReplaceProtocolsByHeaderIds_ModifiesAStoredProtocol_AnUnknownOrDeletedOneFails()
        {
            var old = Write(NewRecord(Date))[0];
            var deletedRecord = NewRecord(Date);
            deletedRecord.Status = RecordStatus.Deleted;
            // This copy is written with status Deleted, so its header exists in the store but
            // counts as cancelled.
            var deleted = Write(deletedRecord)[0];
            var newDate = Date.AddHours(1);

            // The three replacements go in one call that returns true although two of them fail;
            // each key then gets its own status and comment.
            Assert.True(_s.Transferrer.TryReplaceProtocolsByHeaderIds(new()
            {
                [old] = new ProtocolExtended { LibId = 20081, Date = newDate, Events = new() { Ev(10025) } },
                ["unknown"] = new ProtocolExtended { LibId = 20081, Events = new() { Ev(10025) } },
                [deleted] = new ProtocolExtended { LibId = 20081, Events = new() { Ev(10025) } }
            }, 10120, out var result, out _));

            Assert.Equal((ProtocolResultStatus.Modified, newDate), (result[old].Status, result[old].Date));
            // A modified protocol is stored under a new header id rather than the old one.
            Assert.NotEqual(old, result[old].HeaderId);
            Assert.Equal((ProtocolResultStatus.Fail, "Протокол не найден!"), (result["unknown"].Status, result["unknown"].Comment));
            Assert.Equal((ProtocolResultStatus.Fail, "Протокол отменен!"), (result[deleted].Status, result[deleted].Comment));
            Assert.True(_s.Transferrer.TryReadProtocols(new() { old, result[old].HeaderId }, out var read, out _));
            // Asking for both the old and the new header returns only the new one, so the replaced
            // header no longer reads as a protocol.
            Assert.Equal(new[] { result[old].HeaderId }, read.Keys);
            Assert.Equal(newDate, read[result[old].HeaderId].Date);
        }

        [Fact]
        public void TryGetPatientIdsProtocolIdsByGroupIds_GivesTheElementsStartedAtTheGroup()
        {
            var record = NewRecord(Date);
            // Only the second protocol is given a group id, so only its header can be found by
            // group.
            record.Protocols[1].GroupId = "10081";
            var headers = Write(record);
            // A separate Transferrer over the same store, whose reader answers with rebuilt
            // patient keys, so the group lookup has to work when key objects differ from the ones
            // requested.
            var transferrer = new Methods.Transferrer(NullLogger<Methods.Transferrer>.Instance, _s.FormalizeManager, new EMCWriter(_s.Store), new OwnKeysReader(new EMCReader(_s.Store)));

            // Both date bounds are null here. A group with no protocol maps to null rather than to
            // an empty list.
            Assert.True(transferrer.TryGetPatientIdsProtocolIdsByGroupIds(new() { [1] = new() { "10081", "2690081" } }, null, null, out var result, out _));
            Assert.Equal(new[] { headers[1] }, result[1]["10081"]);
            Assert.Null(result[1]["2690081"]);

            ILibId patient = new UmkbId(119, 1);
            // The same lookup keyed by an ILibId patient instead of a numeric id gives the same
            // header.
            Assert.True(transferrer.TryGetPatientLibIdsProtocolIdsByGroupIds(new() { [patient] = new() { "10081" } }, null, null, out var byLibIds, out _));
            Assert.Equal(new[] { headers[1] }, byLibIds[patient]["10081"]);
        }
    }
}
