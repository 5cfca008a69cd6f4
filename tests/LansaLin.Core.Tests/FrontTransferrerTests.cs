/*
 * Drives the front-facing methods end to end over a service graph built from the seed. These cover
 * creating patients and doctors, looking users up by email, listing the patients and doctors
 * linked to a user, and adding, replacing, reading and formalizing protocols. Each call returns a
 * success flag plus an alert with a status-like code. Here "200" means success, "400" means the
 * user lacks the needed role or link, and "500" means the email is unknown. Ids handed back as
 * ILibId sets are turned into long ids so they can be compared against the seed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LansaLin.Base.Enums;
using Record = LansaLin.Base.Models.Api.Request.Record;
using LansaLin.Base.Models.Api.Request.Shared;
using LansaLin.Base.Models.Front.Shared;
using UMKBCoreAPI.Interfaces;
using UMKBCoreAPI.Models;
using Xunit;

namespace LansaLin.Core.Tests
{
    /// <summary>
    /// Front.Transferrer calls through the whole chain (TestServices.NewServices) over the seed:
    /// users 1 (doctor 10120), 2 (patient 10119), 3 (clinic 10121 → doctor 10120), 4 (no role);
    /// patient 20119 belongs to doctor 20120.
    /// </summary>
    public class FrontTransferrerTests
    {
        /// <summary>
        /// Built for each test instance. The exact id lists asserted below assume the store starts
        /// from the seed alone.
        /// </summary>
        private readonly Services _s = TestServices.NewServices();

        /// <summary>
        /// A null Patient makes TryAddProtocol write for the calling user's own patient, while
        /// TryFormalizeProtocol rejects it with "400".
        /// </summary>
        private static ProtocolInterface NewProtocol(ulong libId, string name, string text, DateTime date, uint? patientId = null) => new()
        {
            LibId = libId,
            Name = name,
            Text = text,
            Date = date,
            Patient = patientId.HasValue ? new ObjectConcept { Id = patientId.Value } : null
        };

        private string Add(ProtocolInterface protocol, uint userId)
        {
            // The alert message becomes the assertion message, so a failed add shows why. The
            // returned HeaderId is what the replace and lookup steps later match on.
            Assert.True(_s.Front.TryAddProtocol(protocol, userId, out var result, out var alert), alert?.Message);
            return result.ProtocolResult.HeaderId;
        }

        /// <summary>
        /// Sorted so that the comparison ignores HashSet order. For example, library 120 id 1
        /// becomes 10120.
        /// </summary>
        private static IEnumerable<ulong> LongIds(HashSet<ILibId> ids) => ids.Select(x => UMKBCoreAPI.Common.Converters.GetLongID(x.Lib, x.Id)).Order();

        [Fact]
        public void TryCreatePatientAndDoctor_ByEmailAndByUserId_AreThenListedInRules()
        {
            // The email belongs to user 4, who has no role in the seed. The new patient is the
            // third in library 119, so it is listed below as 30119.
            Assert.True(_s.Front.TryCreatePatient("sidorov@example.ru", "сидоров", "пётр", "петрович", out var alert));
            Assert.Equal("200", alert.Code);
            // Here the doctor is created by user id, with a null middle name, and becomes 30120.
            Assert.True(_s.Front.TryCreateDoctor(4u, "сидоров", "пётр", null, out _));

            Assert.True(_s.Front.TryGetAllRulesByUserIdFromUMKB(4, out var patients, out var authors, out _));
            Assert.Equal(new ulong[] { 30119 }, LongIds(patients));
            Assert.Equal(new ulong[] { 30120 }, LongIds(authors));
            Assert.True(_s.RequestManager.TryGetNameDetails([30119, 30120], out var names));
            // Names are capitalized on the way in. The doctor without a middle name gets a
            // two-part full name.
            Assert.Equal(new[] { "Сидоров Пётр Петрович", "Сидоров Пётр" }, names.Values.Select(x => x[0].Text));

            // A second doctor for user 1 becomes 40120 and sits beside the seeded 10120. It is
            // 40120 because 30120 was taken just above.
            Assert.True(_s.Front.TryCreateDoctor(1u, "петров", "пётр", "", out _));
            Assert.True(_s.Front.TryGetAllRulesByUserIdFromUMKB(1, out _, out authors, out _));
            Assert.Equal(new ulong[] { 10120, 40120 }, LongIds(authors));

            // An email that no user has cannot get a doctor, and the code is "500" rather than the
            // "400" used for role problems.
            Assert.False(_s.Front.TryCreateDoctor("nobody@example.ru", "a", "b", "c", out alert));
            Assert.Equal("500", alert.Code);
        }

        [Fact]
        public void TryGetUserInfoByEmail_KnownGivesIdAndOk_UnknownGivesNoAlert()
        {
            Assert.True(_s.Front.TryGetUserInfoByEmail("petrova@example.ru", out uint userId, out var alert));
            Assert.Equal((2u, "200"), (userId, alert.Code));

            Assert.False(_s.Front.TryGetUserInfoByEmail("nobody@example.ru", out _, out alert));
            // An unknown email fails with no alert at all, so callers must check the flag, not the
            // alert.
            Assert.Null(alert);
        }

        [Fact]
        public void TryGetAllRulesByUserIdFromUMKB_GivesLinkedRolesAndTheClinicsDoctors()
        {
            Assert.True(_s.Front.TryGetAllRulesByUserIdFromUMKB(2, out var patients, out var authors, out var alert));
            // User 2 is linked only as patient 10119 and has no doctor role.
            Assert.Equal(new ulong[] { 10119 }, LongIds(patients));
            Assert.Empty(authors);
            Assert.Equal("200", alert.Code);

            // User 3 is a clinic. It has no patient of its own and reaches doctor 10120 through
            // the clinic link.
            Assert.True(_s.Front.TryGetAllRulesByUserIdFromUMKB(3, out patients, out authors, out _));
            Assert.Empty(patients);
            Assert.Equal(new ulong[] { 10120 }, LongIds(authors));
        }

        [Fact]
        public void TryGetPaientsByAuthorUserId_GivesTheDoctorsPatients_NoDoctorRoleIsBadRequest()
        {
            Assert.True(_s.Front.TryGetPaientsByAuthorUserId(1, out var patients, out var alert));
            // Patients come back as long-id strings paired with the full name. A successful call
            // here leaves the alert null, unlike the "200" of the rules call.
            Assert.Equal(new[] { ("10119", "Петрова Анна Сергеевна") }, patients.Select(x => (x.Id, x.Name)));
            Assert.Null(alert);

            // User 2 is not a doctor. The call still returns true with an empty list, and only the
            // "400" alert tells the caller why.
            Assert.True(_s.Front.TryGetPaientsByAuthorUserId(2, out patients, out alert));
            Assert.Empty(patients);
            Assert.Equal("400", alert.Code);
        }

        [Fact]
        public void TryGetProtocolsByPatientUserId_GroupsUnderDefaultGroupsNewestFirst_NoPatientIsBadRequest()
        {
            DateTime now = DateTime.UtcNow;
            // All four adds are made by user 2 for its own patient 10119, with protocol ids from
            // the 81 library.
            string older = Add(NewProtocol(20081, "Осмотр терапевта", "Жалобы на кашель.", now.AddDays(-2)), 2);
            string newer = Add(NewProtocol(30081, "Повторный осмотр терапевта", "Жалобы на кашель.", now.AddDays(-1)), 2);
            string child = Add(NewProtocol(40081, "Первичный осмотр педиатра", "Жалобы на кашель.", now.AddDays(-1)), 2);
            var hidden = NewProtocol(20081, "Осмотр терапевта", "Жалобы на кашель.", now.AddHours(-1));
            // This protocol is given status -100, and it is absent from every group read back
            // below.
            hidden.Status = (RecordStatus)(-100);
            Add(hidden, 2);

            Assert.True(_s.Front.TryGetProtocolsByPatientUserId(2, null, null, out var result, out var alert), alert?.Message);

            // Four groups always come back, even empty ones. 20081 and 30081 fall under 10081,
            // which the semantic parents show as their root, while 40081 falls under the second
            // group. Within a group the newer protocol comes first.
            var groups = Assert.Single(result, x => x.Key == "10119").Value.ProtocolGroups;
            Assert.Equal(new[] { "10081", "2690081", "2700081", "2710081" }, groups.Select(x => x.Id));
            Assert.Equal(new[] { (newer, ProtocolType.LabAuto), (older, ProtocolType.LabAuto) }, groups[0].Data.Select(x => (x.HeaderId, x.Type)));
            Assert.Equal(new[] { (child, ProtocolType.Children) }, groups[1].Data.Select(x => (x.HeaderId, x.Type)));
            Assert.Empty(groups[2].Data);

            // User 1 has no patient, so the call returns true with an empty result and "400".
            Assert.True(_s.Front.TryGetProtocolsByPatientUserId(1, null, null, out result, out alert));
            Assert.Empty(result);
            Assert.Equal("400", alert.Code);
        }

        [Fact]
        public void TryGetPatientsProtocolsByAuthorUserId_AnswersOnlyTheDoctorsOwnPatients()
        {
            string own = Add(NewProtocol(20081, "Осмотр терапевта", "Жалобы на кашель.", DateTime.UtcNow.AddHours(-1)), 2);
            // Written straight through the Transferrer for patient id 2, which is 20119 and
            // belongs to doctor 20120, not to user 1.
            Assert.True(_s.Transferrer.TryWriteRecord(new Record { Patient = new ObjectConcept { Id = 2 }, Date = DateTime.UtcNow.AddHours(-1),
                Protocols = [NewProtocol(20081, "Осмотр терапевта", "Жалобы на кашель.", DateTime.UtcNow).ToProtocolExtended()] }, out _, out _));

            // Doctor 1 asks for both patients, but only 10119 is its own. Its group holds just the
            // protocol added through the front.
            Assert.True(_s.Front.TryGetPatientsProtocolsByAuthorUserId(1, ["10119", "20119"], null, null, out var result, out var alert), alert?.Message);
            var groups = Assert.Single(result, x => x.Key == "10119").Value.ProtocolGroups;
            Assert.Equal(own, Assert.Single(groups[0].Data).HeaderId);

            // Asked for 20119 alone, the call still succeeds and returns four empty groups, so the
            // protocol written above stays hidden.
            Assert.True(_s.Front.TryGetPatientsProtocolsByAuthorUserId(1, ["20119"], null, null, out result, out _));
            groups = Assert.Single(result, x => x.Key == "20119").Value.ProtocolGroups;
            Assert.Equal(4, groups.Count);
            Assert.All(groups, x => Assert.Empty(x.Data));
        }

        [Fact]
        public void TryAddProtocol_WritesThePatientUsersProtocol()
        {
            // With no patient set, user 2 writes to its own patient and gets Success plus a header
            // id.
            Assert.True(_s.Front.TryAddProtocol(NewProtocol(20081, "Осмотр терапевта", "Жалобы на кашель.", DateTime.UtcNow), 2, out var result, out var alert), alert?.Message);

            Assert.Equal(ProtocolResultStatus.Success, result.ProtocolResult.Status);
            Assert.NotNull(result.ProtocolResult.HeaderId);

            // A doctor writes for the doctor's own patients only.
            Assert.True(_s.Front.TryAddProtocol(NewProtocol(20081, "Осмотр терапевта", "Жалобы на кашель.", DateTime.UtcNow, 1), 1, out _, out alert), alert?.Message);
            // Doctor 1 naming patient id 2, which is another doctor's 20119, is refused with
            // "400".
            Assert.False(_s.Front.TryAddProtocol(NewProtocol(20081, "Осмотр терапевта", "Жалобы на кашель.", DateTime.UtcNow, 2), 1, out _, out alert));
            Assert.Equal("400", alert.Code);
        }

        [Fact]
        public void TryReplaceProtocol_ReplacesTheAddedProtocol()
        {
            string headerId = Add(NewProtocol(20081, "Осмотр терапевта", "Жалобы на кашель.", DateTime.UtcNow.AddHours(-1)), 2);

            // Replacing under the header id returned by Add reports Modified. The result's
            // HeaderId is reused below.
            Assert.True(_s.Front.TryReplaceProtocol(headerId, NewProtocol(20081, "Осмотр терапевта", "Жалобы на головная боль.", DateTime.UtcNow), 2, out var result, out var alert), alert?.Message);

            Assert.Equal(ProtocolResultStatus.Modified, result.Status);

            // Doctor 1 may not replace with a protocol naming patient 20119, so the replace is
            // refused with "400".
            Assert.False(_s.Front.TryReplaceProtocol(result.HeaderId, NewProtocol(20081, "Осмотр терапевта", "Жалобы на кашель.", DateTime.UtcNow, 2), 1, out _, out alert));
            Assert.Equal("400", alert.Code);
        }

        [Fact]
        public void TryFormalizeProtocol_IdentifiesEvents_WithoutPatientIsBadRequest()
        {
            // With a patient set, the text's кашель and Температура тела come back as events 10025
            // and 10044, in text order.
            Assert.True(_s.Front.TryFormalizeProtocol(NewProtocol(20081, "Осмотр терапевта", "Жалобы на кашель. Температура тела 38,5 °C.", DateTime.UtcNow, 1), out var result, out var alert), alert?.Message);
            Assert.Equal(new ulong[] { 10025, 10044 }, result.Events.Select(x => x.LibId));

            // The same protocol without a patient fails with "400" before any parsing.
            Assert.False(_s.Front.TryFormalizeProtocol(NewProtocol(20081, "Осмотр терапевта", "Жалобы на кашель.", DateTime.UtcNow), out _, out alert));
            Assert.Equal("400", alert.Code);
        }
    }
}
