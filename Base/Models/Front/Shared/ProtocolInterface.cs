using System;
using System.Collections.Generic;
using LansaLin.Base.Enums;
using LansaLin.Base.Models.Api.Request.Shared;
using LansaLin.Base.Models.Api.Request.Shared.Satellite;

namespace LansaLin.Base.Models.Front.Shared
{
    /// <summary>
    /// Протокол для фронта: данные ProtocolExtended, а также его id заголовка в ЭМК и тип
    /// </summary>
    public class ProtocolInterface
    {
        /// <summary>
        /// Id заголовка протокола в ЭМК
        /// </summary>
        public string HeaderId { get; set; }
        public ProtocolType Type { get; set; }
        public ulong LibId { get; set; }
        public string Name { get; set; }
        public string Text { get; set; }
        public string GroupId { get; set; }
        public List<Event> Events { get; set; }
        public ProtocolContainerAdapter SatelliteData { get; set; }
        public RecordStatus Status { get; set; }
        public DateTime? Date { get; set; }
        public ObjectConcept Patient { get; set; }
        public ObjectConcept Author { get; set; }
        public ObjectConcept Clinic { get; set; }
        public ObjectConcept Department { get; set; }

        /// <summary>
        /// Пациент указан: Patient задан и его Id больше 0
        /// </summary>
        public bool CheckValidPatientId => Patient != null && Patient.Id > 0;

        /// <summary>
        /// Copies the protocol data (all but HeaderId and Type) into a new ProtocolExtended.
        /// </summary>
        public ProtocolExtended ToProtocolExtended() => new ProtocolExtended
        {
            LibId = LibId,
            Name = Name,
            Text = Text,
            GroupId = GroupId,
            Events = Events,
            SatelliteData = SatelliteData,
            Status = Status,
            Date = Date,
            Patient = Patient,
            Author = Author,
            Clinic = Clinic,
            Department = Department
        };

        /// <summary>
        /// Copies the protocol data of a ProtocolExtended and sets its header id; Type stays Unknown.
        /// </summary>
        public static ProtocolInterface FromProtocolExtended(ProtocolExtended protocol, string headerId)
        {
            if (protocol == null)
            {
                return null;
            }

            return new ProtocolInterface
            {
                HeaderId = headerId,
                LibId = protocol.LibId,
                Name = protocol.Name,
                Text = protocol.Text,
                GroupId = protocol.GroupId,
                Events = protocol.Events,
                SatelliteData = protocol.SatelliteData,
                Status = protocol.Status,
                Date = protocol.Date,
                Patient = protocol.Patient,
                Author = protocol.Author,
                Clinic = protocol.Clinic,
                Department = protocol.Department
            };
        }
    }
}
