using System;
using System.Collections.Generic;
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
