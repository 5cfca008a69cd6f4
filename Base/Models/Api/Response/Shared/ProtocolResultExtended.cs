/*
 * Carries the fields of a ProtocolResult plus an optional date; FromProtocolResult maps Id to
 * HeaderId and Message to Comment.
 */
using System;
using LansaLin.Base.Enums;

namespace LansaLin.Base.Models.Api.Response.Shared
{
    /// <summary>
    /// Результат записи или замены протокола с id заголовка и датой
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

        /// <summary>
        /// Unlike the constructor, this requires a date; a null result gives null, not an instance.
        /// </summary>
        public static ProtocolResultExtended FromProtocolResult(ProtocolResult protocolResult, DateTime date)
            => protocolResult == null ? null : new ProtocolResultExtended(protocolResult.Id, protocolResult.Status, protocolResult.Message, date);
    }
}
