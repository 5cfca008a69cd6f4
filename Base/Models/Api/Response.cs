using System;
using System.Collections.Generic;
using LansaLin.Base.Enums;
using LansaLin.Base.Models.Api.Response.Shared;

namespace LansaLin.Base.Models.Api.Response
{
    /// <summary>
    /// Результат записи рекорда: дата и результат по каждому протоколу
    /// </summary>
    public class RecordResult
    {
        public DateTime Date { get; }
        public List<ProtocolResult> ProtocolResults { get; } = new List<ProtocolResult>();

        public RecordResult(DateTime date)
        {
            Date = date;
        }
    }
}

namespace LansaLin.Base.Models.Api.Response.Shared
{
    /// <summary>
    /// Результат записи одного протокола: id (header id in EMC), статус, сообщение
    /// </summary>
    public class ProtocolResult
    {
        public string Id { get; }
        public ProtocolResultStatus Status { get; }
        public string Message { get; }

        public ProtocolResult(string id, ProtocolResultStatus status, string message)
        {
            Id = id;
            Status = status;
            Message = message;
        }
    }

    /// <summary>
    /// Результат записи или замены протокола с его header id и датой
    /// </summary>
    public class ProtocolResultExtended
    {
        public string HeaderId { get; }
        public ProtocolResultStatus Status { get; }
        public string Comment { get; }
        public DateTime? Date { get; }

        public ProtocolResultExtended(string headerId, ProtocolResultStatus status, string comment, DateTime? date = null)
        {
            HeaderId = headerId;
            Status = status;
            Comment = comment;
            Date = date;
        }

        public static ProtocolResultExtended FromProtocolResult(ProtocolResult protocolResult, DateTime date)
            => protocolResult == null ? null : new ProtocolResultExtended(protocolResult.Id, protocolResult.Status, protocolResult.Message, date);
    }
}
