using System;
using LansaLin.Base.Enums;

namespace LansaLin.Base.Models.Api.Request.Shared
{
    /// <summary>
    /// Протокол с данными записи: статус, дата, пациент, автор, клиника, отделение
    /// </summary>
    public class ProtocolExtended : Protocol
    {
        public RecordStatus Status { get; set; }
        public DateTime? Date { get; set; }
        public ObjectConcept Patient { get; set; }
        public ObjectConcept Author { get; set; }
        public ObjectConcept Clinic { get; set; }
        public ObjectConcept Department { get; set; }
    }
}
