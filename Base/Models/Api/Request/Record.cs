using System;
using System.Collections.Generic;
using LansaLin.Base.Enums;
using LansaLin.Base.Models.Api.Request.Shared;

namespace LansaLin.Base.Models.Api.Request
{
    /// <summary>
    /// Запись: протоколы одного пациента за одну дату
    /// </summary>
    public class Record
    {
        public ObjectConcept Patient { get; set; }
        public ObjectConcept Author { get; set; }
        public ObjectConcept Clinic { get; set; }
        public ObjectConcept Department { get; set; }
        public RecordStatus Status { get; set; }
        public DateTime? Date { get; set; }
        public List<Protocol> Protocols { get; set; }

        /// <summary>
        /// Пациент указан: Patient задан и его Id больше 0
        /// </summary>
        public bool CheckValidPatient => Patient != null && Patient.Id > 0;
    }
}
