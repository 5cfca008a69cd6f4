/*
 * Connects front-end requests to a store reached through RequestManager and to protocol storage
 * reached through ITransferrer, and works out what a user may read or write before it touches any
 * protocol. Most paths begin the same way. The user's lib 902 id is expanded through level 9112
 * links into patient, author and clinic ids. Clinics are expanded again at level 9113 into more
 * authors, and authors at level 9113 into their patients. Protocol reads group each patient's
 * protocols by the group ids from ITechnical, sort every group and then set each protocol's type;
 * writes run the same rule checks and then hand a record or a replacement to ITransferrer. Every
 * public method reports its outcome through a bool and an out Alert.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LansaLin.Base;
using LansaLin.Base.Models.Api.Request;
using LansaLin.Base.Models.Api.Request.Shared;
using LansaLin.Base.Models.Api.Response;
using LansaLin.Base.Models.Api.Response.Shared;
using LansaLin.Base.Models.Front;
using LansaLin.Base.Models.Front.Shared;
using LansaLin.Core.Common.Comparers;
using LansaLin.Core.Common.Converters;
using Microsoft.Extensions.Logging;
using UMKBCoreAPI.Common;
using UMKBCoreAPI.Interfaces;
using UMKBCoreAPI.Models;
using UMKBCoreAPI.Models.Api.Requests.Shared;
using UMKBCoreAPI.Models.Api.Responses;
using UMKBCoreAPI.Models.Api.Responses.Shared;
using UMKBCoreAPI.Models.DataBase;

namespace LansaLin.Core.Methods.Front
{
    /// <summary>
    /// Keeps no per-call state: the injected services and the comparer are shared by all calls, so
    /// the public methods can be called in any order.
    /// </summary>
    public class Transferrer : Base.Interfaces.IFrontTransferrer
    {
        private readonly ILogger<Transferrer> _logger;
        /// <summary>
        /// The only route to the store: semantic link queries, varchar lookups, batched additions
        /// and user info lookups.
        /// </summary>
        private readonly RequestManager _requestManager;
        /// <summary>
        /// Every protocol path in this class ends in one of its calls: read, write, replace or
        /// formalize.
        /// </summary>
        private readonly Base.Interfaces.ITransferrer _transferrer;
        /// <summary>
        /// Used only to map protocol lib ids to their group lib ids when read results are grouped.
        /// </summary>
        private readonly Base.Interfaces.ITechnical _technical;

        /// <summary>
        /// Created once and reused to order the data of every non-empty protocol group after a
        /// read.
        /// </summary>
        private readonly ProtocolInterfaceDateComparer protocolInterfaceDateComparer;

        public Transferrer(ILogger<Transferrer> logger, RequestManager requestManager, Base.Interfaces.ITransferrer transferrer, Base.Interfaces.ITechnical technical)
        {
            _logger = logger;
            _requestManager = requestManager;
            _transferrer = transferrer;
            _technical = technical;

            protocolInterfaceDateComparer = new ProtocolInterfaceDateComparer();
        }

        /// <summary>
        /// Collects the author ids a user can act as. Level 9112 links from the user's lib 902 id
        /// that point into lib 120 are taken directly. Links into lib 121 are treated as clinics
        /// and expanded at level 9113 into further lib 120 ids. Ids come back as strings of the
        /// long id, ready to pass to the next TryGetSemantic call. On success the alert is Ok only
        /// when nothing was found; otherwise it stays null.
        /// </summary>
        private bool TryGetAuthorRulesByAuthorUserIdFromUMKB(uint authorUserId, out List<string> authors, out Alert alert)
        {
            authors = null;
            alert = null;

            if (!_requestManager.TryGetSemantic(libs: [902], levels: [9112], libIds: [Converters.GetLongID(902, authorUserId).ToString()], out List<List<Plex>> plexess, out Dictionary<ulong, string> _))
            {
                alert = Alert.GetInternalError("Не удалось идентифицировать врача!", "Internal Server Error");
                return false;
            }

            authors = [];
            List<string> clinics = [];
            foreach (List<Plex> plexes in plexess)
            {
                foreach (Plex plex in plexes)
                {
                    // Only plexes with Type 0 and a nonzero IdB count; every link walk in this
                    // class applies the same filter.
                    if (plex.Type == 0 && plex.IdB != 0)
                    {
                        switch (Converters.GetLib(plex.IdB))
                        {
                            case 120:
                                authors.Add(plex.IdB.ToString());
                                break;
                            case 121:
                                clinics.Add(plex.IdB.ToString());
                                break;
                        }
                    }
                }
            }

            // When nothing is linked, the clinic query is skipped and the caller gets an empty
            // author list with an Ok alert.
            if (clinics.Count == 0 && authors.Count == 0)
            {
                alert = Alert.GetOk("Успешный запрос.");
                return true;
            }

            if (clinics.Count > 0)
            {
                if (!_requestManager.TryGetSemantic(libs: [121], levels: [9113], libIds: clinics, out plexess, out Dictionary<ulong, string> _))
                {
                    alert = Alert.GetInternalError("Не удалось получить клиники!", "Internal Server Error");
                    return false;
                }

                if(plexess.Count > 0)
                {
                    foreach (List<Plex> plexes in plexess)
                    {
                        foreach (Plex plex in plexes)
                        {
                            // An author reached through a clinic is added only if absent, so a
                            // doctor linked both directly and through a clinic appears once;
                            // repeats from the direct pass are not removed.
                            if (plex.Type == 0 && plex.IdB != 0 && Converters.GetLib(plex.IdB) == 120)
                            {
                                string id = plex.IdB.ToString();
                                if(!authors.Contains(id))
                                    authors.Add(id);
                            }
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Gathers the patient ids of a user. Only level 9112 links whose target level is 3001 are
        /// kept, and the id part of each target is re-tagged with lib 119, whatever lib the link
        /// carried.
        /// </summary>
        private bool TryGetPatientRulesByPatientUserIdFromUMKB(uint patientUserId, out HashSet<ILibId> patients, out Alert alert)
        {
            patients = null;
            alert = null;

            if (!_requestManager.TryGetSemantic(libs: [902], levels: [9112], libIds: [Converters.GetLongID(902, patientUserId).ToString()], out List<List<Plex>> plexess, out Dictionary<ulong, string> _))
            {
                alert = Alert.GetInternalError("Не удалось идентифицировать пациента!", "Internal Server Error");
                return false;
            }

            patients = [];

            foreach (List<Plex> plexes in plexess)
            {
                foreach (Plex plex in plexes)
                {
                    if (plex.Type == 0 && plex.IdB != 0)
                    {
                        if (plex.LevelB == 3001)
                        {
                            // The lib part is split off but not used; the id is always paired with
                            // lib 119.
                            Converters.GetPairID(plex.IdB, out ushort lib, out uint id);
                            patients.Add(new UmkbId(119, id));
                        }
                    }
                }
            }

            return true;
        }
        /// <summary>
        /// One level 9112 query is split by the lib part of each target: 119 goes to patients, 120
        /// to authors, 121 to clinics. Clinics are then expanded at level 9113 into further lib 120
        /// authors. The sets hold ILibId pairs, and because the alert starts as Ok, a successful
        /// call always returns an Ok alert. Example: links to a lib 119 id and a lib 121 id give
        /// one patient and no direct author; the clinic's lib 120 links then become the authors.
        /// </summary>
        public bool TryGetAllRulesByUserIdFromUMKB(uint userId, out HashSet<ILibId> patients, out HashSet<ILibId> authors, out Alert alert)
        {
            patients = null;
            authors = null;
            alert = Alert.GetOk();

            if (!_requestManager.TryGetSemantic(libs: [902], levels: [9112], libIds: [Converters.GetLongID(902, userId).ToString()], out List<List<Plex>> plexess, out Dictionary<ulong, string> _))
            {
                alert = Alert.GetInternalError("Не удалось идентифицировать пользователя!", "Internal Server Error");
                return false;
            }

            patients = [];
            authors = [];

            List<string> clinics = [];

            foreach (List<Plex> plexes in plexess)
            {
                foreach (Plex plex in plexes)
                {
                    if (plex.Type == 0 && plex.IdB != 0)
                    {
                        Converters.GetPairID(plex.IdB, out ushort lib, out uint id);

                        switch (lib)
                        {
                            case 119:
                                patients.Add(new UmkbId(lib, id));
                                break;
                            case 120:
                                authors.Add(new UmkbId(lib, id));
                                break;
                            case 121:
                                clinics.Add(plex.IdB.ToString());
                                break;
                        }
                    }
                }
            }

            // With no clinics the second query is skipped, and both sets hold only direct links.
            if (clinics.Count == 0)
            {
                return true;
            }

            if (clinics.Count > 0)
            {
                if (!_requestManager.TryGetSemantic(libs: [121], levels: [9113], libIds: clinics, out plexess, out Dictionary<ulong, string> _))
                {
                    alert = Alert.GetInternalError("Не удалось получить клиники!");
                    return false;
                }

                if (plexess.Count > 0)
                {
                    foreach (List<Plex> plexes in plexess)
                    {
                        foreach (Plex plex in plexes)
                        {
                            if (plex.Type == 0 && plex.IdB != 0)
                            {
                                Converters.GetPairID(plex.IdB, out ushort lib, out uint id);
                                if (lib == 120)
                                {
                                    var author = new UmkbId(lib, id);
                                    if (!authors.Contains(author))
                                        authors.Add(author);
                                }
                            }
                        }
                    }
                }
            }

            return true;
        }
        /// <summary>
        /// Lists the patients attached to the user's author roles. The author ids are expanded at
        /// level 9113, and each target becomes a Patient named from the names map. Having no author
        /// roles counts as success: the caller gets an empty list, true and a BadRequest alert, so
        /// callers must check the alert as well as the bool.
        /// </summary>
        public bool TryGetPaientsByAuthorUserId(uint authorUserId, out List<Patient> patients, out Alert alert)
        {
            patients = null;
            alert = null;

            if (!TryGetAuthorRulesByAuthorUserIdFromUMKB(authorUserId, out List<string> authors, out alert))
            {
                return false;
            }

            if (authors.Count == 0)
            {
                patients = [];
                alert = Alert.GetBadRequest("У пользователя нет доступных ролей врача!", "Bad Request");
                return true;
            }

            if (!_requestManager.TryGetSemantic(libs: [120], levels: [9113], libIds: authors, out List<List<Plex>> plexess, out Dictionary<ulong, string> names))
            {
                alert = Alert.GetInternalError("Не удалось получить пациентов!", "Internal Server Error");
                return false;
            }

            HashSet<ulong> idSets = [];
            patients = [];

            foreach(List<Plex> plexes in plexess)
            {
                foreach (Plex plex in plexes)
                {
                    // A target is listed once even if several authors link to it. Targets without
                    // an entry in names are skipped, so the list can be shorter than the links
                    // found.
                    if(plex.Type == 0 && plex.IdB != 0 && !idSets.Contains(plex.IdB) && names.TryGetValue(plex.IdB, out string name))
                    {
                        Patient patient = new(plex.IdB.ToString(), name);
                        patients.Add(patient);
                        idSets.Add(plex.IdB);
                    }
                }
            }

            // Success returns a null alert, not an Ok one.
            alert = null;

            return true;
        }
        
        /// <summary>
        /// Reads protocols for a set of patient ids and arranges them per patient into protocol
        /// groups, keyed by the patient's long id as a string. It drops deleted protocols, resolves
        /// each remaining lib id to a group lib id through ITechnical, files each protocol into
        /// that patient's groups and then sorts each non-empty group. If the read fails, every
        /// requested patient still gets an entry with default groups, and false is returned with
        /// the transferrer's alert.
        /// </summary>
        private bool TryGetProtocolsByPatientLibIds(HashSet<ILibId> patients,
            DateTime? dateFrom, DateTime? dateTo,
            out Dictionary<string, PatientProtocols> patientProtocols,
            out Alert alert)
        {
            patientProtocols = [];
            if (!_transferrer.TryReadProtocolsByPatientLibIds(patients, dateFrom, dateTo,
                out Dictionary<ILibId, Dictionary<string, ProtocolExtended>> readProtocols, out alert))
            {
                // In this failure branch, one default group list is made before the loop and
                // passed to every patient's PatientProtocols.
                ConstsTechnical.CreateDefaultProtocolGroups(out List<ProtocolGroup> patientDefaultProtocolGroups,
                    out Dictionary<ulong, ProtocolGroup> _);

                foreach (ILibId patient in patients)
                {
                    patientProtocols.Add(Converters.GetLongID(patient.Lib, patient.Id).ToString(),
                        new PatientProtocols(patientDefaultProtocolGroups));
                }

                return false;
            }

            // Deleted protocols are removed from readProtocols here, so the grouping pass below
            // never sees them, and only the remaining lib ids are sent for group lookup.
            HashSet<ulong> groupSourceIdsSet = [];
            foreach (var keyValue in readProtocols)
            {
                foreach (string key in keyValue.Value.Keys)
                {
                    ProtocolExtended protocol = keyValue.Value[key];
                    if(protocol.Status == Base.Enums.RecordStatus.Deleted)
                    {
                        keyValue.Value.Remove(key);
                    }
                    else
                        groupSourceIdsSet.Add(protocol.LibId);
                }
            }

            // The bool result is not checked; the grouping pass below looks up each remaining
            // protocol lib id in group by indexer, so every such id must be present there.
            _technical.TryGetGroupProtocols(groupSourceIdsSet, out Dictionary<ulong, ulong> group);

            foreach (var keyValue in readProtocols)
            {
                ILibId patient = keyValue.Key;

                // Defaults are created anew for each patient, so protocols filed for one patient
                // never show up under another. The lib id map indexes these same group objects.
                ConstsTechnical.CreateDefaultProtocolGroups(out List<ProtocolGroup> defaultProtocolGroups, out Dictionary<ulong, ProtocolGroup>? defaultLibIdProtocolGroups);

                patientProtocols.Add(Converters.GetLongID(patient.Lib, patient.Id).ToString(),
                    new PatientProtocols(defaultProtocolGroups));

                foreach (var keyValueProtocol in keyValue.Value)
                {
                    ulong groupLibId = group[keyValueProtocol.Value.LibId];

                    // A group id outside the defaults gets a new group named after the first
                    // protocol that falls into it. The group is also appended to the list, so
                    // later protocols of the same group join it. Example: two protocols that both
                    // map to group 500 create one group, named after whichever comes first,
                    // holding both.
                    if(!defaultLibIdProtocolGroups.TryGetValue(groupLibId, out ProtocolGroup protocolGroup))
                    {
                        defaultLibIdProtocolGroups.Add(groupLibId, protocolGroup = new ProtocolGroup(keyValueProtocol.Value.Name, groupLibId.ToString(), []));
                        defaultProtocolGroups.Add(protocolGroup);
                    }

                    // The key of the read protocol dictionary is passed along as the second
                    // argument.
                    var protocolInterface = ProtocolInterface.FromProtocolExtended(keyValueProtocol.Value, keyValueProtocol.Key);

                    protocolGroup.Data.Add(protocolInterface);
                }
            }

            // Sorting runs only after every patient has been filled, so callers never see the
            // order the read returned.
            foreach (KeyValuePair<string, PatientProtocols> keyValuePatientProtocol in patientProtocols)
            {
                foreach (ProtocolGroup protocolGroup in keyValuePatientProtocol.Value.ProtocolGroups)
                {
                    if (protocolGroup.Data.Count != 0)
                    {
                        protocolGroup.Data.Sort(protocolInterfaceDateComparer);
                    }
                }
            }

            alert = null;
            return true;
        }
        /// <summary>
        /// Read path for a patient. It finds the user's patient ids the same way as
        /// TryGetPatientRulesByPatientUserIdFromUMKB, then reads, groups and types their protocols.
        /// A user with no such links gets an empty dictionary, a BadRequest alert and true.
        /// </summary>
        public bool TryGetProtocolsByPatientUserId(uint userId,
            DateTime? dateFrom, DateTime? dateTo,
            out Dictionary<string, PatientProtocols> patientProtocols,
            out Alert alert)
        {
            patientProtocols = null;
            alert = null;

            if (!_requestManager.TryGetSemantic(libs: [902], levels: [9112], libIds: [Converters.GetLongID(902, userId).ToString()], out List<List<Plex>> plexess, out Dictionary<ulong, string> _))
            {
                alert = Alert.GetInternalError("Не удалось идентифицировать пациента!", "Internal Server Error");
                return false;
            }

            HashSet<ILibId> patients = [];
            foreach (List<Plex> plexes in plexess)
            {
                foreach (Plex plex in plexes)
                {
                    if (plex.Type == 0 && plex.IdB != 0)
                    {
                        if (plex.LevelB == 3001)
                        {
                            Converters.GetPairID(plex.IdB, out ushort lib, out uint id);
                            patients.Add(new UmkbId(119, id));
                        }
                    }
                }
            }

            if (patients.Count == 0)
            {
                patientProtocols = [];
                alert = Alert.GetBadRequest("Пользователь не зарегестрирован как пициент!", "Bad Request");
                return true;
            }

            // On failure, patientProtocols still holds default groups for each patient, filled by
            // the helper.
            if (!TryGetProtocolsByPatientLibIds(patients, dateFrom, dateTo, out patientProtocols,out alert))
            {
                return false;
            }

            // Types are set only after a successful read.
            SetProtocolType(patientProtocols);

            return true;
        }

        /// <summary>
        /// Read path for a doctor and the patients the caller names. The requested ids must parse
        /// as lib 119 ids and must also be among the patients linked to the user's author roles;
        /// only that overlap is read. If the user has no author roles, the ids fail to parse or the
        /// overlap is empty, every requested id gets default groups and true is returned; only the
        /// first of these cases sets a BadRequest alert.
        /// </summary>
        public bool TryGetPatientsProtocolsByAuthorUserId(uint authorUserId, HashSet<string> patients, DateTime? dateFrom, DateTime? dateTo,
            out Dictionary<string, PatientProtocols> patientProtocols,
            out Alert alert)
        {
            patientProtocols = null;
            alert = null;

            if (!TryGetAuthorRulesByAuthorUserIdFromUMKB(authorUserId, out List<string> authors, out alert))
            {
                return false;
            }

            // The early-exit branches key entries by the caller's strings as given. A full read
            // replaces this dictionary with one keyed by the long ids the helper builds.
            patientProtocols = [];
            if(authors.Count == 0)
            {
                // Every requested patient here shares one default group list instance.
                ConstsTechnical.CreateDefaultProtocolGroups(out List<ProtocolGroup> protocolGroups, out Dictionary<ulong, ProtocolGroup> _);
                foreach (string patient in patients)
                {
                    patientProtocols.Add(patient, new PatientProtocols(protocolGroups));
                }

                alert = Alert.GetBadRequest("У пользователя нет доступных ролей врача!", "Bad Request");
                return true;
            }

            if (!UMKBCoreApiConverters.TryToILibIds(patients, 119, out HashSet<ILibId> patientLibIds, out Dictionary<string, ILibId> _))
            {
                ConstsTechnical.CreateDefaultProtocolGroups(out List<ProtocolGroup> protocolGroups, out Dictionary<ulong, ProtocolGroup> _);
                foreach (string patient in patients)
                {
                    patientProtocols.Add(patient, new PatientProtocols(protocolGroups));
                }
                return true;
            }

            // Unlike TryGetPaientsByAuthorUserId, names are discarded and targets of any lib are
            // collected.
            if (!_requestManager.TryGetSemantic(libs: [120], levels: [9113], libIds: authors, out List<List<Plex>> plexess, out Dictionary<ulong, string> _))
            {
                alert = Alert.GetInternalError("Не удалось получить пациентов!", "Internal Server Error");
                return false;
            }

            HashSet<ILibId> authorPatients = [];
            foreach (List<Plex> plexes in plexess)
            {
                foreach (Plex plex in plexes)
                {
                    if (plex.Type == 0 && plex.IdB != 0)
                    {
                        Converters.GetPairID(plex.IdB, out ushort lib, out uint id);
                        authorPatients.Add(new UmkbId(lib, id));
                    }
                }
            }

            // Example: requested {A, B}, authors linked to {B, C}: only B is read, and A is then
            // missing from the result entirely instead of getting default groups.
            patientLibIds.IntersectWith(authorPatients);

            if (patientLibIds.Count == 0)
            {
                ConstsTechnical.CreateDefaultProtocolGroups(out List<ProtocolGroup> protocolGroups, out Dictionary<ulong, ProtocolGroup> _);
                foreach (string patient in patients)
                {
                    patientProtocols.Add(patient, new PatientProtocols(protocolGroups));
                }
                return true;
            }

            if (!TryGetProtocolsByPatientLibIds(patientLibIds, dateFrom, dateTo, out patientProtocols, out alert))
            {
                return false;
            }

            SetProtocolType(patientProtocols);

            return true;
        }

        /// <summary>
        /// Gives every protocol in a non-empty group the type chosen by the group id. The three ids
        /// listed map to Children, "10081" maps to LabAuto, and any other group gets the enum's
        /// default value. The assignment always overwrites the type a protocol already carried.
        /// Null or empty input does nothing.
        /// </summary>
        private static void SetProtocolType(Dictionary<string, PatientProtocols> patientProtocols)
        {
            if(patientProtocols == null || patientProtocols.Count == 0)
            {
                return;
            }

            foreach (KeyValuePair<string, PatientProtocols> keyValuePatientProtocol in patientProtocols)
            {
                foreach (ProtocolGroup protocolGroup in keyValuePatientProtocol.Value.ProtocolGroups)
                {
                    if (protocolGroup.Data != null && protocolGroup.Data.Count != 0)
                    {
                        Base.Enums.ProtocolType protocolType = default;

                        switch(protocolGroup.Id)
                        {
                            case "2690081": case "2700081": case "2710081":
                                protocolType = Base.Enums.ProtocolType.Children;
                                break;
                            case "10081":
                                protocolType = Base.Enums.ProtocolType.LabAuto;
                                break;
                        }

                        foreach (ProtocolInterface protocol in protocolGroup.Data)
                        {
                            protocol.Type = protocolType;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Finds the MasterId of the lib 902 row whose email field equals the given value. Exactly
        /// one match is required: no lib 902 entry, no match and several matches all end in the
        /// same internal-error alert, with userId left at 0.
        /// </summary>
        private bool TryGetUserByEmail(string email, out uint userId, out Alert alert)
        {
            userId = 0;
            alert = null;

            if (!_requestManager.TryGetVarCharWhere(new()
            {
                [902] = new()
                {
                    ["field"] = ["email"],
                    ["value"] = [email]
                }
            }, out Dictionary<ushort, List<FieldsVarchar>> dictionaryResult))
            {
                alert = Alert.GetInternalError("Не удалось идентифицировать пользователя!", "Internal Server Error");
                return false;
            }

            if (!dictionaryResult.TryGetValue(902, out List<FieldsVarchar> results))
            {
                alert = Alert.GetInternalError("Не удалось идентифицировать пользователя!", "Internal Server Error");
                return false;
            }

            if (results == null || results.Count == 0 || results.Count > 1)
            {
                alert = Alert.GetInternalError("Не удалось идентифицировать пользователя!", "Internal Server Error");
                return false;
            }

            userId = results[0].MasterId;
            return true;
        }
        /// <summary>
        /// Builds the last, first and middle name joined by spaces, with the first character of
        /// each upper-cased and the rest kept as given; a blank middle name is dropped. Example:
        /// ("doe", "jane", " ") gives "Doe Jane". lastName and firstName must be non-empty, since
        /// Substring(0, 1) throws on an empty string.
        /// </summary>
        private static string GetName(string lastName, string firstName, string middleName)
        {
            string _lastName = lastName.Substring(0, 1).ToUpper() + lastName[1..];
            string _firstName = " " + firstName.Substring(0, 1).ToUpper() + firstName[1..];
            string _middleName = string.IsNullOrWhiteSpace(middleName) ? string.Empty : " " + middleName.Substring(0, 1).ToUpper() + middleName[1..];
            return _lastName + _firstName + _middleName;
        }
        /// <summary>
        /// Looks up the user id by email, then calls the uint overload; either step's alert is
        /// passed back unchanged.
        /// </summary>
        public bool TryCreatePatient(string email, string lastName, string firstName, string middleName, out Alert alert)
        {
            if (!TryGetUserByEmail(email, out uint userId, out alert))
            {
                return false;
            }

            if (!TryCreatePatient(userId, lastName, firstName, middleName, out alert))
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Same two steps as the email overload of TryCreatePatient, ending in the uint overload of
        /// TryCreateDoctor.
        /// </summary>
        public bool TryCreateDoctor(string email, string lastName, string firstName, string middleName, out Alert alert)
        {
            if (!TryGetUserByEmail(email, out uint userId, out alert))
            {
                return false;
            }

            if (!TryCreateDoctor(userId, lastName, firstName, middleName, out alert))
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Sends one two-row batch for lib 119. Row CsvId "0" adds a level 3001 concept holding the
        /// formatted name. Row CsvId "1" adds a lib 920 level 9112 link from the user's lib 902 id
        /// to that concept, naming it through CsvIdB "0". This matches the level 9112 link and the
        /// LevelB 3001 filter the patient read paths look for. Success leaves an Ok alert.
        /// </summary>
        public bool TryCreatePatient(uint userId, string lastName, string firstName, string middleName, out Alert alert)
        {
            alert = Alert.GetOk();

            if (!_requestManager.TryAddFieldUMKB(119, new()
            {
                new()
                {
                    Action = "add",
                    Mode = 0,
                    Model = "concept",
                    Text = GetName(lastName, firstName, middleName),
                    Lib = 119,
                    CsvId = "0",
                    Level = "3001",
                    User = 1001721u
                },
                new()
                {
                    Action = "add",
                    Mode = 1,
                    Model = "bel",
                    Lib = 920,
                    CsvId = "1",
                    Level = "9112",
                    IdA = userId.ToString(),
                    LibA = "902",
                    CsvIdB = "0",
                    LibB = "119",
                    User = 1001721u
                }
            }, out ResultModeling _))
            {
                alert = Alert.GetInternalError("Не удалось назначить роль пользователю!");
                return false;
            }

            return true;
        }
        /// <summary>
        /// Same batch shape as TryCreatePatient, but the concept goes to lib 120 at level 952 and
        /// the link's LibB is 120, so the target falls among the lib 120 ids the author rule
        /// lookups collect.
        /// </summary>
        public bool TryCreateDoctor(uint userId, string lastName, string firstName, string middleName, out Alert alert)
        {
            alert = Alert.GetOk();

            if (!_requestManager.TryAddFieldUMKB(120, new()
            {
                new()
                {
                    Action = "add",
                    Mode = 0,
                    Model = "concept",
                    Text = GetName(lastName, firstName, middleName),
                    Lib = 120,
                    CsvId = "0",
                    Level = "952",
                    User = 1001721u
                },
                new()
                {
                    Action = "add",
                    Mode = 1,
                    Model = "bel",
                    Lib = 920,
                    CsvId = "1",
                    Level = "9112",
                    IdA = userId.ToString(),
                    LibA = "902",
                    CsvIdB = "0",
                    LibB = "120",
                    User = 1001721u
                }
            }, out ResultModeling _))
            {
                alert = Alert.GetInternalError("Не удалось назначить роль пользователю!");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Maps RequestManager's answer to this class's conventions. Success gives an Ok alert. A
        /// failure whose alert code is "204" gives false with a null alert, and any other failure,
        /// including one with no alert, gives false with a BadRequest alert. Callers can tell the
        /// two failure kinds apart only by checking whether the alert is null.
        /// </summary>
        public bool TryGetUserInfoByEmail(string email, out uint userId, out Alert alert)
        {
            if (!_requestManager.TryGetUserInfoByEmail(email, out userId, out alert))
            {
                if (alert == null)
                {
                    alert = Alert.GetBadRequest("Не удалось получить данные!");
                    return false;
                }

                if (alert.Code == "204")
                {
                    alert = null;
                    return false;
                }

                alert = Alert.GetBadRequest("Не удалось получить данные!");
                return false;
            }

            alert = Alert.GetOk();
            return true;
        }

        /// <summary>
        /// A protocol is written only for a patient of the author's doctors, the same patients the
        /// read path answers for.
        /// </summary>
        private bool TryCheckAuthorsPatient(HashSet<ILibId> authors, uint patientId, out Alert alert)
        {
            alert = null;

            // The author pairs are turned back into long id strings for the query.
            if (!_requestManager.TryGetSemantic(libs: [120], levels: [9113], libIds: authors.Select(x => Converters.GetLongID(x.Lib, x.Id).ToString()).ToList(), out List<List<Plex>> plexess, out Dictionary<ulong, string> _))
            {
                alert = Alert.GetInternalError("Не удалось получить пациентов!", "Internal Server Error");
                return false;
            }

            // The patient id is tagged with lib 119 before comparing, so a target with the same id
            // in another lib does not match; a link from any one author is enough.
            ulong patient = Converters.GetLongID(119, patientId);
            if (!plexess.Any(plexes => plexes.Any(plex => plex.Type == 0 && plex.IdB == patient)))
            {
                alert = Alert.GetBadRequest("Пациент не закреплен за врачом!", "Bad Request");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Writes one protocol as a new record. If protocol.Patient is null, the user acts as a
        /// patient: the first patient id from its rules is filled in and the caller's Author is
        /// kept. Otherwise the user acts as a doctor: the patient must be attached to one of its
        /// authors, and Author is overwritten with the first author id. Date, Patient and Author
        /// are changed on the object passed in.
        /// </summary>
        public bool TryAddProtocol(ProtocolInterface protocol, uint authorUserId, out WriteProtocolResult result, out Alert alert)
        {
            result = null;
            alert = null;

            // The date is set before the rule checks, so it stays set even when a check fails.
            if (!protocol.Date.HasValue)
            {
                protocol.Date = DateTime.UtcNow;
            }

            if (!TryGetAllRulesByUserIdFromUMKB(authorUserId, out HashSet<ILibId> patients, out HashSet<ILibId> authors, out alert))
            {
                return false;
            }

            if (protocol.Patient == null)
            {
                if (patients == null || patients.Count == 0)
                {
                    alert = Alert.GetBadRequest("Не удалось идентифицировать пациента!");
                    return false;
                }

                // Takes whichever element the set enumerates first.
                protocol.Patient = new ObjectConcept() { Id = patients.First().Id };
            }
            else
            {
                if (authors == null || authors.Count == 0)
                {
                    alert = Alert.GetBadRequest("Не удалось идентифицировать автора!");
                    return false;
                }
                if (!TryCheckAuthorsPatient(authors, protocol.Patient.Id, out alert))
                {
                    return false;
                }
                protocol.Author = new ObjectConcept() { Id = authors.First().Id };
            }

            // The record copies its header fields from the protocol only after Patient and Author
            // have been filled in.
            Record record = new()
            {
                Patient = protocol.Patient,
                Author = protocol.Author,
                Department = protocol.Department,
                Clinic = protocol.Clinic,
                Date = protocol.Date,
                Status = protocol.Status,
                Protocols = [protocol.ToProtocolExtended()]
            };

            if (!_transferrer.TryWriteRecord(record, out RecordResult recordResult, out alert))
            {
                return false;
            }

            // An empty result list still returns true, with a null result and an internal-error
            // alert.
            if (recordResult.ProtocolResults.Count == 0)
            {
                alert = Alert.GetInternalError("Не получить статус записи протокола!", "Internal Server Error");
                return true;
            }

            // Only the first protocol result becomes the response, paired with the record's date.
            result = new WriteProtocolResult(ProtocolResultExtended.FromProtocolResult(recordResult.ProtocolResults.First(), recordResult.Date));
            alert = null;
            return true;
        }

        /// <summary>
        /// Replaces the protocol stored under headerId after the same rule checks as
        /// TryAddProtocol. An id is also passed to the transferrer: the long id of the chosen
        /// patient in the patient branch, or of the first author in the doctor branch.
        /// </summary>
        public bool TryReplaceProtocol(string headerId, ProtocolInterface protocol, uint authorUserId, out ProtocolResultExtended result, out Alert alert)
        {
            alert = null;
            result = null;

            if(!TryGetAllRulesByUserIdFromUMKB(authorUserId, out HashSet<ILibId> patients, out HashSet<ILibId> authors, out alert))
            {
                return false;
            }

            ulong? authorId = null;

            if (protocol.Patient == null)
            {
                if (patients == null || patients.Count == 0)
                {
                    alert = Alert.GetBadRequest("Не удалось идентифицировать пациента!", "Bad Request");
                    return false;
                }

                ILibId patient = patients.First();

                // In the patient branch the caller's Author is left as it was.
                protocol.Patient = new(){ Id = patient.Id };

                authorId = Converters.GetLongID(patient.Lib, patient.Id);
            }
            else
            {
                if (authors == null || authors.Count == 0)
                {
                    alert = Alert.GetBadRequest("Не удалось идентифицировать автора!", "Bad Request");
                    return false;
                }

                if (!TryCheckAuthorsPatient(authors, protocol.Patient.Id, out alert))
                {
                    return false;
                }

                ILibId author = authors.First();

                protocol.Author = new() { Id = authors.First().Id };

                authorId = Converters.GetLongID(author.Lib, author.Id);
            }

            // Unlike TryAddProtocol, the date is set only after the rule checks pass.
            if (!protocol.Date.HasValue)
            {
                protocol.Date = DateTime.UtcNow;
            }

            // A batch of one keyed by headerId; the result under the same key is picked out below.
            if (!_transferrer.TryReplaceProtocolsByHeaderIds(new() { [headerId] = protocol.ToProtocolExtended()}, authorId.Value, out Dictionary<string, ProtocolResultExtended> results, out alert))
            {
                return false;
            }

            // A missing key still returns true, with a null result and an internal-error alert.
            if (!results.TryGetValue(headerId, out result))
            {
                alert = Alert.GetInternalError("Не корректный статус записи!", "Internal Server Error");   
                return true;
            }

            return true;
        }

        /// <summary>
        /// Asks the transferrer to formalize one protocol without any rule lookups. A valid patient
        /// id is required, and clinic, department and author ids are passed as null when absent.
        /// The current UTC time stands in for a missing date only in this call; protocol.Date is
        /// left unchanged. Only the first formalized protocol is returned, with the caller's
        /// HeaderId.
        /// </summary>
        public bool TryFormalizeProtocol(ProtocolInterface protocol, out ProtocolInterface resultProtocol, out Alert alert)
        {
            resultProtocol = null;
            alert = null;

            if (!protocol.CheckValidPatientId)
            {
                alert = Alert.GetBadRequest("Не заполнен пацинет!", "Bad Request");
                return false;
            }

            DateTime date = protocol.Date.HasValue ? protocol.Date.Value : DateTime.UtcNow;
            uint? clinicId = null;
            uint? departmentId = null;
            uint? authorId = null;

            if (protocol.Clinic != null)
            {
                clinicId = protocol.Clinic.Id;
            }
            if (protocol.Department != null)
            {
                departmentId = protocol.Department.Id;
            }
            if (protocol.Author != null)
            {
                authorId = protocol.Author.Id;
            }

            if (!_transferrer.TryFormalizeProtocols([protocol.ToProtocolExtended()], protocol.Status, protocol.Patient.Id, date, clinicId, departmentId, authorId, out List<ProtocolExtended> formalizeProtocols, out alert))
            {
                return false;
            }

            if(formalizeProtocols == null || formalizeProtocols.Count == 0)
            {
                alert = Alert.GetInternalError("Ошибка при формализации протокола!", "Internal Server Error");
                return false;
            }

            resultProtocol = ProtocolInterface.FromProtocolExtended(formalizeProtocols.First(), protocol.HeaderId);
            return true;
        }
    }
}
