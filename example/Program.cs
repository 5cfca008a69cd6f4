/*
 * Runs the pipeline once from the command line. It reads settings, loads the knowledge base,
 * starts the generator server, and builds the request, cache, identification, formalization and
 * transfer services. It then turns the given document into a record, writes it for the configured
 * patient, and prints the protocols read back. Each failure prints a message and returns a nonzero
 * exit code.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using EFDTSL.Utility.Extract;
using EMC.Api.Base.Server;
using LansaLin.Base.Models.Api.Request.Shared;
using LansaLin.Core.Cache;
using LansaLin.Core.Common;
using LansaLin.Core.Interfaces;
using LansaLin.Core.Methods;
using LansaLin.Core.Methods.Front;
using LansaLin.Core.Methods.IdentificationLogics;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging.Abstractions;
using UMKBCoreAPI.Models.Api.Responses;
using UMKBCoreAPI.Server;
using FrontTransferrer = LansaLin.Core.Methods.Front.Transferrer;
using Transferrer = LansaLin.Core.Methods.Transferrer;

namespace LansaLin.Example
{
    /// <summary>
    /// Настройки старта (appsettings.json рядом с программой)
    /// </summary>
    public class Settings
    {
        public string KnowledgeBasePath { get; set; }
        public string SemanticGeneratorUrl { get; set; }
        public string SemanticGeneratorKey { get; set; }
        public int CacheUpdateMinutes { get; set; }
        /// <summary>
        /// The patient id the record is written under and read back by.
        /// </summary>
        public uint PatientId { get; set; }
        /// <summary>
        /// Логика идентификации: Parsing или GenerateSemantic
        /// </summary>
        public string Identification { get; set; }
    }

    /// <summary>
    /// The host's part: creates the services over the stand-ins, turns a text document into a record,
    /// writes it for the patient and prints the patient's protocols read back.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Exit codes: 2 for wrong usage, 1 for any failure, and 0 after printing.
        /// </summary>
        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.WriteLine("Usage: dotnet run --project example -- <document.txt>");
                return 2;
            }

            // Settings are read from the output directory, not the working directory, and
            // KnowledgeBasePath is combined with that same directory.
            var settings = JsonSerializer.Deserialize<Settings>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "appsettings.json")));
            var knowledgeBase = KnowledgeBase.Load(Path.Combine(AppContext.BaseDirectory, settings.KnowledgeBasePath));

            using var semanticGenerator = new SemanticGeneratorServer(settings.SemanticGeneratorUrl, settings.SemanticGeneratorKey, knowledgeBase);
            semanticGenerator.Start();

            var requestManager = new RequestManager(NullLogger<RequestManager>.Instance, new UmkbApi(knowledgeBase),
                new UMKBApiCustom(settings.SemanticGeneratorUrl, new WebUtil(new HttpClient()), new CustomKeys { GenerateSemanticByText = settings.SemanticGeneratorKey }));
            var cacheManager = new CacheManager(NullLogger<CacheManager>.Instance, new CahceBuilder(NullLogger<CahceBuilder>.Instance, requestManager));
            // If the first cache container cannot be built, the run stops before any document is
            // read.
            if (!cacheManager.TryCreateNewContainer(out string message))
            {
                Console.WriteLine("Кеш не сформирован: " + message);
                return 1;
            }
            _ = new CacheUpdater(NullLogger<CacheUpdater>.Instance, settings.CacheUpdateMinutes, cacheManager);

            // Any Identification value other than GenerateSemantic, including a missing one,
            // selects Parsing.
            IIdentificatio identification = settings.Identification == "GenerateSemantic"
                ? new GenerateSemantic(NullLogger<GenerateSemantic>.Instance, requestManager)
                : new Parsing(NullLogger<Parsing>.Instance, cacheManager, requestManager);
            var formalizeManager = new FormalizeManager(NullLogger<FormalizeManager>.Instance, requestManager, identification);
            // The same store goes to both the writer and the reader, which lets the final read see
            // the record written here.
            var store = new EMCStore();
            var transferrer = new Transferrer(NullLogger<Transferrer>.Instance, formalizeManager, new EMCWriter(store), new EMCReader(store));
            var technical = new Technical(NullLogger<FrontTransferrer>.Instance, requestManager, cacheManager);
            _ = new FrontTransferrer(NullLogger<FrontTransferrer>.Instance, requestManager, transferrer, technical);
            var efdtslUtility = new EFDTSLUtility(new DataExtractor());

            // Документ → запись
            byte[] bytes = File.ReadAllBytes(args[0]);
            var file = new FormFile(new MemoryStream(bytes), 0, bytes.Length, "file", Path.GetFileName(args[0]));
            // Parsing into a record runs only after extraction succeeds; either failure prints the
            // same message.
            if (!efdtslUtility.TryExecuteDataContainer(file, out var dataContainer)
                || !efdtslUtility.TryParseDataContainerToRecord(dataContainer, out var record))
            {
                Console.WriteLine("Документ не прочитан: " + args[0]);
                return 1;
            }
            // The name is only printed; the record is written under PatientId whatever the
            // document says.
            if (efdtslUtility.TryExtractPatientName(dataContainer, out string patientName, out _))
                Console.WriteLine("Пациент: " + patientName);

            // Patient and date are overwritten after parsing, so the record is dated with this
            // run's UTC time.
            record.Patient = new ObjectConcept { Id = settings.PatientId };
            record.Date = DateTime.UtcNow;

            if (!transferrer.TryWriteRecord(record, out var recordResult, out Alert alert))
                return Fail(alert);
            // Prints one line per protocol result whatever its status; a rejected protocol does
            // not stop the run.
            foreach (var protocolResult in recordResult.ProtocolResults)
                Console.WriteLine($"Запись протокола {protocolResult.Id}: {protocolResult.Status} {protocolResult.Message}");

            if (!transferrer.TryReadProtocolsByPatientIds(new HashSet<uint> { settings.PatientId }, null, null, out var protocols, out alert))
                return Fail(alert);

            // The indexer needs an entry for the patient; a missing key throws
            // KeyNotFoundException.
            foreach (var protocol in protocols[settings.PatientId].Values)
            {
                Console.WriteLine($"{protocol.Date:yyyy-MM-dd HH:mm} {protocol.Name} [{protocol.LibId}]");
                foreach (var protocolEvent in protocol.Events ?? [])
                {
                    // Only value units are printed, each as a space, the value and the unit name;
                    // for example, 120 with ml gives " 120 ml".
                    var values = protocolEvent.SatelliteData?.ValueUnitAdapters?.Select(x => $" {x.Value} {x.UnitName}");
                    // Clarification names are printed in brackets, comma separated, only when
                    // there is at least one; nested clarifications are not printed.
                    var clarifications = protocolEvent.Clarifications?.Select(x => x.Name);
                    Console.WriteLine($"  {protocolEvent.Name} [{protocolEvent.LibId}]{string.Concat(values ?? [])}"
                        + (clarifications?.Any() == true ? " (" + string.Join(", ", clarifications) + ")" : ""));
                }
            }
            return 0;
        }

        /// <summary>
        /// Alert may be null, and then the code and message print as empty text.
        /// </summary>
        private static int Fail(Alert alert)
        {
            Console.WriteLine($"Ошибка {alert?.Code}: {alert?.Message}");
            return 1;
        }
    }
}
