/*
 * Declares the front-facing operations on users, patients and protocols. Every member uses the Try
 * pattern: it returns a bool for success and hands back its data and an Alert through out
 * parameters, so callers should check the bool before using the other outs.
 */
using System;
using System.Collections.Generic;
using LansaLin.Base.Models.Api.Response.Shared;
using LansaLin.Base.Models.Front;
using LansaLin.Base.Models.Front.Shared;
using UMKBCoreAPI.Interfaces;
using UMKBCoreAPI.Models.Api.Responses;

namespace LansaLin.Base.Interfaces
{
    /// <summary>
    /// Трансфер данных для фронта: пользователи, пациенты, протоколы
    /// </summary>
    public interface IFrontTransferrer
    {
        /// <summary>
        /// Returns two separate sets of library ids for one user id, one for patients and one for
        /// authors.
        /// </summary>
        bool TryGetAllRulesByUserIdFromUMKB(uint userId, out HashSet<ILibId> patients, out HashSet<ILibId> authors, out Alert alert);

        bool TryGetPaientsByAuthorUserId(uint authorUserId, out List<Patient> patients, out Alert alert);

        /// <summary>
        /// Both dates are nullable, so callers may pass null for either bound; results are keyed by
        /// string.
        /// </summary>
        bool TryGetProtocolsByPatientUserId(uint userId, DateTime? dateFrom, DateTime? dateTo, out Dictionary<string, PatientProtocols> patientProtocols, out Alert alert);

        bool TryGetPatientsProtocolsByAuthorUserId(uint authorUserId, HashSet<string> patients, DateTime? dateFrom, DateTime? dateTo, out Dictionary<string, PatientProtocols> patientProtocols, out Alert alert);

        /// <summary>
        /// The create methods come in pairs: one form takes an email, and the other takes an
        /// existing numeric user id.
        /// </summary>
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
